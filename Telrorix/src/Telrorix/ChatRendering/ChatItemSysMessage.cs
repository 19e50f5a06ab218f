/*
 * Shows a centred line of system text with no bubble. The size computation measures the message at
 * the chosen font size and adds blankSpaceV above and below. OnMainBodyChanged turns the measured
 * width into a centring X, and Render draws the string there. The base is given no data provider,
 * empty IDs and drawName false.
 */
using ESBasic;
using ESFramework;
using System.Drawing;
using ESBasic.ObjectManagement;
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 系统消息。
    /// </summary>
    internal class ChatItemSysMessage : BaseChatItem
    {
        /// <summary>
        /// 系统消息字符串。
        /// </summary>
        protected string message;
        /// <summary>
        /// 水平方向空余。
        /// </summary>
        protected int blankSpaceV = 6;
        /// <summary>
        /// 字体大小。
        /// </summary>
        private int fontSize;

        #region 构造函数

       
        /// <summary>
        /// 聊天内容消息的类型。
        /// </summary>
        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.System; }
        }
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="_render">文字渲染方法提供器。</param>
        /// <param name="_surfaceRenderWidth">渲染控件的宽度</param>
        /// <param name="msg">系统消息。</param>
        public ChatItemSysMessage(IRender _render, int _surfaceRenderWidth, string msg, int? _fontSize = null)
            : base(_render, null, _surfaceRenderWidth, "", "", false, false)
        {
            message = msg;
            fontSize = _fontSize == null ? RenderSettings.SystemMessageFontSize : _fontSize.Value;
        }

       
        

        
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // Width is the measured text alone; blankSpaceV is applied as vertical padding, so a
            // subclass that sets it to zero gets a tight height.
            Size size = this.basicRender.ComputeStringRenderSize(this.message, fontSize, MainBodyMaxWidth);
            return new Size(size.Width, size.Height + 2 * this.blankSpaceV);
        }

        int startX;
        protected override void OnMainBodyChanged(bool initialized)
        {
            base.OnMainBodyChanged(initialized);
            // Centres the text in the available width: with MainBodyMaxWidth 400 and a 120-wide
            // body, the text starts 140 pixels right of MainBody.X.
            this.startX = MainBody.X + (MainBodyMaxWidth - MainBody.Width) / 2;
        }
        /// <summary>
        /// Relies on startX set by OnMainBodyChanged; only the top padding is added to startY here.
        /// </summary>
        public override void Render(ISysRender sysRender, int startY)
        {
            //文本
            sysRender.DrawString(RenderSettings.SystemMessageColor, new Point(this.startX, startY + this.blankSpaceV), this.message, fontSize, MainBodyMaxWidth, null);
        }
        #endregion
    }
}
