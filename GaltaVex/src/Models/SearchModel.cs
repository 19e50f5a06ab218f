/*
 * Holds one friend, user or group for binding in search results and contact lists. One of two
 * constructors fills it from a user or a group object. Display name and head image are worked out
 * again on every read, from the stored fields and from the current login ID read through App at
 * that moment. Only the visibility, current-user and selection properties raise PropertyChanged.
 * Changes to name, ID or head-image data reach bound views only when the views read them again.
 */
using System.ComponentModel;
using TalkBase;
using TalkBase.Client;
using System.Windows.Media;
using EvteMex;
using System.Windows;
using GaltaVex.Properties;

namespace GaltaVex.Models
{
    /// <summary>
    /// 查找界面好友 和 群的通讯类
    /// 一方面服务于群与好友列表等
    /// 另一方面服务查找界面
    /// </summary>
    public class SearchModel : INotifyPropertyChanged
    {
       
        #region 字段或属性
        /// <summary>
        /// 3.0专用列表是否显示
        /// </summary>
        private Visibility showVisibility;
        /// <summary>
        /// 按钮菜单是否可见
        /// </summary>
        private Visibility showRightMenu;
        /// <summary>
        /// 是否显示添加好友菜单项
        /// </summary>
        private Visibility showAddFrienItem;
        /// <summary>
        /// 是否显示删除好友菜单项
        /// </summary>
        private Visibility showDeleteFrienItem;
        /// <summary>
        /// 是否是当前登录用户
        /// </summary>
        private bool isCurUser = false;
       /// <summary>
       /// 是否已选中
       /// </summary>
        private bool isSelected = false;
        /// <summary>
        /// 查找到的好友或群的昵称
        /// </summary>
        private string name;
        /// <summary>
        /// 联系人类型
        /// </summary>
        private TalkBase.UnitType unitType;
        /// <summary>
        /// 头像类型
        /// </summary>
        private int headImageIndex;
        /// <summary>
        /// 头像数据
        /// 如果头像类型是自定的 那么是null
        /// </summary>
        private byte[] headImageData;

        /// <summary>
        /// 备注名称
        /// </summary>
        private string commentName;

       /// <summary>
       /// 查找到的好友的id或者群或者企业的id
       /// </summary>
        private string id;
        /// <summary>
        /// 昵称
        /// </summary>
        public string Name
        {
            // The setter raises no PropertyChanged, so ShowName and DisplayName bindings keep
            // their old text until re-read.
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 联系人类型
        /// </summary>
        public TalkBase.UnitType UnitType
        {
            // Read-only: only the constructors assign it, User for the user constructor and Group
            // for the group constructor.
            get { return unitType; }
        }


        //应该显示的昵称
        //如果有备注名称 就显示 否则显示昵称
        public string ShowName
        {
            get
            {
               // Compares with App.PassiveEngine.CurrentUserID on every read, so the result
               // follows whoever is logged in when the binding evaluates.
               if( App.PassiveEngine.CurrentUserID==ID)
                {
                    // The logged-in user's own entry always shows this fixed label in place of any
                    // name.
                    return "我的文件";
                }
                
                    return DisplayName;
                
               
            }
           
        }
        /// <summary>
        /// 显示的头像
        /// </summary>
        public ImageSource HeadImage
        {
            // Builds a new ImageSource on each get from the index and the raw bytes, so reading it
            // repeatedly repeats the lookup.
            get { return GaltaVex.GlobalResourceManager.GetHeadImageOnline(HeadImageIndex, HeadImageData); }

        }

        /// <summary>
        /// 头像类型
        /// </summary>
        public int HeadImageIndex
        {
            get { return headImageIndex; }
            set { headImageIndex = value; }
        }

        /// <summary>
        /// 头像数据
        /// 如果头像类型是自定的 那么是null
        /// </summary>
        public byte[] HeadImageData
        {
            get { return headImageData; }
            set { headImageData = value; }
        }


        /// <summary>
        /// 备注名字
        /// </summary>
        public string CommentName
        {
            get { return commentName; }
            set { commentName = value; }
        }

        /// <summary>
        /// 显示的名字 有备注 显示备注 其次显示昵称
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Example: commentName "Boss" with name "abc" gives "Boss"; commentName null or ""
                // with name "abc" gives "abc".
                string result = null;
                if (!string.IsNullOrEmpty(commentName))
                {
                    result = commentName;
                }
                else { result = name; }
                return result;
               
            }
        }
    

        
        /// <summary>
        /// Id
        /// </summary>
        public string ID
        {
            get { return id; }
            set { id = value; }
        }


