/*
 * Code-behind for a XAML page compiled at build time, built on a generic base page bound to the
 * stats summary view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TeltaVia.Views.Common;
using TeltaVia.ViewModels.Stats;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsSummaryPage : TeltaVia.Views.Common.BaseContentPage<TeltaVia.ViewModels.Stats.StatsSummaryPageViewModel>
    {
        public StatsSummaryPage()
        {
            // Loads the compiled XAML layout, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
