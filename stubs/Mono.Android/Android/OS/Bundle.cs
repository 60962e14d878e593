// Stands in for Android.OS.Bundle (Mono.Android): a key/value map of extras.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public int GetInt(string key, int defaultValue)
        {
            return Get(key) is int value ? value : defaultValue;
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public ICollection<string> KeySet()
        {
            // A copy, while Android returns the map's live key set.
            return new List<string>(_values.Keys);
        }

        internal object Get(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : null;
        }

        internal void Put(string key, object value)
        {
            _values[key] = value;
        }

        internal void PutAll(Bundle other)
        {
            foreach (var pair in other._values)
                _values[pair.Key] = pair.Value;
        }
    }
}
