// Stand-in for ESBasic (the maker's closed library): file name helpers, file reading/writing and the file/folder dialogs.
using System.IO;
using System.Windows.Forms;

namespace ESBasic.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// 扩展名（不含点），没有扩展名（如文件夹）时为空串。
        /// </summary>
        public static string GetExtendName(string fileName)
        {
            int dot = fileName.LastIndexOf('.');
            int sep = fileName.LastIndexOfAny(new char[] { '\\', '/' });
            return dot <= sep ? string.Empty : fileName.Substring(dot + 1);
        }

        /// <summary>
        /// 不含路径的文件名。
        /// </summary>
        public static string GetFileNameNoPath(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        /// <summary>
        /// 文件所在的目录。
        /// </summary>
        public static string GetFileDirectory(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        public static ulong GetFileSize(string filePath)
        {
            return (ulong)new FileInfo(filePath).Length;
        }

        /// <summary>
        /// 把 buff 写入文件（覆盖）。
        /// </summary>
        public static void WriteBuffToFile(byte[] buff, string filePath)
        {
            File.WriteAllBytes(filePath, buff);
        }

        /// <summary>
        /// 文件的全部字节；文件不存在时返回 null。
        /// </summary>
        public static byte[] ReadFileReturnBytes(string filePath)
        {
            return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
        }

        #region 对话框（取消时返回 null）
        public static string GetFileToOpen(string title)
        {
            return GetFileToOpen2(title, null, null);
        }

        public static string GetFileToOpen2(string title, string initialDirectory, string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = title;
                dialog.Multiselect = false;
                if (initialDirectory != null)
                {
                    dialog.InitialDirectory = initialDirectory;
                }
                if (filter != null)
                {
                    dialog.Filter = filter;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        public static string GetFolderToOpen(bool newFolderButton)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = newFolderButton;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        public static string GetPathToSave(string title, string defaultName, string initialDirectory)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = title;
                dialog.FileName = defaultName;
                if (initialDirectory != null)
                {
                    dialog.InitialDirectory = initialDirectory;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }
        #endregion
    }
}
