// Stands for a number-indexed string table whose text is not in the project: it returns the id as text.
namespace GaltaVex.ScreenCapturears
{
    internal static class Constants
    {
        public static string GetString(int id)
        {
            return id.ToString();
        }
    }
}
