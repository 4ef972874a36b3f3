/*
 * Reverse lookup that scans the dictionary and returns the key of the first entry whose value
 * equals val under the default comparer, or default(T) when none matches.
 */
using System.Collections.Generic;

namespace ZennoTec
{
    public static class DictionaryMisc
    {
        /// <summary>
        /// get key by value
        /// </summary>
        public static T GetDictKeyByValue<T, W>(Dictionary<T, W> dict, W val)
        {
            T key = default(T);
            foreach (KeyValuePair<T, W> pair in dict)
            {
                if (EqualityComparer<W>.Default.Equals(pair.Value, val))
                {
                    key = pair.Key;
                    break;
                }
            }
            return key;
        }
    }
}
