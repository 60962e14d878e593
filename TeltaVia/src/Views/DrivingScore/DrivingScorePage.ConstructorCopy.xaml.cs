/*
 * Builds the driving score page, a content page typed to DrivingScorePageViewModel through its
 * generic base, with its XAML compiled at build time.
 */
using TeltaVia.Api.Models.ApiResponses.DrivingScore;
using TeltaVia.Localization;
using TeltaVia.ViewModels.DrivingScore;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.DrivingScore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrivingScorePage : BaseContentPage<DrivingScorePageViewModel>
    {
        #region -- Public Constructors --

        public DrivingScorePage()
        {
            // Loads the compiled XAML layout; named elements declared there are not set until this
            // call runs.
            InitializeComponent();
        }

        #endregion
    }
}
