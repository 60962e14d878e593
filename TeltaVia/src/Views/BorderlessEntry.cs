/*
 * An Entry subclass with no added members, marked for compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BorderlessEntry : Entry
    {
    }
}
