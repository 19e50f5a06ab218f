/*
 * Sizes and draws a box that quotes an earlier message. Text, emotion, file and card quotes are
 * sized from their measured text. Image quotes stack the text above a scaled image. Render fills a
 * rounded background over MainBody, draws the text inside the inner margin and, for images, draws
 * the picture below the text. Render reads textEmotionSize and imageSize, which only the size
 * computation sets, so the image layout depends on that computation running first.
 */
using System.Collections.Generic;
using Telrorix.ChatRendering;
using ESBasic.Helpers;
using System.Drawing;

namespace App.Chat.Referenced
{
    /// <summary>
    /// 引用的聊天条目。
    /// </summary>
    class ReferencedChatItem : BaseChatItem
    {
        ReferencedChatMessage message;          // 引用的聊天消息。
        int innerMargin;                        // 内部留白。
        string content;
        /// <summary>
        /// Passed to both measuring and drawing, so the text is laid out the same way in both
        /// steps.
        /// </summary>
        Dictionary<uint, uint> emotionIDDurationList;
        /// <summary>
        /// Set only in the image branch and read by Render to place the image below the text.
        /// </summary>
        Size textEmotionSize = new Size(0, 0);      // 文本嵌套表情的Size。
        Size imageSize = new Size(0, 0);            // 图片的Size。

        internal string GetReferencedMessageId()
        {
            // Returns null when no message is attached, instead of dereferencing it.
            return this.message == null ? null : this.message.MessageID;
        }

        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Referenced; }
        }


        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // These types show text only, padded by innerMargin on all four sides; for example,
            // measured text of 100x20 with a margin of 5 gives 110x30.
            if (this.message.ChatMessageType == ChatMessageType.TextEmotion || this.message.ChatMessageType == ChatMessageType.File || this.message.ChatMessageType == ChatMessageType.Card)
            {
                Size size = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize,
               RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.content, this.emotionIDDurationList);
                return new Size(size.Width + 2 * this.innerMargin, size.Height + 2 * this.innerMargin);
            }

            if (this.message.ChatMessageType == ChatMessageType.Image)
            {
                // 计算文本表情的Size。
                this.textEmotionSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize,
               RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.content, this.emotionIDDurationList);

                // 计算图片的Size。
                this.imageSize = ChatRenderHelper.GetBitmapMaxSize(this.message.ImageSize, RenderSettings.MaxBitmapSizeInChatBox);

                // 计算总的Size。
                int totalWidth;
                // The box is as wide as the wider of the text and the image.
                if (this.textEmotionSize.Width > this.imageSize.Width)
                {
                    totalWidth = this.textEmotionSize.Width;
                }
                else
                {
                    totalWidth = this.imageSize.Width;
                }
                // The text, then a gap of innerMargin, then the image; for example, text 120x20,
                // image 80x60 and margin 4 give a total of 120x84, returned as 128x92.
                int totalHeight = this.textEmotionSize.Height + this.innerMargin + this.imageSize.Height;
                return new Size(totalWidth + this.innerMargin * 2, totalHeight + this.innerMargin * 2);
            }

            // Any other quoted type gets an empty size.
            return new Size(0, 0);
        }


        public override void Render(ISysRender g, int offsetY)
        {
            Rectangle textEmotionBitmapReg = new Rectangle(this.MainBody.X, this.MainBody.Y + offsetY, this.MainBody.Width,
                                     this.MainBody.Height);
            // The background covers the whole MainBody, shifted by the scroll offset.
            this.FillRectangle(g, RenderSettings.ReferencedTextBackColor, textEmotionBitmapReg, RenderSettings.ChatItemCornerRadius);
            Point startPoint = new Point(this.MainBody.X + this.innerMargin, this.MainBody.Y + this.innerMargin + offsetY);
            // The text is drawn for every quoted type, including images.
            g.RenderTextEmotion(RenderSettings.ReferencedTextBackColor, RenderSettings.ReferencedTextFontColor, startPoint, RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.content, this.emotionIDDurationList);
            if (this.message.ChatMessageType == ChatMessageType.Image)
            {
                // The image top is the margin, the text height and another margin below
                // MainBody.Y, which matches the gap used when sizing.
                Rectangle imageBitmapReg = new Rectangle(this.MainBody.X + this.innerMargin, this.MainBody.Y + this.innerMargin * 2 + this.textEmotionSize.Height + offsetY, 
                                                               this.imageSize.Width, this.imageSize.Height);
                g.DrawImage(this.message.Image, imageBitmapReg);
            }
            
        }
    }
}
