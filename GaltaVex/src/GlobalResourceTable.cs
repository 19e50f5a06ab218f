// Stands for a string table whose text is not in the project: each entry returns its key as text.
namespace GaltaVex
{
    internal static class GlobalResourceTable
    {
        public static string BlackBook
        {
            get { return "BlackBook"; }
        }
    }
}
