using System;
using System.Diagnostics;
using System.Globalization;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Parses hex words returned as strings by parameter reads.
    /// </summary>
    static class Utils
    {
        /// <summary>
        /// Converts the first four hexadecimal characters of the string to a value
        /// </summary>
        /// <param name="deviceNameValue">eg:0239 3450</param>
        /// <returns>the parsed value</returns>
        public static UInt32 GetUInt16(string deviceNameValue)
        {
            Trace.WriteLine("GHD::GetUInt16() In=" + deviceNameValue);
            UInt32 value = 0;
            // Null, empty or strings shorter than four characters return 0. Non-hex characters in
            // the first four throw FormatException.
            if (!string.IsNullOrEmpty(deviceNameValue) && deviceNameValue.Length >= 4)
            {
                String word1 = deviceNameValue.Substring(0, 4);
                // "0239 3450" gives 0x0239, which is 569.
                value = UInt32.Parse(word1, NumberStyles.AllowHexSpecifier);
            }
            Trace.WriteLine("GHD::GetUInt16() Out=" + value);
            return value;
        }
    }
}
