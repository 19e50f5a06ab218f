namespace GaltaVex.Controls
{
    /// <summary>
    /// 群成员头像右键菜单（HeadContextMenu）的处理者。
    /// </summary>
    interface HeadContextMenuHandler2
    {
        void OnBanned();

        void OnCancelBanned();

        void OnSetManagement();

        void OnCancelSetManagement();

        void OnGroupAt();

        void OnReport();
    }
}
