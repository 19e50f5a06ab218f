// Stands for the string tables of the picture viewer (Lang) and of the chat record and user
// selection windows (Demo.Resources.Language) whose text is not in the project: each lookup
// returns its name as text.
namespace GaltaVex.Views
{
    internal static class Lang
    {
        internal static string Maximize
        {
            get { return "Maximize"; }
        }

        internal static string Restore
        {
            get { return "Restore"; }
        }

        internal static string PhotoName
        {
            get { return "PhotoName"; }
        }

        internal static string PictureFilter
        {
            get { return "PictureFilter"; }
        }
    }
}

namespace Demo.Resources
{
    internal static class Language
    {
        internal static string GetValueByKey(string key)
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
