/*
 * Code-behind for a XAML resource dictionary; its constructor loads the entries declared in
 * markup.
 */
using Xamarin.Forms;

namespace TeltaVia.Styles.Sizes
{
   
    public partial class OnPlatformSizes : ResourceDictionary
    {
        public OnPlatformSizes()
        {
            this.InitializeComponent();
        }
    }
}
