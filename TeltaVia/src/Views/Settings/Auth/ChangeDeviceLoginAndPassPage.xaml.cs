using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeDeviceLoginAndPassPage
    {
        public ChangeDeviceLoginAndPassPage()
        {
            // Bindings resolve only once the caller assigns a BindingContext; none is set here.
            InitializeComponent();
        }
    }
}
