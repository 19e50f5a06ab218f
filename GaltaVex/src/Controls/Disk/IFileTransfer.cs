using System.Windows;

namespace GaltaVex.Controls.Disk
{
    /// <summary>
    /// 文件传输列表（FileTransfer）的宿主：个人网盘、群文件。
    /// </summary>
    public interface IFileTransfer
    {
        /// <summary>
        /// 传输列表所在的区域，有传输时显示，没有时收起。
        /// </summary>
        UIElement uIElement { get; }

        /// <summary>
        /// 文件目录助手类
        /// </summary>
        Common helper { get; }

        /// <summary>
        /// 显示传输状态的提示文字。
        /// </summary>
        void FileTransferState(string msg);

        /// <summary>
        /// 刷新文件列表。
        /// </summary>
        void RefreshFiles();
    }
}
