// Stands in for Android.OS.Handler (Mono.Android): posts work to a looper's thread.
using System;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }
    }
}
