using System;
using System.Drawing;
using Telrorix.ChatRendering;

namespace FileLinkChatItems
{
    class FileLinkChatItem : BaseChatItem
    {
        protected object messageText;
        protected int verticalPadding;
        int bodyLeft;
        int fontSize;        
        object filePath;
        object linkLabel;
        Size textSize;
        int linkSpacing;

        public event ESBasic.CbGeneric<string> Clicked;
        public int BodyLeft => bodyLeft;

        public FileLinkChatItem(IRender render, int maxWidth, string text, string path, int? fontSizeOverride = null) : base(render, null, maxWidth, "", "", false, false)
        {
            verticalPadding = 6;
            filePath = string.Empty;
            linkSpacing = 10;
            messageText = text;
            fontSize = fontSizeOverride == null ? RenderSettings.OdFf3O2yBk : fontSizeOverride.Value;
            filePath = path;
            linkLabel = new LinkLabel(basicRender, ImageResources.StringTable.bBaJLogMnq(0), FileBoxButtonType.Open, fontSize);
            (linkLabel as LinkLabel).aD6fftTQ10(Color.Blue);
            (linkLabel as LinkLabel).Visiable = true;
            (linkLabel as LinkLabel).NeedRedraw += new Action<LinkLabel>(OnLinkLabelNeedRedraw);
        }
        void OnLinkLabelNeedRedraw(LinkLabel label) { SpringNeedRedraw(); }
       
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            textSize = (basicRender as IRender).ComputeStringRenderSize(messageText as string, fontSize, MainBodyMaxWidth);
            return new Size(textSize.Width + linkSpacing + (linkLabel as LinkLabel).lLyftDEAN5().Width, textSize.Height + 2 * verticalPadding);
        }
        protected override void OnMainBodyChanged(bool sizeChanged)
        {
            base.OnMainBodyChanged(sizeChanged);
            bodyLeft = MainBody.X;
            (linkLabel as LinkLabel).Position = new Point(bodyLeft + textSize.Width + linkSpacing, MainBody.Y + textSize.Height / 2);
        }

        public override void Render(ISysRender render, int startY)
        {           
            render.DrawString(RenderSettings.pNafsNa6hk, new Point(bodyLeft, startY + verticalPadding), messageText as string, fontSize, MainBodyMaxWidth, null);
            (linkLabel as LinkLabel).Render(render, startY);
        }
        public override void OnMouseLeave()
        {
            (linkLabel as LinkLabel).SetMouseOn(false);
        }
        public override void OnMouseMove(int startY, Point point)
        {            
            var localPoint = new Point(point.X, point.Y - startY);             
            var mouseOn = (linkLabel as LinkLabel).Contains(localPoint);                    
            (linkLabel as LinkLabel).SetMouseOn(mouseOn);
        }

        public override bool OnMouseDown(bool leftButton, int startY, Point point)
        {
            var localPoint = new Point(point.X, point.Y - startY);
            var hit = (linkLabel as LinkLabel).Visiable ? (linkLabel as LinkLabel).Contains(localPoint) : false;
            if (!hit)
            {
                return false;
            }
            if (Clicked != null)
            {
                Clicked((string)filePath);
            }
            return true;
        }
    }
}
