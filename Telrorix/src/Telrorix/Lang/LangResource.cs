// Stands for a string table whose text is not in the project: each lookup returns its key as text.
namespace Telrorix.Lang
{
    public class LangResource
    {
        private static readonly LangResource instance = new LangResource();

        public static LangResource Instance
        {
            get { return instance; }
        }

        public string this[string key]
        {
            get { return key; }
        }
    }
}
