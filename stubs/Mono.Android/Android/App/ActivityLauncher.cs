// Stands in for the Android OS itself (activity manager, home screen, alarm and notification services): it creates
// activities, services and receivers, runs their lifecycle on the main thread (Android.OS.Looper.MainLooper) and
// keeps what the app shows (lines printed, toasts, dialogs, widget views, notifications, alarms, shortcuts) for a run
// to read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Widget;

namespace Android.App
{
    public static class ActivityLauncher
    {
        private static readonly object Gate = new object();
        private static readonly Lazy<XElement> Manifest = new Lazy<XElement>(LoadManifest);
        private static readonly AlarmManager AlarmManager = new AlarmManager();
        private static readonly NotificationManager NotificationManager = new NotificationManager();
        private static readonly ShortcutManager ShortcutManager = new ShortcutManager();

        private static readonly List<string> LineList = new List<string>();
        private static readonly List<string> ToastList = new List<string>();
        private static readonly List<AlertDialog> DialogList = new List<AlertDialog>();
        private static readonly List<Exception> CrashList = new List<Exception>();
        private static readonly List<Activity> ActivityList = new List<Activity>();
        private static readonly Dictionary<Type, Service> ServiceMap = new Dictionary<Type, Service>();
        private static readonly List<Intent> ServiceStarts = new List<Intent>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> ReceiverList = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private static readonly List<Alarm> AlarmList = new List<Alarm>();
        private static readonly Dictionary<int, Notification> NotificationMap = new Dictionary<int, Notification>();
        private static readonly Dictionary<string, NotificationChannel> ChannelMap = new Dictionary<string, NotificationChannel>();
        private static readonly List<ShortcutInfo> ShortcutList = new List<ShortcutInfo>();
        private static int _startId;
        private static bool _processStarted;

        /// <summary>The application context of the process: the app's own Application class once the process has
        /// started (created and started before the first of its components runs), else a plain one.</summary>
        public static Application App { get; private set; } = new Application();

        /// <summary>From AndroidManifest.xml beside the app when there is one, else the entry assembly's name.</summary>
        public static string PackageName => (string)Manifest.Value?.Attribute("package") ?? Assembly.GetEntryAssembly()?.GetName().Name;

        /// <summary>android:versionName of the manifest, else the entry assembly's version.</summary>
        public static string VersionName => (string)Manifest.Value?.Attribute(AndroidNs + "versionName") ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

        /// <summary>android:versionCode of the manifest, else 1.</summary>
        public static string VersionCode => (string)Manifest.Value?.Attribute(AndroidNs + "versionCode") ?? "1";

        /// <summary>Every line written to the screen log (pages, toasts, alerts, dialogs, activities), in order.</summary>
        public static IReadOnlyList<string> Lines => Snapshot(LineList);

        public static IReadOnlyList<string> Toasts => Snapshot(ToastList);

        public static IReadOnlyList<AlertDialog> Dialogs => Snapshot(DialogList);

        /// <summary>Exceptions that reached the main thread's loop (on a phone the app would have stopped).</summary>
        public static IReadOnlyList<Exception> Crashes => Snapshot(CrashList);

        /// <summary>The running activities, the top one last.</summary>
        public static IReadOnlyList<Activity> Activities => Snapshot(ActivityList);

        /// <summary>The running services.</summary>
        public static IReadOnlyList<Service> Services { get { lock (Gate) return ServiceMap.Values.ToList(); } }

        /// <summary>Every intent a service was started with, in order.</summary>
        public static IReadOnlyList<Intent> StartedServices => Snapshot(ServiceStarts);

        public static IReadOnlyList<Alarm> Alarms => Snapshot(AlarmList);

        public static IReadOnlyDictionary<int, Notification> Notifications { get { lock (Gate) return new Dictionary<int, Notification>(NotificationMap); } }

        public static IReadOnlyDictionary<string, NotificationChannel> NotificationChannels { get { lock (Gate) return new Dictionary<string, NotificationChannel>(ChannelMap); } }

        /// <summary>The app's shortcuts the launcher shows (its dynamic shortcuts).</summary>
        public static IReadOnlyList<ShortcutInfo> Shortcuts => Snapshot(ShortcutList);

