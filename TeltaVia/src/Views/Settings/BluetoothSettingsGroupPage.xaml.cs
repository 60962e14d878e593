/*
 * Code-behind for a XAML settings page, tied to its view model type through the generic base page;
 * it just builds the controls its markup declares.
 */
using TeltaVia.ViewModels.Settings;
using TeltaVia.Models;
using TeltaVia.Services;
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using Autofac;
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothSettingsGroupPage : BaseContentPage<BluetoothSettingsGroupPageViewModel>
    {
        public BluetoothSettingsGroupPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page would
            // have no content.
            InitializeComponent();
        }
    }
}
