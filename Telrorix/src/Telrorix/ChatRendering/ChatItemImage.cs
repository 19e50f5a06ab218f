/*
 * Draws a picture message scaled to the render maximum. It adds a send-failed mark when its
 * progress observer reports a disruption, and an unread mark beside own unread messages.
 * ReComputeMainBodyOnRenderSurfaceSizeChanged computes the body size and the shared unread-mark
 * size. Render reads the progress state on each draw, and MessageRead clears the unread flag from
 * the next render on.
 */
using System;
using System.Drawing;
using ESBasic;
using ESFramework;
using System.Windows.Media.Imaging;

namespace Telrorix.ChatRendering
{
    internal class ChatItemImage : BaseChatItem 
    {
        private static Color UnReadColor = Color.FromArgb(253, 93, 93);
        private static string UnReadText = "未读";
        /// <summary>
        /// Static, so it is shared by every image item and written by any item that shows the
        /// unread tip.
        /// </summary>
        private static Size unReadSize = Size.Empty;

        private bool isRead;           //IsMe为true时有效，是否被对方接收方读过;
        private bool showUnReadTip;    //发送者的，是否在未读前面显示"未读"两个字;

        public object ChatImage
        {
            get { return this.chatImage; }
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.Image;
            }
        }

        private ESFramework.IProgressObserverable progressObserverable;
        private object chatImage;       //BitmapImage , ESImageSource or ESFile
        private Size imageRenderSize;

        public ChatItemImage(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, object image, Size imgSize, bool showUnReadTip, bool isRead, ESFramework.IProgressObserverable observerable)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            this.chatImage = image;
            // The supplied size is scaled by GetBitmapMaxSize, and the image is drawn stretched
            // into the result.
            this.imageRenderSize = ChatRenderHelper.GetBitmapMaxSize(imgSize, RenderSettings.ImageMaxSize4Render); //图像缩放;

            this.progressObserverable = observerable;
            this.showUnReadTip = showUnReadTip;
            this.isRead = isRead;

            if (this.progressObserverable != null)
            {
                this.progressObserverable.Started += delegate(IProgressObserverable target)
                {
                };
                this.progressObserverable.Progressed += delegate(IProgressObserverable target, UInt64 total, UInt64 done)
                {
                };

                this.progressObserverable.Completed += delegate(IProgressObserverable target)
                {
                };
                this.progressObserverable.Disrupted += delegate(IProgressObserverable target)
                {
                };
            }
        }

        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            Rectangle renderRec = new Rectangle(this.MainBody.X, this.MainBody.Y + startY, this.imageRenderSize.Width, this.imageRenderSize.Height);
            sysRender.DrawImage(this.chatImage, renderRec);

            // With no observer there is never a failure mark. The state is read on each Render.
            if (this.progressObserverable != null)
            {
                if (this.progressObserverable.ProgressState == ESFramework.ProgressState.Disrupted) //传送失败；
                {
                    this.DrawImageOfSendFailed(sysRender, startY);
                }
                else if (this.progressObserverable.ProgressState == ESFramework.ProgressState.NotStart)
                {
                }
            }

            if (this.IsMe && this.showUnReadTip && (!this.isRead))
            {
                Color bgcolor = RenderSettings.GetTextBackColor(this.IsMe);
                // The mark sits 4 px left of the image, with its bottom edge 2 px below the image
                // bottom.
                Point textPoint = new Point(renderRec.X - unReadSize.Width - 4, renderRec.Y + renderRec.Height - unReadSize.Height + 2);
                sysRender.RenderTextEmotion(bgcolor, UnReadColor, textPoint, RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, UnReadText);
            }
        }

        internal void MessageRead()
        {
            this.isRead = true;
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            if (this.showUnReadTip)
            {
                unReadSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, UnReadText);
            }
            // Body height never drops below the head image height, so short images still leave
            // room beside the avatar.
            if(this.imageRenderSize.Height < RenderSettings.HeadImageRenderSize.Height)
            {
                return new Size(this.imageRenderSize.Width, RenderSettings.HeadImageRenderSize.Height);
            }
            return this.imageRenderSize;
        }
    }
}
