/*
 * Reads screen metrics by taking the device context of the whole screen, querying GetDeviceCaps
 * with fixed indexes, and releasing the context before returning. Each call opens and releases its
 * own context, so the methods share no state and can be called in any order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Drawing;

namespace GaltaVex
{
	/// <summary>
	/// 显示器信息类
	/// </summary>
	internal class PrimaryScreen
	{
		[DllImport("user32.dll", EntryPoint = "GetDC")]
		private static extern IntPtr GetDC(IntPtr ptr);

		[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
		private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
		private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Size GetWorkingArea()
		{
			IntPtr intPtr = PrimaryScreen.GetDC(IntPtr.Zero);
			Size size = default(Size);
			size.Width = PrimaryScreen.GetDeviceCaps(intPtr, 8);
			size.Height = PrimaryScreen.GetDeviceCaps(intPtr, 10);
			PrimaryScreen.ReleaseDC(IntPtr.Zero, intPtr);
			return size;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetDpiX()
		{
			// The 96 is overwritten whenever GetDeviceCaps returns; if it throws, the exception
			// propagates after the finally block releases the context.
			int result = 96;
			IntPtr hdc = PrimaryScreen.GetDC(IntPtr.Zero);
			try
			{
				result = PrimaryScreen.GetDeviceCaps(hdc, 88);
			}
			finally
			{
				PrimaryScreen.ReleaseDC(IntPtr.Zero, hdc);
			}
			return result;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetDpiY()
		{
			int result = 96;
			IntPtr hdc = PrimaryScreen.GetDC(IntPtr.Zero);
			try
			{
				result = PrimaryScreen.GetDeviceCaps(hdc, 90);
			}
			finally
			{
				PrimaryScreen.ReleaseDC(IntPtr.Zero, hdc);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Size GetDESKTOP()
		{
			Size result = default(Size);
			IntPtr hdc = PrimaryScreen.GetDC(IntPtr.Zero);
			try
			{
				result.Width = PrimaryScreen.GetDeviceCaps(hdc, 118);
				result.Height = PrimaryScreen.GetDeviceCaps(hdc, 117);
			}
			finally
			{
				PrimaryScreen.ReleaseDC(IntPtr.Zero, hdc);
			}
			return result;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetScaleX()
		{
			IntPtr hdc = PrimaryScreen.GetDC(IntPtr.Zero);
			int deviceCaps = PrimaryScreen.GetDeviceCaps(hdc, 8);
			int deviceCaps2 = PrimaryScreen.GetDeviceCaps(hdc, 118);
			// Equals GetDESKTOP().Width divided by GetWorkingArea().Width, since it reads the same
			// two indexes; for example, 1920 over 1536 gives 1.25. Float division means a zero
			// divisor yields infinity or NaN instead of throwing.
			float result = (float)deviceCaps2 / (float)deviceCaps;
			PrimaryScreen.ReleaseDC(IntPtr.Zero, hdc);
			return result;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetScaleY()
		{
			IntPtr hdc = PrimaryScreen.GetDC(IntPtr.Zero);
			// Same ratio for height: index 117, as in GetDESKTOP, over index 10, as in
			// GetWorkingArea; for example, 1080 over 864 gives 1.25.
			float result = (float)PrimaryScreen.GetDeviceCaps(hdc, 117) / (float)PrimaryScreen.GetDeviceCaps(hdc, 10);
			PrimaryScreen.ReleaseDC(IntPtr.Zero, hdc);
			return result;
		}
	}
}
