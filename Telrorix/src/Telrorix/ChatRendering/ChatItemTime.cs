using ESBasic;
using ESFramework;
using System;
using ESBasic.ObjectManagement;
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 时间显示。
    /// </summary>
    internal class ChatItemTime : ChatItemSysMessage
    {
        //构造函数。
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="render"></param>
        /// <param name="_surfaceRenderWidth"></param>
        /// <param name="dt"></param>
        public ChatItemTime(IRender render, int _surfaceRenderWidth, DateTime dt)
            :base(render,_surfaceRenderWidth,"")
        {
            // Time notices are drawn without vertical padding.
            blankSpaceV = 0;
            // The message is set after the base constructor because the time string is built here.
            this.message = ChatRenderHelper.GetTimeString(dt);
        }
    }
}
