// Stands in for Android.Widget.ImageView (Mono.Android).
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ScaleType Scale { get; private set; }

        public void SetScaleType(ScaleType scaleType)
        {
            Scale = scaleType;
        }

        /// <summary>
        /// Only two of Android's scale types.
        /// </summary>
        public enum ScaleType
        {
            FitCenter,
            Center
        }
    }
}
