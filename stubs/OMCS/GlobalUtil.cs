// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the library's global settings.
namespace OMCS
{
    public static class GlobalUtil
    {
        private static int maxLengthOfUserID;

        /// <summary>
        /// 设置用户ID的最大长度（替身只记下该值）。
        /// </summary>
        public static void SetMaxLengthOfUserID(int maxLength)
        {
            GlobalUtil.maxLengthOfUserID = maxLength;
        }
    }
}
