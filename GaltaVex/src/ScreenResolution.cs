/*
 * Changes and reads the primary display's resolution through the Win32 ChangeDisplaySettings and
 * EnumDisplaySettings calls. Each setter fills a DevMode with the wanted values and a mask of the
 * fields it set, asks Windows to test the mode and only applies it if the test succeeds. The
 * readers fill the same struct from EnumDisplaySettings, either for the current mode or for each
 * supported mode in turn. Every call sets dmSize first so the native side knows how large the
 * struct is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GaltaVex
{
    /// <summary>
    /// 切换显示器分辨
    /// </summary>
    // see: http://support.microsoft.com/kb/131346/zh-cn
    // see: http://www.jigsawframework.org/apidocs/jigsaw/serversidesource/html/37e72905-c8be-1ff2-4746-8d0357137679.htm 
    internal static class ScreenResolution
    {
        /// <summary>
        /// 设置显示器分辨及刷新率
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="displayFrequency"></param>
        /// <returns></returns>
        public static bool SetResolution(int width, int height, int displayFrequency)
        {
            bool result = false;
            long lRet;
            DevMode mode = new DevMode();
            Boolean bFlag = false;

            mode.dmSize = (short)Marshal.SizeOf(typeof(DevMode));
            mode.dmPelsWidth = width;
            mode.dmPelsHeight = height;
            mode.dmDisplayFrequency = displayFrequency;
            // Mask trace: 0x80000 + 0x100000 + 0x400000 = 0x580000, so Windows reads only these
            // three fields and ignores the rest of the zeroed struct.
            mode.dmFields = 0x580000;                                   // DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY

            lRet = ChangeDisplaySettings(ref mode, 2);                  // CDS_TEST
            // Zero is the success code, so any other value leaves the display untouched and the
            // method returns false.
            bFlag = lRet == 0;
            if (bFlag)
            {
                // Flag 0 applies the tested mode to the display now; the return value here is not
                // consulted, so true means the test call accepted the mode.
                lRet = ChangeDisplaySettings(ref mode, 0);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 设置显示器分辨
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="displayFrequency"></param>
        /// <param name="bitsPerPel"></param>
        /// <returns></returns>
        public static bool SetResolution(int width, int height, int displayFrequency, int bitsPerPel)
        {
            bool result = false;
            long lRet;
            DevMode mode = new DevMode();
            Boolean bFlag = false;

            mode.dmSize = (short)Marshal.SizeOf(typeof(DevMode));
            mode.dmPelsWidth = width;
            mode.dmPelsHeight = height;
            mode.dmDisplayFrequency = displayFrequency;
            mode.dmBitsPerPel = bitsPerPel;
            // Adding the bits-per-pixel flag 0x40000 to the three-field mask 0x580000 gives
            // 0x5C0000.
            mode.dmFields = 0x5C0000;                                   // DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY

            lRet = ChangeDisplaySettings(ref mode, 2);                  // CDS_TEST
            bFlag = lRet == 0;
            if (bFlag)
            {
                lRet = ChangeDisplaySettings(ref mode, 0);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 获取当前显示器分辨
        /// </summary>
        /// <returns></returns>
        public static DevMode GetCurrentResolution()
        {
            DevMode mode = new DevMode();
            DevMode currentMode = new DevMode();

            mode.dmSize = (short)Marshal.SizeOf(typeof(DevMode));
            // The boolean result is not checked, so the caller receives whatever the struct holds
            // after the call.
            Boolean bFlag1 = EnumDisplaySettings(null, -1, ref mode);               // modenum为－1表示当前显示设置。

            currentMode = mode;

            return currentMode;
        }

        /// <summary>
        /// 获取所有支持分辨
        /// </summary>
        /// <returns></returns>
        public static List<DevMode> GetAllResolution()
        {
            List<DevMode> resolutions = new List<DevMode>();
            DevMode mode = new DevMode();

            mode.dmSize = (short)Marshal.SizeOf(typeof(DevMode));
            int modeNum = 0;
            // A null device name targets the current display; indexes rise from 0 until the call
            // returns false, which ends the list.
            while (EnumDisplaySettings(null, modeNum, ref mode))
            {
                // DevMode is a struct, so Add stores a copy and reusing mode on the next call does
                // not change entries already in the list.
                resolutions.Add(mode);
                modeNum++;
            }

            return resolutions;
        }

        #region Native Functions

        /// <summary>
        /// The field order and sizes must match the native DEVMODE layout, because Marshal.SizeOf
        /// of this struct is passed as dmSize and the API reads fields by offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DevMode
        {
            /// <summary>
            /// ByValTStr with SizeConst 32 embeds a fixed 32-character buffer inline rather than a
            /// pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public Int16 dmSpecVersion;
            public Int16 dmDriverVersion;
            public Int16 dmSize;
            public Int16 dmDriverExtra;
            public Int32 dmFields;

            public Int32 dmPositionX;
            public Int32 dmPositionY;
            public DMDO dmDisplayOrientation;
            public Int32 dmDisplayFixedOutput;
            public Int16 dmColor;
            public Int16 dmDuplex;
            public Int16 dmYResolution;
            public Int16 dmTTOption;
            public Int16 dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public Int16 dmLogPixels;
            public Int32 dmBitsPerPel;
            public Int32 dmPelsWidth;
            public Int32 dmPelsHeight;
            public Int32 dmDisplayFlags;
            public Int32 dmDisplayFrequency;
            public Int32 dmICMMethod;
            public Int32 dmICMIntent;
            public Int32 dmMediaType;
            public Int32 dmDitherType;
            public Int32 dmReserved1;
            public Int32 dmReserved2;
            public Int32 dmPanningWidth;
            public Int32 dmPanningHeight;
        }

        /// <summary>
        /// Screen rotation in 90-degree steps, matching the native orientation values 0 to 3.
        /// </summary>
        public enum DMDO
        {
            DEFAULT = 0,
            D90 = 1,
            D180 = 2,
            D270 = 3
        }

        /// <summary>
        /// [In] marshals the struct only toward the native call; CharSet.Auto lets the runtime pick
        /// the matching character-set variant of the export.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettings", CharSet = CharSet.Auto)]
        private static extern int ChangeDisplaySettings([In] ref DevMode lpDevMode, int dwFlags);

        /// <summary>
        /// Unlike the import above, the ref here copies the filled struct back to the caller.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnumDisplaySettings", CharSet = CharSet.Auto)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DevMode lpDevMode);

        #endregion Native Functions
    }
}
