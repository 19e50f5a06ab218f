using System.Collections.Generic;
using System.Drawing;

namespace TalkBase.Client
{
    /// <summary>
    /// 程序启动时（创建引擎之前）交给 TalkBase 客户端的界面资源：窗口图标、主窗体背景与表情。
    /// </summary>
    public static class TalkClientInitializer
    {
        public static Icon Icon64 { get; private set; }

        public static Image MainBackImage { get; private set; }

        /// <summary>
        /// 表情序号 -> 表情图片。
        /// </summary>
        public static Dictionary<int, Image> EmotionDictionary { get; private set; }

        public static void Initialize(Icon icon64, Image mainBackImage, Dictionary<int, Image> emotionDictionary)
        {
            TalkClientInitializer.Icon64 = icon64;
            TalkClientInitializer.MainBackImage = mainBackImage;
            TalkClientInitializer.EmotionDictionary = emotionDictionary;
        }
    }
}
