// Stands in for Android.Views.ViewGroup (Mono.Android): a view holding child views.
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        /// <summary>
        /// Does not check whether the child already has a parent, while Android throws
        /// IllegalStateException then.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
            OnViewAdded(child);
        }

        public virtual void OnViewAdded(View child)
        {
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        internal void MoveToFront(View child)
        {
            if (_children.Remove(child))
                _children.Add(child);
        }

        internal override View FindView(int id)
        {
            var found = base.FindView(id);
            for (var i = 0; found == null && i < _children.Count; i++)
                found = _children[i].FindView(id);
            return found;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height)
            {
            }

            public int LeftMargin { get; private set; }

            public int TopMargin { get; private set; }

            public int RightMargin { get; private set; }

            public int BottomMargin { get; private set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
