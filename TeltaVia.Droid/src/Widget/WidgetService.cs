/*
 * Runs as a foreground Android service that keeps the home-screen widget refreshed. An inexact
 * repeating alarm fires about once a minute and broadcasts to WidgetServiceBroadcastReceiver,
 * which starts this service again with the same action; OnStartCommand then dispatches to a
 * refresh or to timer control. Screen-on restarts the timer with an immediate fire, and screen-off
 * cancels it. Each refresh loads the active device's state through DeviceStateService and
 * broadcasts APPWIDGET_UPDATE to the Widget provider. That intent carries either all display
 * values as extras, or an error message while no success has been recorded since the last start or
 * stop.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaVia.Api.Exceptions;
using TeltaVia.Droid.Widget.Services;
using TeltaVia.Droid.Widget.Services.State;
using GuardState = TeltaVia.Models.DeviceStates.GuardState;

namespace TeltaVia.Droid.Widget
{
    [Service(
        Exported = false,
        Enabled = true)]
    public class WidgetService : Service
    {
        private readonly static string Tag = typeof(WidgetService).FullName;
        /// <summary>
        /// Name of the extra read by StartWidgetService once the service is already running. Its
        /// value, WidgetUpdateModeForseUpdate or WidgetUpdateModeRestartTimer, selects a forced
        /// refresh or a timer restart.
        /// </summary>
        public readonly static string WidgetUpdateMode = "WidgetUpdateMode";
        public readonly static string WidgetUpdateModeForseUpdate = "WidgetUpdateModeForseUpdate";
        public readonly static string WidgetUpdateModeRestartTimer = "WidgetUpdateModeRestartTimer";

        /// <summary>
        /// The same id is used to post the foreground notification and to cancel it in OnDestroy.
        /// </summary>
        private const int WidgetServicePersistentNotificationId = 1;
        private const string WidgetNotificationChannelId = "net.braredex.plus.WidgetNotificationChannel";

        #region services
        private AppDataService _appDataService;
        private DeviceStateService _deviceStateService;

        /// <summary>
        /// Set by the first start and cleared by stop and destroy. While it is true, start requests
        /// act only on the WidgetUpdateMode extra and do not register the foreground notification
        /// again.
        /// </summary>
        private bool IsServiceRunning { get; set; }

        /// <summary>
        /// AppDataService and DeviceStateService are created on first use, and DeviceStateService
        /// is built around this same AppDataService instance.
        /// </summary>
        private AppDataService AppDataService
        {
            get
            {
                if (_appDataService != null)
                    return _appDataService;
                _appDataService = new AppDataService();
                return _appDataService;
            }
        }

        private DeviceStateService DeviceStateService
        {
            get
            {
                if (_deviceStateService != null)
                    return _deviceStateService;
                _deviceStateService = new DeviceStateService(AppDataService);
                return _deviceStateService;
            }
        }
        #endregion

        #region timer
        private AlarmManager _alarmManager;
        /// <summary>
        /// Null if the system returns no alarm service, in which case StartTimer and StopTimer
        /// throw NullReferenceException.
        /// </summary>
        AlarmManager AlarmManager
        {
            get
            {
                if (_alarmManager != null)
                    return _alarmManager;
                _alarmManager = GetSystemService(Context.AlarmService) as AlarmManager;
                return _alarmManager;
            }
        }

        private WidgetServiceBroadcastReceiver _widgetServiceBroadcastReceiver;
        private WidgetServiceBroadcastReceiver WidgetServiceBroadcastReceiver
        {
            get
            {
                if (_widgetServiceBroadcastReceiver != null)
                    return _widgetServiceBroadcastReceiver;
                _widgetServiceBroadcastReceiver = new WidgetServiceBroadcastReceiver();
                return _widgetServiceBroadcastReceiver;
            }
        }

        /// <summary>
        /// Created once in OnCreate and used by both StartTimer and StopTimer. Cancel removes only
        /// an alarm set with an equivalent PendingIntent, so the same object must serve both.
        /// </summary>
        PendingIntent PeriodicUpdatePendingIntent { get; set; }

        /// <summary>
        /// Schedules an inexact repeating alarm on the elapsed-realtime clock, which does not wake
        /// the device. It first fires now or after 60,000 ms, then about every 60,000 ms. Because
        /// the alarm is inexact, the system may shift or batch deliveries.
        /// </summary>
        private void StartTimer(bool now)
        {
            Android.Util.Log.Info(Tag, "StartTimer");
            int oneMinute = 1000 * 60;
            AlarmManager.SetInexactRepeating(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + (now ? 0 : oneMinute), oneMinute, PeriodicUpdatePendingIntent);
        }

        private void StopTimer()
        {
            Android.Util.Log.Info(Tag, "StopTimer");
            AlarmManager.Cancel(PeriodicUpdatePendingIntent);
        }
        #endregion
        #region service life-cycle
        /// <summary>
        /// Sets lenient JSON defaults for the process and prepares the periodic PendingIntent
        /// before anything can start the timer. It then starts this service in the way the SDK
        /// level requires, runs StartWidgetService, and registers the receiver for screen-on and
        /// screen-off. Those two broadcasts reach only receivers registered at runtime, which is
        /// why registration happens here.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            Android.Util.Log.Info(Tag, "OnCreate: The service is initializing.");

            // Every serializer that uses the default settings will ignore null values and JSON
            // members with no matching property.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

            var periodicUpdateIntent = new Intent(this, typeof(WidgetServiceBroadcastReceiver));
            periodicUpdateIntent.SetAction(WidgetServiceBroadcastReceiver.ActionWidgetServicePeriodicUpdate);
            // Request code 0 with UpdateCurrent makes later identical requests reuse this
            // PendingIntent and refresh its extras.
            PeriodicUpdatePendingIntent = PendingIntent.GetBroadcast(this, 0, periodicUpdateIntent, PendingIntentFlags.UpdateCurrent);

            var intentFilter = new IntentFilter();
            intentFilter.AddAction(Intent.ActionScreenOn);
            intentFilter.AddAction(Intent.ActionScreenOff);

            var intentRestart = new Intent(this, typeof(WidgetService));
            // The intent's own action is still null at this point, so this start arrives in
            // OnStartCommand with an empty action and takes the StickyCompatibility branch.
            intentRestart.SetAction(intentRestart.Action);

            // From API 26 a service started with StartForegroundService must call StartForeground
            // soon. StartWidgetService below does so through RegisterForegroundService.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                StartForegroundService(intentRestart);
            else
                StartService(intentRestart);

            StartWidgetService();

            RegisterReceiver(WidgetServiceBroadcastReceiver, intentFilter);

            Android.Util.Log.Info(Tag, "OnCreate: The service is initialized.");
        }

        /// <summary>
        /// Binding is not supported; the service is driven only by start intents.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Sticky results ask the system to recreate the service after it is killed, and intents
        /// with no action return StickyCompatibility. Start and stop return early. Periodic,
        /// screen-on and screen-off actions fall through to the final Sticky, and unknown actions
        /// are ignored.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Android.Util.Log.Info(Tag, "OnStartCommand: " + intent?.Action);

            if (intent == null || string.IsNullOrEmpty(intent.Action))
                return StartCommandResult.StickyCompatibility;

            if (intent.Action.Equals(WidgetServiceBroadcastReceiver.ActionStartWidgetService))
            {
                StartWidgetService(intent);
                return StartCommandResult.Sticky;
            }
            else if (intent.Action.Equals(WidgetServiceBroadcastReceiver.ActionStopWidgetService))
            {
                StopWidgetService();
                return StartCommandResult.Sticky;
            }
            else if (intent.Action.Equals(WidgetServiceBroadcastReceiver.ActionWidgetServicePeriodicUpdate))
            {
                ExecuteActionWidgetServicePeriodicUpdate();
            }
            else if (intent.Action.Equals(Intent.ActionScreenOn))
            {
                ExecuteActionScreenOn();
            }
            else if (intent.Action.Equals(Intent.ActionScreenOff))
            {
                ExecuteActionScreenOff();
            }
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// The first call registers the foreground notification, marks the service running, clears
        /// the success flag and starts the timer with an immediate fire. Later calls look only at
        /// the WidgetUpdateMode extra: a forced update refreshes at once and then restarts the
        /// timer, while a timer restart only restarts it. A missing intent or extra does nothing,
        /// and exceptions from the timer calls are swallowed.
        /// </summary>
        private void StartWidgetService(Intent intent = null)
        {
            if (IsServiceRunning)
            {
                Android.Util.Log.Info(Tag, "OnStartCommand: The service is already running.");

                if (intent == null)
                    return;

                var mode = intent.GetStringExtra(WidgetUpdateMode);
                if (string.IsNullOrEmpty(mode))
                    return;

                if (mode == WidgetUpdateModeForseUpdate)
                {
                    // The refresh is not awaited, so the timer restart runs while the fetch is
                    // still in progress.
                    ExecuteActionWidgetServicePeriodicUpdate();
                    try
                    {
                        StopTimer();
                        StartTimer(true);
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (mode == WidgetUpdateModeRestartTimer)
                {
                    try
                    {
                        StopTimer();
                        StartTimer(true);
                    }
                    catch (Exception)
                    {
                    }
                }
                return;
            }

            Android.Util.Log.Info(Tag, "OnStartCommand: The service is starting.");

            RegisterForegroundService();

            IsServiceRunning = true;
            // Cleared so that errors raised before the first success in this run are shown on the
            // widget.
            AppDataService.IsWidgetSuccessfullUpdated = false;
            StartTimer(true);

            Android.Util.Log.Info(Tag, "OnStartCommand: The service is started.");
        }

        /// <summary>
        /// Clears the success flag and cancels the alarm. It then leaves the foreground state while
        /// keeping the notification, and asks the system to stop the service, which leads to
        /// OnDestroy.
        /// </summary>
        private void StopWidgetService()
        {
            Android.Util.Log.Info(Tag, "OnStartCommand: The service is stopping.");
            AppDataService.IsWidgetSuccessfullUpdated = false;
            StopTimer();
            StopForeground(false);
            StopSelf();
            IsServiceRunning = false;
        }

        /// <summary>
        /// Unregisters the screen receiver added in OnCreate, removes the notification and its
        /// channel, and marks the service stopped. Last, it broadcasts an options update to the
        /// Widget provider.
        /// </summary>
        public override void OnDestroy()
        {
            Android.Util.Log.Info(Tag, "OnDestroy: The service is shutting down.");

            UnregisterReceiver(WidgetServiceBroadcastReceiver);

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager?.Cancel(WidgetServicePersistentNotificationId);

            DeleteNotificationChannel();

            IsServiceRunning = false;

            WakeUpWidgetService();

            base.OnDestroy();
        }

        /// <summary>
        /// Sends APPWIDGET_UPDATE_OPTIONS explicitly to the Widget provider. Any exception is
        /// swallowed so that OnDestroy still reaches base.OnDestroy.
        /// </summary>
        private void WakeUpWidgetService()
        {
            try
            {
                Intent updateIntent = new Intent(this, typeof(Widget));
                updateIntent.SetAction("android.appwidget.action.APPWIDGET_UPDATE_OPTIONS");
                SendBroadcast(updateIntent);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region notifications
        private void RegisterForegroundService()
        {
            SendForegroundServiceNotification(this);
        }

        /// <summary>
        /// The channel is created first because from API 26 a notification posted to a missing
        /// channel is not shown. The notification is ongoing and opens the main activity when
        /// tapped. StartForeground ties it to this service.
        /// </summary>
        private void SendForegroundServiceNotification(Service context)
        {
            CreateNotificationChannel();

            var notificationBuilder = new NotificationCompat.Builder(context, WidgetNotificationChannelId)
                .SetContentTitle("Виджет Автодозор")
                .SetContentText("Сервис для работы виджета Автодозор")
                .SetContentIntent(BuildIntentToLaunchMainActivity())
                .SetOngoing(true);

            notificationBuilder.SetSmallIcon(Resource.Drawable.logo_widget);

            var notification = notificationBuilder.Build();

            context.StartForeground(WidgetServicePersistentNotificationId, notification);
        }

        /// <summary>
        /// Channels exist only from API 26. Creating one again with the same id does not add a
        /// second channel.
        /// </summary>
        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var name = "Настройки уведомлений виджета Автодозор";
            var description = "Настройки уведомлений виджета Автодозор";
            var notificationImportance = NotificationImportance.Default;
            var channel = new NotificationChannel(WidgetNotificationChannelId, name, notificationImportance)
            {
                Description = description
            };

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager?.CreateNotificationChannel(channel);
        }

        private void DeleteNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager?.DeleteNotificationChannel(WidgetNotificationChannelId);
        }

        /// <summary>
        /// SingleTop reuses a main activity already at the top of the stack instead of stacking a
        /// new one. Request code 0 with UpdateCurrent reuses a single PendingIntent.
        /// </summary>
        private PendingIntent BuildIntentToLaunchMainActivity()
        {
            var mainActivityIntent = new Intent(this, typeof(MainActivity));
            mainActivityIntent.SetAction("net.braredex.plus.ActionLaunchMainActivity");
            mainActivityIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.PreviousIsTop);
            var pendingMainActivityIntent = PendingIntent.GetActivity(this, 0, mainActivityIntent, PendingIntentFlags.UpdateCurrent);
            return pendingMainActivityIntent;
        }
        #endregion
        #region actions

        /// <summary>
        /// Declared async void, so callers cannot await it and it continues after OnStartCommand
        /// returns. It fetches the stored active device's state and broadcasts either that state or
        /// an error. Every exception is caught here, and ApiException and all others are routed to
        /// their matching overloads.
        /// </summary>
        public async void ExecuteActionWidgetServicePeriodicUpdate()
        {
            Android.Util.Log.Info(Tag, $"ExecuteActionWidgetServicePeriodicUpdate: Update");

            var cancellationToken = System.Threading.CancellationToken.None;
            try
            {
                DeviceState deviceState = await DeviceStateService.GetDeviceStateAsync(AppDataService.DeviceId, cancellationToken);
                GenerateWidgetSuccessUpdate(deviceState);
            }
            catch (ApiException ex)
            {
                GenerateWidgetErrorUpdate(ex);
            }
            catch (Exception ex)
            {
                GenerateWidgetErrorUpdate(ex);
            }
        }

        /// <summary>
        /// Builds one APPWIDGET_UPDATE intent for the Widget provider with WidgetUpdateStatus true
        /// and every display value as an extra. Keys absent from the dictionaries give null extras.
        /// Any exception while building or sending it is reported through the error path.
        /// </summary>
        private void GenerateWidgetSuccessUpdate(DeviceState deviceState)
        {
            try
            {
                Intent updateIntent = new Intent(this, typeof(Widget));
                updateIntent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");

                updateIntent.PutExtra("WidgetUpdateStatus", true);

                updateIntent.PutExtra("ExtraTheme", AppDataService.WidgetTheme);
                updateIntent.PutExtra("ExtraOpacity", AppDataService.WidgetBackgroundOpacity);

                updateIntent.PutExtra("ExtraObjectName", AppDataService.ObjectName);

                updateIntent.PutExtra("ExtraIsOnlineVisible", deviceState.IsOnlineVisible);
                updateIntent.PutExtra("ExtraIsOnline", deviceState.IsOnline);

                var deviceTime = deviceState.DeviceTime;
                var now = DateTime.Now;
                // When year and day of year both match now, a short time such as "14:05" is shown
                // in the current culture. Any other day shows day and month, with the slash
                // replaced by the culture's date separator.
                if (deviceTime.DayOfYear == now.DayOfYear && deviceTime.Year == now.Year)
                    updateIntent.PutExtra("ExtraLastSyncTime", deviceState.DeviceTime.ToString("t"));
                else
                    updateIntent.PutExtra("ExtraLastSyncTime", deviceState.DeviceTime.ToString("dd/MM"));

                updateIntent.PutExtra("ExtraBodyIcon", deviceState.CarState.GetValueOrDefault("body"));
                updateIntent.PutExtra("ExtraCapIcon", deviceState.CarState.GetValueOrDefault("cap"));
                updateIntent.PutExtra("ExtraBugIcon", deviceState.CarState.GetValueOrDefault("bug"));
                updateIntent.PutExtra("ExtraDoor1Icon", deviceState.CarState.GetValueOrDefault("door1"));
                updateIntent.PutExtra("ExtraDoor2Icon", deviceState.CarState.GetValueOrDefault("door2"));
                updateIntent.PutExtra("ExtraDoor3Icon", deviceState.CarState.GetValueOrDefault("door3"));
                updateIntent.PutExtra("ExtraDoor4Icon", deviceState.CarState.GetValueOrDefault("door4"));

                updateIntent.PutExtra("ExtraIndicatorBalance", deviceState.Indicators.GetValueOrDefault("balance"));
                updateIntent.PutExtra("ExtraIndicatorFuel", deviceState.Indicators.GetValueOrDefault("fuel"));
                updateIntent.PutExtra("ExtraIndicatorVoltage", deviceState.Indicators.GetValueOrDefault("voltage"));
                updateIntent.PutExtra("ExtraIndicatorReservedVoltage", deviceState.Indicators.GetValueOrDefault("reservedVoltage"));
                updateIntent.PutExtra("ExtraIndicatorCardVoltage", deviceState.Indicators.GetValueOrDefault("cardVoltage"));
                updateIntent.PutExtra("ExtraIndicatorTemperatureOut", deviceState.Indicators.GetValueOrDefault("temperatureOut"));
                updateIntent.PutExtra("ExtraIndicatorTemperatureEngine", deviceState.Indicators.GetValueOrDefault("temperatureEngine"));
                updateIntent.PutExtra("ExtraIndicatorTemperatureMain", deviceState.Indicators.GetValueOrDefault("temperatureMain"));
                updateIntent.PutExtra("ExtraIndicatorTemperatureIn", deviceState.Indicators.GetValueOrDefault("temperatureIn"));
                updateIntent.PutExtra("ExtraIndicatorCardLevel", deviceState.Indicators.GetValueOrDefault("cardLevel"));
                updateIntent.PutExtra("ExtraIndicatorGsmLevel", deviceState.Indicators.GetValueOrDefault("gsmLevel"));
                updateIntent.PutExtra("ExtraIndicatorSatelites", deviceState.Indicators.GetValueOrDefault("satelites"));
                updateIntent.PutExtra("ExtraIndicatorSpeed", deviceState.Indicators.GetValueOrDefault("speed"));
                updateIntent.PutExtra("ExtraIndicatorMileage", deviceState.Indicators.GetValueOrDefault("mileage"));
                updateIntent.PutExtra("ExtraIndicatorRpm", deviceState.Indicators.GetValueOrDefault("rpm"));

                // At most four guard icons are sent, and any missing position gets a null extra.
                var guardIcons = GetGuardStateIconArray(deviceState.GuardState);
                updateIntent.PutExtra("ExtraGuardIcon1", guardIcons?.Length > 0 ? guardIcons[0] : null);
                updateIntent.PutExtra("ExtraGuardIcon2", guardIcons?.Length > 1 ? guardIcons[1] : null);
                updateIntent.PutExtra("ExtraGuardIcon3", guardIcons?.Length > 2 ? guardIcons[2] : null);
                updateIntent.PutExtra("ExtraGuardIcon4", guardIcons?.Length > 3 ? guardIcons[3] : null);
                // Joins each guard entry's Name with ", ".
                updateIntent.PutExtra("ExtraGuardText", string.Join(", ", deviceState.GuardState.Select(g => g.Name)));
                updateIntent.PutExtra("ExtraGuardIsCardInside", deviceState.IsCardInside);
                updateIntent.PutExtra("ExtraGuardIsAlert", deviceState.IsAlert);

                // Set before sending so that later failures in this run cannot overwrite the last
                // good display with an error.
                AppDataService.IsWidgetSuccessfullUpdated = true;
                SendBroadcast(updateIntent);
            }
            catch (Exception ex)
            {
                GenerateWidgetErrorUpdate(ex);
            }
        }

        /// <summary>
        /// Logs the error and, only while no success has been recorded, sends APPWIDGET_UPDATE with
        /// status false and the exception's message. After a success the widget keeps its last good
        /// values.
        /// </summary>
        private void GenerateWidgetErrorUpdate(ApiException e)
        {
            Android.Util.Log.Info(Tag, $"{nameof(ExecuteActionWidgetServicePeriodicUpdate)}: ERROR: {e}");

            if (AppDataService.IsWidgetSuccessfullUpdated)
                return;

            Intent updateIntent = new Intent(this, typeof(Widget));
            updateIntent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            updateIntent.PutExtra("WidgetUpdateStatus", false);
            updateIntent.PutExtra("WidgetUpdateErrorMessage", e.Message);
            SendBroadcast(updateIntent);
        }

        /// <summary>
        /// Same behaviour for every non-API exception, including failures while building the
        /// success intent.
        /// </summary>
        private void GenerateWidgetErrorUpdate(Exception e)
        {
            Android.Util.Log.Info(Tag, $"{nameof(ExecuteActionWidgetServicePeriodicUpdate)}: ERROR: {e}");

            if (AppDataService.IsWidgetSuccessfullUpdated)
                return;

            Intent updateIntent = new Intent(this, typeof(Widget));
            updateIntent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            updateIntent.PutExtra("WidgetUpdateStatus", false);
            updateIntent.PutExtra("WidgetUpdateErrorMessage", e.Message);
            SendBroadcast(updateIntent);
        }

        /// <summary>
        /// Restarts the alarm with an immediate first fire, so the widget refreshes as soon as the
        /// screen turns on.
        /// </summary>
        public void ExecuteActionScreenOn()
        {
            Android.Util.Log.Info(Tag, $"{nameof(ExecuteActionScreenOn)}: Start timer");
            StopTimer();
            StartTimer(true);
        }

        /// <summary>
        /// With the alarm cancelled, no refresh runs while the screen is off until the next
        /// screen-on or start request.
        /// </summary>
        public void ExecuteActionScreenOff()
        {
            Android.Util.Log.Info(Tag, $"{nameof(ExecuteActionScreenOff)}: Stop timer");
            StopTimer();
        }


        /// <summary>
        /// Returns null for null, empty, or a single Unknown entry. A single entry gives its first
        /// icon, plus its second when it has one. With several entries, each of the first four
        /// gives one icon: its second if it has one, otherwise its first. For example, two entries
        /// where only the second has Icon2 give [first.Icon1, second.Icon2].
        /// </summary>
        public string[] GetGuardStateIconArray(GuardState[] guardStates)
        {
            if (
                guardStates == null ||
                guardStates.Length == 0 ||
                (guardStates.Length == 1 && guardStates.First() == GuardState.Unknown)
            )
                return null;

            var guardStateIconArray = new List<string>();

            if (guardStates.Length == 1)
            {
                var guardState = guardStates.First();
                guardStateIconArray.Add(guardState.Icon1.Icon);
                if (guardState.HasIcon2)
                    guardStateIconArray.Add(guardState.Icon2.Icon);
                return guardStateIconArray.ToArray();
            }

            // ElementAtOrDefault yields null past the end, so shorter arrays add fewer icons, and
            // entries after the fourth are ignored.
            var guardState_1 = guardStates.ElementAtOrDefault(0);
            if (guardState_1 != null)
                guardStateIconArray.Add(guardState_1.HasIcon2 ? guardState_1.Icon2.Icon : guardState_1.Icon1.Icon);

            var guardState_2 = guardStates.ElementAtOrDefault(1);
            if (guardState_2 != null)
                guardStateIconArray.Add(guardState_2.HasIcon2 ? guardState_2.Icon2.Icon : guardState_2.Icon1.Icon);

            var guardState_3 = guardStates.ElementAtOrDefault(2);
            if (guardState_3 != null)
                guardStateIconArray.Add(guardState_3.HasIcon2 ? guardState_3.Icon2.Icon : guardState_3.Icon1.Icon);

            var guardState_4 = guardStates.ElementAtOrDefault(3);
            if (guardState_4 != null)
                guardStateIconArray.Add(guardState_4.HasIcon2 ? guardState_4.Icon2.Icon : guardState_4.Icon1.Icon);

            return guardStateIconArray.ToArray();
        }
        #endregion
    }
}
