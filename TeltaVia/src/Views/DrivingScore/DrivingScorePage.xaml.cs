/*
 * Code-behind for a XAML-compiled page whose generic base class is typed on
 * DrivingScorePageViewModel.
 */
using TeltaVia.ViewModels.DrivingScore;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.DrivingScore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrivingScorePage : BaseContentPage<DrivingScorePageViewModel>
    {
        public DrivingScorePage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
