using System;
using System.Drawing;
using Telrorix.ChatRendering;


namespace TalkBase
{
    public interface IUnitInfoProvider
    {
        /// <summary>
        /// Supplies the avatar and catalog for any unit, whether user, group or org.
        /// </summary>
        Image GetHeadImage(IUnit unit);
        String GetCatalog(IUnit unit);

        /// <summary>
        /// 该单元的聊天窗口是否为当前显示的聊天窗口。
        /// </summary>
        bool CheckUnitIsCurrentChatForm(IUnit unit);
    }
}
