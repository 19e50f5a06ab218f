// Stands for the screen-capture image/text resource table: position_* name the toolbar images (their
// files are not in the project), screen_tip_* stand for tip texts that are not in the project (the key is returned).
namespace GaltaVex.ScreenCapturears
{
    internal static class ImgResource
    {
        public static string position_6 { get { return "position_6.png"; } }
        public static string position_6_5 { get { return "position_6_5.png"; } }
        public static string position_7 { get { return "position_7.png"; } }
        public static string position_9 { get { return "position_9.png"; } }
        public static string position_10 { get { return "position_10.png"; } }
        public static string position_10_1 { get { return "position_10_1.png"; } }
        public static string position_11 { get { return "position_11.png"; } }
        public static string position_11_2 { get { return "position_11_2.png"; } }
        public static string position_12 { get { return "position_12.png"; } }
        public static string position_12_3 { get { return "position_12_3.png"; } }
        public static string position_13 { get { return "position_13.png"; } }
        public static string position_13_2 { get { return "position_13_2.png"; } }
        public static string position_14 { get { return "position_14.png"; } }
        public static string position_14_7 { get { return "position_14_7.png"; } }
        public static string position_17 { get { return "position_17.png"; } }
        public static string screen_tip_1 { get { return "screen_tip_1"; } }
        public static string screen_tip_4 { get { return "screen_tip_4"; } }
    }
}
