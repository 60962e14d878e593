// Stands in for Android.Gms.Maps.Model.BitmapDescriptor (Xamarin.GooglePlayServices.Maps): a native marker image.
namespace Android.Gms.Maps.Model
{
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(byte[] image)
        {
            Image = image;
        }

        public byte[] Image { get; }
    }
}
