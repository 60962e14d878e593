/*
 * Code-behind for a compiled XAML page, typed by BaseContentPage to
 * DrivingScoreReferenceViewModel.
 */
using TeltaVia.ViewModels.DrivingScore;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.DrivingScore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrivingScoreReference : BaseContentPage<DrivingScoreReferenceViewModel>
    {
        public DrivingScoreReference()
        {
            // Builds the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
