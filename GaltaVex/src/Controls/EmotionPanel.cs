/*
 * Fills a wrap panel with one clickable 25x25 image for each entry in the shared emotion list and
 * reports clicks to subscribers. Images are built in OnInitialized after the base call; each
 * image's Tag holds its list index, which the click handler sends back with the image source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ESBasic;

namespace GaltaVex.Controls
{
    /// <summary>
    /// EmotionPanel.xaml 的交互逻辑
    /// </summary>
    public partial class EmotionPanel : UserControl
    {
        //选中表情事件
        public event CbGeneric<int, ImageSource> EmotionClicked;

        public EmotionPanel()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Each call appends another full set of images, since the panel's children are never
            // cleared first.
            this.Initialize();
        }

        //数据初始化
        internal void Initialize()
        {
            for (int i = 0; i < GlobalResourceManager.EmotionList.Count; i++)
            {
                Image img = new Image();
                img.Width = 25;
                img.Height = 25;
                img.Source = GlobalResourceManager.EmotionList[i];
                // The handler reads this index back, so the third image reports 2.
                img.Tag = i;
                img.PreviewMouseLeftButtonUp += Img_PreviewMouseLeftButtonUp;
                img.Margin = new Thickness(3, 3, 0, 0);
                this.Emotion_WrapPanel.Children.Add(img);
            }
        }

        //选中表情
        void Img_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no subscribers, a click is ignored.
            if (EmotionClicked != null)
            {
                Image img = (Image)sender;
                ImageSource source = (ImageSource)img.Source;
                EmotionClicked(Convert.ToInt32(img.Tag), source);
            }
        }
    }
}
