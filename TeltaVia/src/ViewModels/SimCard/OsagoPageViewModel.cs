/*
 * Holds the SIM card service that is passed in as a navigation parameter and publishes it for the
 * page. InitializeAsync reads the service, exposes it through CurrentSimCardService and uses its
 * Title as the page title. The injected current user is only stored and handed back by
 * GetCurrentUser.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models;
using TeltaVia.Models.SimCard;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Widget;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels.SimCard
{
    public class OsagoPageViewModel : BasePageViewModel
    {
        private ICurrentUser _currentUser;
        private SimCardService _currentSimCardService;



        public OsagoPageViewModel(ICurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public ICurrentUser GetCurrentUser()
        {
            return _currentUser;
        }
        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {


            // A missing first parameter, or one that is not a SimCardService, gives null.
            // Initialization then returns before the base call, so the title and the service stay
            // unset.
            var selectedSimCardService = parameters.Any() ? parameters.GetValue(0) as SimCardService : null;

            if (selectedSimCardService == null)
            {
                return;
            }

            CurrentSimCardService = selectedSimCardService;
            InternalTitle = CurrentSimCardService.Title;
            await base.InitializeAsync(ct, parameters);
        }

        public SimCardService CurrentSimCardService
        {
            get => _currentSimCardService;
            set
            {
                _currentSimCardService = value;
                OnPropertyChanged(nameof(CurrentSimCardService));
            }
        }

    }
}
