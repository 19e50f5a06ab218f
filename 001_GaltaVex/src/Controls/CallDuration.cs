using System.Windows;
using System.Windows.Controls;


namespace GaltaVex.Controls
{
    /// <summary>
    /// Static fields stay null until assigned; every reader shares one value.
    /// </summary>
    public class CallDuration
    {
        public static string CanCle;
        public static string Reject;
        public static string OtheCanCle;
        public static string OtherReject;
    }
}
