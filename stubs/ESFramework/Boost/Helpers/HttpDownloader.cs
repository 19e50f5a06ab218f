// Stand-in for ESFramework (the maker's closed library): downloads a file over HTTP (HttpWebRequest) to a local path, with events.
using System;
using System.IO;
using System.Net;
using System.Threading;
using ESBasic;

namespace ESFramework.Boost.Helpers
{
    public enum HttpDownloaderState
    {
        NotStart = 0,
        Downloading,
        Completed,
        Disruptted,
        Cancelled
    }

    public class HttpProject
    {
        public string ProjectID { get; set; }
    }

    public class HttpDownloader
    {
        private const int BufferSize = 8192;

        private readonly string url;
        private volatile bool stopping;

        public HttpDownloader(string url, string savePath, HttpProject project)
        {
            this.url = url;
            this.FileSavePath = savePath;
            this.Project = project;
        }

        public event CbGeneric<HttpDownloader> DownloadStarted;

        /// <summary>
        /// The file's total size, and the bytes downloaded so far.
        /// </summary>
        public event CbGeneric<HttpDownloader, ulong, ulong> DownloadProgress;

        public event CbGeneric<HttpDownloader> DownloadCompleted;

        public event CbGeneric<HttpDownloader, string> DownloadDisruptted;

        /// <summary>
        /// StopAsyn cancelled the download; the argument is the Project's ProjectID (null when there is no Project).
        /// </summary>
        public event CbGeneric<string> DownloadCancel2GroupFile;

        public HttpDownloaderState State { get; private set; }

        public string FileSavePath { get; private set; }

        /// <summary>
        /// The file size the server gives (known only once the download has started).
        /// </summary>
        public ulong FileSize { get; private set; }

        public HttpProject Project { get; private set; }

        public void StartAsyn()
        {
            this.State = HttpDownloaderState.Downloading;
            new Thread(this.DownLoad) { IsBackground = true, Name = "HttpDownloader" }.Start();
        }

        public void StopAsyn()
        {
            this.stopping = true;
        }

        /// <summary>
        /// Downloads on the calling thread; a failure raises DownloadDisruptted instead of throwing.
        /// </summary>
        public void DownLoad()
        {
            this.State = HttpDownloaderState.Downloading;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    this.FileSize = response.ContentLength < 0 ? 0 : (ulong)response.ContentLength;
                    this.DownloadStarted?.Invoke(this);
                    string dir = Path.GetDirectoryName(Path.GetFullPath(this.FileSavePath));
                    Directory.CreateDirectory(dir);
                    ulong done = 0;
                    using (FileStream output = File.Create(this.FileSavePath))
                    {
                        byte[] buffer = new byte[BufferSize];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (this.stopping)
                            {
                                break;
                            }
                            output.Write(buffer, 0, read);
                            done += (ulong)read;
                            this.DownloadProgress?.Invoke(this, this.FileSize, done);
                        }
                    }
                    if (this.stopping)
                    {
                        File.Delete(this.FileSavePath);
                        this.State = HttpDownloaderState.Cancelled;
                        this.DownloadCancel2GroupFile?.Invoke(this.Project == null ? null : this.Project.ProjectID);
                        return;
                    }
                    if (this.FileSize == 0)
                    {
                        this.FileSize = done;
                    }
                }
                this.State = HttpDownloaderState.Completed;
                this.DownloadCompleted?.Invoke(this);
            }
            catch (Exception ex)
            {
                this.State = HttpDownloaderState.Disruptted;
                this.DownloadDisruptted?.Invoke(this, ex.Message);
            }
        }
    }
}
