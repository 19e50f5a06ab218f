namespace TalkBase
{
    /// <summary>
    /// 聊天单元：用户、群组或组织架构中的一项。
    /// </summary>
    public interface IUnit
    {
        string ID { get; }
        string Name { get; }

        /// <summary>
        /// 备注名；没有备注时为空。
        /// </summary>
        string CommentName { get; }

        /// <summary>
        /// 有备注名时显示备注名，否则显示名称。
        /// </summary>
        string DisplayName { get; }

        bool IsUser { get; }
        UnitType UnitType { get; }

        /// <summary>
        /// 与该单元的最后一条聊天消息，用于最近联系人列表的预览。
        /// </summary>
        LastWordsRecord LastWordsRecord { get; set; }
    }

    /// <summary>
    /// 用户。
    /// </summary>
    public interface IUser : IUnit
    {
    }
}
