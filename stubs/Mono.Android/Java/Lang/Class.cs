// Stands in for Java.Lang.Class (Mono.Android): the Java class of a managed Android type, named by its full type name.
using System;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        private readonly Type _type;

        private Class(Type type)
        {
            _type = type;
        }

        public string Name => _type.FullName;

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }
}
