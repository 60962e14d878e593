using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Autofac;
using Microsoft.AspNetCore.Builder;
using MonkeyCache.FileStore;
using Plugin.BLE;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Server;
using TeltaVia.Droid;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Tooltip;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TeltaVia.Tests
{
    /// <summary>
    /// The app started as the example starts it (MainActivity through the stand-in launcher), against the server
    /// stand-in run in this process on 127.0.0.1, with its data folder and cache in a temp folder. A test acts as a
    /// user: it taps (runs the command a tap runs on the view model of the page shown), routes, answers alerts, waits
    /// until the app is idle and reads the pages, toasts, preferences (Xamarin.Essentials.Preferences) and the
    /// server's state. The app is process-global: every test that uses it is in the AppCollection.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public const string SeedLogin = "79990001122";
        public const string SeedPassword = "password1";

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        private readonly string _root = Directory.CreateTempSubdirectory("teltavia-").FullName;
        private readonly ActivityListener _httpListener;
        private int _pendingHttp;
        private int _runs;
        private int _linesAtStart;
        private int _crashesAtStart;
        private int _toastsAtSignIn;
        private readonly List<WebApplication> _servers = new List<WebApplication>();

        public AppFixture()
        {
            // The cache (MonkeyCache's barrel) lives in LocalApplicationData.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "share"));
            // Counts the app's HTTP requests in flight, so WaitIdle can wait for them.
            _httpListener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
                ActivityStarted = _ => Interlocked.Increment(ref _pendingHttp),
                ActivityStopped = _ => Interlocked.Decrement(ref _pendingHttp)
            };
            ActivitySource.AddActivityListener(_httpListener);
        }

        /// <summary>The server of the current run; its state: Server.State().</summary>
        public WebApplication Server { get; private set; }

        public MainActivity Activity { get; private set; }

        /// <summary>The page the user sees: the top popup, else the innermost page on screen (the home page's tab).</summary>
        public Page Page => PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Screen.CurrentPage;

        /// <summary>The navigation stack under the home page, then the modal pages, then the popups.</summary>
        public IReadOnlyList<Page> Stack => App.Current.RootPage.Navigation.NavigationStack
            .Concat(App.Current.MainPage.Navigation.ModalStack)
            .Concat(PopupNavigation.Instance.PopupStack).ToList();

        /// <summary>The screen flow of this run: pages, alerts, toasts, dialogs, requests (one line each).</summary>
        public IReadOnlyList<string> Lines => ActivityLauncher.Lines.Skip(_linesAtStart).ToList();

        public IReadOnlyList<string> Toasts => Lines.Where(l => l.StartsWith("[toast] ")).Select(l => l.Substring(8)).ToList();

        /// <summary>
        /// Starts the app as the launcher icon does and waits until it is idle. Fresh: a first run (a new server from
        /// its seed, an empty data folder and cache); else the app comes back on the same server with the data the
        /// last run left. A running app is closed first.
        /// </summary>
        public void Start(bool fresh = true)
        {
            if (Activity != null)
            {
                ActivityLauncher.RunOnMainThread(() => Activity.FinishAffinity());
                // The closed app's work still in flight (hints and pages it routes a second or two after its last load)
                // runs out before the next start: its popups come to the closed activity and go with it.
                Thread.Sleep(2000);
                ActivityLauncher.WaitIdle();
                // The process ends with its app: what the closed app subscribed to (messages, the network, Bluetooth,
                // push) tells it nothing of the next one.
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(MessagingCenter.Instance, null);
                foreach (var target in new object[] { typeof(Connectivity), CrossBluetoothLE.Current, CrossBluetoothLE.Current.Adapter, CrossFirebasePushNotification.Current })
                {
                    var type = target as Type ?? target.GetType();
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
                                 .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        field.SetValue(field.IsStatic ? null : target, null);
                }
            }

            if (fresh || Server == null)
            {
                // A closed app's server stays up to the end, so that the closed app's late requests don't fail.
                (Server, var url) = Task.Run(() => TelematicsServer.StartAsync()).GetAwaiter().GetResult();
                _servers.Add(Server);
                Environment.SetEnvironmentVariable("TELTAVIA_API_URI", url);
                Environment.SetEnvironmentVariable(StandIn.DataDirectoryVariable, Path.Combine(_root, "data" + ++_runs));
                // The app names the barrel's folder on its first start; the temp folder holds no cache before.
                if (Barrel.ApplicationId != null)
                    Barrel.Current.EmptyAll();
            }

            _linesAtStart = ActivityLauncher.Lines.Count;
            _crashesAtStart = ActivityLauncher.Crashes.Count;
            Screen.Answers.Clear();
            Activity = ActivityLauncher.Start<MainActivity>();
            WaitIdle();
        }

        /// <summary>Signs in on the login page as a user types (the field puts in "+7", the user the rest).</summary>
        public void Login(string login = SeedLogin, string password = SeedPassword)
        {
            WaitUntil(() => Page is LoginPage, "the login page");
            var viewModel = ViewModel<LoginPageViewModel>();
            Do(() =>
            {
                viewModel.Username = "+" + login;
                viewModel.Password = password;
            });
            Tap(viewModel.LoginCommand);
        }

        /// <summary>
        /// A first run signed in (the seed account unless another is given), the first-use pages closed as a user
        /// closes them when they come (the state hint, "what's new"): the home page's State tab is shown.
        /// </summary>
        public void SignIn(string login = SeedLogin, string password = SeedPassword, bool rememberPassword = false)
        {
            Start();
            WaitUntil(() => Page is LoginPage, "the login page");
            Do(() => ViewModel<LoginPageViewModel>().RememberPassword = rememberPassword);
            Login(login, password);
            WaitUntil(() => Page is TooltipStatePage, "the state hint");
            CloseFirstUsePages();
            _toastsAtSignIn = Toasts.Count;
        }

        /// <summary>
        /// Closes the state hint and "what's new" as a user does when they come (each a second after the last), until
        /// none has come for 1.5 s.
        /// </summary>
        public void CloseFirstUsePages()
        {
            var quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 1500)
            {
                var viewModel = Page?.BindingContext;
                if (viewModel is TooltipStatePageViewModel hint)
                    Tap(hint.TooltipOkCommand);
                else if (viewModel is UpdatePageViewModel update)
                    Tap(update.CloseCommand);
                else
                {
                    Thread.Sleep(50);
                    continue;
                }

                quiet.Restart();
            }
        }

        /// <summary>The toasts since the last sign-in.</summary>
        public List<string> ToastsSinceSignIn()
        {
            return Toasts.Skip(_toastsAtSignIn).ToList();
        }

        /// <summary>The view model bound to the page shown.</summary>
        public T ViewModel<T>() where T : class
        {
            var page = Page;
            return page?.BindingContext as T ?? throw new InvalidCastException(
                $"{page?.GetType().Name} shows {page?.BindingContext?.GetType().Name}, not {typeof(T).Name}");
        }

        /// <summary>Runs what a tap on a control bound to the command runs, and waits until the app is idle.</summary>
        public void Tap(ICommand command, object parameter = null)
        {
            Do(() =>
            {
                if (!command.CanExecute(parameter))
                    throw new InvalidOperationException("The control is disabled: the command cannot run now.");
                command.Execute(parameter);
            });
        }

        /// <summary>Routes as the app does (e.g. Routes.Settings()) and waits until the app is idle.</summary>
        public void Route(string uri)
        {
            Do(() => IoC.Container.Resolve<IRouter>().RouteAsync(uri, CancellationToken.None));
        }

        /// <summary>Queues the buttons the user taps on the next alerts and action sheets (none queued: cancel).</summary>
        public void Answer(params string[] buttons)
        {
            foreach (var button in buttons)
                Screen.Answers.Enqueue(button);
        }

        /// <summary>Runs the action on the main thread, then waits until the app is idle.</summary>
        public void Do(Action action)
        {
            ActivityLauncher.RunOnMainThread(action);
            WaitIdle();
        }

        /// <summary>Waits until the main thread has nothing to run and no request is in flight for 200 ms.</summary>
        public void WaitIdle()
        {
            var quietSince = Stopwatch.StartNew();
            var deadline = Stopwatch.StartNew();
            while (quietSince.ElapsedMilliseconds < 200)
            {
                ActivityLauncher.WaitIdle();
                if (Volatile.Read(ref _pendingHttp) > 0)
                    quietSince.Restart();
                Fail(deadline.Elapsed > Timeout, "the app to be idle");
                Thread.Sleep(20);
            }
            Fail(false, null);
        }

        /// <summary>Waits until the condition (read on the main thread) holds.</summary>
        public void WaitUntil(Func<bool> condition, string what)
        {
            var deadline = Stopwatch.StartNew();
            while (!ActivityLauncher.RunOnMainThread(condition))
            {
                Fail(deadline.Elapsed > Timeout, what);
                Thread.Sleep(50);
            }
            Fail(false, null);
        }

        public void Dispose()
        {
            if (Activity != null)
                ActivityLauncher.RunOnMainThread(() => Activity.FinishAffinity());
            ActivityLauncher.WaitIdle();
            foreach (var server in _servers)
                Task.Run(async () => await server.DisposeAsync()).GetAwaiter().GetResult();
            _httpListener.Dispose();
            Directory.Delete(_root, true);
        }

        /// <summary>Throws, with the screen flow, when the app crashed or when the wait timed out.</summary>
        private void Fail(bool timedOut, string what)
        {
            var crashes = ActivityLauncher.Crashes.Skip(_crashesAtStart).ToList();
            if (!timedOut && crashes.Count == 0)
                return;

            var flow = string.Join(Environment.NewLine, Lines.TakeLast(20));
            throw crashes.Count > 0
                ? new AggregateException("The app crashed. Screen flow:" + Environment.NewLine + flow, crashes)
                : new TimeoutException($"Waited {Timeout.TotalSeconds} s for {what}. Screen flow:" + Environment.NewLine + flow);
        }
    }
}
