using System.Windows;
using System.Windows.Controls;


namespace GaltaVex.Controls
{
    /// <summary>
    /// Every reader shares one value. OtherReject is the text stored with the call record of a
    /// request the other side rejected.
    /// </summary>
    public class CallDuration
    {
        public static string CanCle;
        public static string Reject;
        public static string OtheCanCle;
        public static string OtherReject = "对方已拒绝";
    }
}
