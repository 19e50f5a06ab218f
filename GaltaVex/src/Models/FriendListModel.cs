/*
 * Holds one friend-list group for data binding: its name, a display string, the user collection
 * and whether it is expanded. Each setter stores the value and then raises PropertyChanged through
 * OnPropertyChangeed. The two public RefToUI methods let other code re-raise a notification
 * without assigning anything.
 */
using OMCS.Passive;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaVex.Models
{
    //类别是不能多继承的，所以如果要做一些公用的处理，比如实现一些通知， 通用的列表或者事件等等，都是需要采用继承。这时候，接口的实现就显出重要了。
    public class FriendListModel:INotifyPropertyChanged
    {
        private string _CatalogName;

        public string CatalogName
        {
            get => this._CatalogName;
            set
            {
                this._CatalogName = value;
                RefToUI_CatalogName();
                OnPropertyChangeed(new PropertyChangedEventArgs("CatalogName"));
            }
        }
        private string catalogAndNumber;
        //返回组名+人数+在线人数的字符串
        public string CatalogAndNumber
        {
            get => this.catalogAndNumber;
            set
            {
                this.catalogAndNumber = value;
                // Setting the display string also announces CatalogName, so bindings on the name
                // re-read it as well.
                RefToUI_CatalogName();
                OnPropertyChangeed(new PropertyChangedEventArgs("CatalogAndNumber"));
            }
        }
        private ObservableObject<ZaltaVexPlus> userList;
        public ObservableObject<ZaltaVexPlus> UserList
        {
            get => this.userList;
            set
            {
                // Only swapping the whole collection is announced here; changes made inside the
                // existing collection need RefToUI_UserList.
                this.userList = value;
                OnPropertyChangeed(new PropertyChangedEventArgs("UserList"));
            }
        }
        private bool _IsExpanded;

        public bool IsExpanded
        {
            get => this._IsExpanded;
            // The notification is raised even when the value is unchanged, since no comparison is
            // made before it.
            set { this._IsExpanded =value; OnPropertyChangeed(new PropertyChangedEventArgs("IsExpanded")); }
        }

        //有内容属性, 但要参与界面绑定需要属性通知
        //数据层不要依赖UI层只可以相反
        public void RefToUI_CatalogName()
        {
            OnPropertyChangeed(new PropertyChangedEventArgs("CatalogName"));
        }

        //有内容属性, 但要参与界面绑定需要属性通知
        //数据层不要依赖UI层只可以相反
        public void RefToUI_UserList()
        {
            // Re-announces UserList with the same reference, so bound views re-read the
            // collection.
            OnPropertyChangeed(new PropertyChangedEventArgs("UserList"));
        }

        /// <summary>
        /// 有内容属性, 但要参与界面绑定需要属性通知
        /// 数据层不要依赖UI层只可以相反
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (PropertyChanged !=null)
            {
                PropertyChanged(this,e);
            }
        }
        #region 实现notifyPropertyChanged接口
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FriendListModel()
        {
        }
    }
}
