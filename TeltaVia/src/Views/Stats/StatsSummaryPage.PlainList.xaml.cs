/*
 * Code-behind for the stats summary page, with its XAML compiled at build time and its view model
 * type given through the generic base page.
 */
using MonkeyCache;
using TeltaVia.Views.Common;
using TeltaVia.ViewModels.Stats;

namespace TeltaVia.Views.Stats
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StatsSummaryPage : BaseContentPage<StatsSummaryPageViewModel>
    {
        #region Constructors
        
        public StatsSummaryPage ()
        {
            // Builds the controls declared in the XAML, so named elements are usable only after
            // this call.
            InitializeComponent();
        }

        #endregion
    }
}
