// Stands for the keys of a language string table whose text is not in the project: each key is its own name.
namespace EvteMex.Resource
{
    internal static class LanguageKeys
    {
        public const string Chat_Title_VideoChat = "Chat_Title_VideoChat";
    }
}
