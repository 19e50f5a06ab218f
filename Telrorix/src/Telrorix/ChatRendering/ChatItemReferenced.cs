/*
 * Renders the quoted message shown alongside a reply. The constructor flattens the referenced
 * message into a header line of speaker name and time, followed by a summary chosen by message
 * type. The size and render overrides draw that text in the referenced font on a rounded box.
 * Image references also draw the picture under the header, using sizes cached during layout, so
 * Render depends on ReComputeMainBodyOnRenderSurfaceSizeChanged having run first.
 */
using ESBasic;
using ESFramework;
using System.Collections.Generic;
using System.Drawing;
using ESBasic.ObjectManagement;
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 回复引用的聊天消息。
    /// </summary>
    internal class ChatItemReferenced : BaseChatItem
    {
        /// <summary>
        /// Every constructor branch, the size computation and Render choose their behaviour from
        /// this message's ChatMessageType.
        /// </summary>
        private ReferencedChatMessage referencedMsg;

        /// <summary>
        /// 被引用的消息ID。
        /// </summary>
        internal string ReferenceMsgID
        {
            // A null msg already fails in the constructor's base call, so after construction this
            // yields the quoted message's ID.
            get { return this.referencedMsg?.MessageID; }
        }
        /// <summary>
        /// 空白长度
        /// </summary>
        int SpaceLength = 6;
        /// <summary>
        /// 表情
        /// </summary>
        private Dictionary<uint, uint> emotions = null;
        /// <summary>
        /// 被渲染的内容
        /// </summary>
        private string content;

        /// <summary>
        /// 聊天内容消息的类型。
        /// </summary>
        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Referenced; }
        }

        //构造函数。
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="render">文字渲染方法提供器。</param>
        /// <param name="provider">渲染数据提供器。</param>
        /// <param name="renderWidth">渲染控件的宽度</param>
        /// <param name="me">消息是否是自己发送的。</param>
        /// <param name="msg">待显示的聊天消息。</param>
        public ChatItemReferenced(IRender render, IRenderDataProvider provider, int renderWidth, bool me, ReferencedChatMessage msg)
            : base(render, provider, renderWidth, msg.MessageID, "", me, false)
        {
            this.referencedMsg = msg;


            string speakerName = this.renderDataProvider.GetSpeakerDisplayName(this.referencedMsg.SpeakerID);
            string timeString = ChatRenderHelper.GetTimeString(this.referencedMsg.MessageTime);

            if (this.referencedMsg.ChatMessageType == ChatMessageType.TextEmotion)
            {
                // The parser fills this local; its emoticon positions are then copied into the
                // field with an offset, and the field stays null when there are none.
                Dictionary<uint, uint> emotions = null;
                string body = ChatRenderFactory.ParseEmotionRichText(this.referencedMsg.TextContent, out emotions);

                var speaker = $"{speakerName} {timeString}\n";
                this.content = speaker + body;
                if (emotions != null && emotions.Count > 0)
                {
                    this.emotions = new Dictionary<uint, uint>();
                    foreach (var item in emotions)
                    {
                        // Keys are character positions in the parsed body, and adding the header
                        // length makes them index the combined content, e.g. an emoticon at 3
                        // behind a 10-character header moves to 13.
                        this.emotions.Add((uint)(item.Key + speaker.Length), item.Value);
                    }
                }
            }
            else if (this.referencedMsg.ChatMessageType == ChatMessageType.File)
            {
                // File references show the file name and formatted size on the second line, with
                // no emoticons.
                string sizeString = ESBasic.Helpers.PublicHelper.GetSizeString(this.referencedMsg.FileSize);
                this.content = $"{speakerName} {timeString}\n[文件] {this.referencedMsg.FileName} - {sizeString}";
            }
            else if (this.referencedMsg.ChatMessageType == ChatMessageType.Image)
            {
                // Image references keep only the header as text; the picture is drawn separately
                // in Render.
                this.content = $"{speakerName} {timeString}";
            }
            else if (this.referencedMsg.ChatMessageType == ChatMessageType.Card)
            {
                // Card references resolve the card owner's display name and show it next to the
                // raw user ID.
                string speakerName1 = this.renderDataProvider.GetSpeakerDisplayName(this.referencedMsg.CardUserID);
                this.content = $"{speakerName} {timeString}\n[名片] {speakerName1} ({this.referencedMsg.CardUserID})";
            }
            else
            {
                this.content = $"{speakerName} {timeString}";
            }
        }

        /// <summary>
        /// Set only by the Image branch of the size computation and read only by the Image branch
        /// of Render to place the picture below the header.
        /// </summary>
        private Size speakerInfoSize;
        private Size imageRenderSize;
        /// <summary>
        /// 主显示区域大小发生了变化
        /// </summary>
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // Text-like references are measured as one text block using the referenced font and
            // emoticon size, then padded by 6 on each side.
            if (this.referencedMsg.ChatMessageType == ChatMessageType.TextEmotion || this.referencedMsg.ChatMessageType == ChatMessageType.File || this.referencedMsg.ChatMessageType == ChatMessageType.Card)
            {
                Size textSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.content, this.emotions);
                return new Size(textSize.Width + (2 * SpaceLength), textSize.Height + (2 * SpaceLength));
            }
            else if (this.referencedMsg.ChatMessageType == ChatMessageType.Image)
            {
                speakerInfoSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.content, this.emotions);
                imageRenderSize = ChatRenderHelper.GetBitmapMaxSize(referencedMsg.ImageSize, RenderSettings.ReferencedImageMaxSize4Render);

                // The width is the wider of header and scaled image, and the height stacks header,
                // a 6-pixel gap and the image; a 120×18 header over a 200×150 image gives 200×174,
                // or 212×186 after padding.
                var w = speakerInfoSize.Width > imageRenderSize.Width ? speakerInfoSize.Width : imageRenderSize.Width;
                var h = speakerInfoSize.Height + SpaceLength + imageRenderSize.Height;
                return new Size(w + SpaceLength * 2, h + SpaceLength * 2);
            }
            else
            {
                return new Size(0, 0);
            }
        }

        /// <summary>
        /// 渲染
        /// </summary>
        /// <param name="sysRender">渲染实现</param>
        /// <param name="startY">起始渲染位置</param>
        public override void Render(ISysRender sysRender, int startY)
        {
            //首先画边框
            Rectangle rect = new Rectangle(MainBody.X, MainBody.Y + startY, MainBody.Width, MainBody.Height);
            // The quoted block uses its own background colour and neither calls base.Render nor
            // draws a pointer triangle.
            base.FillRectangle(sysRender, RenderSettings.ReferencedTextBackColor, rect, RenderSettings.ContentBackgroundRadius);

            //渲染文本和表情：
            Point ptStart = new Point(MainBody.X + SpaceLength, MainBody.Y + SpaceLength + startY);
            sysRender.RenderTextEmotion(RenderSettings.ReferencedTextBackColor, RenderSettings.ReferencedTextFontColor,
                ptStart, RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.content, this.emotions);
            if (referencedMsg.ChatMessageType == ChatMessageType.Image)
            {
                Rectangle frameRect = new Rectangle(MainBody.X + SpaceLength, MainBody.Y + SpaceLength * 2 + speakerInfoSize.Height + startY, imageRenderSize.Width, imageRenderSize.Height);
                // Y adds top padding, header height and the 6-pixel gap, matching the height
                // stacked in the size computation.
                sysRender.DrawImage(this.referencedMsg.Image, frameRect);
            }
        }
    }
}
