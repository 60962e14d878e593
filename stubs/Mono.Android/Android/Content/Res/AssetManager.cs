// Stands in for Android.Content.Res.AssetManager (Mono.Android): the app's Assets folder copied beside the app.
using System;
using System.IO;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal string GetPath(string fileName)
        {
            return Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
        }
    }
}
