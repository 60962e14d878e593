// Stands in for Android.Graphics.Bitmap (Mono.Android): an image decoded from a PNG resource; it compresses back
// to the same PNG.
using System.IO;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly byte[] _png;

        internal Bitmap(byte[] png)
        {
            _png = png;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(_png, 0, _png.Length);
            return true;
        }

        public enum CompressFormat
        {
            Png
        }
    }
}
