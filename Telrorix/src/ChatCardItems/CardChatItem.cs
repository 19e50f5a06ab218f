/*
 * Draws a fixed-size card message: a one-pixel border, a body, a divider and a footer strip, plus
 * the user's head image, a title, a subtitle and a footer label from the string table. Layout gets
 * cardSize unchanged, and Render right-aligns the card inside MainBodyMaxWidth for own messages.
 * OnMouseMove and OnMouseLeave toggle hovered, which switches the body, divider and footer colors,
 * and they request a redraw only when that state changes.
 */
using System.Drawing;

using Telrorix.ChatRendering;

namespace ChatCardItems
{
    class CardChatItem : BaseChatItem
    {
        object userId;
        Size cardSize;
        object cardSubtitle;
        object cardTitle;
        bool hovered;

        public string UserId()
        {
            return (string)this.userId;
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.Card;
            }
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // The card keeps cardSize whatever the surface size.
            return this.cardSize;
        }

        public override void Render(ISysRender g, int contentOffset)
        {
            base.Render(g, contentOffset);
            // The head image is fetched from the data provider by userId on every render.
            object userHeadImage = GetUserHeadImage2(this.renderDataProvider, this.userId);

            Point point = this.ContentBackgroundPosition;
            if (this.IsMe)
            {
                // Own cards shift right by the unused width: a max of 300 and a card of 240 move
                // it 60 px, so its right edge meets the max width.
                point = new Point(this.ContentBackgroundPosition.X + this.MainBodyMaxWidth - this.cardSize.Width, this.ContentBackgroundPosition.Y);
            }
            // The scroll offset is added after alignment and changes only y.
            point = new Point(point.X, point.Y + contentOffset);

            // Filling the full rectangle and then a 1 px inset rectangle leaves a one-pixel border
            // in the first color.
            FillRectangleShape(g, RenderSettings.uAZfmhvBKY, new Rectangle(point.X, point.Y, this.cardSize.Width, this.cardSize.Height));
            FillRectangleShape(g, this.hovered ? RenderSettings.xnFfrOqKNG : RenderSettings.DwHfYImChV, new Rectangle(point.X + 1, point.Y + 1, this.cardSize.Width - 2, this.cardSize.Height - 2));
            // The divider is one row at y+78. The footer strip covers rows 79 through 101, where
            // the label at y+82 is drawn.
            FillRectangleShape(g, this.hovered ? RenderSettings.yNyf2P0kBf : RenderSettings.V3Kfnb0JSO, new Rectangle(point.X + 1, point.Y + 78, this.cardSize.Width - 2, 1));
            FillRectangleShape(g, this.hovered ? RenderSettings.koafeisX4X : RenderSettings.RgSf4ygkce, new Rectangle(point.X + 1, point.Y + 79, this.cardSize.Width - 2, 23));

            // The avatar is inset 14 px, with its size taken from RenderSettings.xqkfUBdjjh; title
            // and subtitle start at x+76, to its right.
            DrawImageAt(g, userHeadImage, new Rectangle(point.X + 14, point.Y + 14, RenderSettings.xqkfUBdjjh.Width, RenderSettings.xqkfUBdjjh.Height));

            g.DrawString(RenderSettings.zisfMyEVHU, new Point(point.X + 76, point.Y + 20), (string)this.cardTitle, RenderSettings.JKKf5D2wCD, 0, RenderSettings.TextFontName);
            g.DrawString(RenderSettings.j1mf95WX8J, new Point(point.X + 76, point.Y + 46), (string)this.cardSubtitle, RenderSettings.gAGf6aZvx2, 0, RenderSettings.TextFontName);
            // The footer label is string-table entry 26, drawn at font size 12.
            g.DrawString(RenderSettings.LJYf0IiwYk, new Point(point.X + 14, point.Y + 82), (string)GetResourceValue(26), 12, 0, RenderSettings.TextFontName);
        }

        public override void OnMouseLeave()
        {
            if (!this.hovered)
            {
                return;
            }
            this.hovered = false;
            this.SpringNeedRedraw();
        }

        public override void OnMouseMove(int key, Point pt)
        {
            // Only the first move after a leave changes state, so continuous movement does not
            // cause repeated redraws.
            if (this.hovered)
            {
                return;
            }
            this.hovered = true;
            this.SpringNeedRedraw();
        }

        static CardChatItem()
        {
            // Runs once before the type is first used and initializes embedded resources.
            InitializeCardResources();
        }

        internal static object GetUserName2(object provider, object id)
        {
            return ((IRenderDataProvider)provider).GetUserName((string)id);
        }

        internal static object LimitTextWidth(object render, object text, int fontSize, int maxWidth)
        {
            return ChatRenderHelper.LimitText((IRender)render, (string)text, fontSize, maxWidth);
        }

        internal static object GetUserHeadImage2(object provider, object id)
        {
            return ((IRenderDataProvider)provider).GetUserHeadImage((string)id);
        }

        internal static void FillRectangleShape(object render, Color color, Rectangle rectangle)
        {
            ((ISysRender)render).FillRectangle(color, rectangle);
        }

        internal static void DrawImageAt(object render, object image, Rectangle rectangle)
        {
            ((ISysRender)render).DrawImage(image, rectangle);
        }

        internal static object GetResourceValue(int index)
        {
            return ImageResources.StringTable.bBaJLogMnq(index);
        }

        internal static void InitializeCardResources()
        {
            EmbeddedResources.EmbeddedResourceLoader.EnsureInitialized();
        }
    }
}
