/*
 * Turns on Windows high-DPI awareness for the process through Shcore on Windows 8 and later, and
 * converts a DPI value into a scale factor relative to 96 DPI.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVex
{
    /// <summary>
    /// 获取和设置高DPI相关的辅助类
    /// </summary>
    class HDpiHelper
    {
        [DllImport("Shcore.dll")]
        private static extern int SetProcessDpiAwareness(int value);

        [DllImport("Shcore.dll")]
        private static extern int GetProcessDpiAwareness(IntPtr hprocess, ref int value);

        /// <summary>
        /// 启用对高DPI的支持
        /// </summary>
        public static void Prepair()
        {
            // This version check gates the Shcore calls, so older systems return before calling
            // into the DLL.
            bool isWin8Higher = IsWin8Higher();
            if (!isWin8Higher)
            {
                return;
            }

            int value = 0;
            // IntPtr.Zero queries the current process. In the Shcore API, 1 means system-aware and
            // 2 means per-monitor-aware, so any value other than 1 leads to a request for
            // per-monitor awareness.
            int ret = GetProcessDpiAwareness(IntPtr.Zero, ref value);

            if (value != 1)
            {
                SetProcessDpiAwareness(2);
            }            
        }

        /// <summary>
        /// 当前win版本是否满足win8及以上。true为是，false为否
        /// </summary>
        /// <returns></returns>
        public static bool IsWin8Higher()
        {
            // Major 6 with minor 2 or higher, or any major above 6, counts as Windows 8 or later.
            // For example, 6.1 gives false, and 6.2 or 10.0 gives true.
            bool isWin8_1Below = Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2;

            bool isWin8_1Above = Environment.OSVersion.Version.Major > 6;

            return isWin8_1Below | isWin8_1Above;
        }
        
        public static float GetScaleCoefOfDpi(int dpi)
        {
            float result = 1f;
            int tmp = dpi;
            // Common DPIs map to fixed factors, and any other value falls through to dpi / 96. For
            // example, 216 gives 2.25 and 72 gives 0.75.
            if (tmp == 96)
                result = 1f;
            else if (tmp == 120|| tmp == 96 + 24)
                result = 1.25f;
            else if (tmp == 144 || tmp == 96 + 48)
                result = 1.5f;
            else if (tmp == 168 || tmp == 96 + 72)
                result = 1.75f;
            else if (tmp == 192 || tmp == 96 + 96)
                result = 2f;
            else
                result = dpi / 96f;
            return result;
        }        
    }
}
