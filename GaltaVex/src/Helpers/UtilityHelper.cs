using System.IO;
using Microsoft.Win32;

namespace GaltaVex
{
    internal static class UtilityHelper
    {
        /// <summary>
        /// 让用户选择文件的保存位置（默认为 folder 下的 fileName）。取消时返回空字符串；
        /// 选择了已有的文件时（已确认覆盖）先删除它，以便把文件移动过去。
        /// </summary>
        public static string BuildFileString(string title, string fileName, string folder)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = title;
            dialog.FileName = fileName;
            dialog.InitialDirectory = folder;
            dialog.DefaultExt = Path.GetExtension(fileName);
            dialog.Filter = "(*" + dialog.DefaultExt + ")|*" + dialog.DefaultExt;
            dialog.OverwritePrompt = true;
            if (dialog.ShowDialog() != true)
            {
                return string.Empty;
            }

            if (File.Exists(dialog.FileName))
            {
                File.Delete(dialog.FileName);
            }
            return dialog.FileName;
        }
    }
}
