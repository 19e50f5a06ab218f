// Stands for a string table whose text is not in the project: each lookup returns its key as text.
namespace Demo.Resources
{
    internal static class Language
    {
        public static object GetValueByKey(string key)
        {
            return key;
        }
    }
}