        internal static AssetManager Assets { get; } = new AssetManager();

        internal static Resources Resources { get; } = new Resources();

        internal static Resources.Theme Theme { get; } = new Resources.Theme();

        private static XNamespace AndroidNs => "http://schemas.android.com/apk/res/android";

        /// <summary>The classes of the app: the assembly whose ResourceDesignerAttribute marks the application.</summary>
        private static IEnumerable<Type> AppClasses => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetCustomAttributes<Android.Runtime.ResourceDesignerAttribute>().Any(r => r.IsApplication))
            .SelectMany(a => a.GetTypes());

        internal static Type MainLauncherActivity => AppClasses
            .FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Writes one line of the screen flow to stdout and keeps it in Lines.</summary>
        public static void Print(string line)
        {
            lock (Gate)
                LineList.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Starts the activity as the launcher icon does (OnCreate, OnStart, OnResume) and returns it.</summary>
        public static TActivity Start<TActivity>(Intent intent = null) where TActivity : Activity
        {
            return (TActivity)RunOnMainThread(() => StartActivity(intent ?? new Intent(App, typeof(TActivity))));
        }

        /// <summary>A tap on the app's shortcut on the home screen: the app's running activities are finished and the
        /// shortcut's intent starts anew (a task of its own); then waits until the main thread is idle.</summary>
        public static void TapShortcut(string id)
        {
            var shortcut = Shortcuts.Single(s => s.Id == id);
            RunOnMainThread(() =>
            {
                foreach (var activity in Activities.Reverse())
                    activity.Finish();
                PostStartActivity(shortcut.Intent);
            });
            WaitIdle();
        }

        /// <summary>Delivers a broadcast as the system does and waits until the main thread is idle.</summary>
        public static void SendBroadcast(Intent intent)
        {
            PostBroadcast(intent);
            WaitIdle();
        }

        /// <summary>Places a widget of the provider on the home screen: enabled (the first one), then updated.</summary>
        public static int AddWidget<TProvider>() where TProvider : AppWidgetProvider
        {
            var manager = AppWidgetManager.GetInstance(App);
            var id = manager.Add(typeof(TProvider));
            if (manager.GetIds(typeof(TProvider)).Length == 1)
                PostBroadcast(new Intent(App, typeof(TProvider)).SetAction(AppWidgetManager.ActionAppwidgetEnabled));
            PostBroadcast(new Intent(App, typeof(TProvider)).SetAction(AppWidgetManager.ActionAppwidgetUpdate)
                .PutExtra(AppWidgetManager.ExtraAppwidgetIds, new[] { id }));
            WaitIdle();
            return id;
        }

        /// <summary>The periodic update the home screen sends to all widgets of the provider.</summary>
        public static void UpdateWidgets<TProvider>() where TProvider : AppWidgetProvider
        {
            PostBroadcast(new Intent(App, typeof(TProvider)).SetAction(AppWidgetManager.ActionAppwidgetUpdate)
                .PutExtra(AppWidgetManager.ExtraAppwidgetIds, AppWidgetManager.GetInstance(App).GetIds(typeof(TProvider))));
            WaitIdle();
        }

        /// <summary>A resize of the widget: its provider gets the new options.</summary>
        public static void ChangeWidgetOptions(int appWidgetId, Bundle options)
        {
            var provider = AppWidgetManager.GetInstance(App).GetProvider(appWidgetId);
            PostBroadcast(new Intent(App, provider).SetAction(AppWidgetManager.ActionAppwidgetOptionsChanged)
                .PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId)
                .PutExtra(AppWidgetManager.ExtraAppwidgetOptions, options ?? new Bundle()));
            WaitIdle();
        }

        /// <summary>Removes the widget from the home screen: deleted, then disabled when it was the last one.</summary>
        public static void DeleteWidget(int appWidgetId)
        {
            RemoveWidget(appWidgetId);
            WaitIdle();
        }

        /// <summary>The views last sent to the widget; null before the first update.</summary>
        public static RemoteViews WidgetViews(int appWidgetId)
        {
            return AppWidgetManager.GetInstance(App).GetViews(appWidgetId);
        }

