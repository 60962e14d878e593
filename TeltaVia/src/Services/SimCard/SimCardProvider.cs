/*
 * Fetches SIM card services, card data and orders for the signed-in user and active device through
 * the API methods, and sends updated orders, mapping each API type to its model type and back. Ids
 * come from the injected current user and active device at call time, not from arguments. The read
 * calls resume with ConfigureAwait(false), so their mapping may run off the caller's context,
 * while the update call keeps it. Nothing is caught here, so every API exception reaches the
 * caller.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods.SimCard;
using TeltaVia.Models.SimCard;
using TeltaVia.Services.Device;
using TeltaVia.Services.User;

namespace TeltaVia.Services.SimCard
{
    public class SimCardProvider : ISimCardProvider
    {
        private readonly ICurrentUser _currentUser;
        private readonly IActiveDevice _activeDevice;
        private readonly GetSimCardServiceMethod _getSimCardServiceMethod;
        private readonly GetSimCardDataMethod _getSimCardsDataMethod;
        private readonly GetSimCardOrderMethod _getSimCardsOrderMethod;
        private readonly UpdateSimCardOrderMethod _updateSimCardsOrderMethod;

        public SimCardProvider(
            ICurrentUser currentUser,
            IActiveDevice activeDevice,
            GetSimCardServiceMethod getSimCardServiceMethod,
            GetSimCardDataMethod getSimCardsDataMethod,
            GetSimCardOrderMethod getSimCardsOrderMethod,
            UpdateSimCardOrderMethod updateSimCardsOrderMethod
            )
        {
            _currentUser = currentUser;
            _activeDevice = activeDevice;
            _getSimCardServiceMethod = getSimCardServiceMethod;
            _getSimCardsDataMethod = getSimCardsDataMethod;
            _getSimCardsOrderMethod = getSimCardsOrderMethod;
            _updateSimCardsOrderMethod = updateSimCardsOrderMethod;
        }

        public async Task<SimCardService[]> GetCurrentUserSimCardServicesAsync(CancellationToken ct)
        {
            // A null active device sends a null DeviceId rather than failing.
            var getSimCardsServicesRequest = new GetSimCardServiceMethod.Request
            {
                DeviceId = _activeDevice?.DeviceId
            };
            var servicesResponse =
                await _getSimCardServiceMethod.ExecuteAsync(getSimCardsServicesRequest, ct)
                    .ConfigureAwait(false);

            // The response is used without a null check, unlike the data and order calls; null
            // entries map to null services.
            return servicesResponse.Select(SimCardServiceMapping).ToArray();
        }

        public async Task<SimCardData[]> GetCurrentUserSimCardDataAsync(CancellationToken ct)
        {
            var getSimCardsRequest = new GetSimCardDataMethod.Request
            {
                UserId = _currentUser?.UserId
            };
            var simCardResponse = await _getSimCardsDataMethod.ExecuteAsync(getSimCardsRequest, ct)
                .ConfigureAwait(false);

            // A null response or null Data gives null instead of an empty array; each element must
            // be non-null, since SimCardDataMapping dereferences it.
            return simCardResponse?.Data?.Select(SimCardDataMapping).ToArray();
        }

        public async Task<SimCardOrder[]> GetCurrentUserSimCardOrdersAsync(string serviceType, CancellationToken ct)
        {
            // UserId is read without a null guard, so this call needs a current user, whereas the
            // data call sends null when there is none.
            var getSimCardsRequest = new GetSimCardOrderMethod.Request
            {
                UserId = _currentUser.UserId,
                ServiceType = serviceType
            };
            var simCardResponse = await _getSimCardsOrderMethod.ExecuteAsync(getSimCardsRequest, ct)
                .ConfigureAwait(false);

            return simCardResponse?.Data?.Select(SimCardOrderMapping).ToArray();
        }

        public async Task<string> UpdateSimCardOrderAsync(SimCardOrder[] simCardOrders, CancellationToken ct)
        {
            // Null or empty input throws before any request is made, so the API never receives an
            // empty order list.
            if (simCardOrders == null || simCardOrders.Length == 0)
            {
                throw new ArgumentException("Данные по тарифам не переданы", nameof(simCardOrders));
            }

            var simCardOrderRequest = new UpdateSimCardOrderMethod.Request
            {
                Orders = simCardOrders.Select(SimCardOrderReverseMapping).ToList()
            };

            var simCardOrderResponse =
                await _updateSimCardsOrderMethod.ExecuteAsync(simCardOrderRequest, ct);

            // The result is the payment URI returned for the orders, or null when the response
            // itself is null.
            return simCardOrderResponse?.PaymentUri;
        }

        /// <summary>
        /// Only this mapper passes a null API item through as null; the order and data mappers
        /// expect non-null items.
        /// </summary>
        private static SimCardService SimCardServiceMapping(TeltaVia.Api.Shared.SimCard.SimCardService simCardService)
        {
            if (simCardService == null)
            {
                return null;
            }

            return new TeltaVia.Models.SimCard.SimCardService
            {
                Id = simCardService.Id,
                ServiceType = simCardService.ServiceType,
                Title = simCardService.Title,
                Description = simCardService.Description,
                IsActive = simCardService.IsActive,
                IsClientsOnly = simCardService.IsClientsOnly,
                Parameters = simCardService.Parameters
            };
        }

        /// <summary>
        /// Copies the seven order fields unchanged, including the Unix-timestamp start and end
        /// dates.
        /// </summary>
        private SimCardOrder SimCardOrderMapping(TeltaVia.Api.Shared.SimCard.SimCardOrder simCardOrder)
        {
            return new SimCardOrder
            {
                Id = simCardOrder.Id,
                ServiceType = simCardOrder.ServiceType,
                Number = simCardOrder.Number,
                Status = simCardOrder.Status,
                ClientStatus = simCardOrder.ClientStatus,
                StartServiceDate = simCardOrder.StartServiceDate,
                EndServiceDate = simCardOrder.EndServiceDate
            };
        }

        /// <summary>
        /// Field-for-field inverse of the order mapping, used to build the update request; a null
        /// order in the array throws NullReferenceException.
        /// </summary>
        private TeltaVia.Api.Shared.SimCard.SimCardOrder SimCardOrderReverseMapping(SimCardOrder simCardOrder)
        {
            return new TeltaVia.Api.Shared.SimCard.SimCardOrder
            {
                Id = simCardOrder.Id,
                ServiceType = simCardOrder.ServiceType,
                Number = simCardOrder.Number,
                Status = simCardOrder.Status,
                ClientStatus = simCardOrder.ClientStatus,
                StartServiceDate = simCardOrder.StartServiceDate,
                EndServiceDate = simCardOrder.EndServiceDate
            };
        }

        /// <summary>
        /// Copies all eleven data fields as they are; no dates or ids are converted here.
        /// </summary>
        private SimCardData SimCardDataMapping(TeltaVia.Api.Shared.SimCard.SimCardData simCardData)
        {
            return new SimCardData
            {
                Code = simCardData.Code,
                Number = simCardData.Number,
                Client = simCardData.Client,
                ClientPhone = simCardData.ClientPhone,
                CarName = simCardData.CarName,
                Date = simCardData.Date,
                FinishDate = simCardData.FinishDate,
                Branch = simCardData.Branch,
                BranchId = simCardData.BranchId,
                Access = simCardData.Access,
                Tariff = simCardData.Tariff
            };
        }
    }
}
