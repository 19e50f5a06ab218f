using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天渲染的外观设置（字体、颜色、尺寸），可在创建渲染器前修改。
    /// </summary>
    public static class RenderSettings
    {
        #region 文本
        public static string TextFontName { get; set; } = "Microsoft YaHei";
        public static int TextFontSize { get; set; } = 14;
        public static Size TextEmotionSize { get; set; } = new Size(20, 20);
        public static int UnReadTipSize { get; set; } = 12;
        public static Color TextSeletedBackColor { get; set; } = Color.FromArgb(0, 120, 215);
        public static Color SnapChatFontColor { get; set; } = Color.FromArgb(253, 93, 93);
        /// <summary>
        /// 点击内容为网址的文本消息时是否打开该网址。
        /// </summary>
        public static bool LinkRedirect { get; set; } = false;

        private static readonly Color textBackColorMe = Color.FromArgb(158, 234, 106);
        private static readonly Color textBackColorOther = Color.White;
        private static readonly Color textColorMe = Color.Black;
        private static readonly Color textColorOther = Color.Black;

        public static Color GetTextBackColor(bool isMe)
        {
            return isMe ? textBackColorMe : textBackColorOther;
        }

        public static Color GetTextColor(bool isMe)
        {
            return isMe ? textColorMe : textColorOther;
        }
        #endregion

        #region 布局
        public static Size HeadImageRenderSize { get; set; } = new Size(36, 36);
        public static Size ImageMaxSize4Render { get; set; } = new Size(240, 240);
        public static int SpaceLengthBetweenItems { get; set; } = 16;
        public static int ContentBackgroundRadius { get; set; } = 4;
        #endregion

        #region 系统消息
        public static int SystemFontSize { get; set; } = 14;
        public static int SystemMessageFontSize { get; set; } = 12;
        public static Color SystemMessageColor { get; set; } = Color.FromArgb(153, 153, 153);
        public static Color ColorBlack { get; set; } = Color.Black;
        public static Color ColorGray { get; set; } = Color.Gray;
        #endregion

        #region 引用
        public static Color ReferencedTextBackColor { get; set; } = Color.FromArgb(232, 232, 232);
        public static Color ReferencedTextFontColor { get; set; } = Color.FromArgb(121, 121, 121);
        public static int ReferencedTextFontSize { get; set; } = 12;
        public static Size ReferencedTextEmotionSize { get; set; } = new Size(16, 16);
        public static Size ReferencedImageMaxSize4Render { get; set; } = new Size(100, 100);
        #endregion

        #region 名片
        public static Color CardBorderColor { get; set; } = Color.FromArgb(229, 229, 229);
        public static Color CardPanelColor { get; set; } = Color.White;
        public static Color CardPanelColorSelected { get; set; } = Color.FromArgb(245, 245, 245);
        public static Color CardSeperatorLineColor { get; set; } = Color.FromArgb(238, 238, 238);
        public static Color CardSeperatorLineColorSelected { get; set; } = Color.FromArgb(229, 229, 229);
        public static Color CardBottomColor { get; set; } = Color.White;
        public static Color CardBottomColorSelected { get; set; } = Color.FromArgb(245, 245, 245);
        public static Size CardHeadImageSize { get; set; } = new Size(50, 50);
        public static int CardNameFontSize { get; set; } = 14;
        public static int CardIDFontSize { get; set; } = 12;
        public static Color CardTitleFontColor { get; set; } = Color.FromArgb(153, 153, 153);
        #endregion

        #region 文件
        /// <summary>
        /// 接收文件的控制器是否为 IFileOutter（否则不显示“拒绝”）。由 ChatRender.RegisterFileController 设置。
        /// </summary>
        public static bool fileReceiveIsFileOutter = false;
        public static int FileNameFontSize { get; set; } = 12;
        public static Color FileBoxBorderColor { get; set; } = Color.FromArgb(229, 229, 229);
        public static Color FileBoxBackColor { get; set; } = Color.White;
        public static Color FileSplitterColor { get; set; } = Color.FromArgb(238, 238, 238);
        public static Color FileNameColor { get; set; } = Color.Black;
        public static Color FileSizeColor { get; set; } = Color.Gray;
        public static Color FileProgressLineColor { get; set; } = Color.FromArgb(18, 150, 219);
        public static Color FileSpeedColor { get; set; } = Color.Gray;
        public static Color FileCommentColor { get; set; } = Color.Gray;
        #endregion
    }
}
