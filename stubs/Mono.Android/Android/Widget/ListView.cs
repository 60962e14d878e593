// Stands in for Android.Widget.ListView (Mono.Android).
using Android.Content;

namespace Android.Widget
{
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }
    }
}
