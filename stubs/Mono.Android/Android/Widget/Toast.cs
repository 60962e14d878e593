// Stands in for Android.Widget.Toast (Mono.Android): a shown toast is kept (ActivityLauncher.Toasts) and printed.
using Android.App;
using Android.Content;

namespace Android.Widget
{
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            ActivityLauncher.ShowToast(_text);
        }
    }
}
