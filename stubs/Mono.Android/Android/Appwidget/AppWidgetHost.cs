// Stands in for Android.Appwidget.AppWidgetHost (Mono.Android): the home screen's handle on its widgets.
using Android.App;
using Android.Content;

namespace Android.Appwidget
{
    public class AppWidgetHost : Java.Lang.Object
    {
        public AppWidgetHost(Context context, int hostId)
        {
        }

        public void DeleteAppWidgetId(int appWidgetId)
        {
            ActivityLauncher.RemoveWidget(appWidgetId);
        }
    }
}
