/*
 * A Xamarin.Forms content view whose layout and controls come entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleView : ContentView
    {
        public TitleView()
        {
            InitializeComponent();
        }
    }
}
