/*
 * Relays the periodic-update alarm and screen-on and screen-off broadcasts back into WidgetService
 * by starting it with an intent carrying the same action. StartForegroundService is used from API
 * 26 and StartService before that, and WidgetService.OnStartCommand then handles the action. The
 * start and stop action names are defined here for WidgetService to compare against, but this
 * receiver does not handle them.
 */
using Android.App;
using Android.Content;

namespace TeltaVia.Droid.Widget
{
    [BroadcastReceiver(
        Exported = false,
        Enabled = true)]
    [IntentFilter(new string[] { ActionWidgetServicePeriodicUpdate, Intent.ActionScreenOn, Intent.ActionScreenOff })]
    public class WidgetServiceBroadcastReceiver : BroadcastReceiver
    {
        private readonly static string Tag = typeof(WidgetServiceBroadcastReceiver).FullName;

        public const string ActionStartWidgetService = "net.braredex.plus.ActionStartWidgetService";
        public const string ActionStopWidgetService = "net.braredex.plus.ActionStopWidgetService";
        public const string ActionWidgetServicePeriodicUpdate = "net.braredex.plus.ActionWidgetServicePeriodicUpdate";

        public override void OnReceive(Context context, Intent intent)
        {
            Android.Util.Log.Info(Tag, "OnReceive: " + intent?.Action);

            // Only the three listed actions are forwarded; any other action is ignored.
            if (intent.Action.Equals(ActionWidgetServicePeriodicUpdate))
            {
                SendIntentBack(context, intent);
                return;
            }
            else if (intent.Action.Equals(Intent.ActionScreenOn))
            {
                SendIntentBack(context, intent);
                return;
            }
            else if (intent.Action.Equals(Intent.ActionScreenOff))
            {
                SendIntentBack(context, intent);
                return;
            }
        }

        // Only the action is copied; extras of the incoming intent are not passed on.
        private void SendIntentBack(Context context, Intent intent)
        {
            var intentRestart = new Intent(context, typeof(WidgetService));
            intentRestart.SetAction(intent.Action);
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                context.StartForegroundService(intentRestart);
            }
            else
            {
                context.StartService(intentRestart);
            }
        }
    }
}
