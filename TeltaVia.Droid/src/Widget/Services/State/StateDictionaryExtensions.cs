/*
 * Reads a nullable map entry, giving default(T), such as false for bool, when the key is missing
 * or its value is null.
 */
using System.Collections.Generic;
namespace TeltaVia.Droid.Widget.Services.State
{
    internal static class StateDictionaryExtensions
    {
        internal static T SafeGetValue<T>(this Dictionary<string, T?> dict, string key) where T : struct
        {
            return !dict.ContainsKey(key) ? default : dict[key] ?? default;
        }
    }
}
