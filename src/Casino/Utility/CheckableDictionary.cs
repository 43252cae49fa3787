using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Typed, checked reads over a string-keyed map, mostly the Dictionary&lt;string, object&gt;
    /// that Json gives for server data. Each getter accepts only a value of its own kind:
    /// - GetX(key, defaultValue) returns defaultValue, and GetX(key) the type's default (0, false,
    ///   null), when the key is missing or its value is of another kind;
    /// - GetXStrict(key) throws KeyNotFoundException for a missing key and InvalidCastException
    ///   for a value of another kind.
    /// The number getters take any whole number (JSON gives long) that fits the asked type, and
    /// a floating value only when it has no fraction; they don't parse strings (GetIntFromString
    /// does). GetDouble and GetFloat take any number. GetString takes only strings.
    /// The map is wrapped, not copied: AddDataItem changes the dictionary it was built on.
    /// </summary>
    public class CheckableDictionary
    {
        private Dictionary<string, object> data;

        public CheckableDictionary() : this(null)
        {
        }

        /// <summary>
        /// A null map gives an empty dictionary; a map that isn't a Dictionary is copied.
        /// </summary>
        public CheckableDictionary(IDictionary<string, object> dictionary)
        {
            SetData(dictionary);
        }

        protected void SetData(IDictionary<string, object> dictionary)
        {
            if (dictionary == null)
            {
                data = new Dictionary<string, object>();
            }
            else
            {
                data = dictionary as Dictionary<string, object> ?? new Dictionary<string, object>(dictionary);
            }
        }

        public Dictionary<string, object> rawData
        {
            get { return data; }
        }

        public ICollection<string> keys
        {
            get { return data.Keys; }
        }

        public int Count
        {
            get { return data.Count; }
        }

        public bool Contains(string key)
        {
            return key != null && data.ContainsKey(key);
        }

        /// <summary>
        /// True when the key is present and its value is a T (a JSON whole number is a long, not
        /// an int).
        /// </summary>
        public bool KeyIsType<T>(string key)
        {
            object value;
            return TryGetRaw(key, out value) && value is T;
        }

        /// <summary>
        /// Sets the key, adding it or replacing its value.
        /// </summary>
        public void AddDataItem(string key, object value)
        {
            data[key] = value;
        }

        public object GetObject(string key)
        {
            object value;
            return TryGetRaw(key, out value) ? value : null;
        }

        /// <summary>
        /// The value of the first of the keys that is present, whatever its kind, or null.
        /// </summary>
        public object GetTargetObject(string[] keys)
        {
            if (keys == null)
            {
                return null;
            }
            foreach (string key in keys)
            {
                object value;
                if (TryGetRaw(key, out value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// The string of the first of the keys (in priority order) that holds one; null when none
        /// does.
        /// </summary>
        public string GetTargetString(string[] keys)
        {
            if (keys == null)
            {
                return null;
            }
            foreach (string key in keys)
            {
                object value;
                if (TryGetRaw(key, out value) && value is string)
                {
                    return (string)value;
                }
            }
            return null;
        }

        #region Strings

        public string GetString(string key)
        {
            return GetString(key, null);
        }

        public string GetString(string key, string defaultValue)
        {
            object value;
            if (TryGetRaw(key, out value) && value is string)
            {
                return (string)value;
            }
            return defaultValue;
        }

        public string GetStringStrict(string key)
        {
            object value = GetRawStrict(key);
            if (value is string)
            {
                return (string)value;
            }
            throw WrongType(key, value, "string");
        }

        #endregion

        #region Booleans

        public bool GetBool(string key)
        {
            return GetBool(key, false);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            object value;
            if (TryGetRaw(key, out value) && value is bool)
            {
                return (bool)value;
            }
            return defaultValue;
        }

        public bool GetBoolStrict(string key)
        {
            object value = GetRawStrict(key);
            if (value is bool)
            {
                return (bool)value;
            }
            throw WrongType(key, value, "bool");
        }

        #endregion

        #region Numbers

        public int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            object value;
            long whole;
            if (TryGetRaw(key, out value) && TryGetWhole(value, int.MinValue, int.MaxValue, out whole))
            {
                return (int)whole;
            }
            return defaultValue;
        }

        public int GetIntStrict(string key)
        {
            object value = GetRawStrict(key);
            long whole;
            if (TryGetWhole(value, int.MinValue, int.MaxValue, out whole))
            {
                return (int)whole;
            }
            throw WrongType(key, value, "int");
        }

        /// <summary>
        /// GetInt, then held to min..max.
        /// </summary>
        public int GetIntClamped(string key, int min, int max)
        {
            return Math.Min(Math.Max(GetInt(key, min), min), max);
        }

        /// <summary>
        /// For values the server sends as text: a string holding a whole number is parsed, and a
        /// number is taken as GetInt takes it; anything else gives defaultValue.
        /// </summary>
        public int GetIntFromString(string key, int defaultValue)
        {
            object value;
            if (!TryGetRaw(key, out value))
            {
                return defaultValue;
            }
            string text = value as string;
            if (text != null)
            {
                int parsed;
                return int.TryParse(text.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out parsed) ? parsed : defaultValue;
            }
            long whole;
            return TryGetWhole(value, int.MinValue, int.MaxValue, out whole) ? (int)whole : defaultValue;
        }

        public uint GetUnsignedInt(string key, uint defaultValue)
        {
            object value;
            long whole;
            if (TryGetRaw(key, out value) && TryGetWhole(value, uint.MinValue, uint.MaxValue, out whole))
            {
                return (uint)whole;
            }
            return defaultValue;
        }

        public uint GetUnsignedIntStrict(string key)
        {
            object value = GetRawStrict(key);
            long whole;
            if (TryGetWhole(value, uint.MinValue, uint.MaxValue, out whole))
            {
                return (uint)whole;
            }
            throw WrongType(key, value, "uint");
        }

        public long GetLong(string key)
        {
            return GetLong(key, 0);
        }

        public long GetLong(string key, long defaultValue)
        {
            object value;
            long whole;
            if (TryGetRaw(key, out value) && TryGetWhole(value, long.MinValue, long.MaxValue, out whole))
            {
                return whole;
            }
            return defaultValue;
        }

        public long GetInt64(string key, long defaultValue)
        {
            return GetLong(key, defaultValue);
        }

        public long GetLongStrict(string key)
        {
            object value = GetRawStrict(key);
            long whole;
            if (TryGetWhole(value, long.MinValue, long.MaxValue, out whole))
            {
                return whole;
            }
            throw WrongType(key, value, "long");
        }

        /// <summary>
        /// A negative number is of the wrong kind and gives 0.
        /// </summary>
        public ulong GetUnsignedLong(string key)
        {
            object value;
            if (TryGetRaw(key, out value))
            {
                if (value is ulong)
                {
                    return (ulong)value;
                }
                long whole;
                if (TryGetWhole(value, 0, long.MaxValue, out whole))
                {
                    return (ulong)whole;
                }
            }
            return 0;
        }

        public double GetDouble(string key)
        {
            return GetDouble(key, 0.0);
        }

        public double GetDouble(string key, double defaultValue)
        {
            object value;
            if (TryGetRaw(key, out value) && IsNumber(value))
            {
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        public float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public float GetFloat(string key, float defaultValue)
        {
            object value;
            if (TryGetRaw(key, out value) && IsNumber(value))
            {
                return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        /// <summary>
        /// A whole-number list; missing, not a list, or holding anything but whole numbers gives
        /// defaultValue.
        /// </summary>
        public List<int> GetListInt(string key, List<int> defaultValue)
        {
            IList list = GetObject(key) as IList;
            if (list == null)
            {
                return defaultValue;
            }
            List<int> result = new List<int>(list.Count);
            foreach (object item in list)
            {
                long whole;
                if (!TryGetWhole(item, int.MinValue, int.MaxValue, out whole))
                {
                    return defaultValue;
                }
                result.Add((int)whole);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// An enum member given by its exact name or by its number; any other value, or a name or
        /// number that T doesn't define, gives defaultValue.
        /// </summary>
        public T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            object value;
            if (!TryGetRaw(key, out value) || value == null || !typeof(T).IsEnum)
            {
                return defaultValue;
            }

            string text = value as string;
            if (text != null)
            {
                T parsed;
                if (Enum.TryParse<T>(text, false, out parsed) && Enum.IsDefined(typeof(T), parsed))
                {
                    return parsed;
                }
                return defaultValue;
            }

            long whole;
            if (TryGetWhole(value, long.MinValue, long.MaxValue, out whole))
            {
                object member = Enum.ToObject(typeof(T), whole);
                if (Enum.IsDefined(typeof(T), member))
                {
                    return (T)member;
                }
            }
            return defaultValue;
        }

        #region Dictionaries and lists

        public Dictionary<string, object> GetDictionary(string key)
        {
            return GetObject(key) as Dictionary<string, object>;
        }

        public Dictionary<string, object> GetDictionaryStrict(string key)
        {
            object value = GetRawStrict(key);
            Dictionary<string, object> dictionary = value as Dictionary<string, object>;
            if (dictionary == null)
            {
                throw WrongType(key, value, "dictionary");
            }
            return dictionary;
        }

        public T GetDictionaryCheckable<T>(string key) where T : CheckableDictionary, new()
        {
            return GetDictionaryCheckable<T>(key, null);
        }

        public T GetDictionaryCheckable<T>(string key, T defaultValue) where T : CheckableDictionary, new()
        {
            Dictionary<string, object> dictionary = GetDictionary(key);
            return dictionary == null ? defaultValue : Wrap<T>(dictionary);
        }

        public T GetDictionaryCheckableStrict<T>(string key) where T : CheckableDictionary, new()
        {
            return Wrap<T>(GetDictionaryStrict(key));
        }

        public CheckableDictionary GetDictionaryCheckableStrict(string key)
        {
            return GetDictionaryCheckableStrict<CheckableDictionary>(key);
        }

        public List<object> GetArray(string key)
        {
            return GetObject(key) as List<object>;
        }

        public List<object> GetArrayStrict(string key)
        {
            object value = GetRawStrict(key);
            List<object> list = value as List<object>;
            if (list == null)
            {
                throw WrongType(key, value, "list");
            }
            return list;
        }

        public T GetArrayCheckable<T>(string key) where T : CheckableList, new()
        {
            return GetArrayCheckable<T>(key, null);
        }

        public T GetArrayCheckable<T>(string key, T defaultValue) where T : CheckableList, new()
        {
            List<object> list = GetArray(key);
            return list == null ? defaultValue : CheckableList.Wrap<T>(list);
        }

        /// <summary>
        /// Unlike the generic form, a missing or wrong-typed list gives an empty CheckableList,
        /// so the caller can test Count without a null check.
        /// </summary>
        public CheckableList GetArrayCheckable(string key)
        {
            return GetArrayCheckable<CheckableList>(key, new CheckableList());
        }

        public T GetArrayCheckableStrict<T>(string key) where T : CheckableList, new()
        {
            return CheckableList.Wrap<T>(GetArrayStrict(key));
        }

        public CheckableList GetArrayCheckableStrict(string key)
        {
            return GetArrayCheckableStrict<CheckableList>(key);
        }

        /// <summary>
        /// The values in the map's order, as a list (for maps keyed "0", "1", ... that stand for
        /// arrays).
        /// </summary>
        public T ToArrayCheckable<T>() where T : CheckableList, new()
        {
            return CheckableList.Wrap<T>(new List<object>(data.Values));
        }

        #endregion

        /// <summary>
        /// The data as JSON text.
        /// </summary>
        public override string ToString()
        {
            return Json.Serialize(data);
        }

        internal static T Wrap<T>(Dictionary<string, object> dictionary) where T : CheckableDictionary, new()
        {
            T result = new T();
            result.SetData(dictionary);
            return result;
        }

        private bool TryGetRaw(string key, out object value)
        {
            if (key == null)
            {
                value = null;
                return false;
            }
            return data.TryGetValue(key, out value);
        }

        private object GetRawStrict(string key)
        {
            object value;
            if (!TryGetRaw(key, out value))
            {
                throw new KeyNotFoundException(string.Format("CheckableDictionary has no key=\"{0}\"", key));
            }
            return value;
        }

        private static InvalidCastException WrongType(string key, object value, string expected)
        {
            return new InvalidCastException(string.Format("CheckableDictionary key=\"{0}\" holds {1}, not a {2}",
                key, value == null ? "null" : value.GetType().Name, expected));
        }

        internal static bool IsNumber(object value)
        {
            return value is long || value is int || value is double || value is float || value is short
                || value is byte || value is sbyte || value is uint || value is ulong || value is ushort
                || value is decimal;
        }

        /// <summary>
        /// A whole number within min..max: any integer type, or a floating value without a
        /// fraction.
        /// </summary>
        internal static bool TryGetWhole(object value, long min, long max, out long whole)
        {
            whole = 0;
            if (value == null || value is bool || value is string || !IsNumber(value))
            {
                return false;
            }

            if (value is ulong)
            {
                ulong unsigned = (ulong)value;
                if (unsigned > (ulong)long.MaxValue)
                {
                    return false;
                }
                whole = (long)unsigned;
            }
            else if (value is double || value is float || value is decimal)
            {
                double number = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                if (double.IsNaN(number) || double.IsInfinity(number) || Math.Floor(number) != number
                    || number < long.MinValue || number >= 9223372036854775808.0)
                {
                    return false;
                }
                whole = (long)number;
            }
            else
            {
                whole = Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            return whole >= min && whole <= max;
        }
    }
}
