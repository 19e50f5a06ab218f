// Stand-in for ESBasic (the maker's closed library): size text for byte counts.
using System;

namespace ESBasic.Helpers
{
    public static class PublicHelper
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// 字节数转为带单位的文本，最多两位小数，如 2097152 → "2MB"，1536 → "1.5KB"。
        /// </summary>
        public static string GetSizeString(ulong size)
        {
            return GetSizeString(size, 2);
        }

        /// <summary>
        /// 字节数转为带单位的文本，decimalPlaces 为最多保留的小数位数。
        /// </summary>
        public static string GetSizeString(ulong size, byte decimalPlaces)
        {
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < SizeUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            string format = decimalPlaces == 0 ? "0" : "0." + new string('#', decimalPlaces);
            return value.ToString(format) + SizeUnits[unit];
        }
    }
}
