namespace GaltaVex.Controls
{
    /// <summary>
    /// 组织结构面板的提示文字。
    /// </summary>
    internal static class StringResources
    {
        public const string WarningAddFriend = "对方已经是你的好友";
        public const string PleaseSelectAnyUser = "请选择用户";
        public const string WarningSameName = "已存在同名的部门";
        public const string CannotDeleteNoEmptyOrgNode = "部门下还有部门或人员，不能删除";
        public const string InvalideCopiedAccount = "账号已复制";
    }
}
