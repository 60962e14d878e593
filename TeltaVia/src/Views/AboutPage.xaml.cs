/*
 * Declares the About screen as a page based on the generic base page, typed by AboutPageViewModel.
 */
using TeltaVia.Views.Common;
using TeltaVia.ViewModels;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : BaseContentPage<AboutPageViewModel>
    {
        public AboutPage()
        {
            // Builds the page's controls from its compiled XAML.
            InitializeComponent();
        }
    }
}
