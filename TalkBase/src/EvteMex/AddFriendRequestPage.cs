using System;
using System.Collections.Generic;

namespace EvteMex
{
    /// <summary>
    /// 收到的或发出的加好友申请。
    /// </summary>
    [Serializable]
    public class AddFriendRequestPage
    {
        public AddFriendRequestPage()
        {
        }

        public AddFriendRequestPage(List<AddFriendRequest> list)
        {
            this.AddFriendRequestList = list;
        }

        public List<AddFriendRequest> AddFriendRequestList { get; set; } = new List<AddFriendRequest>();
    }
}
