/*
 * Wraps a ZaltaVex contact record so WPF views can bind to it, adding images, display text, sort
 * order and change notification. The copy constructor takes the record's fields from an existing
 * ZaltaVex and resets all view state. Display properties are computed on each read from App-wide
 * services: the engine's current user ID, the organization cache and the global image manager. Any
 * entry whose ID equals the current user's ID is shown as the file assistant: it gets a fixed
 * image and label, is hidden through NotFileAssistant and sorts first. Only some setters raise
 * PropertyChanged, all through OnPropertyChangeed.
 */
#region using
using System;
using EvteMex;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using TalkBase;
using System.Drawing.Imaging;
using System.Drawing;
#endregion



namespace GaltaVex.Models
{
    /// <summary>
    /// Chat contact entry for the WPF views. It adds images, display text, sort order and change
    /// notification to ZaltaVex.
    /// </summary>
    public class ZaltaVexPlus : ZaltaVex, IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Marked NonSerialized so formatter-based serialization skips the image; it is filled
        /// through HeadImage or SetHeadImage.
        /// </summary>
        [NonSerialized]
        private System.Drawing.Image headImage = null ;
        /// <summary>
        /// Cache for ShowMemberOrgAndPositon, filled lazily by its getter or set directly by
        /// callers.
        /// </summary>
        private string showMemberOrgAndPositon;
        [NonSerialized]
        private System.Drawing.Bitmap headImageGrey = null;
        private bool isCurUser = false;
        private bool isSelected = false;
        private Visibility showVisibility = Visibility.Visible;
        private ImageSource groupMemberTokenImg;
        private ImageSource bannedTokenImg;

        public ZaltaVexPlus()
        {
        }
        /// <summary>
        /// 初始化一个临时的数据对象
        /// </summary>
        /// <param name="user"></param>
        public ZaltaVexPlus(ZaltaVex user)
        {
            // The record's fields are assigned from user one at a time, so a null user throws
            // NullReferenceException here.
            this.UserID = user.UserID;
            this.Name = user.Name;
            this.Signature = user.Signature;
            this.HeadImageIndex = user.HeadImageIndex;
            this.HeadImageData = user.HeadImageData;
            this.Friends = user.Friends;
            this.Groups = user.Groups;
            this.OrgID = user.OrgID;
            this.CommentNames = user.CommentNames;
            this.UserState = user.UserState;
            this.Version = user.Version;
            this.CreateTime = user.CreateTime;
            this.PcOfflineTime = user.PcOfflineTime;
            this.MobileOfflineTime = user.MobileOfflineTime;
            this.Tag = user.Tag;
            this.UserStatus = user.UserStatus;
            this.CommentName = user.CommentName;
            this.LastWordsRecord = user.LastWordsRecord;
            this.Position = user.Position;
            this.Phone = user.Phone;

            // View state starts fresh: visible, unselected, not marked as current user and with no
            // images held.
            headImage = null;
            headImageGrey = null;
            showVisibility = System.Windows.Visibility.Visible;
            isSelected = false;
            isCurUser = false;
        }
        public System.Drawing.Image HeadImage
        {
            get
            {
                return headImage;
            }
            set
            {
                headImage = value;
            }
        }
        public ImageSource HeadImageSource
        {
            get
            {
                // Asks GlobalResourceManager for the image on every read; nothing is cached in
                // this object.
                return (ImageSource)GlobalResourceManager.GetUserHeadImage(this);
            }
        }
        //根据是不是文件助手头像显示不同的头像
        public ImageSource ShowHeadImageSource
        {
            get
            {
                ImageSource imgSource;
                // An entry whose ID is the signed-in user's own ID stands for the file assistant,
                // so the bundled FileAssistant resource replaces the user's head image.
                if (this.ID == App.PassiveEngine.CurrentUserID)
                {
                    imgSource = ExtenseMethod.GetImageSource(GaltaVex.Properties.Resources.FileAssistant, null);
                }
                else
                {
                    imgSource = (ImageSource)GlobalResourceManager.GetUserHeadImage(this);
                }

                return imgSource;
            }
        }
        public string ShowName
        {
            get
            {
                string name;
                // Same ID test as ShowHeadImageSource: the user's own entry shows the fixed
                // file-assistant label, and every other entry shows its DisplayName.
                if (this.ID == App.PassiveEngine.CurrentUserID)
                {
                    name = "文件助手";
                }
                else
                {
                    name = this.DisplayName;
                }
                return name;
            }
        }

        /// <summary>
        /// 组织机构和职位
        /// </summary>
        internal string OrgAndPositon
        {
            get
            {
                string strOrgAndThree = string.Empty;
                OrayOrganization org = null;
                string orgAndPosition = "";
                
                //机构和职位
                org = App.ResourceCenter.ClientGlobalCache.OrganizationManager.Get(this.OrgID);
                
                // An unknown OrgID leaves the organization part blank instead of failing.
                if (org != null)
                {
                    orgAndPosition = org.DisplayName;
                }
                // Example: org "Sales" with Position "Manager" gives "Sales  Manager" (two
                // spaces). No org with "Manager" gives "  Manager". With neither, the result is an
                // empty string.
                if (!string.IsNullOrEmpty(this.Position))
                {
                    orgAndPosition = orgAndPosition + "  " + this.Position;
                }
                if (string.IsNullOrEmpty(orgAndPosition))
                { }
                else
                {
                    strOrgAndThree = "" + orgAndPosition + "";
                }
                return strOrgAndThree;
            }
        }
        public string ShowMemberOrgAndPositon
        {
            get
            {
                // The text is built only when OrgEnabled is on and nothing is cached, and the
                // result is then kept. Later changes to the name, org or position show only after
                // the setter replaces or clears it. With OrgEnabled off and no value set, the
                // getter returns null. Example: "Alice - Sales  Manager", or "Alice - " when org
                // and position are both empty.
                if (CommonOptions.InitialOptions.OrgEnabled && string.IsNullOrEmpty(showMemberOrgAndPositon))
                {
                    showMemberOrgAndPositon = this.DisplayName + " - " + this.OrgAndPositon;
                }

                return showMemberOrgAndPositon;
            }
            set
            {
                showMemberOrgAndPositon = value;
            }
        }
        /// <summary>
        /// Has the same effect as the HeadImage setter and raises no change notification.
        /// </summary>
        public void SetHeadImage(Bitmap img)
        {
            headImage = img;
        }

