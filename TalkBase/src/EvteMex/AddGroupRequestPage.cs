using System;
using System.Collections.Generic;

namespace EvteMex
{
    /// <summary>
    /// 收到的或发出的加群申请。
    /// </summary>
    [Serializable]
    public class AddGroupRequestPage
    {
        public AddGroupRequestPage()
        {
        }

        public AddGroupRequestPage(List<AddGroupRequest> list)
        {
            this.AddGroupRequestList = list;
        }

        public List<AddGroupRequest> AddGroupRequestList { get; set; } = new List<AddGroupRequest>();
    }
}
