// Stand-in for ESFramework (the maker's closed library): the login ID that a user's device uses with the multimedia server.
namespace ESFramework
{
    public static class MSideHelper
    {
        /// <summary>
        /// "设备类型#用户ID"：'#' 之后是用户ID（EvteMex.CommonHelper.GetUserID4OMCS 取回它）。
        /// </summary>
        public static string ConstructLoginID(string userID, ClientType clientType)
        {
            return (int)clientType + "#" + userID;
        }
    }
}
