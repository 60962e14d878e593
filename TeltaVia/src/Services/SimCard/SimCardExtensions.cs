/*
 * Builds a one-year prolongation order for a SIM card number, with service type "prolongation".
 * The year starts when the current service ends if that is still ahead, or now if it has passed; a
 * blank number yields null.
 */
using System;
using TeltaVia.Api.Extensions;
using TeltaVia.Models.SimCard;

namespace TeltaVia.Services.SimCard
{
    public static class SimCardExtensions
    {
        public static SimCardOrder ProlongateForOneYearSimCardOrder(this ISimCardProvider simCardProvider,
            string simCardNumber, long finishSimCardDate)
        {
            if (string.IsNullOrWhiteSpace(simCardNumber))
            {
                return null;
            }

            var result = new SimCardOrder
            {
                Number = simCardNumber,
                ServiceType = "Prolongation".ToLower()
            };

            // Example: a finish timestamp three months ahead gives a start at that finish and an
            // end one year later; a finish one week ago gives a start now and an end one year from
            // now.
            var finishDate = finishSimCardDate.FromUnixTimestamp();
            var currentDate = DateTime.Now;

            if (finishDate > currentDate)
            {
                result.StartServiceDate = finishDate.ToUnixTimestamp();
                result.EndServiceDate = finishDate.AddYears(1).ToUnixTimestamp();
            }
            else
            {
                result.StartServiceDate = currentDate.ToUnixTimestamp();
                result.EndServiceDate = currentDate.AddYears(1).ToUnixTimestamp();
            }

            return result;
        }
    }
}
