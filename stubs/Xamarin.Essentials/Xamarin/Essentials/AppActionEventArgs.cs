// Stands in for Xamarin.Essentials.AppActionEventArgs: the app shortcut the user tapped.
using System;

namespace Xamarin.Essentials
{
    public class AppActionEventArgs : EventArgs
    {
        public AppActionEventArgs(AppAction appAction)
        {
            AppAction = appAction;
        }

        public AppAction AppAction { get; }
    }
}
