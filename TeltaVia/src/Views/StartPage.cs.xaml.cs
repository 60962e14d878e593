/*
 * A Xamarin.Forms page loaded from compiled XAML; Close invokes its back-button handler and
 * ignores the returned bool.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        public StartPage()
        {
            InitializeComponent();
        }

        public void Close()
        {
            this.OnBackButtonPressed();
        }
    }
}
