/*
 * Supplies the statistics summary page's parameterless constructor, which only loads the page's
 * XAML, compiled at build time.
 */
using TeltaVia.Services;
using TeltaVia.Services.Commands;
using TeltaVia.ViewModels.Stats;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsSummaryPage : BaseContentPage<StatsSummaryPageViewModel>
    {
        public StatsSummaryPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
