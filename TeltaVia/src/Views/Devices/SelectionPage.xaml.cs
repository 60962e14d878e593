/*
 * Code-behind for a compiled XAML page; the constructor loads its markup, then stops background
 * clicks from closing it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Devices
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionPage
    {
        public SelectionPage()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so this value wins over any value the markup
            // sets.
            CloseWhenBackgroundIsClicked = false;
        }
    }
}
