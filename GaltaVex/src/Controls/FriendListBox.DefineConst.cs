namespace GaltaVex.Controls
{
    /// <summary>
    /// 好友列表的固定分组名（默认分组与服务器的默认分组同名）。
    /// </summary>
    internal static class DefineConst
    {
        /// <summary>
        /// 未分组的好友所在的默认分组。
        /// </summary>
        public const string UnGroupedCatalogName = "我的好友";

        /// <summary>
        /// 陌生人分组（不能删除、不能改名）。
        /// </summary>
        public const string StrackerCatalogName = "陌生人";
    }
}
