using System.Drawing;
using System.Windows.Forms;
using TalkBase;

namespace GaltaVex
{
    /// <summary>
    /// 托盘与闪烁用的图标，由程序图标与头像图片生成（群、组织、通知没有单独的图标，用程序图标）。
    /// </summary>
    internal static class OrayIcons
    {
        private static Icon offlineIcon;

        public static Icon IconImage1
        {
            get { return GlobalResourceManager.Icon64; }
        }

        public static Icon HeadNone
        {
            get { return GlobalResourceManager.Icon64; }
        }

        public static Icon G
        {
            get { return GlobalResourceManager.Icon64; }
        }

        public static Icon Org
        {
            get { return GlobalResourceManager.Icon64; }
        }

        public static Icon Notify
        {
            get { return GlobalResourceManager.Icon64; }
        }

        /// <summary>
        /// 系统头像 index 的图标；没有该头像时用程序图标。
        /// </summary>
        public static Icon GetHeadByIndex(int index)
        {
            if (index < 0 || index >= GlobalResourceManager.HeadImages.Length)
            {
                return HeadNone;
            }
            return new Bitmap(GlobalResourceManager.HeadImages[index], 32, 32).BitMap2Icon();
        }

        /// <summary>
        /// 离线与隐身显示灰色的程序图标，其余状态显示程序图标。
        /// </summary>
        public static Icon GetIconByUserStatus(UserStatus status)
        {
            if (status != UserStatus.OffLine && status != UserStatus.Hide)
            {
                return IconImage1;
            }
            if (offlineIcon == null)
            {
                Bitmap bitmap = new Bitmap(32, 32);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    ControlPaint.DrawImageDisabled(g, IconImage1.ToBitmap(), 0, 0, Color.Transparent);
                }
                offlineIcon = bitmap.BitMap2Icon();
            }
            return offlineIcon;
        }
    }
}
