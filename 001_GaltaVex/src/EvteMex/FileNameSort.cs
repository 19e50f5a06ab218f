using System;
using System.Collections.Generic;
using System.IO;

namespace EvteMex
{
    /// <summary>
    /// 文件按名称排序，名称中的数字按数值比较（如 2.jpg 在 10.jpg 之前）。
    /// </summary>
    public class FileNameSort : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            string a = x.Name;
            string b = y.Name;
            int i = 0;
            int j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i;
                    int startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string numA = a.Substring(startA, i - startA).TrimStart('0');
                    string numB = b.Substring(startB, j - startB).TrimStart('0');
                    // 位数多的数值大；位数相同时逐位比较
                    int result = numA.Length != numB.Length ? numA.Length.CompareTo(numB.Length) : string.CompareOrdinal(numA, numB);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    int result = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (result != 0)
                    {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
