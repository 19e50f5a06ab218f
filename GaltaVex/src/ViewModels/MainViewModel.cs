using System.ComponentModel;
using System.Windows.Media;
using ESBasic.ObjectManagement.Managers;

namespace GaltaVex.ViewModels
{
    /// <summary>
    /// 主窗口的视图模型：我的头像、当前会话、选中的菜单、未读数。
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private string accountOrPswErrInfo;
        private string curChatID;
        private ImageSource headImage;
        private string selectedMenu;
        private int unreadMessageCount;
        private int unreadNotifyCount;
        private ObjectManager<string, string> ownerFriendManager = new ObjectManager<string, string>();

        public string AccountOrPswErrInfo
        {
            get { return this.accountOrPswErrInfo; }
            set
            {
                this.accountOrPswErrInfo = value;
                this.OnPropertyChanged("AccountOrPswErrInfo");
            }
        }

        /// <summary>
        /// 当前打开的会话的对象（好友、群）ID
        /// </summary>
        public string CurChatID
        {
            get { return this.curChatID; }
            set
            {
                this.curChatID = value;
                this.OnPropertyChanged("CurChatID");
            }
        }

        /// <summary>
        /// 即 CurChatID
        /// </summary>
        public string DestID
        {
            get { return this.curChatID; }
        }

        /// <summary>
        /// 即 CurChatID（热键截屏发给当前会话）
        /// </summary>
        public string FriendCurrentSelectID
        {
            get { return this.curChatID; }
        }

        /// <summary>
        /// 我的头像
        /// </summary>
        public ImageSource HeadImage
        {
            get { return this.headImage; }
            set
            {
                this.headImage = value;
                this.OnPropertyChanged("HeadImage");
                this.OnPropertyChanged("UserAvatar");
            }
        }

        /// <summary>
        /// 即 HeadImage
        /// </summary>
        public ImageSource UserAvatar
        {
            get { return this.HeadImage; }
            set { this.HeadImage = value; }
        }

        public string SelectedMenu
        {
            get { return this.selectedMenu; }
            set
            {
                this.selectedMenu = value;
                this.OnPropertyChanged("SelectedMenu");
            }
        }

        public int UnreadMessageCount
        {
            get { return this.unreadMessageCount; }
            set
            {
                this.unreadMessageCount = value;
                this.OnPropertyChanged("UnreadMessageCount");
            }
        }

        public int UnreadNotifyCount
        {
            get { return this.unreadNotifyCount; }
            set
            {
                this.unreadNotifyCount = value;
                this.OnPropertyChanged("UnreadNotifyCount");
            }
        }

        /// <summary>
        /// 已在主窗口中打开会话的对象ID
        /// </summary>
        public ObjectManager<string, string> OwnerFriendManager
        {
            get { return this.ownerFriendManager; }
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
