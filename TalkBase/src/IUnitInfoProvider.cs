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
        /// Whether this unit's chat window is the chat window shown now.
        /// </summary>
        bool CheckUnitIsCurrentChatForm(IUnit unit);
    }
}
