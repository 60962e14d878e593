/*
 * Xamarin.Forms content view whose XAML is compiled at build time and loaded in its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.State
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualStateView : ContentView
    {
        public VisualStateView()
        {
            InitializeComponent();
        }
    }
}
