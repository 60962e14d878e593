// Stands in for Android.Content.IntentFilter (Mono.Android): the actions a runtime receiver listens to.
using System.Collections.Generic;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        internal bool Matches(Intent intent)
        {
            return _actions.Contains(intent.Action);
        }
    }
}
