// Stands for the video-call form's UI string table, whose text is not in the project: each lookup returns its key or name as text.
namespace EvteMex
{
    static class MyResourcesManager
    {
        public static string GetFormCaption(string key, string nameSpace)
        {
            return key;
        }

        public static string Str141 { get { return nameof(Str141); } }
    }
}
