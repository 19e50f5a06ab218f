// GetString and UiResourceDict stand for a UI string table whose text is not in the project: both return the key as text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using TalkBase;

namespace GaltaVex
{
    /// <summary>
    /// 全局资源：日志、界面线程调用器、图标、表情、头像、界面文字。
    /// 缺少的图片用空白占位图。
    /// </summary>
    public static class GlobalResourceManager
    {
        private static readonly string[] fileTypeKeys = new string[] { "FileType_None", "FileType_Excel", "FileType_Word", "FileType_PPT", "FileType_PDF", "FileType_Txt", "FileType_Rar", "FileType_Img", "FileType_Music", "FileType_Video", "FileType_Other" };
        private static ImageSource[] headImageSources;

        #region 日志、界面线程
        private static readonly IAgileLogger logger = new FileAgileLogger(SystemSettings.SystemSettingsDir + "AppLog.txt");
        private static readonly WpfUiSafeInvoker uiSafeInvoker = new WpfUiSafeInvoker();

        public static IAgileLogger Logger
        {
            get { return logger; }
        }

        public static IAgileLogger GlobalLogForLis
        {
            get { return logger; }
        }

        public static void WriteErrorLog(Exception ex)
        {
            logger.Log(ex, "", ErrorLevel.Standard);
        }

        public static WpfUiSafeInvoker UiSafeInvoker
        {
            get { return uiSafeInvoker; }
        }
        #endregion

        #region 图片资源
        public static Icon Icon64 { get; private set; }

        public static Image MainBackImage { get; private set; }

        /// <summary>
        /// 表情（WPF），下标即表情序号。
        /// </summary>
        public static List<ImageSource> EmotionList { get; private set; }

        /// <summary>
        /// 表情（GDI），键为表情序号，与 EmotionList 一致。
        /// </summary>
        public static Dictionary<int, Image> EmotionDictionary { get; private set; }

        /// <summary>
        /// 内置头像，下标即 HeadImageIndex。
        /// </summary>
        public static Image[] HeadImages { get; private set; }

        public static ObjectManager<string, Image> FileTypeManger { get; private set; }
        #endregion

        /// <summary>
        /// 启动时调用一次：载入表情（Emotion\01.png、02.png…）与内置头像（程序目录下的 *.jpg）。
        /// </summary>
        public static void Initialize()
        {
            Bitmap icon = new Bitmap(64, 64);
            Icon64 = Icon.FromHandle(icon.GetHicon());
            MainBackImage = new Bitmap(1, 1);

            EmotionList = new List<ImageSource>();
            EmotionDictionary = new Dictionary<int, Image>();
            for (int i = 1; File.Exists(string.Format("{0}{1:00}.png", App.commentEmotion, i)); i++)
            {
                byte[] data = File.ReadAllBytes(string.Format("{0}{1:00}.png", App.commentEmotion, i));
                EmotionList.Add(ToImageSource(data));
                EmotionDictionary.Add(i - 1, Image.FromStream(new MemoryStream(data)));
            }

            List<Image> heads = new List<Image>();
            foreach (string file in CommonHelper.GetHeadImageFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                heads.Add(Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)))));
            }
            if (heads.Count == 0)
            {
                heads.Add(new Bitmap(100, 100));
            }
            HeadImages = heads.ToArray();
            headImageSources = new ImageSource[HeadImages.Length];
            for (int i = 0; i < HeadImages.Length; i++)
            {
                headImageSources[i] = ToImageSource(HeadImages[i]);
            }

            FileTypeManger = new ObjectManager<string, Image>();
            foreach (string key in fileTypeKeys)
            {
                FileTypeManger.Add(key, new Bitmap(1, 1));
            }
        }

        #region 头像
        /// <summary>
        /// HeadImageIndex 不小于 0 时取内置头像，否则取自定义头像数据。
        /// </summary>
        public static ImageSource GetHeadImageOnline(int headImageIndex, byte[] headImageData)
        {
            if (headImageIndex < 0 && headImageData != null && headImageData.Length > 0)
            {
                return ToImageSource(headImageData);
            }
            return headImageSources[headImageIndex >= 0 && headImageIndex < headImageSources.Length ? headImageIndex : 0];
        }

        /// <summary>
        /// 用户或群的头像。
        /// </summary>
        public static ImageSource GetHeadImage(IUnit unit)
        {
            ZaltaVex user = unit as ZaltaVex;
            if (user != null)
            {
                return GetHeadImageOnline(user.HeadImageIndex, user.HeadImageData);
            }
            return GetGroupHeadImage(unit as IGroup);
        }

        public static ImageSource GetGroupHeadImage(string groupID)
        {
            return GetGroupHeadImage(App.ResourceCenter.ClientGlobalCache.GetUnit(groupID) as IGroup);
        }

        private static ImageSource GetGroupHeadImage(IGroup group)
        {
            if (group != null && group.HeadImageData != null && group.HeadImageData.Length > 0)
            {
                return ToImageSource(group.HeadImageData);
            }
            return ToImageSource(Properties.Resources.Group);
        }

        public static ImageSource ara(IUnit user)
        {
            return GetHeadImage(user);
        }

        public static ImageSource GetHeadImageSource(IUnit user)
        {
            return GetHeadImage(user);
        }

        public static ImageSource GetUserHeadImage(IUnit user)
        {
            return GetHeadImage(user);
        }

        public static ImageSource GetTalkHeadImageSource(IUnit user)
        {
            return GetHeadImage(user);
        }
        #endregion

        #region 界面文字
        private static readonly UiStringTable uiResourceDict = new UiStringTable();

        public static UiStringTable UiResourceDict
        {
            get { return uiResourceDict; }
        }

        public static string GetString(string key)
        {
            return key;
        }

        /// <summary>
        /// 界面文字表（文字不在本项目中）：按键取值，返回键本身。
        /// </summary>
        public class UiStringTable
        {
            public object this[string key]
            {
                get { return key; }
            }
        }
        #endregion

        private static ImageSource ToImageSource(Image image)
        {
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            return ToImageSource(stream.ToArray());
        }

        private static ImageSource ToImageSource(byte[] data)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = new MemoryStream(data);
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            return bitmapImage;
        }
    }
}
