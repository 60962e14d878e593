// Stands in for Android.Content.ComponentName (Mono.Android): a package and a class name.
namespace Android.Content
{
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, string className)
        {
            PackageName = context?.PackageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }
}
