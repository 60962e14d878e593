// Stands in for Android.Graphics.BitmapFactory (Mono.Android): decodes PNG drawables; anything else (or an unknown
// id) gives null, as on Android.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static Bitmap DecodeResource(Resources res, int id)
        {
            var file = Resources.FindFile("drawable", res.GetResourceName(id, "drawable"));
            if (file == null)
                return null;

            var bytes = File.ReadAllBytes(file);
            return bytes.AsSpan().StartsWith(PngSignature) ? new Bitmap(bytes) : null;
        }
    }
}
