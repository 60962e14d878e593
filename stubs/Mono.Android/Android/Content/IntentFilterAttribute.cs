// Stands in for Android.Content.IntentFilterAttribute (Mono.Android): the manifest intent filter of a component.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }
    }
}
