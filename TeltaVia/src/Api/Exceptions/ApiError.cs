namespace TeltaVia.Api.Exceptions
{
    /// <summary>
    /// Error body the server sends with a failed status: user-facing texts.
    /// </summary>
    public class ApiError
    {
        public string[] Values { get; set; }
    }
}