        /// <summary>Sets off every alarm now (a repeating one is moved on by its interval) and waits until idle.</summary>
        public static void FireAlarms()
        {
            foreach (var alarm in Alarms)
            {
                alarm.Operation.Send();
                if (alarm.IntervalMillis > 0)
                    alarm.TriggerAtMillis += alarm.IntervalMillis;
                else
                    CancelAlarm(alarm.Operation);
            }
            WaitIdle();
        }

        public static void RunOnMainThread(Action action)
        {
            RunOnMainThread<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>Runs the function on the main thread and waits for it; its exception is thrown here.</summary>
        public static T RunOnMainThread<T>(Func<T> func)
        {
            if (Looper.MyLooper() != null)
                return func();

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Looper.MainLooper.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>Waits until the main thread has run everything posted to it (work awaiting I/O is not waited for).</summary>
        public static void WaitIdle()
        {
            if (Looper.MyLooper() == null)
                Looper.MainLooper.WaitIdle();
        }

        internal static void PostBroadcast(Intent intent)
        {
            Looper.MainLooper.Post(() => Deliver(intent));
        }

        internal static ComponentName PostStartService(Intent service)
        {
            if (service.ComponentType == null)
                throw new ArgumentException("Service Intent must be explicit: " + service.Action);
            Looper.MainLooper.Post(() => StartService(service));
            return new ComponentName(App, Java.Lang.Class.FromType(service.ComponentType).Name);
        }

        internal static void PostStopService(Service service)
        {
            Looper.MainLooper.Post(() =>
            {
                lock (Gate)
                {
                    if (!ServiceMap.TryGetValue(service.GetType(), out var running) || running != service)
                        return;
                    ServiceMap.Remove(service.GetType());
                }
                service.OnDestroy();
            });
        }

        internal static void PostStartActivity(Intent intent)
        {
            Looper.MainLooper.Post(() => StartActivity(intent));
        }

        internal static void PostFinish(Activity activity)
        {
            Looper.MainLooper.Post(() =>
            {
                var top = Destroy(activity);
                if (top != null && !top.IsFinishing)
                    top.OnResume();
            });
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.AlarmService: return AlarmManager;
                case Context.NotificationService: return NotificationManager;
                case Context.ShortcutService: return ShortcutManager;
                default: return null;
            }
        }

        internal static void SetShortcuts(IEnumerable<ShortcutInfo> shortcuts)
        {
            lock (Gate)
            {
                ShortcutList.Clear();
                ShortcutList.AddRange(shortcuts);
            }
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Gate)
                ReceiverList.Add((context, receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Gate)
                ReceiverList.RemoveAll(r => r.Receiver == receiver);
        }

        internal static void SetAlarm(Alarm alarm)
        {
            lock (Gate)
            {
                AlarmList.RemoveAll(a => a.Operation == alarm.Operation);
                AlarmList.Add(alarm);
            }
        }

        internal static void CancelAlarm(PendingIntent operation)
        {
            lock (Gate)
                AlarmList.RemoveAll(a => a.Operation == operation);
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (Gate)
                NotificationMap[id] = notification;
        }

        internal static void CancelNotification(int id)
        {
            lock (Gate)
                NotificationMap.Remove(id);
        }

        internal static void SetNotificationChannel(string id, NotificationChannel channel)
        {
            lock (Gate)
            {
                if (channel == null)
                    ChannelMap.Remove(id);
                else
                    ChannelMap[id] = channel;
            }
        }

        internal static void RemoveWidget(int appWidgetId)
        {
            var manager = AppWidgetManager.GetInstance(App);
            var provider = manager.GetProvider(appWidgetId);
            if (!manager.Remove(appWidgetId))
                return;

            PostBroadcast(new Intent(App, provider).SetAction(AppWidgetManager.ActionAppwidgetDeleted)
                .PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId));
            if (manager.GetIds(provider).Length == 0)
                PostBroadcast(new Intent(App, provider).SetAction(AppWidgetManager.ActionAppwidgetDisabled));
        }

        internal static void ShowToast(string text)
        {
            lock (Gate)
                ToastList.Add(text);
            Print("[toast] " + text);
        }

