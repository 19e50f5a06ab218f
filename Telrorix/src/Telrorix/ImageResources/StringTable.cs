// Stands for a string table whose text is not in the project: it returns the id as text.
namespace ImageResources
{
    internal static class StringTable
    {
        internal static string bBaJLogMnq(int id)
        {
            return id.ToString();
        }
    }
}
