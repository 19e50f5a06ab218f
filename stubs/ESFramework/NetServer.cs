// Stand-in for ESFramework (the maker's closed library): the server's own pseudo-user.
namespace ESFramework
{
    public static class NetServer
    {
        /// <summary>
        /// The user ID under which the server itself receives (one-way messages and offline files addressed to the server).
        /// </summary>
        internal const string ServerUserID = "_0";

        public static bool IsServerUser(string userID)
        {
            return userID == ServerUserID;
        }
    }
}
