/*
 * Renders one line of gray system text, centered horizontally in the parent chat control at a
 * vertical offset set from outside. A static constructor builds the shared font and brush once.
 * Draw measures the text with that font, centers it against the parent's current width and draws
 * it. Mouse handlers do nothing, and the reported height is fixed at 12.
 */
using System.Windows;
using System.Windows.Media;
using GaltaVex.Controls;
using GaltaVex.Controls.Disk;


namespace EvteMex.Controls
{
    internal class CydebexSystemTipLabel : IMivaViaControl
    {
        /// <summary>
        /// Shared by every instance; stored as object and cast to System.Drawing.Font when drawing.
        /// </summary>
        private static object SystemToolTipFont;
        internal bool IsSystemTime;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Rect oh;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string oi;

        private Point systemPoint;
        public static object SystemTipBrush;
        private int offsetY;
        public object SystemTipLabels;

        private object parent;
        private object msgID;
        private int height;
        public int Height
        {
            get
            {
                return height;
            }
        }
        public Rect AllSize
        {
            get => oh;
            set => oh = value;
        }
        public string chatterID
        {
            get => oi;
            set => oi = value;
        }
        /// <summary>
        /// Call this before Draw; until then the offset is 0 and the text draws at the top.
        /// </summary>
        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }
        public CydebexSystemTipLabel(string SystemTipLabel, IChatControl _parent, bool isSystemTime = false)
        {
            parent = _parent;
            systemPoint = new Point();
            IsSystemTime = isSystemTime;
            msgID = string.Empty;
            SystemTipLabels = SystemTipLabel;
            height = 12;
        }
        public string MsgID
        {
            // Always empty here, because the constructor sets it to string.Empty and nothing
            // reassigns it.
            get => (string)msgID;
        }
        public void Draw(DrawingContext g)
        {
            Size allSize = Compute.GetStringSize(SystemTipLabels, SystemToolTipFont);
            systemPoint.Y = offsetY;
            // For example, a parent width of 300 and a text width of 100 give X = 100; text wider
            // than the parent gives a negative X.
            systemPoint.X = (((IChatControl)parent).ActualSize.Width - allSize.Width) / 2;
            // Only the font's size is passed on, not its family name.
            ExpandMethod.DrawString(g, (string)SystemTipLabels, ((System.Drawing.Font)SystemToolTipFont).Size, (Brush)SystemTipBrush, systemPoint);
        }

        /// <summary>
        /// Mouse input has no effect on this item.
        /// </summary>
        public void OnMouseleave()
        {
        }
        public void OnMouseDown(Point p)
        {
        }
        public void OnMouseMove(Point p)
        {
        }
        static CydebexSystemTipLabel()
        {
            SystemToolTipFont = new System.Drawing.Font(CommonHelper.DefaultFont.Name, 12);
            SystemTipBrush = new SolidColorBrush(Colors.Gray);
        }
    }
}
