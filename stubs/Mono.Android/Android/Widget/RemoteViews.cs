// Stands in for Android.Widget.RemoteViews (Mono.Android): the home-screen widget's views, kept per view id so a
// run can read what the widget shows (the Get* members are the stand-in's).
using System.Collections.Generic;
using Android.App;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Records each setter call under its view id and a setter key, with a later call replacing the
    /// earlier one, and never applies anything to a view; Android's RemoteViews instead keeps the
    /// calls as actions that the host replays on the inflated layout.
    /// </summary>
    public class RemoteViews : Java.Lang.Object
    {
        private readonly Dictionary<(int ViewId, string Setter), object> _values = new Dictionary<(int, string), object>();

        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }

        public int LayoutId { get; }

        public void SetViewVisibility(int viewId, ViewStates visibility)
        {
            _values[(viewId, "visibility")] = visibility;
        }

        public void SetTextViewText(int viewId, string text)
        {
            _values[(viewId, "text")] = text;
        }

        public void SetImageViewResource(int viewId, int srcId)
        {
            _values[(viewId, "image")] = srcId;
        }

        public void SetInt(int viewId, string methodName, int value)
        {
            _values[(viewId, methodName)] = value;
        }

        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent)
        {
            _values[(viewId, "click")] = pendingIntent;
        }

        /// <summary>Null when the code left the view's visibility as the layout has it.</summary>
        public ViewStates? GetVisibility(int viewId)
        {
            return Get(viewId, "visibility") as ViewStates?;
        }

        public string GetText(int viewId)
        {
            return Get(viewId, "text") as string;
        }

        public int? GetImageResource(int viewId)
        {
            return Get(viewId, "image") as int?;
        }

        public int? GetInt(int viewId, string methodName)
        {
            return Get(viewId, methodName) as int?;
        }

        public PendingIntent GetOnClickPendingIntent(int viewId)
        {
            return Get(viewId, "click") as PendingIntent;
        }

        private object Get(int viewId, string setter)
        {
            return _values.TryGetValue((viewId, setter), out var value) ? value : null;
        }
    }
}
