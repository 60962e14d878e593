// Stands in for Android.Widget.AdapterView (Mono.Android): a list of rows; with no adapter set there are no items.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            return null;
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}
