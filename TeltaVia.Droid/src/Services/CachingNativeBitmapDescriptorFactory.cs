/*
 * Wraps the library's default factory, caching native descriptors by Id so repeated markers with
 * the same Id share one native bitmap.
 */
using Android.Gms.Maps.Model;
using System.Collections.Concurrent;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using BitmapDescriptor = Android.Gms.Maps.Model.BitmapDescriptor;

namespace TeltaVia.Droid.Services
{
    public sealed class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        readonly ConcurrentDictionary<string, BitmapDescriptor> _cache = new ConcurrentDictionary<string, BitmapDescriptor>();

        public BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
        {
            var defaultFactory = DefaultBitmapDescriptorFactory.Instance;

            if (!string.IsNullOrEmpty(descriptor.Id))
            {
                // The first descriptor converted for an Id stays cached for the life of this
                // instance; GetOrAdd may call the factory twice under contention but stores one
                // result.
                return _cache.GetOrAdd(descriptor.Id, _ => defaultFactory.ToNative(descriptor));
            }

            // Descriptors without an Id are converted anew on every call.
            return defaultFactory.ToNative(descriptor);
        }
    }
}
