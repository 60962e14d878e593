// Stands in for Android.Runtime.ResourceDesignerAttribute (Mono.Android): names the app's generated Resource class,
// which the stand-in Resources reads to turn names into ids and back.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}
