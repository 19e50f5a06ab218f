using System.ComponentModel;
using System.Windows;
using EvteMex;

namespace GaltaVex.Models
{
    /// <summary>
    /// 群列表中的一项：在 OrayGroup 上加了界面状态（选中、可见、是否在群中、黑名单标记）和变化通知。
    /// </summary>
    public class OrayGroupPlus : OrayGroup, INotifyPropertyChanged
    {
        private bool isCurUser = false;
        private bool isInGroup = true;
        private bool isSelected = false;
        private Visibility showVisibility = Visibility.Visible;
        private Visibility showGroupBlack = Visibility.Collapsed;

        /// <summary>
        /// 复制一个群的资料（成员、管理员、群名片是复制的新列表）。
        /// </summary>
        public OrayGroupPlus(OrayGroup group)
        {
            this.GroupID = group.GroupID;
            this.Name = group.Name;
            this.CommentName = group.CommentName;
            this.GroupType = group.GroupType;
            this.CreatorID = group.CreatorID;
            this.CreateTime = group.CreateTime;
            this.Members = group.Members;
            this.Administrators = group.Administrators;
            this.NickNames = group.NickNames;
            this.Announce = group.Announce;
            this.IsBanWords = group.IsBanWords;
            this.IsPrivate = group.IsPrivate;
            this.BusinessInfo = group.BusinessInfo;
            this.HeadImageData = group.HeadImageData;
            this.LastWordsRecord = group.LastWordsRecord;
            this.Signature = group.Announce;
        }

        /// <summary>
        /// 名称下显示的一行（群公告）
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// 群黑名单项的 AutoID（不是黑名单项时为空）
        /// </summary>
        public string Tag { get; set; }

        public bool IsCurUser
        {
            get { return this.isCurUser; }
            set
            {
                this.isCurUser = value;
                this.OnPropertyChanged("IsCurUser");
            }
        }

        /// <summary>
        /// 当前用户是否在群中
        /// </summary>
        public bool IsInGroup
        {
            get { return this.isInGroup; }
            set
            {
                this.isInGroup = value;
                this.OnPropertyChanged("IsInGroup");
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 是否显示（搜索时不匹配的项隐藏）
        /// </summary>
        public Visibility ShowVisibility
        {
            get { return this.showVisibility; }
            set
            {
                this.showVisibility = value;
                this.OnPropertyChanged("ShowVisibility");
            }
        }

        /// <summary>
        /// 是否显示群黑名单的标记
        /// </summary>
        public Visibility ShowGroupBlack
        {
            get { return this.showGroupBlack; }
            set
            {
                this.showGroupBlack = value;
                this.OnPropertyChanged("ShowGroupBlack");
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
