/*
 * Reads a nullable-valued dictionary entry, giving default(T), such as 0 for int, when the key is
 * missing or its value is null.
 */
using System.Collections.Generic;

namespace TeltaVia.Services.State
{
    internal static class StateDictionaryExtensions
    {
        internal static T SafeGet<T>(this Dictionary<string, T?>  dict, string key) where T: struct
        {
            if (!dict.ContainsKey(key))
            {
                return default(T);
            }
            return dict[key].GetValueOrDefault();
        }
    }
}
