// Stands in for Android.Graphics.Drawables.Drawable (Mono.Android): a view background.
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}
