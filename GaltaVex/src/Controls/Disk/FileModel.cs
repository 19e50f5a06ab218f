using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ESFramework.Boost.NetworkDisk;

namespace GaltaVex.Controls.Disk
{
    /// <summary>
    /// 文件列表中的一行（网盘文件、群文件）。
    /// </summary>
    public class FileModel : INotifyPropertyChanged
    {
        private Visibility openBtnVisib;
        private Visibility downloadBtnVisib;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 消息ID（群文件的聊天记录GUID）
        /// </summary>
        public string MsgID { get; set; }

        public string FileName { get; set; }

        public ImageSource FileImg { get; set; }

        /// <summary>
        /// 带单位的文件大小
        /// </summary>
        public string FileSize { get; set; }

        public int FileSizeInt { get; set; }

        /// <summary>
        /// 文件地址：http 地址表示尚未下载，否则为本地路径。
        /// </summary>
        public string FileUrl { get; set; }

        public string SendPerson { get; set; }

        public string SendTime { get; set; }

        public DateTime RealSendTime { get; set; }

        public FileOrDirectoryTag Tag { get; set; }

        /// <summary>
        /// “打开”按钮是否可见；下载完成后改变，列表随之更新。
        /// </summary>
        public Visibility OpenBtnVisib
        {
            get { return this.openBtnVisib; }
            set
            {
                this.openBtnVisib = value;
                this.OnPropertyChanged("OpenBtnVisib");
            }
        }

        /// <summary>
        /// “下载”按钮是否可见
        /// </summary>
        public Visibility DownloadBtnVisib
        {
            get { return this.downloadBtnVisib; }
            set
            {
                this.downloadBtnVisib = value;
                this.OnPropertyChanged("DownloadBtnVisib");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
