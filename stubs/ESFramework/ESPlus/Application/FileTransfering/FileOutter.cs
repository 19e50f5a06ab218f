// Stand-in for ESPlus (the maker's closed library): the client's file sender and receiver; every file (a folder as a zip of it) goes through the stand-in server in chunks.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using ESBasic;
using ESFramework;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.FileTransceiver;

namespace ESPlus.Application.FileTransfering.Passive
{
    /// <summary>
    /// Publishes the file transfer events.
    /// </summary>
    internal class FileTransferingEvents : IFileTransferingEvents
    {
        public event CbGeneric<ITransferingProject> FileTransStarted;
        public event CbFileSendedProgress FileTransProgress;
        public event CbGeneric<ITransferingProject, FileTransDisrupttedType, string> FileTransDisruptted;
        public event CbGeneric<ITransferingProject> FileTransCompleted;
        public event CbGeneric<ITransferingProject> FileResumedTransStarted;

        public void RaiseStarted(ITransferingProject project)
        {
            this.FileTransStarted?.Invoke(project);
        }

        public void RaiseProgress(string projectID, ulong total, ulong transfered)
        {
            this.FileTransProgress?.Invoke(projectID, total, transfered);
        }

        public void RaiseDisruptted(ITransferingProject project, FileTransDisrupttedType type, string cause)
        {
            this.FileTransDisruptted?.Invoke(project, type, cause);
        }

        public void RaiseCompleted(ITransferingProject project)
        {
            this.FileTransCompleted?.Invoke(project);
        }
    }

    /// <summary>
    /// Sends a file to the server in chunks (the server keeps it and offers it to the receiver), and receives the files the server offers.
    /// Each transfer runs on its own thread and raises FileTransferingEvents there. The files the server kept for this user come right after
    /// the logon, before the application listens: a request or an answer that finds no handler is kept, and raised on the dispatch thread once one is attached.
    /// </summary>
    internal class FileOutter : IFileOutter
    {
        private const int DefaultChunkSize = 20480;

        private readonly ICustomizeOutter outter;
        private readonly Func<string> currentUserID;
        private readonly FileTransferingEvents events = new FileTransferingEvents();
        private readonly Dictionary<string, TransferingProject> projects = new Dictionary<string, TransferingProject>();
        private readonly Dictionary<string, string> cancelled = new Dictionary<string, string>();
        private readonly HashSet<string> folders = new HashSet<string>();
        private readonly Action<Action> dispatch;
        private readonly List<Action> heldRequests = new List<Action>();
        private readonly List<Action> heldResponses = new List<Action>();
        private CbFileRequestReceived fileRequestReceived;
        private CbGeneric<ITransferingProject, bool> fileResponseReceived;

        public FileOutter(ICustomizeOutter outter, Func<string> currentUserID, Action<Action> dispatch)
        {
            this.outter = outter;
            this.currentUserID = currentUserID;
            this.dispatch = dispatch;
        }

        public event CbGeneric<ITransferingProject> FileRequestSent;

        public event CbFileRequestReceived FileRequestReceived
        {
            add
            {
                lock (this.heldRequests)
                {
                    this.fileRequestReceived += value;
                    this.heldRequests.ForEach(this.dispatch);
                    this.heldRequests.Clear();
                }
            }
            remove
            {
                lock (this.heldRequests)
                {
                    this.fileRequestReceived -= value;
                }
            }
        }

        public event CbGeneric<ITransferingProject, bool> FileResponseReceived
        {
            add
            {
                lock (this.heldResponses)
                {
                    this.fileResponseReceived += value;
                    this.heldResponses.ForEach(this.dispatch);
                    this.heldResponses.Clear();
                }
            }
            remove
            {
                lock (this.heldResponses)
                {
                    this.fileResponseReceived -= value;
                }
            }
        }

        public IFileTransferingEvents FileTransferingEvents
        {
            get { return this.events; }
        }

        #region Send
        public void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, out string projectID)
        {
            projectID = Guid.NewGuid().ToString();
            this.BeginSendFile(accepterID, filePath, comment, paras, projectID);
        }

        public void BeginSendFile2(string accepterID, string filePath, string comment, SendingFileParas paras, string projectID)
        {
            this.BeginSendFile(accepterID, filePath, comment, paras, projectID);
        }

