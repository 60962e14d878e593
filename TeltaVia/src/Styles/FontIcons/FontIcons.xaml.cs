/*
 * Code-behind for a XAML resource dictionary compiled at build time; the constructor loads its
 * declared entries.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Styles.FontIcons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontIcons : ResourceDictionary
    {
        public FontIcons()
        {
            this.InitializeComponent();
        }
    }
}
