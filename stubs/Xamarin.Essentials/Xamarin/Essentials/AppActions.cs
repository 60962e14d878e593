// Stands in for Xamarin.Essentials.AppActions (Android build): the shortcuts set are recorded (StandIn.Requests) and
// given to the launcher as dynamic shortcuts, each an intent with the app-action extras; such an intent handed in by
// Platform.OnResume / OnNewIntent raises OnAppAction with its shortcut.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public static class AppActions
    {
        private const string ExtraId = "Xamarin.Essentials.AppAction.Id";
        private const string ExtraTitle = "Xamarin.Essentials.AppAction.Title";

        public static event EventHandler<AppActionEventArgs> OnAppAction;

        public static Task SetAsync(IEnumerable<AppAction> actions)
        {
            var list = actions.ToList();
            StandIn.Record("AppActions.SetAsync", list, false);

            var context = Application.Context;
            var shortcuts = list.Select(action => new ShortcutInfo.Builder(context, action.Id)
                .SetShortLabel(action.Title)
                .SetIntent(new Intent(Platform.Intent.ActionAppAction).PutExtra(ExtraId, action.Id).PutExtra(ExtraTitle, action.Title))
                .Build()).ToList();
            ((ShortcutManager)context.GetSystemService(Context.ShortcutService)).SetDynamicShortcuts(shortcuts);
            return Task.CompletedTask;
        }

        /// <summary>An intent of a shortcut raises OnAppAction with it; any other intent does nothing.</summary>
        internal static void Handle(Intent intent)
        {
            if (intent?.Action != Platform.Intent.ActionAppAction)
                return;
            var action = new AppAction(intent.GetStringExtra(ExtraId), intent.GetStringExtra(ExtraTitle));
            OnAppAction?.Invoke(Platform.CurrentActivity, new AppActionEventArgs(action));
        }
    }
}
