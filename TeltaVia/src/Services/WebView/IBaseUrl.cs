/*
 * Returns a base URL string for web view content.
 */
namespace TeltaVia.Services.WebView
{
    public interface IBaseUrl
    {
        string Get();
    }
}
