/*
 * Parses setting strings of the form size=value;size=value into size-keyed dictionaries of the
 * kind FlexibleBufferPool.BuildPool takes. Each getter first fills the dictionary from the default
 * string, then overlays the configured string, so configured entries override the defaults for the
 * same size and the defaults remain for all other sizes. Malformed entries are logged and skipped
 * one at a time.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Utils;

using Codice.LogWrapper;

namespace Codice.Utils.Buffers
{
    public static class FlexibleBufferPoolConfig
    {
        public static Dictionary<int, int> GetNumBuffersBeforeWaitBySize(
            string numBuffersBeforeWait,
            string defaultValue)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();

            // The default string is parsed outside the try, so defaultValue must not be null.
            FillValuesBySize("NumBuffersBeforeWait", defaultValue, result);

            if (string.IsNullOrEmpty(numBuffersBeforeWait))
            {
                mLog.Info("NumBuffersBeforeWait is empty. Using default values");
                return result;
            }

            // If the overlay throws, the entries it added before the failure stay in the returned
            // dictionary.
            try
            {
                FillValuesBySize("NumBuffersBeforeWait", numBuffersBeforeWait, result);
                return result;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("NumBuffersBeforeWait '{0}' is not valid. Error:'{0}{1}{2}",
                    ex.Message, Environment.NewLine);
                return result;
            }
        }

        public static Dictionary<int, int> GetWaitTimesBySize(
            string waitTime,
            string defaultValue)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();

            FillValuesBySize("WaitTime", defaultValue, result);

            if (string.IsNullOrEmpty(waitTime))
            {
                mLog.Info("WaitTime is empty. Using default");
                return result;
            }

            try
            {
                FillValuesBySize("WaitTime", waitTime, result);
                return result;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("WaitTime '{0}' is not valid. Using default. Error:'{0}{1}{2}",
                    ex.Message, Environment.NewLine);
                return result;
            }
        }

        /// <summary>
        /// Example: 1kb=200;2mb=5;bad gives {1024: 200, 2097152: 5}, and bad is logged. Empty
        /// segments are dropped, a repeated size keeps the last value, and a segment such as =5
        /// splits into one part and is rejected.
        /// </summary>
        public static void FillValuesBySize(
            string settingName,
            string settingValue,
            Dictionary<int, int> valuesBySize)
        {
            string[] settings = settingValue.Split(
                new char[] { CONFIG_SETTINGS_SEPARATOR },
                StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < settings.Length; i++)
            {
                // Setting format size=value
                // example 1024=200 means that for buffers of 1024 the value to store is 200
                string[] sizeAndValue = settings[i].Split(
                    new char[] { '=' },
                    StringSplitOptions.RemoveEmptyEntries);

                int size;
                int sizeValue;
                if (sizeAndValue.Length != 2 || !TryParseSize(sizeAndValue[0], out size)
                    || !int.TryParse(sizeAndValue[1], out sizeValue))
                {
                    mLog.ErrorFormat(
                        "{0} '{1}' is not valid. Ignored",
                        settingName, settings[i]);
                    continue;
                }

                valuesBySize[size] = sizeValue;
            }
        }

        /// <summary>
        /// The kb or mb suffix is matched without regard to case. For example, 4KB gives 4096 and
        /// 3mb gives 3145728; with no suffix the number is taken as bytes.
        /// </summary>
        static bool TryParseSize(string str, out int value)
        {
            int multiplier = 1;
            if (str.EndsWith("kb", StringComparison.OrdinalIgnoreCase))
            {
                multiplier = KB;
                str = str.Remove(str.Length - "kb".Length);
            }
            if (str.EndsWith("mb", StringComparison.OrdinalIgnoreCase))
            {
                multiplier = MB;
                str = str.Remove(str.Length - "mb".Length);
            }

            if (!int.TryParse(str, out value))
                return false;

            value = value * multiplier;
            return true;
        }

        const char CONFIG_SETTINGS_SEPARATOR = ';';
        const int KB = 1024;
        const int MB = 1048576;

        static readonly ILog mLog = LogManager.GetLogger("BufferPool");
    }
}
