/*
 * Fetches the current user's SIM card services, data and orders, with orders filtered by a
 * service-type string. It also submits an array of orders and returns a string result.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.SimCard;

namespace TeltaVia.Services.SimCard
{
    public interface ISimCardProvider
    {
        Task<SimCardService[]> GetCurrentUserSimCardServicesAsync(CancellationToken ct);
        Task<SimCardData[]> GetCurrentUserSimCardDataAsync(CancellationToken ct);
        Task<SimCardOrder[]> GetCurrentUserSimCardOrdersAsync(string serviceType, CancellationToken ct);
        Task<string> UpdateSimCardOrderAsync(SimCardOrder[] simCardOrders, CancellationToken ct);


    }
}
