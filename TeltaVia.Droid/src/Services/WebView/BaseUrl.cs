/*
 * Supplies the URL prefix under which packaged Android assets load.
 */
using TeltaVia.Services.WebView;

namespace TeltaVia.Droid.Services.WebView
{
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
