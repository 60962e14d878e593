using System;
using System.Net;

namespace TeltaVia.Api.Exceptions
{
    /// <summary>
    /// A request the server answered with an error status. The message is the error's texts, one
    /// per line, or the status code when the error has none.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(HttpStatusCode statusCode, ApiError apiError)
            : base(apiError?.Values != null && apiError.Values.Length > 0
                ? string.Join(Environment.NewLine, apiError.Values)
                : $"Ошибка сервера ({(int)statusCode})")
        {
            StatusCode = statusCode;
            ApiError = apiError;
        }

        public HttpStatusCode StatusCode { get; }

        public ApiError ApiError { get; }
    }
}
