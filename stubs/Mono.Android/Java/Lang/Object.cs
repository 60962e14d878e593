// Stands in for Java.Lang.Object (Mono.Android): the base of the Android types; there is no Java peer to release.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
