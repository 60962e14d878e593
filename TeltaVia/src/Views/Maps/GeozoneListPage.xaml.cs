/*
 * Declares a compiled XAML page typed on GeozoneListPageViewModel; its own code only loads the
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TeltaVia.ViewModels.Maps;
using TeltaVia.Views.Common;

namespace TeltaVia.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeozoneListPage : BaseContentPage<GeozoneListPageViewModel>
    {
        public GeozoneListPage()
        {
            // Creates the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
