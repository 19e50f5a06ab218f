// Stands for the string tables of the picture viewer (Lang) and of the chat record window
// (Demo.Resources.Language) whose text is not in the project: each lookup returns its name as text.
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
    }
}
