using System;

namespace TeltaVia.Exceptions
{
    /// <summary>
    /// Thrown when a request needs the active device and none is selected.
    /// </summary>
    public class NoSelectedVehicleException : Exception
    {
        public NoSelectedVehicleException() : base("Не выбрано устройство.")
        {
        }
    }
}
