// Stands in for Xamarin.Forms.Platform.Android.ListViewRenderer.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Unlike the real Xamarin.Forms class, this stub never creates or updates a native Android
    /// ListView.
    /// </summary>
    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }
    }
}
