/*
 * Code-behind for a Xamarin.Forms ContentView whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.State
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuardStateView : ContentView
    {
        public GuardStateView()
        {
            // Builds the XAML-declared content; it must run before those elements are used.
            InitializeComponent();
        }
    }
}