        public Bitmap HeadImageGrey
        {
            get
            {
                if (headImageGrey != null || this.HeadImageData == null)
                    return headImageGrey;
                return headImageGrey;
            }
        }
        
        private string orgFullName;
        public string OrgFullName
        {
            get
            {
                return this.orgFullName;
            }
            set
            {
                this.orgFullName = value;
            }
        }

        #region IComparable 成员

        /// <summary>
        /// Sort order: the user's own entry (the file helper) comes first, then online contacts,
        /// then offline ones, each group ordered by DisplayName. A null or non-ZaltaVexPlus
        /// argument sorts before this entry.
        /// </summary>
        public int CompareTo(object obj)
        {
            // The `as` cast turns a non-ZaltaVexPlus argument into null, so such arguments are
            // treated like null and sort before this entry.
            ZaltaVexPlus user = obj as ZaltaVexPlus;
            if(this == user)
            {
                return 0;
            }
            else if (user == null)
            {
                return 1;
            }
            else if (this.ID != App.PassiveEngine.CurrentUserID)
            {
                if (user.ID != App.PassiveEngine.CurrentUserID)
                {
                    // Example: this entry offline and the other online gives 1, so offline
                    // contacts move below online ones. When both have the same online or offline
                    // state, the name decides.
                    if (this.UserStatus == UserStatus.OffLine && user.UserStatus != UserStatus.OffLine)
                    {
                        return 1;
                    }
                    else if (this.UserStatus != UserStatus.OffLine && user.UserStatus == UserStatus.OffLine)
                    {
                        return -1;
                    }
                    else
                    {
                        // String.CompareTo compares using the current culture. A null DisplayName
                        // on this entry throws NullReferenceException.
                        return this.DisplayName.CompareTo(user.DisplayName);
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return -1;
            }
        }
        #endregion

        public bool IsCurUser
        {
            get { return isCurUser; }
            set
            { 
                isCurUser = value; 
                // Raises a notification so bound views, such as highlight triggers, refresh when
                // the flag changes.
                this.OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("IsCurUser"));
            }
        }
        public bool IsSelected
        {
            get { return isSelected; }
            set {
                isSelected = value;
                this.OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
            }
        }

        /// 是否是文件助手 
        public Visibility NotFileAssistant
        {
            get
            {
                //文件助手的ID是自己
                return ExtenseMethod.GetVisibility(this.ID != App.PassiveEngine.CurrentUserID);
            }
        }
        // 是否强制不显示
        public Visibility ShowVisibility
        {
            get
            {
                return showVisibility;
            }
            set
            {
                // Lets callers hide an entry, for example when filtering a list, without removing
                // it from the collection; the notification updates the bound item at once.
                this.showVisibility = value;
                this.OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("ShowVisibility"));
            }
        }

        /// <summary>
        /// 角色标识图片
        /// </summary>
        public ImageSource GroupMemberTokenImg
        {
            get
            {
                return groupMemberTokenImg;
            }
            set
            {
                // Raises no PropertyChanged, so a value changed after a view has read it does not
                // show until the binding reads again.
                groupMemberTokenImg = value;
            }
        }
        /// <summary>
        /// 禁言标识图片
        /// </summary>
        public ImageSource BannedTokenImg
        {
            get
            {
                return bannedTokenImg;
            }
            set
            {
                bannedTokenImg = value;
            }
        }
        private ImageSource userIconCompose;
        private ImageSource bannedIconCompose;

        /// <summary>
        /// 群成员列表中的角色图标（群主、管理员）
        /// </summary>
        public ImageSource UserIconCompose
        {
            get
            {
                return userIconCompose;
            }
            set
            {
                // Unlike GroupMemberTokenImg, this setter notifies, so role icons in member lists
                // update as soon as they are assigned.
                userIconCompose = value;
                this.OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("UserIconCompose"));
            }
        }

        /// <summary>
        /// 群成员列表中的禁言图标
        /// </summary>
        public ImageSource BannedIconCompose
        {
            get
            {
                return bannedIconCompose;
            }
            set
            {
                bannedIconCompose = value;
                this.OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("BannedIconCompose"));
            }
        }
        internal void RefToUI_DisplayName()
        {
            // DisplayName is defined on the base type, so this raises its change event for callers
            // that alter the name through base members.
            this.OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("DisplayName"));
        }
        private void OnPropertyChangeed(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The event is null when nothing is subscribed, so the method returns early instead of
            // invoking a null delegate.
            if (this.PropertyChanged == null)
                return;
            this.PropertyChanged(this, e);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
