// Stands in for Android.Widget.TextView (Mono.Android).
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Starts null here, while Android's text starts empty.
        /// </summary>
        public string Text { get; set; }

        public bool SingleLine { get; private set; }

        public Typeface Typeface { get; private set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
        }
    }
}
