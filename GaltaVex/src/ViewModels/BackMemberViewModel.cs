using GaltaVex.Models;
using System.ComponentModel;
using EvteMex;

namespace GaltaVex.ViewModels
{
    partial class BackMemberViewModel:INotifyPropertyChanged
    {
        public ObservableObject<ZaltaVexPlus> BackUserModels { get; set; }

        /// <summary>
        /// Partial method that fills the members: with no implementation the call is left out, and
        /// GroupInfo fills the list.
        /// </summary>
        partial void PaintUserModels();

        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            // With no handler attached the notification is dropped.
            var isNotNull = this.PropertyChanged != null;
            if (isNotNull)
            {
                this.PropertyChanged(this, e);
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="BackMemberViewModel"/> class.
        /// </summary>
        public BackMemberViewModel()
        {
            // The collection is created first, so BackUserModels is already set when
            // PaintUserModels runs.
            this.BackUserModels = new ObservableObject<ZaltaVexPlus>();
            PaintUserModels();
        }
    }
}
