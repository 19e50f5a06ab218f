/*
 * Holds one group of recent contacts for display: a catalog name, an expanded flag and an
 * observable list of RecentContactModel entries. The constructor creates the list and subscribes
 * RecentList_CollectionChanged to its CollectionChanged event, so changes to the list's contents
 * reach that handler.
 */
using OMCS.Passive;

namespace GaltaVex.Models
{
    /// <summary>
    /// 最近空间目录
    /// </summary>
    public partial class RecentListModel
    {
        private string _catalogName = null;
        /// <summary>
        /// 目录名称
        /// </summary>
        public string CatalogName
        {
            get
            {
                return this._catalogName;
            }
            set
            {
                this._catalogName = value;
            }
        }

        /// <summary>
        /// 最近空间列表
        /// </summary>
        private ObservableObject<RecentContactModel> _recentList = null;
        public ObservableObject<RecentContactModel> RecentList
        {
            get
            {
                return this._recentList;
            }
            set
            {
                this._recentList = value;
            }
        }

        /// <summary>
        /// Defaults to false, so a new group starts collapsed.
        /// </summary>
        private bool _isExpanded = false;
        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }
            set
            {
                this._isExpanded = value;
            }
        }

        public RecentListModel()
        {
            // The list is created first because the next line reads RecentList to subscribe.
            this.RecentList = new ObservableObject<RecentContactModel>();

            // Only the list created here gets this subscription; a list assigned later through
            // RecentList is not subscribed by this constructor.
            this.RecentList.CollectionChanged += RecentList_CollectionChanged;
        }
    }
}
