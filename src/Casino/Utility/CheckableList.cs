/*
 * Wraps a list of loosely typed values, usually one parsed from JSON, and reads entries by
 * position as a requested type. Every reader starts from one of two lookups: TryGetRaw reports an
 * index outside the list as missing, and GetRawStrict throws for it. Whole-number and number
 * checks go to CheckableDictionary's TryGetWhole and IsNumber, so list and dictionary judge values
 * by the same code. Nested dictionaries and lists come back either raw or wrapped in a checkable
 * type. Wrap builds such a wrapper through the parameterless constructor and then fills it with
 * SetData.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Typed, checked reads by index over a list, mostly the List&lt;object&gt; that Json gives
    /// for a server array. The rules are CheckableDictionary's, with an index for a key: GetX(i)
    /// and GetX(i, defaultValue) give the default for an index out of range or a value of another
    /// kind; GetXStrict(i) throws ArgumentOutOfRangeException or InvalidCastException.
    /// </summary>
    public class CheckableList
    {
        /// <summary>
        /// Never null after construction. When given a List&lt;object&gt;, this is that same list
        /// and not a copy, so changes made by the caller or through rawData show up in every read.
        /// </summary>
        private List<object> data;

        public CheckableList() : this(null)
        {
        }

        /// <summary>
        /// A null list gives an empty one; a list that isn't a List&lt;object&gt; is copied.
        /// </summary>
        public CheckableList(IList<object> list)
        {
            SetData(list);
        }

        /// <summary>
        /// Protected so that Wrap can fill an instance that new T() has already built with an empty
        /// list.
        /// </summary>
        protected void SetData(IList<object> list)
        {
            if (list == null)
            {
                data = new List<object>();
            }
            else
            {
                data = list as List<object> ?? new List<object>(list);
            }
        }

        /// <summary>
        /// Hands out the internal list itself, not a copy, so edits through it change what the
        /// getters return.
        /// </summary>
        public List<object> rawData
        {
            get { return data; }
        }

        public int Count
        {
            get { return data.Count; }
        }

        /// <summary>
        /// Returns null both for an index out of range and for a stored null, so the two cases look
        /// the same here.
        /// </summary>
        public object GetObject(int index)
        {
            object value;
            return TryGetRaw(index, out value) ? value : null;
        }

        public string GetString(int index)
        {
            return GetString(index, null);
        }

        public string GetString(int index, string defaultValue)
        {
            object value;
            // A stored null or a non-string value falls back to defaultValue, the same as a
            // missing index.
            if (TryGetRaw(index, out value) && value is string)
            {
                return (string)value;
            }
            return defaultValue;
        }

        public string GetStringStrict(int index)
        {
            object value = GetRawStrict(index);
            if (value is string)
            {
                return (string)value;
            }
            throw WrongType(index, value, "string");
        }

        public int GetInt(int index)
        {
            return GetInt(index, 0);
        }

        public int GetInt(int index, int defaultValue)
        {
            object value;
            long whole;
            // The int bounds are handed to TryGetWhole. The long is narrowed with a cast only when
            // that check succeeds.
            if (TryGetRaw(index, out value) && CheckableDictionary.TryGetWhole(value, int.MinValue, int.MaxValue, out whole))
            {
                return (int)whole;
            }
            return defaultValue;
        }

        public int GetIntStrict(int index)
        {
            object value = GetRawStrict(index);
            long whole;
            if (CheckableDictionary.TryGetWhole(value, int.MinValue, int.MaxValue, out whole))
            {
                return (int)whole;
            }
            throw WrongType(index, value, "int");
        }

        public uint GetUnsignedIntStrict(int index)
        {
            object value = GetRawStrict(index);
            long whole;
            if (CheckableDictionary.TryGetWhole(value, uint.MinValue, uint.MaxValue, out whole))
            {
                // uint.MinValue and uint.MaxValue widen to long, so the same long-based check
                // covers the unsigned range before the cast.
                return (uint)whole;
            }
            throw WrongType(index, value, "uint");
        }

        public long GetLong(int index)
        {
            return GetLong(index, 0);
        }

        public long GetLong(int index, long defaultValue)
        {
            object value;
            long whole;
            if (TryGetRaw(index, out value) && CheckableDictionary.TryGetWhole(value, long.MinValue, long.MaxValue, out whole))
            {
                return whole;
            }
            return defaultValue;
        }

        public long GetLongStrict(int index)
        {
            object value = GetRawStrict(index);
            long whole;
            if (CheckableDictionary.TryGetWhole(value, long.MinValue, long.MaxValue, out whole))
            {
                return whole;
            }
            throw WrongType(index, value, "long");
        }

        public double GetDouble(int index)
        {
            return GetDouble(index, 0.0);
        }

        public double GetDouble(int index, double defaultValue)
        {
            object value;
            if (TryGetRaw(index, out value) && CheckableDictionary.IsNumber(value))
            {
                // Any value that IsNumber accepts is converted, so a stored whole number such as 3
                // comes back as 3.0.
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        public Dictionary<string, object> GetDictionaryStrict(int index)
        {
            object value = GetRawStrict(index);
            Dictionary<string, object> dictionary = value as Dictionary<string, object>;
            if (dictionary == null)
            {
                throw WrongType(index, value, "dictionary");
            }
            return dictionary;
        }

        public T GetDictionaryCheckable<T>(int index) where T : CheckableDictionary, new()
        {
            // Uses the lenient GetObject, so a missing index, a stored null and a non-dictionary
            // value all give null instead of throwing.
            Dictionary<string, object> dictionary = GetObject(index) as Dictionary<string, object>;
            return dictionary == null ? null : CheckableDictionary.Wrap<T>(dictionary);
        }

        public T GetDictionaryCheckableStrict<T>(int index) where T : CheckableDictionary, new()
        {
            // Applies the same checks and exceptions as GetDictionaryStrict, then uses
            // CheckableDictionary.Wrap to build the typed view.
            return CheckableDictionary.Wrap<T>(GetDictionaryStrict(index));
        }

        public CheckableDictionary GetDictionaryCheckableStrict(int index)
        {
            return GetDictionaryCheckableStrict<CheckableDictionary>(index);
        }

        public List<object> GetArrayStrict(int index)
        {
            object value = GetRawStrict(index);
            // Only a List<object> passes the cast, so another sequence type such as an object[]
            // throws as the wrong type.
            List<object> list = value as List<object>;
            if (list == null)
            {
                throw WrongType(index, value, "list");
            }
            return list;
        }

        public T GetArrayCheckable<T>(int index) where T : CheckableList, new()
        {
            List<object> list = GetObject(index) as List<object>;
            // The wrapper shares the nested list, because SetData keeps a List<object> as it is
            // given.
            return list == null ? null : Wrap<T>(list);
        }

        /// <summary>
        /// The data as JSON text.
        /// </summary>
        public override string ToString()
        {
            return Json.Serialize(data);
        }

        /// <summary>
        /// new T() runs the parameterless constructor, which creates an empty list; SetData then
        /// replaces it with the given one.
        /// </summary>
        internal static T Wrap<T>(List<object> list) where T : CheckableList, new()
        {
            T result = new T();
            result.SetData(list);
            return result;
        }

        private bool TryGetRaw(int index, out object value)
        {
            // Negative indexes are caught here as well, so the List indexer never throws for a
            // reader that takes a default.
            if (index < 0 || index >= data.Count)
            {
                value = null;
                return false;
            }
            value = data[index];
            return true;
        }

        private object GetRawStrict(int index)
        {
            if (index < 0 || index >= data.Count)
            {
                // The message includes the size; for example, index 5 on a list of 3 entries
                // reports that it has 3 entries.
                throw new ArgumentOutOfRangeException("index", index, string.Format("CheckableList has {0} entries", data.Count));
            }
            return data[index];
        }

        private static InvalidCastException WrongType(int index, object value, string expected)
        {
            // Names the runtime type it found, or "null". For example, a double at index 2 read as
            // a string gives "index=2 holds Double, not a string".
            return new InvalidCastException(string.Format("CheckableList index={0} holds {1}, not a {2}",
                index, value == null ? "null" : value.GetType().Name, expected));
        }
    }
}
