using System.Collections.Specialized;
using System.ComponentModel;

namespace GaltaVex.Models
{
    public partial class RecentListModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 列表的项变了：通知绑定重新读取 RecentList。
        /// </summary>
        private void RecentList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("RecentList"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
