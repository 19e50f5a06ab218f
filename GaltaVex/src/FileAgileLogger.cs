using System;
using System.IO;
using ESBasic.Loggers;

namespace GaltaVex
{
    /// <summary>
    /// 文件日志：每条记录带时间追加到一个文本文件（GlobalResourceManager.Logger）。
    /// </summary>
    public class FileAgileLogger : IAgileLogger
    {
        private readonly object locker = new object();
        private readonly string filePath;

        public FileAgileLogger(string filePath)
        {
            this.filePath = filePath;
        }

        public void Log(Exception ex, string msg, ErrorLevel level)
        {
            this.Write(string.Format("[{0}] {1}{2}{3}", level, msg, Environment.NewLine, ex));
        }

        public void LogWithTime(string msg)
        {
            this.Write(msg);
        }

        private void Write(string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, text, Environment.NewLine);
            lock (this.locker)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.filePath));
                    File.AppendAllText(this.filePath, line);
                }
                catch (IOException)
                {
                    // 写日志失败不影响调用方。
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
