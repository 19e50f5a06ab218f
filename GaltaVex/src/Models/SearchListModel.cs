/*
 * Holds one group of search results for display: a catalog name, an expanded flag and an
 * observable list of SearchModel entries. The constructor creates the list and subscribes
 * SearchList_CollectionChanged to its CollectionChanged event, so changes to the list's contents
 * reach that handler.
 */
using OMCS.Passive;

namespace GaltaVex.Models
{
    /// <summary>
    /// 搜索列表目录模型
    /// </summary>
    public partial class SearchListModel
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
        /// 搜索的目录列表
        /// </summary>
        private ObservableObject<SearchModel> _searchList = null;
        public ObservableObject<SearchModel> SearchList
        {
            get
            {
                return this._searchList;
            }
            set
            {
                this._searchList = value;
            }
        }


        /// <summary>
        /// Defaults to false, so a new result group starts collapsed.
        /// </summary>
        private bool _isExpanded = false;
        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded {
            get
            {
                return this._isExpanded;
            }
            set
            {
                this._isExpanded = value;
            }
        }

        public SearchListModel()
        {
            // The list is created first because the next line reads SearchList to subscribe.
            this.SearchList = new ObservableObject<SearchModel>();

            // Only the list created here gets this subscription; a list assigned later through
            // SearchList is not subscribed by this constructor.
            this.SearchList.CollectionChanged += SearchList_CollectionChanged;
        }
    }

}
