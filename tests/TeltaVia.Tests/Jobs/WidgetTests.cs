/*
 * Runs the Android home-screen widget through ActivityLauncher: widget ids are added and deleted,
 * WidgetConfigActivity is started, the widget service's alarms are fired and the RemoteViews drawn
 * for a widget id are read. Each test signs in or starts the app, adds a widget and drives it with
 * Configure, Tick and Tap. It deletes every widget it added in finally, so that the next test,
 * which shares the fixture, starts without them. Car readings come from the server's JSON state,
 * which tests edit between ticks. VisibleIndicators turns the visible indicator blocks into layout
 * names sorted by IndicatorOrder so whole lists can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Autofac;
using Server;
using TeltaVia.Droid;
using TeltaVia.Droid.Widget;
using TeltaVia.Models.Settings.CustomNodes;
using TeltaVia.Services.User;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views;
using TeltaVia.Views.Settings;
using TeltaVia.Views.State;
using Xamarin.Essentials;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The home-screen widget as the launcher runs it: placing it (the configuration activity) and watching the car on
    /// it (the widget service's fetch drawn into the widget's views), read from the views per view id.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class WidgetTests
    {
        /// <summary>
        /// The text the widget shows in its retry state when no one is signed in.
        /// </summary>
        private const string SignInMessage = "Необходимо осуществить вход в приложение и выбрать устройство, а после этого обновить виджет.";

        /// <summary>
        /// The order in which VisibleIndicators sorts block names; a name missing from this list
        /// gets IndexOf -1 and would sort first.
        /// </summary>
        private static readonly List<string> IndicatorOrder = new List<string>
        {
            "BalanceBlockLinearLayout", "FuelBlockLinearLayout", "VoltageBlockLinearLayout", "ReservedVoltageBlockLinearLayout",
            "CardBatteryBlockLinearLayout", "TemperatureOutBlockLinearLayout", "TemperatureEngineBlockLinearLayout",
            "TemperatureMainBlockLinearLayout", "TemperatureInsideBlockLinearLayout", "CardGSMBlockLinearLayout",
            "GSMBlockLinearLayout", "SatelitesBlockLinearLayout", "SpeedBlockLinearLayout", "MileageBlockLinearLayout",
            "TachometerBlockLinearLayout"
        };

        private readonly AppFixture _app;

        public WidgetTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void PlacingTheWidgetStoresThemeAndOpacityAndTheWidgetIsDrawnWithThem()
        {
            _app.SignIn();
            // AddWidget returns the new widget's id, which Configure and WidgetViews take.
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                var config = Configure(id);
                var dialog = ActivityLauncher.Dialogs.Last();
                Assert.Equal("Настройки виджета", dialog.Title);
                // Before anything is stored, the dialog opens with the light theme selected.
                Assert.True(dialog.View.FindViewById<RadioButton>(Resource.Id.widgetLight).Checked);
                _app.Do(() =>
                {
                    // The clicks and the seek bar change run inside _app.Do, so they happen on the
                    // app's UI thread.
                    dialog.View.FindViewById<RadioButton>(Resource.Id.widgetDark).PerformClick();
                    dialog.View.FindViewById<SeekBar>(Resource.Id.widgetOpacity).Progress = 100;
                    dialog.GetButton((int)DialogButtonType.Positive).PerformClick();
                });

                // Confirming finishes the activity with Ok and the widget id as the appWidgetId
                // extra.
                Assert.Equal(Result.Ok, config.ResultCode);
                Assert.Equal(id, config.ResultData.GetIntExtra("appWidgetId", 0));
                Assert.DoesNotContain(config, ActivityLauncher.Activities);
                var user = IoC.Container.Resolve<ICurrentUser>();
                // The chosen theme and opacity are stored on the current user, where the widget's
                // drawing reads them.
                Assert.Equal(Widget.WidgetThemeDark, user.WidgetTheme);
                Assert.Equal(100, user.WidgetBackgroundOpacity);

                ActivityLauncher.FireAlarms();
                _app.WaitIdle();
                var views = ActivityLauncher.WidgetViews(id);
                Assert.Equal(Resource.Layout.WidgetDark, views.LayoutId);
                Assert.Equal(Resource.Drawable.background_widget_dark, views.GetImageResource(Resource.Id.background));
                // With opacity 100, the background's alpha is expected to be 255 - 100 = 155.
                Assert.Equal(255 - 100, views.GetInt(Resource.Id.background, "setAlpha"));

                // Removed and placed again, the dialog comes pre-filled with what was stored; Cancel drops the widget.
                ActivityLauncher.DeleteWidget(id);
                id = ActivityLauncher.AddWidget<Widget>();
                config = Configure(id);
                dialog = ActivityLauncher.Dialogs.Last();
                Assert.True(dialog.View.FindViewById<RadioButton>(Resource.Id.widgetDark).Checked);
                Assert.Equal(100, dialog.View.FindViewById<SeekBar>(Resource.Id.widgetOpacity).Progress);
                _app.Do(() => dialog.GetButton((int)DialogButtonType.Negative).PerformClick());
                // Cancel still returns the widget id, with Canceled as the result.
                Assert.Equal(Result.Canceled, config.ResultCode);
                Assert.Equal(id, config.ResultData.GetIntExtra("appWidgetId", 0));
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void ASecondWidgetShowsTheLimitDialogAndOnlyItIsRemoved()
        {
            _app.SignIn();
            var first = ActivityLauncher.AddWidget<Widget>();
            // Two widgets are placed before configuring, so the second is the one over the limit.
            var second = ActivityLauncher.AddWidget<Widget>();
            try
            {
                var config = Configure(second);

                var dialog = ActivityLauncher.Dialogs.Last();
                Assert.Equal("Можно добавить только один виджет", dialog.Title);
                // The limit dialog has no positive button, only the negative one.
                Assert.Null(dialog.GetButton((int)DialogButtonType.Positive));
                // While the dialog is open, the system already lists only the first widget's id,
                // so the second has been removed and the first kept.
                Assert.Equal(new[] { first }, AppWidgetManager.GetInstance(ActivityLauncher.App).GetAppWidgetIds(
                    new ComponentName(ActivityLauncher.App, Java.Lang.Class.FromType(typeof(Widget)).Name)));

                _app.Do(() => dialog.GetButton((int)DialogButtonType.Negative).PerformClick());
                Assert.Equal(Result.Canceled, config.ResultCode);
                // Canceling the limit dialog finishes the configuration activity.
                Assert.DoesNotContain(config, ActivityLauncher.Activities);
            }
            finally
            {
                ActivityLauncher.DeleteWidget(first);
                ActivityLauncher.DeleteWidget(second);
            }
        }

        [Fact]
        public void TheWidgetShowsTheActiveCarAndItsSyncTimeTapRefreshesIt()
        {
            _app.SignIn();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                // One tick draws the signed-in account's active car from the server's state.
                Tick();

                var views = ActivityLauncher.WidgetViews(id);
                Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.widget_progress_block));
                Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.ContentContainer));
                Assert.Equal("Лада Веста", views.GetText(Resource.Id.deviceNameTextView));
                Assert.Equal("Охрана", views.GetText(Resource.Id.guardStatus));
                Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.guardAlarmStatus));
                Assert.Equal(Resource.Drawable.blue_lock, views.GetImageResource(Resource.Id.guardIcon1));
                Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.guardIcon2));
                Assert.Equal(Resource.Drawable.car_blue, views.GetImageResource(Resource.Id.BodyImageView));
                Assert.Equal(Resource.Drawable.car_blue_door_1, views.GetImageResource(Resource.Id.DoorLFImageView));
                Assert.Equal(Resource.Drawable.car_blue_cap, views.GetImageResource(Resource.Id.HoodImageView));
                Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.onlineImageView));
                Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.fakeOnlineImageView));
                // The device's time as the server holds it, in the account's time zone (UTC+3).
                var time = DateTime.UnixEpoch.AddSeconds(long.Parse((string)_app.Server.State().Data["states"]["d1"]["additionalStates"]["time"]["value"])).AddHours(3);
                // A time from today is shown as a short time, and any other day as day/month.
                Assert.Equal(time.Date == DateTime.Today ? time.ToString("t") : time.ToString("dd/MM"), views.GetText(Resource.Id.SyncTimeTextView));
                // Nothing chosen in the app's widget settings: the first five readings the car has.
                Assert.Equal(new[] { "BalanceBlockLinearLayout", "FuelBlockLinearLayout", "VoltageBlockLinearLayout",
                    "ReservedVoltageBlockLinearLayout", "TemperatureOutBlockLinearLayout" }, VisibleIndicators(views));
                Assert.Equal("42л", views.GetText(Resource.Id.FuelTextView));
                // 12.6 is formatted with the current culture, so the decimal separator follows it.
                Assert.Equal($"{12.6:0.##}В", views.GetText(Resource.Id.VoltageTextView));
                Assert.Equal("18°C", views.GetText(Resource.Id.TemperatureOutTextView));

                // The car's door is opened and the app's session has run out; the user taps the sync time.
                _app.Server.State().Data["states"]["d1"]["mainStates"]["doorFrontLeft"] = true;
                _app.Server.State().ExpireTokens();
                // The tap refreshes at once, with no tick, and the opened door is drawn even
                // though the tokens have expired.
                Tap(views.GetOnClickPendingIntent(Resource.Id.SyncTimeTextView));

                views = ActivityLauncher.WidgetViews(id);
                Assert.Equal(Resource.Drawable.car_blue_door_1_open, views.GetImageResource(Resource.Id.DoorLFImageView));
                Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.SyncTimeTextView));
                // After the refresh, the sync time shows again and the loading layout is hidden.
                Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.loadingLayout));
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void ACommandSentFromTheControlTabRefreshesTheWidget()
        {
            _app.SignIn();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                Tick();
                Assert.Equal("Охрана", ActivityLauncher.WidgetViews(id).GetText(Resource.Id.guardStatus));

                var home = _app.Stack.OfType<HomePage>().Single();
                // Selects the tab whose binding context is the control page view model; its
                // first-use hint has to be closed before its commands can be used.
                _app.Do(() => home.CurrentPage = home.Children.Single(c => c.BindingContext is ControlPageViewModel));
                CloseHint();
                var control = (ControlPageViewModel)home.CurrentPage.BindingContext;
                // Commands load asynchronously and are null until they arrive.
                _app.WaitUntil(() => control.Commands != null, "the commands");
                _app.Tap(control.ExecuteCommand, control.Commands.Single(c => c.Description == "Запустить двигатель"));

                Assert.Contains("Команда отправлена", _app.Toasts);
                // No tick is made, so the new status and key icon come from a refresh started by
                // sending the command itself.
                var views = ActivityLauncher.WidgetViews(id);
                Assert.Equal("Автозапуск", views.GetText(Resource.Id.guardStatus));
                Assert.Equal(Resource.Drawable.blue_lock, views.GetImageResource(Resource.Id.guardIcon1));
                Assert.Equal(Resource.Drawable.blue_key, views.GetImageResource(Resource.Id.guardIcon2));
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void TheReadingsChosenInTheAppsWidgetSettingsAreTheOnesTheWidgetShows()
        {
            _app.SignIn();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                Configure(id);
                // Confirming the dialog's defaults finishes the configuration so the widget can be
                // drawn.
                _app.Do(() => ActivityLauncher.Dialogs.Last().GetButton((int)DialogButtonType.Positive).PerformClick());
                Tick();

                // The settings page is opened by routing its URI rather than through the menu.
                _app.Route("teltavia://settings");
                var settings = _app.ViewModel<SettingPageViewModel>();
                _app.WaitUntil(() => settings.SettingsNodes?.Any(n => n is WidgetSettingsNode) == true, "the widget node");
                _app.Tap(settings.GoToSettingsNodeCommand, settings.SettingsNodes.Single(n => n is WidgetSettingsNode));
                var widgetSettings = _app.ViewModel<WidgetSettingsGroupPageViewModel>();
                _app.WaitUntil(() => widgetSettings.ParameterStates != null, "the readings");
                // Nothing chosen yet: the first five are checked for the user, the rest can't be checked.
                Assert.Equal(new[] { "fuel", "voltage", "reservedVoltage", "balance", "temperatureOut" },
                    widgetSettings.ParameterStates.Where(p => p.IsVisibleInWidget).Select(p => p.Key));
                Assert.True(widgetSettings.ParameterStates.Single(p => p.Key == "mileage").IsDisabled);

                _app.Do(() =>
                {
                    // The four readings are unchecked first, since mileage was disabled while five
                    // were checked.
                    foreach (var key in new[] { "fuel", "voltage", "reservedVoltage", "temperatureOut" })
                        widgetSettings.ParameterStates.Single(p => p.Key == key).IsVisibleInWidget = false;
                    widgetSettings.ParameterStates.Single(p => p.Key == "mileage").IsVisibleInWidget = true;
                });
                // Going back saves the choice, and the widget is redrawn without a tick.
                _app.Do(() => _app.Activity.OnBackPressed());

                Assert.IsType<SettingPage>(_app.Page);
                var views = ActivityLauncher.WidgetViews(id);
                Assert.Equal(new[] { "BalanceBlockLinearLayout", "MileageBlockLinearLayout" }, VisibleIndicators(views));
                // Mileage is shown with a km unit suffix directly after the number.
                Assert.Equal("15230км", views.GetText(Resource.Id.MileageTextView));
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void BeforeSignInTheWidgetAsksToSignInWithARetryAndSigningInFillsIt()
        {
            _app.Start();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                // Not signed in, the first tick leaves the widget in its retry state with the
                // sign-in message.
                Tick();

                var views = ActivityLauncher.WidgetViews(id);
                AssertRetryState(views, SignInMessage);

                // Retrying before signing in only shows the same message again.
                Tap(views.GetOnClickPendingIntent(Resource.Id.widget_icon));
                AssertRetryState(ActivityLauncher.WidgetViews(id), SignInMessage);

                // Signing in chooses the car, and the app asks the widget to refresh.
                _app.Login();
                // Signing in fills the widget with no tick or tap; the test then waits for the app
                // to reach a hint page.
                _app.WaitUntil(() => ActivityLauncher.WidgetViews(id).GetVisibility(Resource.Id.ContentContainer) == ViewStates.Visible, "the car on the widget");
                Assert.Equal("Лада Веста", ActivityLauncher.WidgetViews(id).GetText(Resource.Id.deviceNameTextView));
                _app.WaitUntil(() => _app.Page.GetType().Name.StartsWith("Tooltip", StringComparison.Ordinal), "the hint");
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void OfflineTheWidgetShowsARetryThatFillsItOnceOnlineAndLaterFailuresKeepTheLastView()
        {
            _app.SignIn();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                // The network is switched off on the UI thread before the tick, so the fetch sees
                // no access.
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
                Tick();
                var views = ActivityLauncher.WidgetViews(id);
                AssertRetryState(views, "Нет доступа в Интернет.");

                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
                // The retry icon's pending intent refreshes at once once the network is back.
                Tap(views.GetOnClickPendingIntent(Resource.Id.widget_icon));
                views = ActivityLauncher.WidgetViews(id);
                Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.ContentContainer));
                Assert.Equal("Охрана", views.GetText(Resource.Id.guardStatus));

                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
                Tick();
                // A failed fetch draws nothing new, so the widget keeps the same RemoteViews
                // object.
                Assert.Same(views, ActivityLauncher.WidgetViews(id));
            }
            finally
            {
                // The network is restored in finally so that later tests are not left offline.
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void AnAlarmIsShownAsAnAlertAndTheCardInsideUnderGuardAsANote()
        {
            _app.SignIn();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                // The state is edited in place on the server, so each tick's fetch sees the
                // change.
                var state = _app.Server.State().Data["states"]["d1"];
                state["alarmStates"]["hijack"] = true;
                state["alarmStates"]["doorFrontLeft"] = true;
                state["mainStates"]["doorFrontLeft"] = true;
                state["mainStates"]["card"] = true;
                Tick();

                var views = ActivityLauncher.WidgetViews(id);
                Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.guardAlarmStatus));
                // The active alarms are joined with ", " into the alert text, and the guard status
                // is hidden while it shows.
                Assert.Equal("Антиограбление, Взлом", views.GetText(Resource.Id.guardAlarmStatus));
                Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.guardStatus));
                Assert.Equal(Resource.Drawable.red_lock, views.GetImageResource(Resource.Id.guardIcon1));
                Assert.Equal(Resource.Drawable.red_lock, views.GetImageResource(Resource.Id.guardIcon2));
                // During an alarm, the open door is drawn with the error image instead of the blue
                // one.
                Assert.Equal(Resource.Drawable.car_error_door_1_open, views.GetImageResource(Resource.Id.DoorLFImageView));

                state["alarmStates"]["hijack"] = false;
                state["alarmStates"]["doorFrontLeft"] = false;
                Tick();

                views = ActivityLauncher.WidgetViews(id);
                // With no alarm left, the card inside is shown in the same alert view, and the
                // guard status comes back beside it.
                Assert.Equal("Метка в машине", views.GetText(Resource.Id.guardAlarmStatus));
                Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.guardStatus));
                // StartsWith is used because the status text may carry more after "Охрана".
                Assert.StartsWith("Охрана", views.GetText(Resource.Id.guardStatus));
                Assert.Equal(Resource.Drawable.car_blue_door_1_open, views.GetImageResource(Resource.Id.DoorLFImageView));
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }
        }

        [Fact]
        public void TheWidgetServiceTicksWhileTheScreenIsOnAndStopsWithTheLastWidget()
        {
            _app.Start();
            var id = ActivityLauncher.AddWidget<Widget>();
            try
            {
                // Adding a widget starts the service along with notification 1 and a single alarm
                // repeating every 60000 ms, one minute.
                Assert.Contains(ActivityLauncher.Services, s => s is WidgetService);
                Assert.True(ActivityLauncher.Notifications.ContainsKey(1));
                Assert.Equal(60000, Assert.Single(ActivityLauncher.Alarms).IntervalMillis);

                // Turning the screen off cancels the alarm, and turning it on sets it again.
                ActivityLauncher.SendBroadcast(new Intent(Intent.ActionScreenOff));
                Assert.Empty(ActivityLauncher.Alarms);
                ActivityLauncher.SendBroadcast(new Intent(Intent.ActionScreenOn));
                Assert.Single(ActivityLauncher.Alarms);
            }
            finally
            {
                ActivityLauncher.DeleteWidget(id);
            }

            // Deleting the last widget stops the service and removes its notification and alarm.
            Assert.DoesNotContain(ActivityLauncher.Services, s => s is WidgetService);
            Assert.False(ActivityLauncher.Notifications.ContainsKey(1));
            Assert.Empty(ActivityLauncher.Alarms);
        }

        /// <summary>Waits for the first-use hint the page shows and closes it as the user does.</summary>
        private void CloseHint()
        {
            _app.WaitUntil(() => _app.Page.GetType().Name.StartsWith("Tooltip", StringComparison.Ordinal), "the hint");
            // Reads TooltipOkCommand by reflection from whatever view model the hint page is bound
            // to, so one helper closes any hint; a page without that property fails with a
            // NullReferenceException.
            _app.Tap((System.Windows.Input.ICommand)_app.Page.BindingContext.GetType().GetProperty("TooltipOkCommand").GetValue(_app.Page.BindingContext));
        }

        /// <summary>The widget service's minute comes round: its alarm goes off and its fetch is drawn.</summary>
        private void Tick()
        {
            ActivityLauncher.FireAlarms();
            // WaitIdle lets the fetch finish and be drawn before the test reads the views.
            _app.WaitIdle();
        }

        /// <summary>A tap on the widget's view holding the pending intent.</summary>
        private void Tap(PendingIntent pendingIntent)
        {
            // The pending intent is sent on the app's UI thread, as a tap would send it.
            _app.Do(() => pendingIntent.Send());
        }

        private static void AssertRetryState(RemoteViews views, string message)
        {
            // The retry state shows the progress block with the message, hides the content and
            // keeps the retry icon tappable.
            Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.widget_progress_block));
            Assert.Equal(ViewStates.Gone, views.GetVisibility(Resource.Id.ContentContainer));
            Assert.Equal(message, views.GetText(Resource.Id.widget_message2));
            Assert.Equal(ViewStates.Visible, views.GetVisibility(Resource.Id.widget_icon));
            Assert.NotNull(views.GetOnClickPendingIntent(Resource.Id.widget_icon));
        }

        /// <summary>The indicator blocks the widget shows, in their order.</summary>
        private static string[] VisibleIndicators(RemoteViews views)
        {
            // Gathers the Resource.Id fields whose names end in BlockLinearLayout and keeps those
            // visible in the views. It orders them by IndicatorOrder; for example, mileage (index
            // 13) sorts after balance (index 0).
            return typeof(Resource.Id).GetFields()
                .Where(f => f.Name.EndsWith("BlockLinearLayout", StringComparison.Ordinal))
                .Where(f => views.GetVisibility((int)f.GetValue(null)) == ViewStates.Visible)
                .OrderBy(f => IndicatorOrder.IndexOf(f.Name))
                .Select(f => f.Name).ToArray();
        }

        /// <summary>The launcher opens the widget's configuration activity for the widget just placed.</summary>
        private WidgetConfigActivity Configure(int id)
        {
            // The intent carries the widget id as appWidgetId; WaitIdle lets the activity show its
            // dialog before callers read Dialogs.Last().
            var config = ActivityLauncher.Start<WidgetConfigActivity>(
                new Intent(ActivityLauncher.App, typeof(WidgetConfigActivity)).PutExtra("appWidgetId", id));
            _app.WaitIdle();
            return config;
        }
    }
}
