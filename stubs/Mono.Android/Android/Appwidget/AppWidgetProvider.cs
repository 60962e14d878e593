// Stands in for Android.Appwidget.AppWidgetProvider (Mono.Android): turns the system's widget broadcasts into the
// OnEnabled / OnUpdate / OnAppWidgetOptionsChanged / OnDeleted / OnDisabled calls.
using Android.Content;
using Android.OS;

namespace Android.Appwidget
{
    /// <summary>
    /// Dispatches a widget broadcast by its action to the matching virtual method, reading the ids
    /// and options from the extras. An update without a non-empty id array calls nothing, and
    /// neither does a delete or options change that lacks the id.
    /// </summary>
    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var extras = intent.Extras;
            var manager = AppWidgetManager.GetInstance(context);
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    if (extras?.Get(AppWidgetManager.ExtraAppwidgetIds) is int[] ids && ids.Length > 0)
                        OnUpdate(context, manager, ids);
                    break;
                case AppWidgetManager.ActionAppwidgetOptionsChanged:
                    if (extras != null && extras.ContainsKey(AppWidgetManager.ExtraAppwidgetId)
                        && extras.Get(AppWidgetManager.ExtraAppwidgetOptions) is Bundle options)
                        OnAppWidgetOptionsChanged(context, manager, extras.GetInt(AppWidgetManager.ExtraAppwidgetId, 0), options);
                    break;
                case AppWidgetManager.ActionAppwidgetDeleted:
                    if (extras != null && extras.ContainsKey(AppWidgetManager.ExtraAppwidgetId))
                        OnDeleted(context, new[] { extras.GetInt(AppWidgetManager.ExtraAppwidgetId, 0) });
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled:
                    OnEnabled(context);
                    break;
                case AppWidgetManager.ActionAppwidgetDisabled:
                    OnDisabled(context);
                    break;
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }

        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
        }

        public virtual void OnDeleted(Context context, int[] appWidgetIds)
        {
        }

        public virtual void OnEnabled(Context context)
        {
        }

        public virtual void OnDisabled(Context context)
        {
        }
    }
}
