// Stands in for Android.Appwidget.AppWidgetManager (Mono.Android): the widgets placed on the home screen (by
// ActivityLauncher.AddWidget) and the views last sent to each of them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Widget;

namespace Android.Appwidget
{
    /// <summary>
    /// Keeps each placed widget's id with its provider type and the views last sent to it, with
    /// both maps under one lock. Ids count up from 1 and are never reused after removal.
    /// GetAppWidgetIds matches a provider only by class name and ignores the package name, whereas
    /// Android compares the whole component.
    /// </summary>
    public class AppWidgetManager : Java.Lang.Object
    {
        internal const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        internal const string ActionAppwidgetOptionsChanged = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";
        internal const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
        internal const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        internal const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        internal const string ExtraAppwidgetId = "appWidgetId";
        internal const string ExtraAppwidgetIds = "appWidgetIds";
        internal const string ExtraAppwidgetOptions = "appWidgetOptions";

        private static readonly AppWidgetManager Instance = new AppWidgetManager();

        private readonly Dictionary<int, Type> _providers = new Dictionary<int, Type>();
        private readonly Dictionary<int, RemoteViews> _views = new Dictionary<int, RemoteViews>();
        private int _lastId;

        public static AppWidgetManager GetInstance(Context context)
        {
            return Instance;
        }

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (_providers)
                return _providers.Where(p => Java.Lang.Class.FromType(p.Value).Name == provider.ClassName).Select(p => p.Key).ToArray();
        }

        /// <summary>Sets the views of every widget of the provider.</summary>
        public void UpdateAppWidget(ComponentName provider, RemoteViews views)
        {
            lock (_providers)
            {
                foreach (var id in GetAppWidgetIds(provider))
                    _views[id] = views;
            }
        }

        internal RemoteViews GetViews(int appWidgetId)
        {
            lock (_providers)
                return _views.TryGetValue(appWidgetId, out var views) ? views : null;
        }

        internal Type GetProvider(int appWidgetId)
        {
            lock (_providers)
                return _providers.TryGetValue(appWidgetId, out var provider) ? provider : null;
        }

        internal int[] GetIds(Type provider)
        {
            lock (_providers)
                return _providers.Where(p => p.Value == provider).Select(p => p.Key).ToArray();
        }

        internal int Add(Type provider)
        {
            lock (_providers)
            {
                _providers[++_lastId] = provider;
                return _lastId;
            }
        }

        internal bool Remove(int appWidgetId)
        {
            lock (_providers)
            {
                _views.Remove(appWidgetId);
                return _providers.Remove(appWidgetId);
            }
        }
    }
}
