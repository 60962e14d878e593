// Stands in for Android.App.MetaDataAttribute (Mono.Android): a manifest meta-data entry of a component.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Resource { get; set; }
    }
}
