// Stands for a string table whose text is not in the project: each lookup returns its id or key as text.
namespace GaltaVex
{
    internal static class ResourceUtil
    {
        public static string GetGlobalStrings(int id)
        {
            return id.ToString();
        }

        public static string GetString(string key)
        {
            return key;
        }

        public static string GetStringResource(string key)
        {
            return key;
        }
    }
}
