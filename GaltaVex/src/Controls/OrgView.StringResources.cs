// Stands for a string table whose text is not in the project: each entry gives its own name as text.
namespace GaltaVex.Controls
{
    internal static class StringResources
    {
        public static string WarningAddFriend
        {
            get { return "WarningAddFriend"; }
        }

        public static string PleaseSelectAnyUser
        {
            get { return "PleaseSelectAnyUser"; }
        }

        public static string WarningSameName
        {
            get { return "WarningSameName"; }
        }

        public static string CannotDeleteNoEmptyOrgNode
        {
            get { return "CannotDeleteNoEmptyOrgNode"; }
        }

        public static string InvalideCopiedAccount
        {
            get { return "InvalideCopiedAccount"; }
        }
    }
}
