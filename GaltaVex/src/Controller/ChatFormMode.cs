namespace GaltaVex.Controller
{
    /// <summary>
    /// 聊天窗体模式。
    /// </summary>
    public enum ChatFormMode
    {
        /// <summary>
        /// 每个会话一个聊天控件，显示在主窗体右侧。
        /// </summary>
        Seperate
    }
}
