namespace TalkBase
{
    /// <summary>
    /// 处理加好友申请的通知。
    /// </summary>
    public class HandleAddFriendRequestContract
    {
        public HandleAddFriendRequestContract()
        {
        }

        /// <summary>
        /// true 为通过，false 为拒绝。
        /// </summary>
        public bool PassOrRefuse { get; set; }
    }

    /// <summary>
    /// 申请加入群组的通知。
    /// </summary>
    public class RequestAddGroupContract
    {
        public RequestAddGroupContract()
        {
        }

        public string GroupId { get; set; }
    }

    /// <summary>
    /// 邀请加入群组的通知。
    /// </summary>
    public class RequestGroupInvitorContract
    {
        public RequestGroupInvitorContract()
        {
        }

        public string GroupId { get; set; }
    }

    /// <summary>
    /// 处理入群邀请的通知。
    /// </summary>
    public class HandleGroupInvitorContract
    {
        public HandleGroupInvitorContract()
        {
        }

        public string GroupId { get; set; }

        /// <summary>
        /// true 为同意。
        /// </summary>
        public bool agree { get; set; }
    }

    /// <summary>
    /// 处理入群申请的通知。
    /// </summary>
    public class HandleAddGroupRequestContract
    {
        public HandleAddGroupRequestContract()
        {
        }

        public string GroupId { get; set; }

        /// <summary>
        /// true 为通过，false 为拒绝。
        /// </summary>
        public bool PassOrRefuse { get; set; }
    }
}
