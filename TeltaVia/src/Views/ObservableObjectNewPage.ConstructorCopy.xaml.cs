/*
 * Declares a page shown as an Rg.Plugins.Popup overlay, with its layout compiled from XAML at
 * build time.
 */
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TeltaVia.MarkupExtensions;
using TeltaVia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservableObjectNewPage : PopupPage
    {
        /// <summary>
        /// InitializeComponent, generated from the XAML, builds the page's controls, so it must run
        /// before they are used.
        /// </summary>
        public ObservableObjectNewPage() => InitializeComponent();
    }
}
