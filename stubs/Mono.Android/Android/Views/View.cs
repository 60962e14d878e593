// Stands in for Android.Views.View (Mono.Android): keeps what the code sets on it; draws nothing.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        /// <summary>
        /// Starts at 0 here, while on Android a view without an id has NoId, which is -1.
        /// </summary>
        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public Color? BackgroundColor { get; private set; }

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public float Elevation { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Keeps the colour apart and leaves Background as it was, while Android sets Background to
        /// a ColorDrawable.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public void BringToFront()
        {
            Parent?.MoveToFront(this);
        }

        /// <summary>The specs carry the size in their low 30 bits.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = widthMeasureSpec & 0x3fffffff;
            MeasuredHeight = heightMeasureSpec & 0x3fffffff;
        }

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>A long press: the long-click listeners run; true when one handled it.</summary>
        public bool PerformLongClick()
        {
            var handler = LongClick;
            if (handler == null)
                return false;
            var e = new LongClickEventArgs(true);
            handler(this, e);
            return e.Handled;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindView(id) as T;
        }

        internal virtual View FindView(int id)
        {
            return Id == id ? this : null;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }
}
