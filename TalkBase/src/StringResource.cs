// Stands for a string table whose text is not in the project: it returns the id as text.
namespace TalkBase
{
    public static class StringResource
    {
        public static string TalkString2(int id)
        {
            return id.ToString();
        }
    }
}
