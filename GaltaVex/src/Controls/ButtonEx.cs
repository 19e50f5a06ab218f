using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 图片按钮：背景图、图标和选中时的高亮边框
    /// </summary>
    public class ButtonEx : Button
    {
        private readonly Image image = new Image();
        private readonly Border highlight = new Border();
        private BitmapImage backgroundImage;

        public ButtonEx()
        {
            this.image.Stretch = Stretch.Uniform;
            this.highlight.BorderBrush = Brushes.White;
            this.highlight.BorderThickness = new Thickness(2);
            this.highlight.Visibility = Visibility.Collapsed;
            Grid grid = new Grid();
            grid.Children.Add(this.image);
            grid.Children.Add(this.highlight);
            this.Content = grid;
        }

        /// <summary>
        /// 初始化按钮的图标
        /// </summary>
        public void Initialize(ImageSource icon)
        {
            this.Icon = icon;
        }

        /// <summary>
        /// 按钮背景图
        /// </summary>
        public BitmapImage BackgroundImage
        {
            get { return this.backgroundImage; }
            set
            {
                this.backgroundImage = value;
                this.Background = value == null ? null : new ImageBrush(value);
            }
        }

        /// <summary>
        /// 按钮上显示的图标
        /// </summary>
        public ImageSource Icon
        {
            get { return this.image.Source; }
            set { this.image.Source = value; }
        }

        /// <summary>
        /// 按钮上显示的图片
        /// </summary>
        public BitmapImage Source
        {
            get { return this.image.Source as BitmapImage; }
            set { this.image.Source = value; }
        }

        /// <summary>
        /// 高亮边框是否显示
        /// </summary>
        public Visibility HighlightVisibility
        {
            get { return this.highlight.Visibility; }
            set { this.highlight.Visibility = value; }
        }
    }
}
