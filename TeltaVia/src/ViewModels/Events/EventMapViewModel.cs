/*
 * Opens a page for one event: InitializeAsync takes an EventViewModel as the first parameter,
 * keeps it in EventViewModel and uses its Name as the page title. With no parameters or another
 * type, both stay unset.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Events
{
    public class EventMapViewModel : BasePageViewModel
    {
        public EventMapViewModel()
        {

        }

        public EventViewModel EventViewModel { get; set; }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            await base.InitializeAsync(ct, parameters);

           var eventViewModel = parameters.Any() ? parameters.GetValue(0) as EventViewModel : null;

            if (eventViewModel == null)
            {
                return;
            }

            EventViewModel = eventViewModel;
            InternalTitle = eventViewModel.Name;
        }
    }
}
