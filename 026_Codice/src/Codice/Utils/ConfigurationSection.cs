/*
 * Each typed setter writes text that its matching getter can parse back. Each typed getter falls
 * back to its default when the key is missing or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Codice.Utils
{
    /// <summary>
    /// The key/value entries under one [name] header of a ConfigurationFile. Values are kept as
    /// invariant-culture text; a date is kept as its ticks.
    /// </summary>
    public class ConfigurationSection
    {
        public ConfigurationSection(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        public IEnumerable<string> GetKeys()
        {
            // Returns a copy of the keys, so callers can set or clear entries while looping over
            // it.
            return new List<string>(mEntries.Keys);
        }

        public void Clear()
        {
            mEntries.Clear();
        }

        public string GetString(string key)
        {
            string result;
            // Keys are matched case-sensitively, by the dictionary's default comparer.
            if (mEntries.TryGetValue(key, out result))
                return result;

            return null;
        }

        public string GetString(string key, string defaultValue)
        {
            string result = GetString(key);
            // A key set to null also yields the default.
            return result ?? defaultValue;
        }

        public void SetString(string key, string value)
        {
            mEntries[key] = value;
        }

        public bool GetBool(string key, bool defaultValue)
        {
            bool result;
            // bool.TryParse ignores case, so "true" and the "True" that SetBool writes both read
            // back.
            if (bool.TryParse(GetString(key), out result))
                return result;

            return defaultValue;
        }

        public void SetBool(string key, bool value)
        {
            SetString(key, value.ToString());
        }

        public int GetInt(string key, int defaultValue)
        {
            int result;
            // NumberStyles.Integer allows a sign and surrounding spaces but no group separators,
            // so "1,000" falls back to the default.
            if (int.TryParse(GetString(key), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out result))
                return result;

            return defaultValue;
        }

        public void SetInt(string key, int value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public double GetDouble(string key, double defaultValue)
        {
            double result;
            if (double.TryParse(GetString(key), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out result))
                return result;

            return defaultValue;
        }

        public void SetDouble(string key, double value)
        {
            // The "R" format keeps every digit, so GetDouble returns the exact same double.
            SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public DateTime GetDateTime(string key, long defaultTicks)
        {
            long ticks;
            if (long.TryParse(GetString(key), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out ticks))
                return new DateTime(ticks);

            // Both paths build the date from ticks alone, so its Kind is Unspecified; defaultTicks
            // 0 gives DateTime.MinValue.
            return new DateTime(defaultTicks);
        }

        public void SetDateTime(string key, DateTime value)
        {
            SetString(key, value.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Splits a GUID into the two longs its 16 bytes make, first half first.
        /// </summary>
        public static void GuidToLongs(Guid guid, out long first, out long second)
        {
            byte[] bytes = guid.ToByteArray();
            // BitConverter reads in the machine's byte order, and ToByteArray orders the first
            // three GUID fields differently from the text form, so the longs differ from the hex
            // groups read in order.
            first = BitConverter.ToInt64(bytes, 0);
            second = BitConverter.ToInt64(bytes, 8);
        }

        readonly string mName;
        readonly Dictionary<string, string> mEntries = new Dictionary<string, string>();
    }
}
