// Stands in for Android.App.PendingIntentFlags (Mono.Android).
using System;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }
}
