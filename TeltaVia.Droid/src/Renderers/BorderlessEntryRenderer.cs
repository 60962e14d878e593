/*
 * Renders every Xamarin.Forms Entry on Android without the native underline background, margins or
 * padding, and keeps a custom font and the cursor position when password mode toggles. Setup
 * happens once on first attach; later IsPassword changes swap the text transformation in place.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using TeltaVia.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(BorderlessEntryRenderer))]
namespace TeltaVia.Droid.Renderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Runs only on first attach, so the styling is applied once per renderer.
            if (e.OldElement == null)
            {
                Control.Background = null;
                // Margins are zeroed on a copy of the control's layout params, and that same
                // object is then assigned to both the renderer and the native control.
                var viewGroupMargin = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                viewGroupMargin.SetMargins(0, 0, 0, 0);

                LayoutParameters = viewGroupMargin;
                Control.LayoutParameters = viewGroupMargin;

                Control.SetPadding(0, 0, 0, 0);
                SetPadding(0, 0, 0, 0);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if(e.PropertyName == "IsPassword")
            {
                // The cursor position is saved so it can be restored after the transformation
                // changes, e.g. a cursor at 4 stays at 4.
                var shouldCursorFocus = Control.SelectionStart;
                Control.SetTypeface(Typeface.CreateFromAsset(Context.Assets, "fonts/Exo2-Regular.ttf"), TypefaceStyle.Normal);
                var element = sender as Xamarin.Forms.Entry;
                if(element != null)
                {
                    if(element.IsPassword == false)
                    {
                        Control.TransformationMethod = new SingleLineTransformationMethod();
                    }
                    else
                    {
                        Control.TransformationMethod = new PasswordTransformationMethod();
                    }
                }
                Control.SetSelection(shouldCursorFocus);
            }

        }
    }
}
