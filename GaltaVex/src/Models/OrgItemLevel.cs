/*
 * Models one node of an organization tree: each node keeps a list of child nodes of the same type
 * and raises PropertyChanged when its expand, select or visibility state is set, so bound views
 * refresh. IsGroupVisible is worked out on every read from the unit in the client's global cache,
 * and GetItemCount reports the number of children to the base class.
 */
using System.Windows;

namespace GaltaVex.Models
{
    /// <summary>
    /// 组织架构数据类档第二层包括，组织，群组
    /// </summary>
    public class OrgItemLevel: BasicOrgItemLevel, System.ComponentModel.INotifyPropertyChanged
    {
        #region 变量

        /// <summary>
        /// Created in both constructors, so it is non-null after construction, and GetItemCount
        /// relies on that.
        /// </summary>
        private ObservableObject<OrgItemLevel> orgItemLevelList;
        
        private bool isExpanded;
        private bool isSelected;
        /// <summary>
        /// Backing field for ShowVisibility; it starts at the enum default, Visible, until a search
        /// sets it.
        /// </summary>
        private Visibility showVisibility;
        #endregion

        public OrgItemLevel()
        {
            this.orgItemLevelList = new ObservableObject<OrgItemLevel>();
        }

        /// <summary>
        /// 组织或用户的节点，下级列表为空。
        /// </summary>
        public OrgItemLevel(TalkBase.IUnit unit) : base(unit)
        {
            // The unit goes to the base constructor, and the child list starts empty until nodes
            // are added to it.
            this.orgItemLevelList = new ObservableObject<OrgItemLevel>();
        }

        #region UI显示变化事件
        /// <summary>
        /// Raises the event only when a handler is attached; with no subscribers the setters still
        /// store their values.
        /// </summary>
        private void OnPropertyChangeed(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        #endregion

        #region 属性
        public ObservableObject<OrgItemLevel> OrgItemLevelList { get { return this.orgItemLevelList; } }
        
      

        /// <summary>
        /// 组织展开图标
        /// </summary>
        public bool IsExpanded {
            get {
                return isExpanded;
            }
            set {
                isExpanded = value;
                // Raised on every assignment, even when the value is unchanged, so bound views
                // re-read it each time.
                OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("IsExpanded"));
            }
        }

        /// <summary>
        /// 选择checkbox
        /// </summary>
        public bool IsSelected {
            get {
                return isSelected;               
            }
            set
            {
                isSelected = value;
                OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
            }
        }
        /// <summary>
        /// Computed on each read and never raised through PropertyChanged here, so a view sees a
        /// changed child count only when it re-reads the binding.
        /// </summary>
        public Visibility IsGroupVisible {
            get
            {
                //判断是组或群
                TalkBase.IUnit iunit = App.ResourceCenter.ClientGlobalCache.GetUnit(this.ID);
                // Users are collapsed whatever their children; for any other unit, 3 children give
                // Visible and 0 give Collapsed.
                if (iunit.IsUser){
                    return Visibility.Collapsed;
                }
                else
                {
                    if (OrgItemLevelList != null && OrgItemLevelList.Count > 0)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 标记此节点是否处于进行的搜索结果里面(true:显示)
        /// </summary>
        public Visibility ShowVisibility {
            get
            {
                return showVisibility;
            }
            set
            {
                showVisibility = value;
                OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("ShowVisibility"));
            }
        }

        #endregion        

        /// <summary>
        /// 改变UI
        /// </summary>
        public void OnChangeUI()
        {
            // Re-raises IsExpanded without changing its value, so views bound to it evaluate it
            // again.
            OnPropertyChangeed(new System.ComponentModel.PropertyChangedEventArgs("IsExpanded"));

        }

        /// <summary>
        /// Counts direct children only, not deeper descendants.
        /// </summary>
        public override int GetItemCount()
        {
            return orgItemLevelList.Count;
        }
    }
}
