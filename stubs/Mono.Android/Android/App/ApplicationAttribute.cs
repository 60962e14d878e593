// Stands in for Android.App.ApplicationAttribute (Mono.Android): marks the app's Application class, which the phone
// creates (and starts) as the app's process starts.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }
}
