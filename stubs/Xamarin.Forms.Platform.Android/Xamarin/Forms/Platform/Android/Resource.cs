// Stands in for Xamarin.Forms.Platform.Android.Resource: the generated ids of the resources the platform uses.
namespace Xamarin.Forms.Platform.Android
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public static int actionBarSize = 0x7f030003;
        }
    }
}
