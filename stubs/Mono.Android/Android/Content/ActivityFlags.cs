// Stands in for Android.Content.ActivityFlags (Mono.Android).
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 67108864,
        PreviousIsTop = 16777216,
        SingleTop = 536870912
    }
}
