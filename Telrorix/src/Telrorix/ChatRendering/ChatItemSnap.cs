using ESBasic;
using ESFramework;
using System.Drawing;
using ESBasic.ObjectManagement;
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 悄悄话聊天消息。
    /// </summary>
    internal class ChatItemSnap : BaseChatItem
    {

        /// <summary>
        /// 展示的值
        /// </summary>
        private string content;
        /// <summary>
        /// 空白长度。
        /// </summary>
        int SpaceLength = 8;


        //构造函数。
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="render">文字渲染方法提供器。</param>
        /// <param name="provider">渲染数据提供器。</param>
        /// <param name="renderWidth">渲染控件的宽度</param>
        /// <param name="msgID">消息ID。</param>
        /// <param name="userID">讲话人。</param>
        /// <param name="me">消息是否是自己发送的。</param>
        /// <param name="drawName">消息发送者名称。</param>
        public ChatItemSnap(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            // The note's real content is never drawn here; only this fixed prompt appears until
            // the item is clicked.
            this.content = "悄悄话 - [点击查看]";
            
        }


        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Snap; }
        }
        /// <summary>
        /// 主显示区域大小发生了变化，这可能是由于RenderSettings属性变化导致，也可能由于RenderSurface大小导致
        /// </summary>
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            //首先计算文本这部分的宽度（外的空白适当加大一点,因为有小圆圈）
            Size textSize = this.basicRender.ComputeStringRenderSize(this.content, RenderSettings.SystemFontSize);
            //内部spacelength
            return new Size(textSize.Width + (2 * SpaceLength), textSize.Height + (2 * SpaceLength)+2);
        }

        #region 绘制

        /// <summary>
        /// 渲染
        /// </summary>
        /// <param name="sysRender">渲染实现</param>
        /// <param name="startY">起始渲染位置</param>
        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            Color contentBackColor = RenderSettings.GetTextBackColor(this.IsMe);//内容背景颜色

            //绘制小三角形区域；
            sysRender.FillTriangle(contentBackColor, new Point(this.Triangle[0].X, this.Triangle[0].Y + startY), new Point(this.Triangle[1].X, this.Triangle[1].Y + startY), new Point(this.Triangle[2].X, this.Triangle[2].Y + startY));

            //绘制背景边框
            Rectangle rect = new Rectangle(MainBody.X, MainBody.Y + startY, MainBody.Width, MainBody.Height);
            base.FillRectangle(sysRender, contentBackColor, rect, RenderSettings.ContentBackgroundRadius); //画图--给Frame矩形换颜色就行了

            //渲染文本和表情：
            Point ptStart = new Point(MainBody.X + SpaceLength, MainBody.Y + SpaceLength + startY);


            // A null emoticon map draws the prompt as plain text in its own colour, at the size it
            // was measured with.
            sysRender.RenderTextEmotion(contentBackColor, RenderSettings.SnapChatFontColor, ptStart, RenderSettings.TextFontName, RenderSettings.SystemFontSize, RenderSettings.TextEmotionSize, this.MainBodyMaxWidth, this.content, null);
        }


        #endregion
    }
}
