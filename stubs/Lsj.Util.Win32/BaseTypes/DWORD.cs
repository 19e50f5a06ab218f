// Stand-in for Lsj.Util.Win32: the Win32 DWORD the app uses, a 32-bit unsigned value.
using System.Runtime.InteropServices;

namespace Lsj.Util.Win32.BaseTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DWORD
    {
        private uint value;
    }
}
