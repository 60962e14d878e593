/*
 * Xamarin.Forms list cell whose content comes entirely from its build-compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventAdditionViewCell : ViewCell
    {
        public EventAdditionViewCell()
        {
            // Builds the cell's view from the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
