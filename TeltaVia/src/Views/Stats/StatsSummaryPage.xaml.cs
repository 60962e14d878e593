/*
 * Code-behind for a compiled XAML page, tied to StatsSummaryPageViewModel through its generic base
 * page.
 */
using TeltaVia.ViewModels.Stats;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsSummaryPage : Common.BaseContentPage<StatsSummaryPageViewModel>
    {
        public StatsSummaryPage()
        {
            // Builds the controls declared in the page's XAML, which don't exist until this call
            // runs.
            InitializeComponent();
        }
    }
}
