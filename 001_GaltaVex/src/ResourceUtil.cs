// Stands for a string table whose text is not in the project: each lookup returns its id as text.
namespace GaltaVex
{
    internal static class ResourceUtil
    {
        public static string GetGlobalStrings(int id)
        {
            return id.ToString();
        }
    }
}
