// Stands in for Android.App.Application (Mono.Android): the process's application context (the app's own Application
// class once its process has started, see ActivityLauncher); it tells the lifecycle callbacks registered with it
// when one of its activities is destroyed.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Android.Content.Context Context => ActivityLauncher.App;

        /// <summary>The process starts: called before any activity, service or receiver of the app.</summary>
        public virtual void OnCreate()
        {
        }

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
