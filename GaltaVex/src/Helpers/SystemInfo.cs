using System.IO;

namespace GaltaVex
{
    /// <summary>
    /// 本地缓存的位置。
    /// </summary>
    internal static class SystemInfo
    {
        /// <summary>
        /// 当前用户的本地文件夹，以路径分隔符结尾。
        /// </summary>
        public static string CachRootPath
        {
            get { return App.ResourceCenter.UserFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; }
        }
    }
}
