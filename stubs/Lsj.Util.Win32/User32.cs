// Stand-in for Lsj.Util.Win32: the user32.dll functions the app calls, as P/Invoke.
using System;
using System.Runtime.InteropServices;
using Lsj.Util.Win32.BaseTypes;

namespace Lsj.Util.Win32
{
    public static class User32
    {
        /// <summary>
        /// 返回创建该窗口的线程ID，并经 processId 返回其进程ID。
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out DWORD processId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// 把一个线程的输入处理挂到（attach 为 false 时脱离）另一个线程上。
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);
    }
}
