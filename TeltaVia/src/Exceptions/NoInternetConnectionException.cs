using System;

namespace TeltaVia.Exceptions
{
    /// <summary>
    /// Thrown instead of a request when the phone has no internet connection.
    /// </summary>
    public class NoInternetConnectionException : Exception
    {
        public NoInternetConnectionException() : base("Нет доступа в Интернет.")
        {
        }

        public bool IsNotificated { get; set; }
    }
}
