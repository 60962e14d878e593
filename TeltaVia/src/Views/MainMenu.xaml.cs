/*
 * Code-behind for a XAML page whose base class is typed with MainMenuViewModel.
 */
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenu : BaseContentPage<MainMenuViewModel>
    {
        public MainMenu()
        {
            // Builds the compiled XAML; its named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
