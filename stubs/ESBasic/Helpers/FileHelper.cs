// Stand-in for ESBasic (the maker's closed library): file name helpers.
using System.IO;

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
        /// 把 buff 写入文件（覆盖）。
        /// </summary>
        public static void WriteBuffToFile(byte[] buff, string filePath)
        {
            File.WriteAllBytes(filePath, buff);
        }

        public static byte[] ReadFileReturnBytes(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }
    }
}
