// Stands for a string table whose text is not in the project: each entry gives its own name as text.
namespace GaltaVex
{
    internal static class GlobalPara
    {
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
