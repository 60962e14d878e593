/*
 * Lets SwitchCell labels on Android wrap onto several lines: the stock cell is built first, then
 * the text view at a fixed spot in its nested layouts has single-line mode turned off.
 */
using Android.Views;
using Android.Widget;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SwitchCell), typeof(TeltaVia.Droid.Renderers.Settings.SettingsSwitchCellRenderer))]

namespace TeltaVia.Droid.Renderers.Settings
{
    public class SettingsSwitchCellRenderer : SwitchCellRenderer
    {
        protected override View GetCellCore(Cell item,
            View convertView,
            ViewGroup parent,
            global::Android.Content.Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);

            // If the second child or its first child is not the expected type, the chain yields
            // null and the cell is returned as built.
            var textView = (((cell as LinearLayout)?.GetChildAt(1) as LinearLayout)?.GetChildAt(0)) as TextView;
            if (textView == null)
                return cell;

            textView.SetSingleLine(false);
            return cell;
        }
    }
}