        /// <summary>
        /// 头像
        /// </summary>
        public ImageSource HeadImageSource
        {

            get
            {
                ImageSource m_imgSrt;
                // Groups ignore HeadImageIndex and HeadImageData (the group constructor sets them
                // to 0 and null) and look their image up by ID instead.
                if (unitType == TalkBase.UnitType.Group)
                {
                    //群头像
                    m_imgSrt = GlobalResourceManager.GetGroupHeadImage(ID);
                }
                else
                {
                    //联系人头像
                    m_imgSrt = HeadImage;
                }
                return m_imgSrt;
            }
        }
        /// <summary>
        /// 用户首页展示的头像
        /// </summary>
        public ImageSource ShowHeadImageSource
        {
            get
            {
                // Same current-user test as ShowName, so an entry showing the fixed label also
                // shows the built-in file-assistant picture.
                if (App.PassiveEngine.CurrentUserID == ID)
                {
                   return ExtenseMethod.GetImageSource(Resources.FileAssistant, null);
                }
                return this.HeadImageSource;
            }
        }
       


        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数 根据User或者Group产生
        /// </summary>
        /// <param name="user"></param>
        public SearchModel(ZaltaVex user)
        {
          
            name = user.Name;
            // The user's own DisplayName is stored as the comment name, so DisplayName on this
            // model returns it whenever it is non-empty.
            commentName =user.DisplayName;
            HeadImageIndex = user.HeadImageIndex;
            HeadImageData = user.HeadImageData;


            // The backing fields are written directly, so nothing is raised; no handler can be
            // attached during construction anyway.
            unitType = TalkBase.UnitType.User;
            isSelected = false;
            showRightMenu = System.Windows.Visibility.Collapsed;
            showVisibility = System.Windows.Visibility.Visible;

            
            // The cast expects user.ID to hold a string and throws InvalidCastException for any
            // other boxed type.
            id =(string)user.ID;
            // The friend test uses the cached current user, so it reflects the friend list as
            // cached when this model is built.
            bool isFriend = App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(user.ID);
            isCurUser = false;
            //是自己
            ShowRightMenu = ExtenseMethod.GetVisibility(id != App.ResourceCenter.CurrentUserID);
            // These two are always opposite: a friend gets only the delete item, and a non-friend
            // gets only the add item.
            this.ShowAddFrienItem = ExtenseMethod.GetVisibility(!isFriend);
            this.ShowDeleteFrienItem = ExtenseMethod.GetVisibility(isFriend);
        }

        /// <summary>
        /// 构造函数-群
        /// </summary>
        /// <param name="group"></param>
        public SearchModel(OrayGroup group)
        {
            name = group.Name;
            this.commentName =group.DisplayName;
            // The group head image comes from HeadImageSource by ID, so the index and data are
            // left empty.
            HeadImageIndex = 0;
            HeadImageData = null;


            
            unitType = TalkBase.UnitType.Group;
            isSelected = false;
            showRightMenu = System.Windows.Visibility.Collapsed;
            showVisibility = System.Windows.Visibility.Visible;
            isCurUser = false;
            // ShowAddFrienItem and ShowDeleteFrienItem are not set for groups and keep the
            // Visibility enum default, Visible.
            id =(string)group.ID;
        }

        #endregion

        #region 方法
        /// <summary>
        /// 属性值变化事件的激发方法
        /// </summary>
        /// <param name="e"></param>
        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            // With no subscribers the event field is null and the call does nothing, so setters
            // work before any view binds.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 3.0专用列表是否显示
        /// </summary>
        public Visibility ShowVisibility
        {
            get { return showVisibility; }
            set
            {

                // Like the other notifying setters, it raises the event even when the new value
                // equals the old one.
                showVisibility = value;
              OnPropertyChangeed(new PropertyChangedEventArgs("ShowVisibility"));

            }
        }

        /// <summary>
        /// 按钮菜单是否可见
        /// </summary>
        public Visibility ShowRightMenu
        {
            get { return showRightMenu; }
            set
            {
                showRightMenu = value;
                // The user constructor sets this through the property, so the event fires there
                // too, though nothing is subscribed yet.
                OnPropertyChangeed(new PropertyChangedEventArgs("ShowRightMenu"));

            }
        }

        /// <summary>
        /// 是否显示添加好友菜单项
        /// </summary>
        public Visibility ShowAddFrienItem
        {
            get { return showAddFrienItem; }
            set
            {
                showAddFrienItem = value;
                OnPropertyChangeed(new PropertyChangedEventArgs("ShowAddFrienItem"));

            }
        }
        /// <summary>
        /// 是否显示删除好友菜单项
        /// </summary>
        public Visibility ShowDeleteFrienItem
        {
            get { return showDeleteFrienItem; }
            set
            {
                showDeleteFrienItem = value;
                OnPropertyChangeed(new PropertyChangedEventArgs("ShowDeleteFrienItem"));

            }
        }

       /// <summary>
        /// 是否是当前登录用户
        /// </summary>
        public bool IsCurUser
        {
            get { return isCurUser; }
            set
            {
                // Neither constructor ever sets this to true, so only outside code can mark an
                // entry as the current user.
                isCurUser = value;
                OnPropertyChangeed(new PropertyChangedEventArgs("IsCurUser"));

            }
        }

        /// <summary>
        /// 是否已选中
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Raised unconditionally, so a selection list that writes the same value back
                // still refreshes its bindings.
                isSelected = value;
                OnPropertyChangeed(new PropertyChangedEventArgs("IsSelected"));

            }
        }

        #endregion

        #region 事件

        /// <summary>
        /// Only the six notifying properties fire this event, each with its own property name as
        /// the argument.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
