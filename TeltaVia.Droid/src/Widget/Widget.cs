/*
 * Draws a home-screen widget entirely from intent extras and relays widget lifecycle events to
 * WidgetService as start or stop actions. An APPWIDGET_UPDATE broadcast that carries a
 * WidgetUpdateStatus extra is turned by HandleUpdateIntent and BuildRemoteViews into one
 * RemoteViews, keyed by the Extra constants, which replaces the view of every instance of this
 * provider. Enable, update and options-change callbacks start the service with an update mode, and
 * disable stops it. Tapping the sync time or the icon rebroadcasts the last extras with
 * WidgetIsUpdating set, so the widget redraws in its loading state and then restarts the service
 * timer and requests a periodic update.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using TeltaVia.Droid;
using TeltaVia.Droid.Widget;
using Java.Lang;

namespace TeltaVia.Droid.Widget
{
    /// <summary>
    /// Registered as the app widget provider: only senders holding BIND_APPWIDGET may deliver to
    /// it, and the provider metadata comes from the appwidgetprovider XML resource.
    /// </summary>
    [BroadcastReceiver(Label = "Автодозор", Permission = "android.permission.BIND_APPWIDGET")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider")]
    public class Widget : AppWidgetProvider
    {
        private static readonly string Tag = typeof(Widget).FullName;

        // Set by OnEnabled so that the OnUpdate which follows on the same instance does not send a
        // second start action; OnUpdate clears it.
        private bool _appWidgetIsEnabling;

        // Keys for the extras this class reads when drawing, plus the two theme values;
        // WidgetConfigActivity stores these same theme values, and GetWidgetThemeLayout falls back
        // to the light layout for anything but WidgetThemeDark.
        public const string WidgetUpdateStatus = "WidgetUpdateStatus";
        public const string WidgetUpdateErrorMessage = "WidgetUpdateErrorMessage";
        public const string WidgetThemeLight = "WidgetThemeLight";
        public const string WidgetThemeDark = "WidgetThemeDark";
        public const string WidgetIsUpdating = "WidgetIsUpdating";
        public const string ExtraTheme = "ExtraTheme";
        public const string ExtraOpacity = "ExtraOpacity";
        public const string ExtraObjectName = "ExtraObjectName";
        public const string ExtraBodyIcon = "ExtraBodyIcon";
        public const string ExtraDoor1Icon = "ExtraDoor1Icon";
        public const string ExtraDoor2Icon = "ExtraDoor2Icon";
        public const string ExtraDoor3Icon = "ExtraDoor3Icon";
        public const string ExtraDoor4Icon = "ExtraDoor4Icon";
        public const string ExtraBugIcon = "ExtraBugIcon";
        public const string ExtraCapIcon = "ExtraCapIcon";
        public const string ExtraLastSyncTime = "ExtraLastSyncTime";
        public const string ExtraIsOnlineVisible = "ExtraIsOnlineVisible";
        public const string ExtraIsOnline = "ExtraIsOnline";
        public const string ExtraGuardIcon1 = "ExtraGuardIcon1";
        public const string ExtraGuardIcon2 = "ExtraGuardIcon2";
        public const string ExtraGuardIcon3 = "ExtraGuardIcon3";
        public const string ExtraGuardIcon4 = "ExtraGuardIcon4";
        public const string ExtraGuardText = "ExtraGuardText";
        public const string ExtraGuardIsCardInside = "ExtraGuardIsCardInside";
        public const string ExtraGuardIsAlert = "ExtraGuardIsAlert";
        public const string ExtraIndicatorBalance = "ExtraIndicatorBalance";
        public const string ExtraIndicatorFuel = "ExtraIndicatorFuel";
        public const string ExtraIndicatorVoltage = "ExtraIndicatorVoltage";
        public const string ExtraIndicatorReservedVoltage = "ExtraIndicatorReservedVoltage";
        public const string ExtraIndicatorCardVoltage = "ExtraIndicatorCardVoltage";
        public const string ExtraIndicatorTemperatureOut = "ExtraIndicatorTemperatureOut";
        public const string ExtraIndicatorTemperatureEngine = "ExtraIndicatorTemperatureEngine";
        public const string ExtraIndicatorTemperatureMain = "ExtraIndicatorTemperatureMain";
        public const string ExtraIndicatorTemperatureIn = "ExtraIndicatorTemperatureIn";
        public const string ExtraIndicatorCardLevel = "ExtraIndicatorCardLevel";
        public const string ExtraIndicatorGsmLevel = "ExtraIndicatorGsmLevel";
        public const string ExtraIndicatorSatelites = "ExtraIndicatorSatelites";
        public const string ExtraIndicatorSpeed = "ExtraIndicatorSpeed";
        public const string ExtraIndicatorMileage = "ExtraIndicatorMileage";
        public const string ExtraIndicatorRpm = "ExtraIndicatorRpm";

        // Counts indicators made visible in the current SetIndicators pass; SetIndicator uses it
        // to cap how many are shown.
        private int _indicatorsCounter;

        // First instance placed: marks the enabling state and starts the service without an update
        // mode extra.
        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);
            _appWidgetIsEnabling = true;
            Log.Info(Tag, "OnEnabled: SendWidgetServiceIntent -> ActionStartWidgetService");
            SendWidgetServiceIntent(context, "net.braredex.plus.ActionStartWidgetService", null);
        }

        // Last instance removed: sends the stop action to the service.
        public override void OnDisabled(Context context)
        {
            SendWidgetServiceIntent(context, "net.braredex.plus.ActionStopWidgetService", null);
            base.OnDisabled(context);
        }

        // Regular update request from the host: restarts the service with the restart-timer mode,
        // except right after OnEnabled on this instance, when the flag is cleared and the start
        // already sent by OnEnabled is relied on.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
            if (_appWidgetIsEnabling)
            {
                _appWidgetIsEnabling = false;
                return;
            }
            Log.Info(Tag, "OnUpdate: SendWidgetServiceIntent -> ActionStartWidgetService");
            SendWidgetServiceIntent(context, "net.braredex.plus.ActionStartWidgetService", WidgetService.WidgetUpdateModeRestartTimer);
        }

        // Any change of options, such as a resize, sends the start action with the force-update
        // mode instead of the restart-timer mode.
        public override void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
            base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);
            SendWidgetServiceIntent(context, "net.braredex.plus.ActionStartWidgetService", WidgetService.WidgetUpdateModeForseUpdate);
        }

        // The base call dispatches the standard widget callbacks such as OnUpdate; afterwards an
        // update broadcast is also checked for drawing data in its extras.
        public override void OnReceive(Context context, Intent intent)
        {
            base.OnReceive(context, intent);
            Log.Info(Tag, "OnReceive: " + intent.Action);

            if (intent.Action.Equals("android.appwidget.action.APPWIDGET_UPDATE"))
            {
                HandleUpdateIntent(context, intent);                        
                // Set by BuildSelfUpdateIntent when the user taps the widget: once the loading
                // state has been drawn, the service timer is restarted and a periodic update is
                // requested.
                if (intent.GetBooleanExtra(WidgetIsUpdating, false))
                {
                    SendWidgetServiceIntent(context, "net.braredex.plus.ActionStartWidgetService", WidgetService.WidgetUpdateModeRestartTimer);
                    SendUpdateIntent(context);                                               
                }
            }
        }

        private void HandleUpdateIntent(Context context, Intent intent)
        {
            // Without this key the intent holds no drawing data, as with a plain host update, and
            // the current view is left as it is.
            if (intent.Extras == null || !intent.Extras.ContainsKey(WidgetUpdateStatus))
                return;

            Log.Info(Tag, "HandleUpdateIntent: Update Widget");

            var appWidgetManager = AppWidgetManager.GetInstance(context);
            var appWidgetName = new ComponentName(context, Class.FromType(typeof(Widget)).Name);
            // Updating by ComponentName replaces the view of every placed instance of this
            // provider with the same RemoteViews.
            appWidgetManager.UpdateAppWidget(appWidgetName, BuildRemoteViews(context, intent));
        }

        // Sends the same periodic-update broadcast as ApplicationWidgetService.UpdateWidget, but
        // without checking for placed instances.
        private void SendUpdateIntent(Context context)
        {
            var broadcastIntent = new Intent(context, typeof(WidgetServiceBroadcastReceiver));
            broadcastIntent.SetAction("net.braredex.plus.ActionWidgetServicePeriodicUpdate");
            context.SendBroadcast(broadcastIntent);
        }

        // Picks the layout by theme, then shows either the content block filled from the extras or
        // the progress block in one of two states; click targets are attached in every case.
        private RemoteViews BuildRemoteViews(Context context, Intent intent)
        {
            var widgetView = new RemoteViews(context.PackageName, GetWidgetThemeLayout(intent));
            // Each Set helper below writes one region of the content block; SetLoader runs last
            // and decides whether the sync time or the loading layout is visible.
            if (intent.GetBooleanExtra(WidgetUpdateStatus, false))
            {
                // Если обновление данных прошло успешно
                widgetView.SetViewVisibility(Resource.Id.widget_progress_block, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.ContentContainer, ViewStates.Visible);
                SetBackground(widgetView, intent);
                SetDeviceName(widgetView, intent);
                SetOnline(widgetView, intent);
                SetSyncTime(widgetView, intent);
                SetCarState(widgetView, intent);
                SetIndicators(widgetView, intent);
                SetGuardState(widgetView, intent);
                SetLoader(widgetView, intent);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.widget_progress_block, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.ContentContainer, ViewStates.Gone);
                // Если произошла ошибка при обновление данных
                if (intent.GetBooleanExtra(WidgetIsUpdating, false))
                {
                    // While an update is in progress after a failure, the progress and message
                    // views show, and the configuration layout, second message and icon are
                    // hidden.
                    widgetView.SetViewVisibility(Resource.Id.widget_progress, ViewStates.Visible);
                    widgetView.SetViewVisibility(Resource.Id.widget_message, ViewStates.Visible);
                    var message = intent.GetStringExtra(WidgetUpdateErrorMessage);
                    widgetView.SetViewVisibility(Resource.Id.confgiurationLayout, ViewStates.Gone);
                    widgetView.SetViewVisibility(Resource.Id.widget_message2, ViewStates.Gone);
                    widgetView.SetTextViewText(Resource.Id.widget_message2, message);
                    widgetView.SetViewVisibility(Resource.Id.widget_icon, ViewStates.Gone);
                }
                else
                {
                    // When no update is running, the progress views are hidden and the
                    // configuration layout shows with the error message text and the icon, whose
                    // tap sends a self-update.
                    widgetView.SetViewVisibility(Resource.Id.widget_progress, ViewStates.Gone);
                    widgetView.SetViewVisibility(Resource.Id.widget_message, ViewStates.Gone);
                    var message = intent.GetStringExtra(WidgetUpdateErrorMessage);
                    widgetView.SetViewVisibility(Resource.Id.confgiurationLayout, ViewStates.Visible);
                    widgetView.SetViewVisibility(Resource.Id.widget_message2, ViewStates.Visible);
                    widgetView.SetTextViewText(Resource.Id.widget_message2, message);
                    widgetView.SetViewVisibility(Resource.Id.widget_icon, ViewStates.Visible);
                }
            }

            // Click targets: the main layout opens MainActivity, while the sync time and the icon
            // both send the self-update broadcast built from this intent's extras.
            widgetView.SetOnClickPendingIntent(Resource.Id.mainLayout, BuildIntentToLaunchMainActivity(context));
            widgetView.SetOnClickPendingIntent(Resource.Id.SyncTimeTextView, BuildSelfUpdateIntent(context, intent));
            widgetView.SetOnClickPendingIntent(Resource.Id.widget_icon, BuildSelfUpdateIntent(context, intent));
            return widgetView;
        }

        private void SetDebugInfo(RemoteViews widgetView)
        {
            widgetView.SetViewVisibility(Resource.Id.widget_timer, ViewStates.Visible);
            widgetView.SetTextViewText(Resource.Id.widget_timer_value, DateTime.Now.ToString("G"));
        }

        // Any theme value other than WidgetThemeDark, including a missing extra, selects the light
        // layout.
        private int GetWidgetThemeLayout(Intent intent)
        {
            var theme = intent.GetStringExtra(ExtraTheme);
            return WidgetThemeDark.Equals(theme)
                ? Resource.Layout.WidgetDark
                : Resource.Layout.WidgetLight;
        }

        private void SetBackground(RemoteViews widgetView, Intent intent)
        {
            var theme = intent.GetStringExtra(ExtraTheme);
            var background = WidgetThemeDark.Equals(theme)
                ? Resource.Drawable.background_widget_dark
                : Resource.Drawable.background_widget_light;
            // Opacity is inverted into alpha, e.g. opacity 55 gives alpha 200; a missing extra
            // gives 0, which means alpha 255 and a fully opaque background.
            var opacity = intent.GetIntExtra(ExtraOpacity, 0);
            widgetView.SetInt(Resource.Id.background, "setAlpha", 0xFF - opacity);
            // At opacity 255 the alpha is 0, so the background drawable is not assigned since it
            // would be invisible anyway.
            if (opacity != 0xFF)
                widgetView.SetImageViewResource(Resource.Id.background, background);
        }

        // Null or blank names are written as empty text, so the name view is always set
        // explicitly.
        private void SetDeviceName(RemoteViews widgetView, Intent intent)
        {
            var deviceName = intent.GetStringExtra(ExtraObjectName);
            widgetView.SetTextViewText(Resource.Id.deviceNameTextView, string.IsNullOrWhiteSpace(deviceName) ? "" : deviceName);
        }

        // With the online indicator enabled exactly one of two images shows: the online image when
        // online, the other image otherwise; when disabled, both are hidden.
        private void SetOnline(RemoteViews widgetView, Intent intent)
        {
            var isOnlineVisible = intent.GetBooleanExtra(ExtraIsOnlineVisible, false);
            if (!isOnlineVisible)
            {
                widgetView.SetViewVisibility(Resource.Id.onlineImageView, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.fakeOnlineImageView, ViewStates.Gone);
            }
            else
            {
                var isOnline = intent.GetBooleanExtra(ExtraIsOnline, false);
                if (isOnline)
                {
                    widgetView.SetViewVisibility(Resource.Id.onlineImageView, ViewStates.Visible);
                    widgetView.SetViewVisibility(Resource.Id.fakeOnlineImageView, ViewStates.Gone);
                }
                else
                {
                    widgetView.SetViewVisibility(Resource.Id.onlineImageView, ViewStates.Gone);
                    widgetView.SetViewVisibility(Resource.Id.fakeOnlineImageView, ViewStates.Visible);
                }
            }
        }

        private void SetSyncTime(RemoteViews widgetView, Intent intent)
        {
            var syncTime = intent.GetStringExtra(ExtraLastSyncTime);
            widgetView.SetTextViewText(Resource.Id.SyncTimeTextView, string.IsNullOrWhiteSpace(syncTime) ? "" : syncTime);
        }

        // Each car part image is looked up by drawable name from its extra; a missing or unknown
        // name resolves to -1 through GetSrcIdByName and is passed to the image view as is.
        private void SetCarState(RemoteViews widgetView, Intent intent)
        {
            // Body
            var body = intent.GetStringExtra(ExtraBodyIcon);
            widgetView.SetImageViewResource(Resource.Id.BodyImageView, GetSrcIdByName(body));
            // Bug
            var bug = intent.GetStringExtra(ExtraBugIcon);
            widgetView.SetImageViewResource(Resource.Id.BugImageView, GetSrcIdByName(bug));
            // Hood
            var hood = intent.GetStringExtra(ExtraCapIcon);
            widgetView.SetImageViewResource(Resource.Id.HoodImageView, GetSrcIdByName(hood));
            // DoorLF
            var doorLF = intent.GetStringExtra(ExtraDoor1Icon);
            widgetView.SetImageViewResource(Resource.Id.DoorLFImageView, GetSrcIdByName(doorLF));
            // DoorRF
            var doorRF = intent.GetStringExtra(ExtraDoor2Icon);
            widgetView.SetImageViewResource(Resource.Id.DoorRFImageView, GetSrcIdByName(doorRF));
            // DoorLR
            var doorLR = intent.GetStringExtra(ExtraDoor3Icon);
            widgetView.SetImageViewResource(Resource.Id.DoorLRImageView, GetSrcIdByName(doorLR));
            // DoorRR
            var doorRR = intent.GetStringExtra(ExtraDoor4Icon);
            widgetView.SetImageViewResource(Resource.Id.DoorRRImageView, GetSrcIdByName(doorRR));
        }

        // Resolves a drawable resource id by reflecting over the fields of the generated
        // Resource.Drawable class, so a name matching a field returns that field's id.
        private int GetSrcIdByName(string name)
        {
            // -1 marks no image; a name with no matching field makes GetField return null, so
            // GetValue throws and the catch also returns -1.
            if (string.IsNullOrEmpty(name))
                return -1;

            try
            {
                return (int)typeof(Resource.Drawable).GetField(name).GetValue(null);
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        // Fills the fifteen indicator blocks in a fixed priority order; with the counter reset
        // here, only the first five non-blank values are shown and all later blocks are hidden.
        private void SetIndicators(RemoteViews widgetView, Intent intent)
        {
            _indicatorsCounter = 0;

            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorBalance), Resource.Id.BalanceBlockLinearLayout, Resource.Id.BalanceTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorFuel), Resource.Id.FuelBlockLinearLayout, Resource.Id.FuelTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorVoltage), Resource.Id.VoltageBlockLinearLayout, Resource.Id.VoltageTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorReservedVoltage), Resource.Id.ReservedVoltageBlockLinearLayout, Resource.Id.ReservedVoltageTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorCardVoltage), Resource.Id.CardBatteryBlockLinearLayout, Resource.Id.CardBatteryTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorTemperatureOut), Resource.Id.TemperatureOutBlockLinearLayout, Resource.Id.TemperatureOutTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorTemperatureEngine), Resource.Id.TemperatureEngineBlockLinearLayout, Resource.Id.TemperatureEngineTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorTemperatureMain), Resource.Id.TemperatureMainBlockLinearLayout, Resource.Id.TemperatureMainTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorTemperatureIn), Resource.Id.TemperatureInsideBlockLinearLayout, Resource.Id.TemperatureInsideTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorCardLevel), Resource.Id.CardGSMBlockLinearLayout, Resource.Id.CardGSMTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorGsmLevel), Resource.Id.GSMBlockLinearLayout, Resource.Id.GSMTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorSatelites), Resource.Id.SatelitesBlockLinearLayout, Resource.Id.SatelitesTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorSpeed), Resource.Id.SpeedBlockLinearLayout, Resource.Id.SpeedTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorMileage), Resource.Id.MileageBlockLinearLayout, Resource.Id.MileageTextView);
            SetIndicator(widgetView, intent.GetStringExtra(ExtraIndicatorRpm), Resource.Id.TachometerBlockLinearLayout, Resource.Id.TachometerTextView);
        }

        // Blank values hide their block and do not count toward the cap; non-blank values show and
        // increment the counter.
        private void SetIndicator(RemoteViews widgetView, string value, int indicatorBlockId, int indicatorValueId)
        {
            // Counter above 4 means five blocks are already visible; e.g. if Balance is blank and
            // the next five are set, Fuel through TemperatureOut show and every later block is
            // hidden.
            if(_indicatorsCounter > 4)
            {
                widgetView.SetViewVisibility(indicatorBlockId, ViewStates.Gone);
                return;
            }

            var hasValue = !string.IsNullOrWhiteSpace(value);
            widgetView.SetViewVisibility(indicatorBlockId, hasValue ? ViewStates.Visible : ViewStates.Gone);
            if (!hasValue)
                return;

            _indicatorsCounter++;
            widgetView.SetTextViewText(indicatorValueId, value);
        }

        // While WidgetIsUpdating is set, the sync time is replaced by the loading layout;
        // otherwise the sync time shows, so its tap target exists only when no update is in
        // progress.
        private void SetLoader(RemoteViews widgetView, Intent intent)
        {
            if (intent.GetBooleanExtra(WidgetIsUpdating, false))
            {
                widgetView.SetViewVisibility(Resource.Id.SyncTimeTextView, ViewStates.Gone);
                widgetView.SetViewVisibility(Resource.Id.loadingLayout, ViewStates.Visible);
            }
            else
            {
                widgetView.SetViewVisibility(Resource.Id.SyncTimeTextView, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.loadingLayout, ViewStates.Gone);
            }
        }

        // Each of the four guard icons is shown only when its extra is non-empty, and is then set
        // through GetSrcIdByName; the status text then goes to one of two views depending on the
        // alert and card-inside flags.
        private void SetGuardState(RemoteViews widgetView, Intent intent)
        {
            var icon1 = intent.GetStringExtra(ExtraGuardIcon1);
            widgetView.SetViewVisibility(Resource.Id.guardIcon1, string.IsNullOrEmpty(icon1) ? ViewStates.Gone : ViewStates.Visible);
            if (!string.IsNullOrEmpty(icon1))
                widgetView.SetImageViewResource(Resource.Id.guardIcon1, GetSrcIdByName(icon1));

            var icon2 = intent.GetStringExtra(ExtraGuardIcon2);
            widgetView.SetViewVisibility(Resource.Id.guardIcon2, string.IsNullOrEmpty(icon2) ? ViewStates.Gone : ViewStates.Visible);
            if (!string.IsNullOrEmpty(icon2))
                widgetView.SetImageViewResource(Resource.Id.guardIcon2, GetSrcIdByName(icon2));

            var icon3 = intent.GetStringExtra(ExtraGuardIcon3);
            widgetView.SetViewVisibility(Resource.Id.guardIcon3, string.IsNullOrEmpty(icon3) ? ViewStates.Gone : ViewStates.Visible);
            if (!string.IsNullOrEmpty(icon3))
                widgetView.SetImageViewResource(Resource.Id.guardIcon3, GetSrcIdByName(icon3));

            var icon4 = intent.GetStringExtra(ExtraGuardIcon4);
            widgetView.SetViewVisibility(Resource.Id.guardIcon4, string.IsNullOrEmpty(icon4) ? ViewStates.Gone : ViewStates.Visible);
            if (!string.IsNullOrEmpty(icon4))
                widgetView.SetImageViewResource(Resource.Id.guardIcon4, GetSrcIdByName(icon4));
            var isGuardAlert = intent.GetBooleanExtra(ExtraGuardIsAlert, false);
            var isGuardCardInside = intent.GetBooleanExtra(ExtraGuardIsCardInside, false);
            var statusText = intent.GetStringExtra(ExtraGuardText);
            // Alert: only the alarm view shows, holding the status text plus a fixed card-inside
            // suffix when that flag is set.
            if (isGuardAlert)
            {
                widgetView.SetViewVisibility(Resource.Id.guardAlarmStatus, ViewStates.Visible);
                widgetView.SetViewVisibility(Resource.Id.guardStatus, ViewStates.Gone);
                if (isGuardCardInside)
                    statusText += ", Метка в машине";
                widgetView.SetTextViewText(Resource.Id.guardAlarmStatus, statusText);
            }
            else
            {
                // No alert: the card-inside note, when set, goes to the alarm view and the normal
                // status gets a trailing comma and space, e.g. status X becomes "X, "; a null
                // status becomes just the separator.
                if (isGuardCardInside)
                {
                    widgetView.SetViewVisibility(Resource.Id.guardAlarmStatus, ViewStates.Visible);
                    widgetView.SetTextViewText(Resource.Id.guardAlarmStatus, "Метка в машине");
                    statusText += ", ";
                }
                else
                {
                    widgetView.SetViewVisibility(Resource.Id.guardAlarmStatus, ViewStates.Gone);
                }
                widgetView.SetViewVisibility(Resource.Id.guardStatus, ViewStates.Visible);
                widgetView.SetTextViewText(Resource.Id.guardStatus, statusText);
            }
        }

        // Starts WidgetService with the given action and, when non-empty, the update mode extra.
        // On API 26 and later, a service started while the app may be in the background has to be
        // started as a foreground service; older versions use StartService.
        private void SendWidgetServiceIntent(Context context, string action, string widgetUpdateMode)
        {
            var intent = new Intent(context, typeof(WidgetService));
            intent.SetAction(action);
            if (!string.IsNullOrEmpty(widgetUpdateMode))
                intent.PutExtra(WidgetService.WidgetUpdateMode, widgetUpdateMode);

            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                context.StartForegroundService(intent);
            else
                context.StartService(intent);
        }

        // SingleTop reuses MainActivity when it is already at the top of its task instead of
        // stacking a new one.
        private PendingIntent BuildIntentToLaunchMainActivity(Context context)
        {
            var intent = new Intent(context, typeof(MainActivity));
            intent.SetAction("net.braredex.plus.ActionLaunchMainActivity");
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.PreviousIsTop);
            // Request code 0 with UpdateCurrent: a matching PendingIntent already held by the
            // system gets its extras replaced rather than a new one being created.
            return PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent);
        }

        // Rebuilds an update broadcast to this provider carrying every extra of the intent being
        // drawn plus WidgetIsUpdating, so a tap redraws the same data in its loading state before
        // OnReceive asks for fresh data.
        private PendingIntent BuildSelfUpdateIntent(Context context, Intent incomeIntent)
        {
            var intent = new Intent(context, typeof(Widget));
            intent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            intent.PutExtras(incomeIntent);
            intent.PutExtra(WidgetIsUpdating, true);
            // Because of UpdateCurrent and request code 0, each redraw replaces the extras of the
            // pending broadcast, so a tap replays the latest drawn data.
            return PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent);
        }
    }
}
