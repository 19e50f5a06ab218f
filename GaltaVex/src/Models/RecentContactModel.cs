using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using EvteMex;

namespace GaltaVex.Models
{
    /// <summary>
    /// 最近联系人（或群）列表中的一项：可勾选（StateImgaeSource 在选中/未选中两张图之间切换）。
    /// </summary>
    public class RecentContactModel : INotifyPropertyChanged
    {
        #region 勾选图标
        private static readonly ImageSource seleteImage = CreateStateImage(true);
        private static readonly ImageSource notSeleteImage = CreateStateImage(false);

        /// <summary>
        /// 勾选框：未选中为空框，选中为实心框。
        /// </summary>
        private static ImageSource CreateStateImage(bool selected)
        {
            GeometryDrawing drawing = new GeometryDrawing(selected ? Brushes.DodgerBlue : Brushes.White, new Pen(Brushes.Gray, 1), new RectangleGeometry(new Rect(0, 0, 16, 16)));
            DrawingImage image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
        #endregion

        private ImageSource stateImgaeSource = notSeleteImage;
        private Visibility isShowSelState = Visibility.Visible;
        private string lastWords;
        private int unReadCount;
        private bool isTop;
        private bool isNotDisturb;

        public RecentContactModel()
        {
        }

        public RecentContactModel(ZaltaVex user, bool isRecent)
        {
            this.ID = user.ID;
            this.Name = user.Name;
            this.CommentName = user.CommentName;
            this.HeadImageIndex = user.HeadImageIndex;
            this.HeadImageData = user.HeadImageData;
            this.IsRecent = isRecent;
        }

        public RecentContactModel(OrayGroup group)
        {
            this.ID = group.ID;
            this.Name = group.Name;
            this.CommentName = group.CommentName;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 备注名称
        /// </summary>
        public string CommentName { get; set; }

        /// <summary>
        /// 有备注显示备注，否则显示名称
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(this.CommentName) ? this.Name : this.CommentName; }
        }

        public int HeadImageIndex { get; set; }

        public byte[] HeadImageData { get; set; }

        /// <summary>
        /// 是否来自最近联系人
        /// </summary>
        public bool IsRecent { get; set; }

        /// <summary>
        /// 是否显示在最近联系人列表中
        /// </summary>
        public bool IsRecentlist { get; set; }

        public ImageSource IsSeleteImage
        {
            get { return seleteImage; }
        }

        public ImageSource IsNotSeleteImage
        {
            get { return notSeleteImage; }
        }

        /// <summary>
        /// 当前的勾选图标
        /// </summary>
        public ImageSource StateImgaeSource
        {
            get { return this.stateImgaeSource; }
            set
            {
                this.stateImgaeSource = value;
                this.OnPropertyChanged("StateImgaeSource");
            }
        }

        /// <summary>
        /// 是否已勾选
        /// </summary>
        public bool IsSelete
        {
            get { return this.stateImgaeSource == seleteImage; }
        }

        /// <summary>
        /// 是否显示勾选框
        /// </summary>
        public Visibility IsShowSelState
        {
            get { return this.isShowSelState; }
            set
            {
                this.isShowSelState = value;
                this.OnPropertyChanged("IsShowSelState");
            }
        }

        /// <summary>
        /// 最后一句话
        /// </summary>
        public string LastWords
        {
            get { return this.lastWords; }
            set
            {
                this.lastWords = value;
                this.OnPropertyChanged("LastWords");
            }
        }

        /// <summary>
        /// 未读消息数
        /// </summary>
        public int UnReadCount
        {
            get { return this.unReadCount; }
            set
            {
                this.unReadCount = value;
                this.OnPropertyChanged("UnReadCount");
            }
        }

        /// <summary>
        /// 是否置顶
        /// </summary>
        public bool IsTop
        {
            get { return this.isTop; }
            set
            {
                this.isTop = value;
                this.OnPropertyChanged("IsTop");
            }
        }

        /// <summary>
        /// 是否免打扰
        /// </summary>
        public bool IsNotDisturb
        {
            get { return this.isNotDisturb; }
            set
            {
                this.isNotDisturb = value;
                this.OnPropertyChanged("IsNotDisturb");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
