// Stand-in for ESPlus (the maker's closed library): the global limits that the engine enforces.
namespace ESPlus
{
    public static class GlobalUtil
    {
        internal static int MaxLengthOfUserID = 20;

        internal static int MaxLengthOfMessage = 1024 * 1024;

        public static void SetMaxLengthOfUserID(int length)
        {
            MaxLengthOfUserID = length;
        }

        public static void SetMaxLengthOfMessage(int length)
        {
            MaxLengthOfMessage = length;
        }
    }
}
