/*
 * Stores values under names of the form prefix_number, grouped in a dictionary keyed by prefix
 * with a list of (suffix, value) pairs for each prefix. A key that does not end in an underscore
 * and digits is stored whole, with suffix "*". Add, Remove and Contains split keys the same way.
 * Get first tries the whole key as a prefix before splitting, and GetList takes a bare prefix.
 * Enumeration and CopyTo walk groups in dictionary order and entries in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Agilent.Physics.Logging;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// ADS container class (agilentified boards internal logic only) 
    /// </summary>
    public class HardwareElementList<T> : IEnumerable<T>
    {
        public HardwareElementList()
        {
            m_HardwareElements = new Dictionary<string, List<KeyValuePair<string, T>>>();
            // The greedy prefix puts the split at the last underscore: "rx_dif_12" gives "rx_dif"
            // and "12".
            m_SplitRegex = new Regex("(?<prefix>.+)_(?<suffix>\\d+)$", RegexOptions.IgnoreCase);
            m_NumberOfEntries = 0;
        }

        public uint Count
        {
            get { return m_NumberOfEntries; }
        }

        /// <summary>
        /// Duplicates are not rejected: a second Add with the same prefix and suffix appends
        /// another pair and raises Count, and Remove then takes out only the first.
        /// </summary>
        public void Add(string key, T value)
        {
            string[] result = SplitKey(key);

            List<KeyValuePair<string, T>> element;
            m_HardwareElements.TryGetValue(result[0], out element);
            if (element != null)
            {
                element.Add(new KeyValuePair<string, T>(result[1], value));
                m_NumberOfEntries++;
            }
            else
            {
                List<KeyValuePair<string, T>> newElement = new List<KeyValuePair<string, T>>();
                newElement.Add(new KeyValuePair<string, T>(result[1], value));
                m_HardwareElements.Add(result[0], newElement);
                m_NumberOfEntries++;
            }
        }

        /// <summary>
        /// Removing from the list inside foreach only works because the loop breaks right after.
        /// </summary>
        public bool Remove(string key)
        {
            bool removed = false;
            string[] result = SplitKey(key);
            List<KeyValuePair<string, T>> element;
            m_HardwareElements.TryGetValue(result[0], out element);
            if (element != null)
            {
                foreach (KeyValuePair<string, T> kvp in element)
                {
                    if (string.Equals(kvp.Key, result[1]))
                    {
                        element.Remove(kvp);
                        m_NumberOfEntries--;
                        removed = true;
                        break;
                    }
                }
            }
            return removed;
        }

        public void Clear()
        {
            m_HardwareElements.Clear();
            m_NumberOfEntries = 0;
        }

        /// <remarks>
        /// Get returns an instance based on the following searchstrategy:
        /// 1. search key without parsing
        /// 2. parse key and search for defaultSuffix
        /// 3. parse key and search for smallest suffix
        /// </remarks>
        public T Get(string key, string defaultSuffix)
        {
            T retVal;
            retVal = default(T);

            string[] result = new string[2];

            string suffix = null;

            List<KeyValuePair<string, T>> element;
            // A key that is itself a group name becomes a wildcard lookup even if it looks like
            // prefix_number. After Add("rx_1_2"), Get("rx_1") searches group "rx_1", not suffix 1
            // of "rx".
            m_HardwareElements.TryGetValue(key, out element);
            if (element != null)
            {
                result[0] = key;
                result[1] = "*";
            }
            else
            {
                result = SplitKey(key);
                m_HardwareElements.TryGetValue(result[0], out element);
            }
            if (element != null)
            {
                // The first entry whose suffix is "*" or equals defaultSuffix ends the search.
                // Otherwise the smallest suffix by string comparison wins, so "10" beats "9".
                if (string.Compare(result[1], "*") == 0)
                {
                    foreach (KeyValuePair<string, T> hw in element)
                    {
                        string entry = hw.Key;

                        if (string.Compare(entry, result[1]) == 0)
                        {
                            /* direct hit for the wildcard object */
                            retVal = hw.Value;
                            break;
                        }
                        else if (defaultSuffix != null && string.Compare(entry, defaultSuffix) == 0)
                        {
                            /* hw at position 0 is default */
                            retVal = hw.Value;
                            break;
                        }
                        else if (suffix == null)
                        {
                            suffix = entry;
                            retVal = hw.Value;
                        }
                        else if (string.Compare(entry, suffix) < 0)
                        {
                            suffix = entry;
                            retVal = hw.Value;
                        }
                    }
                }
                else
                {
                    // With an explicit suffix, only an exact match is returned; otherwise
                    // default(T).
                    foreach (KeyValuePair<string, T> kvp  in element)
                    {
                        string entry = kvp.Key;
                        if (string.Compare(entry, result[1]) == 0)
                        {
                            retVal = kvp.Value;
                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// No splitting is done. Returns a new list in insertion order, or null for an unknown
        /// prefix.
        /// </summary>
        public List<T> GetList(string name)
        {
            List<KeyValuePair<string, T>> element;
            m_HardwareElements.TryGetValue(name, out element);
            if (element != null)
            {
                List<T> hwList = new List<T>();
                foreach (KeyValuePair<string, T> hw in element)
                {
                    hwList.Add(hw.Value);
                }
                return hwList;
            }

            return null;
        }

        /// <summary>
        /// A key without a numeric suffix matches only values added without one.
        /// </summary>
        public bool Contains(string key)
        {
            bool contains = false;
            string[] result = SplitKey(key);

            List<KeyValuePair<string, T>> element;
            m_HardwareElements.TryGetValue(result[0], out element);
            if (element != null)
            {
                foreach (KeyValuePair<string, T> kvp in element)
                {
                    if (result[1].Equals(kvp.Key))
                    {
                        contains = true;
                        break;
                    }
                }
            }

            return contains;
        }

        /// <summary>
        /// Writes Count values from arrayIndex on. Array.SetValue throws if the array is too short
        /// or of an incompatible type.
        /// </summary>
        public void CopyTo(Array array, int arrayIndex)
        {
            foreach (KeyValuePair<string, List<KeyValuePair<string, T>>> kvp in m_HardwareElements)
            {
                foreach (KeyValuePair<string, T> hw in kvp.Value)
                {
                    array.SetValue(hw.Value, arrayIndex++);
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (KeyValuePair<string, List<KeyValuePair<string, T>>> kvp in m_HardwareElements)
            {
                foreach (KeyValuePair<string, T> hw in kvp.Value)
                {
                    yield return hw.Value;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Returns {prefix, suffix} or {key, "*"}; a null key makes Regex.Match throw.
        /// </summary>
        private string[] SplitKey(string key)
        {
            string[] result = new string[2];

            Match match = m_SplitRegex.Match(key);
            if (match.Success)
            {
                result[0] = match.Result("${prefix}");
                result[1] = match.Result("${suffix}");
            }
            else
            {
                result[0] = key;
                result[1] = "*";
            }

            return result;
        }

        private Dictionary<string, List<KeyValuePair<string, T>>> m_HardwareElements;
        private Regex m_SplitRegex;
        /// <summary>
        /// Kept in step by Add, Remove and Clear. Groups emptied by Remove stay in the dictionary,
        /// so GetList then returns an empty list rather than null.
        /// </summary>
        private uint m_NumberOfEntries;
    }
}
