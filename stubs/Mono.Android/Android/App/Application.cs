// Stands in for Android.App.Application (Mono.Android): the process's application context; it tells the lifecycle
// callbacks registered with it when one of its activities is destroyed.
using System.Collections.Generic;

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public static Android.Content.Context Context => ActivityLauncher.App;

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
                _callbacks.Add(callback);
        }

        internal void DispatchActivityDestroyed(Activity activity)
        {
            List<IActivityLifecycleCallbacks> callbacks;
            lock (_callbacks)
                callbacks = new List<IActivityLifecycleCallbacks>(_callbacks);
            foreach (var callback in callbacks)
                callback.OnActivityDestroyed(activity);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityDestroyed(Activity activity);
        }
    }
}
