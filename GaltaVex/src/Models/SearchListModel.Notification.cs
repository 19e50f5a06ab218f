using System.Collections.Specialized;
using System.ComponentModel;

namespace GaltaVex.Models
{
    public partial class SearchListModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 列表的项变了：通知绑定重新读取 SearchList。
        /// </summary>
        private void SearchList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("SearchList"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
