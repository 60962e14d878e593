using TeltaVia.ViewModels.Commands;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Commands
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlView : BaseContentPage<ControlPageViewModel>
    {
        public ControlView()
        {
            // A tap on a command runs ExecuteCommand, a long press ExecuteLongClickCommand.
            InitializeComponent();
        }
    }
}
