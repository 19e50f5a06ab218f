// Stand-in for ESFramework (the maker's closed library): the network disk's data (folder listings, disk state, results) and its transfer comment.
using System;
using System.Collections.Generic;

namespace ESFramework.Boost.NetworkDisk
{
    public static class ConstValues
    {
        /// <summary>
        /// 网盘路径的分隔符。
        /// </summary>
        public const string PATH_SPLIT_CHAR = "\\";

        public const string NETWORK_DISK = "网络硬盘";

        public const string DRIVE_D = "D:";

        /// <summary>
        /// 自己在服务器上的网盘的所有者ID（空：不属于任何在线用户）。
        /// </summary>
        public const string ID_CLOUD_MINE = "";
    }

    /// <summary>
    /// 网盘传送的备注：网盘ID和路径（上传时为网盘上的路径，下载时为本地的保存路径）。
    /// </summary>
    public static class Comment4NDisk
    {
        private const string Tag = "#NDisk#";

        public static string BuildComment(string netDiskID, string filePath)
        {
            return Tag + netDiskID + Tag + filePath;
        }

        /// <summary>
        /// 不是网盘传送的备注时返回 null。
        /// </summary>
        public static NDiskParameters Parse(string comment)
        {
            if (comment == null || !comment.StartsWith(Tag))
            {
                return null;
            }
            string[] parts = comment.Split(new string[] { Tag }, StringSplitOptions.None);
            if (parts.Length != 3)
            {
                return null;
            }
            return new NDiskParameters { NetDiskID = parts[1], FilePath = parts[2] };
        }
    }

    public class NDiskParameters
    {
        public string NetDiskID { get; set; }

        public string FilePath { get; set; }
    }

    public class FileDetail : IComparable<FileDetail>
    {
        public string Name { get; set; }

        public ulong Size { get; set; }

        public DateTime CreateTime { get; set; }

        public int CompareTo(FileDetail other)
        {
            return string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// 网盘上一个目录的内容；Valid 为 false 时 Exception 说明原因。
    /// </summary>
    public class SharedDirectory
    {
        public bool Valid { get; set; }

        public string Exception { get; set; }

        public string DirectoryPath { get; set; }

        public List<FileDetail> FileList { get; set; } = new List<FileDetail>();
    }

    public class NetworkDiskState
    {
        public ulong TotalSize { get; set; }

        public ulong SizeUsed { get; set; }
    }

    public class OperationResult
    {
        public OperationResult()
        {
        }

        public OperationResult(bool succeed, string errorMessage)
        {
            this.Succeed = succeed;
            this.ErrorMessage = errorMessage;
        }

        public bool Succeed { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// 列表中一项（文件或文件夹）的标记。
    /// </summary>
    public class FileOrDirectoryTag
    {
        private readonly string name;
        private readonly int size;
        private readonly DateTime createTime;

        public FileOrDirectoryTag(string name, int size, DateTime createTime, bool isFile)
        {
            this.name = name;
            this.size = size;
            this.createTime = createTime;
            this.IsFile = isFile;
        }

        public bool IsFile { get; private set; }
    }
}
