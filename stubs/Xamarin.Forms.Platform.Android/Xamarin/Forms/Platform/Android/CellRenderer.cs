// Stands in for Xamarin.Forms.Platform.Android.CellRenderer: builds a cell's row the way the base cell view lays it
// out (icon, then a column of text and detail).
using Android.Content;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class CellRenderer
    {
        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var texts = new LinearLayout(context);
            texts.AddView(new TextView(context));
            texts.AddView(new TextView(context));

            var row = new LinearLayout(context);
            row.AddView(new ImageView(context));
            row.AddView(texts);
            return row;
        }
    }
}
