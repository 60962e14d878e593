/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using TeltaVia.ViewModels.Stats;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsParameterMenuPage
    {
        public StatsParameterMenuPage()
        {
            // Builds the XAML-declared controls, so code using them must follow this call.
            InitializeComponent();
        }
    }
}
