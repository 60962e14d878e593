// Stands in for Xamarin.Essentials.Preferences (Android build): each preferences file (the default one or a shared
// name) is a JSON file in DataDirectory/shared_prefs. Setting a null string removes the key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Android.App;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Xamarin.Essentials, this stub has no ContainsKey or Remove, and only string has Get
    /// and Set overloads without a shared name.
    /// </summary>
    public static class Preferences
    {
        private static readonly Dictionary<string, JsonObject> Files = new Dictionary<string, JsonObject>();

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);

        public static void Set(string key, string value) => Set(key, value, null);

        public static void Clear() => Clear(null);

        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static int Get(string key, int defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static double Get(string key, double defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static float Get(string key, float defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static long Get(string key, long defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => DateTime.FromBinary(Read(key, defaultValue.ToBinary(), sharedName));

        public static void Set(string key, string value, string sharedName) => Write(key, value == null ? null : JsonValue.Create(value), sharedName);

        public static void Set(string key, bool value, string sharedName) => Write(key, JsonValue.Create(value), sharedName);

        public static void Set(string key, int value, string sharedName) => Write(key, JsonValue.Create(value), sharedName);

        public static void Set(string key, double value, string sharedName) => Write(key, JsonValue.Create(value), sharedName);

        public static void Set(string key, float value, string sharedName) => Write(key, JsonValue.Create(value), sharedName);

        public static void Set(string key, long value, string sharedName) => Write(key, JsonValue.Create(value), sharedName);

        public static void Set(string key, DateTime value, string sharedName) => Write(key, JsonValue.Create(value.ToBinary()), sharedName);

        public static void Clear(string sharedName)
        {
            lock (Files)
            {
                var path = GetPath(sharedName);
                Files[path] = new JsonObject();
                File.Delete(path);
            }
        }

        private static T Read<T>(string key, T defaultValue, string sharedName)
        {
            lock (Files)
            {
                var node = Load(GetPath(sharedName))[key];
                try
                {
                    return node != null ? node.GetValue<T>() : defaultValue;
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException)
                {
                    // Stored under another type: the default, as for a missing key.
                    return defaultValue;
                }
            }
        }

        private static void Write(string key, JsonNode value, string sharedName)
        {
            lock (Files)
            {
                var path = GetPath(sharedName);
                var values = Load(path);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToJsonString());
            }
        }

        private static JsonObject Load(string path)
        {
            if (!Files.TryGetValue(path, out var values))
            {
                values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
                Files[path] = values;
            }
            return values;
        }

        private static string GetPath(string sharedName)
        {
            var name = string.IsNullOrWhiteSpace(sharedName) ? ActivityLauncher.PackageName + "_preferences" : sharedName;
            return Path.Combine(StandIn.DataDirectory, "shared_prefs", name + ".json");
        }
    }
}
