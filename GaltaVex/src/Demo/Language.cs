// Stands for a string table whose text is not in the project: each lookup returns its key as text.
namespace Demo.Resources
{
    internal static class Language
    {
        public static object GetValueByKey(string key)
        {
            return key;
        }

        internal static string GetLanguage(LanguageTags tag)
        {
            return tag.ToString();
        }

        internal static string strNowSearchListBox
        {
            get { return "strNowSearchListBox"; }
        }

        internal static string strListBoxSelectCount
        {
            get { return "strListBoxSelectCount"; }
        }

        internal static string strNotPowerDeleteUser
        {
            get { return "strNotPowerDeleteUser"; }
        }

        internal static string strDelCreateGroup
        {
            get { return "strDelCreateGroup"; }
        }

        internal static string strNoTalkY
        {
            get { return "strNoTalkY"; }
        }

        internal static string strCanTalk
        {
            get { return "strCanTalk"; }
        }

        internal static string strIsGroupManager
        {
            get { return "strIsGroupManager"; }
        }

        internal static string strIsNotGroupManager
        {
            get { return "strIsNotGroupManager"; }
        }

        internal static string strUserStopUse
        {
            get { return "strUserStopUse"; }
        }
    }

    internal enum LanguageTags
    {
        strUserMember
    }
}
