/*
 * Resource dictionary whose entries come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Styles.Colors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            // Loads the XAML entries; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
