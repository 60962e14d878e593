// Stands in for Xamarin.Forms.Platform.Android.FormsEditText: the native text field of an Entry.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }
}
