using System;

namespace TalkBase
{
    /// <summary>
    /// 用户的基类：身份、名称、在线状态与账号状态。
    /// </summary>
    [Serializable]
    public class UserBase : IUser
    {
        public string UserID { get; set; } = string.Empty;

        public string ID
        {
            get { return this.UserID; }
        }

        public string Name { get; set; } = string.Empty;

        public string CommentName { get; set; } = string.Empty;

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(this.CommentName) ? this.Name : this.CommentName; }
        }

        public bool IsUser
        {
            get { return true; }
        }

        public UnitType UnitType
        {
            get { return UnitType.User; }
        }

        public LastWordsRecord LastWordsRecord { get; set; }

        /// <summary>
        /// 在线状态。
        /// </summary>
        public UserStatus UserStatus { get; set; } = UserStatus.OffLine;

        /// <summary>
        /// 账号状态（正常、冻结……）。
        /// </summary>
        public UserState UserState { get; set; } = UserState.Normal;

        /// <summary>
        /// PC 端最后一次离线的时间。
        /// </summary>
        public DateTime PcOfflineTime { get; set; }

        /// <summary>
        /// 手机端最后一次离线的时间。
        /// </summary>
        public DateTime MobileOfflineTime { get; set; }
    }
}
