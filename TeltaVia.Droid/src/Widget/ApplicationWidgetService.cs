/*
 * Asks the app widget to refresh only when at least one instance of the Widget provider is placed.
 * HasWidgetInstance queries AppWidgetManager, and UpdateWidget then broadcasts the periodic-update
 * action to WidgetServiceBroadcastReceiver.
 */
using Android.Appwidget;
using Android.Content;
using Java.Lang;
using TeltaVia.Services.Widget;

namespace TeltaVia.Droid.Widget
{
    public class ApplicationWidgetService : IApplicationWidgetService
    {

        private readonly Context _context;

        public ApplicationWidgetService(Context context)
        {
            _context = context;
        }

        public void UpdateWidget()
        {
            // Any failure is swallowed, so callers get no signal whether the broadcast was sent.
            try
            {
                if (!HasWidgetInstance())
                    return;

                var broadcastIntent = new Intent(_context, typeof(WidgetServiceBroadcastReceiver));
                broadcastIntent.SetAction("net.braredex.plus.ActionWidgetServicePeriodicUpdate");
                _context.SendBroadcast(broadcastIntent);
            }
            catch (System.Exception)
            {
            }
        }

        public bool HasWidgetInstance()
        {
            try
            {
                var appWidgetManager = AppWidgetManager.GetInstance(_context);
                var appWidgetName = new ComponentName(_context, Class.FromType(typeof(Widget)).Name);
                var widgetIds = appWidgetManager.GetAppWidgetIds(appWidgetName);
                return widgetIds.Length > 0;
            }
            catch (System.Exception)
            {
                // A lookup failure is reported as no widget, which makes UpdateWidget send
                // nothing.
                return false;
            }
        }
    }
}
