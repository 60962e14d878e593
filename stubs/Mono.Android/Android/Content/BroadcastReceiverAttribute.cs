// Stands in for Android.Content.BroadcastReceiverAttribute (Mono.Android): the manifest entry of a receiver.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Label { get; set; }

        public string Permission { get; set; }
    }
}
