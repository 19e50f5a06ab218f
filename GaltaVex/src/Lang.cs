// Stands for a string table whose text is not in the project: each entry gives its own name as text.
namespace GaltaVex
{
    internal static class Lang
    {
        public static string Maximize
        {
            get { return "Maximize"; }
        }

        public static string Restore
        {
            get { return "Restore"; }
        }

        public static string PhotoName
        {
            get { return "PhotoName"; }
        }

        public static string PictureFilter
        {
            get { return "PictureFilter"; }
        }
    }
}
