// GlobalPara.Lang stands for a string table whose text is not in the project: each entry gives its own name as text.
namespace GaltaVex
{
    internal static class GlobalPara
    {
        /// <summary>
        /// The stream address that the main window's close button gives SwitchPalyer while the player is shown.
        /// </summary>
        public static string ChatBroader_Key
        {
            get { return ""; }
        }

        /// <summary>
        /// Whether closing the main window minimizes it rather than hiding it (the exit-on-close setting).
        /// </summary>
        public static bool CloseExtClick
        {
            get { return SystemSettings.Singleton.ExitWhenCloseMainForm; }
        }

        internal static class Lang
        {
            public static string Confirm_Delete_GroupName_GroupChat
            {
                get { return "Confirm_Delete_GroupName_GroupChat"; }
            }

            public static string ConfirmQuitGroup
            {
                get { return "ConfirmQuitGroup"; }
            }

            public static string ConfirmQuitGroupDetail
            {
                get { return "ConfirmQuitGroupDetail"; }
            }
        }
    }
}
