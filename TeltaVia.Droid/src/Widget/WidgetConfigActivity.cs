/*
 * Shows a dialog when a widget is placed: it either refuses the widget once more than one instance
 * id exists, or lets the user pick a light or dark theme and a background opacity. OnCreate first
 * sets a canceled result, fills the dialog from AppDataService and stores the id from the
 * launching intent. HandlerOk writes the choices back to AppDataService and returns Ok with that
 * id; HandlerCancel returns Canceled with it.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using TeltaVia.Droid.Widget.Services;

namespace TeltaVia.Droid.Widget
{
    [Activity(Label = "Виджет Автодозор", Theme = "@style/Theme.Config", Name = "net.braredex.plus.WidgetConfig")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_CONFIGURE" })]
    public class WidgetConfigActivity : Activity
    {
        // Id of the widget being configured, taken from the appWidgetId extra; 0 means none was
        // given.
        private int _mAppWidgetId;
        private AppWidgetManager _appWidgetManager;
        private AppDataService _appDataService;

        // Both helpers are created on first access and reused afterwards.
        private AppWidgetManager AppWidgetManager => _appWidgetManager ?? (_appWidgetManager = AppWidgetManager.GetInstance(this));
        private AppDataService AppDataService => _appDataService ?? (_appDataService = new AppDataService());
        private View ConfigLayout { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A canceled result stands until HandlerOk replaces it, so leaving the activity any
            // other way tells the host that the widget was not configured.
            SetResult(Result.Canceled);

            var name = new ComponentName(this, Class.FromType(typeof(Widget)).Name);
            var ids = AppWidgetManager.GetAppWidgetIds(name);

            // When more than one instance already exists, shows a limit dialog and deletes the
            // widget id being configured.
            if (ids.Length > 1)
            {
                var dialog = new AlertDialog.Builder(this);
                dialog.SetTitle(Resource.String.widget_limit_of_widgets_reached_title);
                dialog.SetMessage(Resource.String.widget_limit_of_widgets_reached_msg);
                dialog.SetNegativeButton(Resource.String.cancel, HandlerCancel);
                dialog.SetCancelable(false);
                dialog.Create();
                dialog.Show();

                // Only the id matching the extra is released; when the intent has no extras, the
                // nullable comparison is false and nothing is deleted.
                var host = new AppWidgetHost(this, 1);
                foreach (var id in ids)
                {
                    if (id == Intent.Extras?.GetInt("appWidgetId", 0))
                        host.DeleteAppWidgetId(id);
                }
            }
            else
            {
                var layoutInflater = LayoutInflater.From(this);
                var configDialog = new AlertDialog.Builder(this);
                configDialog.SetTitle(Resource.String.widget_config_settings_title);
                configDialog.SetPositiveButton(Resource.String.apply, HandlerOk);
                configDialog.SetNegativeButton(Resource.String.cancel, HandlerCancel);

                ConfigLayout = layoutInflater.Inflate(Resource.Layout.widgetconfiglayout, null);
                // A stored theme preselects its radio button; an empty or unknown value leaves the
                // layout's default checks.
                if (!string.IsNullOrWhiteSpace(AppDataService.WidgetTheme))
                {
                    var radioWidgetLight = ConfigLayout.FindViewById<RadioButton>(Resource.Id.widgetLight);
                    var radioWidgetDark = ConfigLayout.FindViewById<RadioButton>(Resource.Id.widgetDark);
                    var theme = AppDataService.WidgetTheme;
                    if (theme.Equals(Widget.WidgetThemeLight))
                    {
                        radioWidgetLight.Checked = true;
                        radioWidgetDark.Checked = false;
                    }
                    else if (theme.Equals(Widget.WidgetThemeDark))
                    {
                        radioWidgetLight.Checked = false;
                        radioWidgetDark.Checked = true;
                    }
                }
                var seekBar = ConfigLayout.FindViewById<SeekBar>(Resource.Id.widgetOpacity);
                seekBar.Progress = AppDataService.WidgetBackgroundOpacity;
                configDialog.SetView(ConfigLayout);
                configDialog.SetCancelable(false);
                configDialog.Create();
                configDialog.Show();
            }

            var extras = Intent.Extras;
            if (extras != null)
                _mAppWidgetId = extras.GetInt("appWidgetId", 0);

            // Without a widget id there is nothing to configure, so the activity closes with the
            // canceled result set above.
            if (_mAppWidgetId == 0)
                Finish();
        }

        // The result must carry appWidgetId for the host to accept the configured widget.
        void HandlerOk(object sender, DialogClickEventArgs e)
        {
            SaveWidgetSetting();
            var resultValue = new Intent();
            resultValue.PutExtra("appWidgetId", _mAppWidgetId);
            SetResult(Result.Ok, resultValue);
            Finish();
        }

        private void SaveWidgetSetting()
        {
            var radioWidgetLight = ConfigLayout.FindViewById<RadioButton>(Resource.Id.widgetLight);
            var radioWidgetDark = ConfigLayout.FindViewById<RadioButton>(Resource.Id.widgetDark);
            // When neither radio button is checked, the stored theme is left unchanged; opacity is
            // always saved from the seek bar.
            if (radioWidgetLight.Checked)
            {
                AppDataService.WidgetTheme = Widget.WidgetThemeLight;
            }
            else if (radioWidgetDark.Checked)
            {
                AppDataService.WidgetTheme = Widget.WidgetThemeDark;
            }

            var seekBar = ConfigLayout.FindViewById<SeekBar>(Resource.Id.widgetOpacity);
            AppDataService.WidgetBackgroundOpacity = seekBar.Progress;
        }

        // Returning Canceled tells the host to drop the widget being placed.
        void HandlerCancel(object sender, DialogClickEventArgs e)
        {
            var resultValue = new Intent();
            resultValue.PutExtra("appWidgetId", _mAppWidgetId);
            SetResult(Result.Canceled, resultValue);
            Finish();
        }
    }
}
