// Stands in for Xamarin.Forms.Platform.Android.EntryRenderer.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// No text field here, unlike Xamarin.Forms.
    /// </summary>
    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }
    }
}
