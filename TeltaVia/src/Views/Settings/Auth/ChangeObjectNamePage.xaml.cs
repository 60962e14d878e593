/*
 * Code-behind for a popup page whose layout comes entirely from its paired, compiled XAML.
 */
using Rg.Plugins.Popup.Pages;

using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeObjectNamePage : PopupPage
    {
        public ChangeObjectNamePage ()
        {
            // This must run first, because it creates the controls that the XAML declares.
            InitializeComponent();
        }
    }
}
