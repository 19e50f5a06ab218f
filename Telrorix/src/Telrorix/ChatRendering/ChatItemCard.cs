/*
 * Draws a contact card for a user as a fixed 222x102 panel. It holds the user's head image, name
 * and ID, plus a title band, and is highlighted while the mouse is over it. Name and ID are
 * truncated once in the constructor. The head image is fetched from the data provider on every
 * Render. Mouse callbacks only toggle isMouseIn and ask for a redraw when it changes.
 */
using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 名片消息
    /// </summary>
    internal class ChatItemCard : BaseChatItem
    {
        /// <summary>
        ///名片代表的UserID 
        /// </summary>
        public string CardUserID 
        {
            get { return this.cardUserID; }      
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.Card;
            }
        }

        private Size cardRenderSize = new Size(222, 102);

        private string cardUserID_Limit = null;
        private string cardUserName_Limit = null;

        private string cardUserID;
        private bool isMouseIn = false;
        public ChatItemCard (IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, string cardUserID)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            this.cardUserID = cardUserID;
            // A missing name becomes an empty string before truncation. Name and ID are each cut
            // to fit 100 px in their card fonts.
            string userName = this.renderDataProvider.GetUserName(this.cardUserID);
            if (userName == null)
            {
                userName = String.Empty;
            }

            this.cardUserName_Limit = ChatRenderHelper.LimitText(this.basicRender, userName, RenderSettings.CardNameFontSize, 100);
            this.cardUserID_Limit = ChatRenderHelper.LimitText(this.basicRender, this.cardUserID, RenderSettings.CardIDFontSize, 100);
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // The body size does not depend on the surface width.
            return this.cardRenderSize;
        }

        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            object image = this.renderDataProvider.GetUserHeadImage(this.cardUserID);

            Point p = this.ContentBackgroundPosition;
            if (this.IsMe)
            {
                // Own cards are pushed right, so their right edge meets the right edge of the
                // maximum body width.
                p = new Point(this.ContentBackgroundPosition.X + this.MainBodyMaxWidth - this.cardRenderSize.Width, this.ContentBackgroundPosition.Y);
            }

            Point p2 = new Point(p.X, p.Y + startY);
            // The 1 px border comes from filling the full rectangle and then a panel inset by 1 px
            // on each side.
            sysRender.FillRectangle(RenderSettings.CardBorderColor, new Rectangle(p2.X, p2.Y, this.cardRenderSize.Width, this.cardRenderSize.Height));
            sysRender.FillRectangle(this.isMouseIn ? RenderSettings.CardPanelColorSelected : RenderSettings.CardPanelColor, new Rectangle(p2.X + 1, p2.Y + 1, this.cardRenderSize.Width - 2, this.cardRenderSize.Height - 2));

            // A 1 px separator sits at 78 px, then a 23 px bottom band starts at 79 px and reaches
            // the card's 102 px bottom.
            sysRender.FillRectangle(this.isMouseIn ? RenderSettings.CardSeperatorLineColorSelected : RenderSettings.CardSeperatorLineColor, new Rectangle(p2.X + 1, p2.Y + 78, this.cardRenderSize.Width - 2, 1));
            sysRender.FillRectangle(this.isMouseIn ? RenderSettings.CardBottomColorSelected : RenderSettings.CardBottomColor, new Rectangle(p2.X + 1, p2.Y + 79, this.cardRenderSize.Width - 2, 23));

            sysRender.DrawImage(image, new Rectangle(p2.X + 14, p2.Y + 14, RenderSettings.CardHeadImageSize.Width, RenderSettings.CardHeadImageSize.Height));
            sysRender.DrawString(RenderSettings.ColorBlack, new Point(p2.X + 76, p2.Y + 20), this.cardUserName_Limit, RenderSettings.CardNameFontSize, 0, RenderSettings.TextFontName);
            sysRender.DrawString(RenderSettings.ColorGray, new Point(p2.X + 76, p2.Y + 46), this.cardUserID_Limit, RenderSettings.CardIDFontSize, 0, RenderSettings.TextFontName);

            sysRender.DrawString(RenderSettings.CardTitleFontColor, new Point(p2.X + 14, p2.Y + 82), "个人名片", 12, 0, RenderSettings.TextFontName);
        }

        public override void OnMouseLeave()
        {
            if (this.isMouseIn)
            {
                this.isMouseIn = false;
                this.SpringNeedRedraw();
            }
        }

        public override void OnMouseMove(int startY, Point p)
        {
            // Any move reported to this item counts as hover, whatever the point. A redraw is
            // requested only on the first such move.
            if (!this.isMouseIn)
            {
                this.isMouseIn = true;
                this.SpringNeedRedraw();
            }
        }
    }
}
