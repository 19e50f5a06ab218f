// Stands for a string table whose text is not in the project: it returns the id as text.
namespace GaltaVex.Controls
{
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            return id.ToString();
        }
    }
}
