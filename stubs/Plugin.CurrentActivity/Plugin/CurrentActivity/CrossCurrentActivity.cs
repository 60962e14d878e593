// Stands in for Plugin.CurrentActivity.CrossCurrentActivity (Plugin.CurrentActivity).
namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
