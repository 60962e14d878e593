// Stands in for Android.Graphics.Typeface (Mono.Android): a font file from the app's assets.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    /// <summary>
    /// Keeps only the asset file's path and loads no font data, unlike Android's Typeface.
    /// </summary>
    public sealed class Typeface : Java.Lang.Object
    {
        private Typeface(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            var file = mgr.GetPath(path);
            if (!File.Exists(file))
                throw new InvalidOperationException("native typeface cannot be made: " + path);
            return new Typeface(file);
        }
    }
}