        public void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, string projectID)
        {
            // A folder goes as a zip of it (a temporary file); the receiver unpacks it into a folder of its name.
            bool isFolder = Directory.Exists(filePath);
            string source = filePath;
            if (isFolder)
            {
                source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
                ZipFile.CreateFromDirectory(filePath, source);
                lock (this.folders)
                {
                    this.folders.Add(projectID);
                }
            }
            FileInfo file = new FileInfo(source);
            FileSystemInfo origin = isFolder ? (FileSystemInfo)new DirectoryInfo(filePath) : file;
            if (!file.Exists)
            {
                throw new FileNotFoundException("The file to send does not exist.", filePath);
            }
            TransferingProject project = new TransferingProject
            {
                ProjectID = projectID,
                ProjectName = origin.Name,
                SenderID = this.currentUserID(),
                AccepterID = accepterID,
                DestUserID = accepterID ?? NetServer.ServerUserID,
                RemoteClientID = accepterID,
                Comment = comment,
                TotalSize = (ulong)file.Length,
                IsSender = true,
                OriginPath = origin.FullName
            };
            lock (this.projects)
            {
                this.projects[projectID] = project;
            }
            this.FileRequestSent?.Invoke(project);
            new Thread(() => this.Upload(project, paras, file.FullName)) { IsBackground = true, Name = "FileOutter upload" }.Start();
        }

        private void Upload(TransferingProject project, SendingFileParas paras, string source)
        {
            int chunkSize = paras != null && paras.SendingPacketSize > 0 ? paras.SendingPacketSize : DefaultChunkSize;
            int interval = paras == null ? 0 : paras.SendingIntervalInMSecs;
            try
            {
                this.Query(FileInformationTypes.UploadBegin, new FileMessage { ProjectID = project.ProjectID, Name = project.ProjectName, Size = project.TotalSize, Comment = project.Comment, UserID = project.AccepterID, Offset = this.IsFolder(project.ProjectID) ? 1 : 0 });
                this.events.RaiseStarted(project);
                using (FileStream stream = File.OpenRead(source))
                {
                    byte[] buffer = new byte[chunkSize];
                    long offset = 0;
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (this.StopIfCancelled(project))
                        {
                            return;
                        }
                        byte[] data = new byte[read];
                        Array.Copy(buffer, data, read);
                        this.Query(FileInformationTypes.UploadChunk, new FileMessage { ProjectID = project.ProjectID, Offset = offset, Data = data });
                        offset += read;
                        this.events.RaiseProgress(project.ProjectID, project.TotalSize, (ulong)offset);
                        if (interval > 0)
                        {
                            Thread.Sleep(interval);
                        }
                    }
                }
                if (this.StopIfCancelled(project))
                {
                    return;
                }
                this.Query(FileInformationTypes.UploadEnd, new FileMessage { ProjectID = project.ProjectID });
                this.events.RaiseCompleted(project);
            }
            catch (Exception ex)
            {
                this.Fail(project, ex);
            }
            finally
            {
                if (source != project.OriginPath)
                {
                    File.Delete(source);
                }
            }
        }
        #endregion

        #region Receive
        /// <summary>
        /// The server offers a file (engine's dispatch thread).
        /// </summary>
        internal void OnRequest(FileMessage m, ClientType senderType)
        {
            TransferingProject project = new TransferingProject
            {
                ProjectID = m.ProjectID,
                ProjectName = m.Name,
                SenderID = m.UserID,
                AccepterID = this.currentUserID(),
                DestUserID = m.Text,
                RemoteClientID = m.UserID,
                Comment = m.Comment,
                TotalSize = m.Size,
                IsSender = false,
                OriginPath = m.Name
            };
            lock (this.projects)
            {
                this.projects[project.ProjectID] = project;
            }
            if (m.Offset == 1)
            {
                lock (this.folders)
                {
                    this.folders.Add(project.ProjectID);
                }
            }
            this.RaiseOrHold(() => this.fileRequestReceived?.Invoke(project.ProjectID, project.SenderID, senderType, project.ProjectName, project.TotalSize, null, project.Comment), () => this.fileRequestReceived != null, this.heldRequests);
        }

        /// <summary>
        /// The receiver's answer to a file this client sent (engine's dispatch thread), as a project between this client and the receiver,
        /// not as this client's upload to the server. The project carries the answer's comment: the server gives a comment only when
        /// the file was sent to oneself, and none when it was sent to a friend.
        /// </summary>
        internal void OnResponse(FileMessage m)
        {
            TransferingProject project = new TransferingProject { ProjectID = m.ProjectID, ProjectName = m.Name, TotalSize = m.Size, Comment = m.Comment, SenderID = this.currentUserID(), IsSender = true };
            project.AccepterID = m.UserID;
            project.RemoteClientID = m.UserID;
            this.RaiseOrHold(() => this.fileResponseReceived?.Invoke(project, m.Offset == 1), () => this.fileResponseReceived != null, this.heldResponses);
        }

        /// <summary>
        /// Raises an event at once when it has a handler; otherwise keeps it in held, to be raised on the dispatch thread once one is attached.
        /// </summary>
        private void RaiseOrHold(Action raise, Func<bool> hasHandler, List<Action> held)
        {
            lock (held)
            {
                if (!hasHandler())
                {
                    held.Add(raise);
                    return;
                }
            }
            raise();
        }

        public void BeginReceiveFile(string projectID, string savePath)
        {
            TransferingProject project = this.GetKnownProject(projectID);
            project.LocalSavePath = savePath;
            // The received file's local path: the receiver's file record reads OriginPath
            project.OriginPath = savePath;
            new Thread(() => this.Download(project)) { IsBackground = true, Name = "FileOutter download" }.Start();
        }

        private void Download(TransferingProject project)
        {
            try
            {
                this.Query(FileInformationTypes.Accept, new FileMessage { ProjectID = project.ProjectID });
                string dir = Path.GetDirectoryName(Path.GetFullPath(project.LocalSavePath));
                Directory.CreateDirectory(dir);
                this.events.RaiseStarted(project);
                bool isFolder = this.IsFolder(project.ProjectID);
                string path = isFolder ? Path.GetTempFileName() : project.LocalSavePath;
                using (FileStream stream = File.Create(path))
                {
                    long offset = 0;
                    while ((ulong)offset < project.TotalSize)
                    {
                        if (this.StopIfCancelled(project))
                        {
                            stream.Close();
                            File.Delete(path);
                            return;
                        }
                        byte[] data = this.Query(FileInformationTypes.Pull, new FileMessage { ProjectID = project.ProjectID, Offset = offset, Size = DefaultChunkSize });
                        if (data == null || data.Length == 0)
                        {
                            throw new Exception("The server's copy of the file ended early.");
                        }
                        stream.Write(data, 0, data.Length);
                        offset += data.Length;
                        this.events.RaiseProgress(project.ProjectID, project.TotalSize, (ulong)offset);
                    }
                }
                if (isFolder)
                {
                    ZipFile.ExtractToDirectory(path, project.LocalSavePath);
                    File.Delete(path);
                }
                this.Query(FileInformationTypes.Received, new FileMessage { ProjectID = project.ProjectID });
                this.events.RaiseCompleted(project);
            }
            catch (Exception ex)
            {
                this.Fail(project, ex);
            }
        }

        public void RejectFile(string projectID)
        {
            TransferingProject project = this.GetKnownProject(projectID);
            this.Query(FileInformationTypes.Reject, new FileMessage { ProjectID = projectID });
            this.events.RaiseDisruptted(project, FileTransDisrupttedType.RejectedByReceiver, null);
        }
        #endregion

        #region Cancel and lookup
        public void CancelTransfering(string projectID)
        {
            this.CancelTransfering(projectID, null);
        }

        /// <summary>
        /// The transfer stops before its next chunk; FileTransDisruptted (ActiveCancel) then carries the cause.
        /// </summary>
        public void CancelTransfering(string projectID, string cause)
        {
            lock (this.cancelled)
            {
                this.cancelled[projectID] = cause;
            }
        }

        public ITransferingProject GetProject(string projectID)
        {
            lock (this.projects)
            {
                TransferingProject project;
                this.projects.TryGetValue(projectID, out project);
                return project;
            }
        }

        public ITransferingProject GetTransferingProject(string projectID)
        {
            return this.GetProject(projectID);
        }

        private TransferingProject GetKnownProject(string projectID)
        {
            TransferingProject project = (TransferingProject)this.GetProject(projectID);
            if (project == null)
            {
                throw new ArgumentException("No file transfer has the ID " + projectID + ".");
            }
            return project;
        }

        private bool IsFolder(string projectID)
        {
            lock (this.folders)
            {
                return this.folders.Contains(projectID);
            }
        }

        private bool StopIfCancelled(TransferingProject project)
        {
            string cause;
            lock (this.cancelled)
            {
                if (!this.cancelled.TryGetValue(project.ProjectID, out cause))
                {
                    return false;
                }
                this.cancelled.Remove(project.ProjectID);
            }
            try
            {
                this.Query(FileInformationTypes.Cancel, new FileMessage { ProjectID = project.ProjectID, Text = cause });
            }
            catch (Exception)
            {
                // the server forgets the transfer with the connection anyway
            }
            this.events.RaiseDisruptted(project, FileTransDisrupttedType.ActiveCancel, cause);
            return true;
        }

        private void Fail(TransferingProject project, Exception ex)
        {
            bool local = ex is IOException || ex is UnauthorizedAccessException;
            this.events.RaiseDisruptted(project, local ? FileTransDisrupttedType.InnerError : FileTransDisrupttedType.NetworkError, ex.Message);
        }
        #endregion

        private byte[] Query(int informationType, FileMessage message)
        {
            return this.outter.Query(informationType, message.ToBytes());
        }
    }
}
