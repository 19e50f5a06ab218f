using System.Collections.Generic;
using System.IO;

namespace EvteMex
{
    /// <summary>
    /// 按文件名排序，名字开头的数字按数值比较（2.jpg 排在 10.jpg 前面）。
    /// </summary>
    public class FileNameSort : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            long nx, ny;
            bool hasX = FileNameSort.LeadingNumber(x.Name, out nx);
            bool hasY = FileNameSort.LeadingNumber(y.Name, out ny);
            if (hasX && hasY && nx != ny)
            {
                return nx.CompareTo(ny);
            }
            if (hasX != hasY)
            {
                return hasX ? -1 : 1;
            }
            return string.Compare(x.Name, y.Name, System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool LeadingNumber(string name, out long number)
        {
            int length = 0;
            while (length < name.Length && length < 18 && char.IsDigit(name[length]))
            {
                length++;
            }
            number = length == 0 ? 0 : long.Parse(name.Substring(0, length));
            return length > 0;
        }
    }
}