        internal static void ShowDialog(AlertDialog dialog)
        {
            lock (Gate)
                DialogList.Add(dialog);
            Print("[dialog] " + dialog.Title + (dialog.Message != null ? ": " + dialog.Message : ""));
        }

        internal static void Crash(Exception e)
        {
            lock (Gate)
                CrashList.Add(e);
            Console.Error.WriteLine("[crash] " + e);
        }

        private static Activity StartActivity(Intent intent)
        {
            StartProcess();
            // An intent naming no class starts the app's activity whose intent filter has its action.
            var type = intent.ComponentType ?? AppClasses.First(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            Activity top;
            lock (Gate)
                top = ActivityList.LastOrDefault();

            // A clear-top start of an activity already running finishes the ones above it.
            if ((intent.Flags & ActivityFlags.ClearTop) != 0 && Activities.Any(a => a.GetType() == type))
            {
                while (top.GetType() != type)
                {
                    top.IsFinishing = true;
                    top = Destroy(top);
                }
            }

            // A single-top start of the activity already on top hands it the new intent.
            if (top != null && top.GetType() == type && (intent.Flags & ActivityFlags.SingleTop) != 0)
            {
                top.OnPause();
                top.OnNewIntent(intent);
                top.OnResume();
                return top;
            }

            top?.OnPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            lock (Gate)
                ActivityList.Add(activity);
            Print("[activity] " + type.Name);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            // The activity below is out of sight now.
            top?.OnStop();
            return activity;
        }

        /// <summary>Pauses, stops and destroys the activity and takes it off; returns the activity on top now.</summary>
        private static Activity Destroy(Activity activity)
        {
            activity.OnPause();
            activity.OnStop();
            activity.OnDestroy();
            App.DispatchActivityDestroyed(activity);
            Activity top;
            lock (Gate)
            {
                ActivityList.Remove(activity);
                top = ActivityList.LastOrDefault();
            }
            Print("[activity] " + activity.GetType().Name + " finished");
            return top;
        }

        /// <summary>The app's process starts with the first of its components: its Application class (if it has
        /// one) is created and started.</summary>
        private static void StartProcess()
        {
            if (_processStarted)
                return;
            _processStarted = true;
            var application = AppClasses.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            if (application == null)
                return;
            App = (Application)Activator.CreateInstance(application, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            App.OnCreate();
        }

        private static void StartService(Intent intent)
        {
            StartProcess();
            Service service;
            bool created = false;
            lock (Gate)
            {
                ServiceStarts.Add(intent);
                if (!ServiceMap.TryGetValue(intent.ComponentType, out service))
                {
                    service = (Service)Activator.CreateInstance(intent.ComponentType);
                    ServiceMap[intent.ComponentType] = service;
                    created = true;
                }
            }
            if (created)
                service.OnCreate();
            service.OnStartCommand(intent, 0, Interlocked.Increment(ref _startId));
        }

        private static void Deliver(Intent intent)
        {
            StartProcess();
            if (intent.ComponentType != null)
            {
                // A receiver named in the manifest gets a new instance for every broadcast.
                ((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType)).OnReceive(App, intent);
                return;
            }

            List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers;
            lock (Gate)
                receivers = ReceiverList.Where(r => r.Filter.Matches(intent)).ToList();
            foreach (var (context, receiver, _) in receivers)
                receiver.OnReceive(context, intent);
        }

        private static XElement LoadManifest()
        {
            var file = new[] { "AndroidManifest.xml", System.IO.Path.Combine("Properties", "AndroidManifest.xml") }
                .Select(f => System.IO.Path.Combine(AppContext.BaseDirectory, f))
                .FirstOrDefault(System.IO.File.Exists);
            return file != null ? XDocument.Load(file).Root : null;
        }

        private static IReadOnlyList<T> Snapshot<T>(List<T> list)
        {
            lock (Gate)
                return list.ToList();
        }

        /// <summary>An alarm set with AlarmManager.</summary>
        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
            {
                Type = type;
                TriggerAtMillis = triggerAtMillis;
                IntervalMillis = intervalMillis;
                Operation = operation;
            }

            public AlarmType Type { get; }

            public long TriggerAtMillis { get; internal set; }

            public long IntervalMillis { get; }

            public PendingIntent Operation { get; }
        }
    }
}
