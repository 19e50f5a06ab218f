// Stand-in for Lsj.Util.Win32 (not served by NuGet here): the Win32 DWORD, a 32-bit unsigned value.
using System.Runtime.InteropServices;

namespace Lsj.Util.Win32.BaseTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DWORD
    {
        private uint value;
    }
}
