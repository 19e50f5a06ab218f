// The stand-in IM server's files: keeps the files clients send (offline files, group files) and hands them to the receiver in chunks, and serves the network disk; all in a folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ESFramework;
using ESFramework.Boost.NetworkDisk;
using ESPlus.Application.FileTransfering;
using ESPlus.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalkBase;
using TalkBase.Client;

namespace TalkServer
{
    public partial class Server
    {
        /// <summary>
        /// The files and the network disk.
        /// </summary>
        public FileService Files { get; private set; }
    }

    public partial class FileService
    {
        private const int MaxChunk = 256 * 1024;

        private readonly Server server;
        private readonly Dictionary<string, StoredFile> files = new Dictionary<string, StoredFile>();
        private readonly string transferFolder;
        private readonly string diskFolder;

        public FileService(Server server)
        {
            this.server = server;
            this.Folder = Path.Combine(Path.GetTempPath(), "TalkServer-" + Guid.NewGuid().ToString("N"));
            this.transferFolder = Path.Combine(this.Folder, "transfer");
            this.diskFolder = Path.Combine(this.Folder, "disk");
            this.DiskQuota = 1024UL * 1024 * 1024;
            server.RegisterQuery(FileInformationTypes.UploadBegin, this.UploadBegin);
            server.RegisterQuery(FileInformationTypes.UploadChunk, this.UploadChunk);
            server.RegisterQuery(FileInformationTypes.UploadEnd, this.UploadEnd);
            server.RegisterQuery(FileInformationTypes.Accept, this.Accept);
            server.RegisterQuery(FileInformationTypes.Pull, this.Pull);
            server.RegisterQuery(FileInformationTypes.Received, this.Received);
            server.RegisterQuery(FileInformationTypes.Reject, this.Reject);
            server.RegisterQuery(FileInformationTypes.Cancel, this.Cancel);
            server.RegisterQuery(FileInformationTypes.DiskList, this.DiskList);
            server.RegisterQuery(FileInformationTypes.DiskState, this.DiskState);
            server.RegisterQuery(FileInformationTypes.DiskDownload, this.DiskDownload);
            server.RegisterQuery(FileInformationTypes.DiskDelete, this.DiskDelete);
        }

        /// <summary>
        /// The server's own folder (a new one under the system's temp folder for each server, made when a file first comes).
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The room each user has on each network disk.
        /// </summary>
        public ulong DiskQuota { get; set; }

        #region Transfers
        /// <summary>
        /// A client starts sending a file: to a user (accepter), to the server's disk (a disk comment), or to the server (accepter null) as an offline file.
        /// </summary>
        private byte[] UploadBegin(string sourceUserID, ClientType clientType, byte[] info)
        {
            FileMessage m = FileMessage.Parse(info);
            StoredFile file = new StoredFile { ProjectID = m.ProjectID, Name = Path.GetFileName(m.Name), Comment = m.Comment, SenderID = sourceUserID, SenderType = clientType, AccepterID = m.UserID, Size = m.Size, IsFolder = m.Offset == 1 };
            file.Path = Path.Combine(this.transferFolder, Guid.NewGuid().ToString("N"));
            lock (this.files)
            {
                if (this.files.ContainsKey(m.ProjectID))
                {
                    throw new InvalidOperationException("A transfer with the ID " + m.ProjectID + " already exists.");
                }
                Directory.CreateDirectory(this.transferFolder);
                File.Create(file.Path).Close();
                this.files[m.ProjectID] = file;
            }
            return null;
        }

        private byte[] UploadChunk(string sourceUserID, ClientType clientType, byte[] info)
        {
            FileMessage m = FileMessage.Parse(info);
            StoredFile file = this.Find(m.ProjectID, f => f.SenderID == sourceUserID && !f.Complete);
            lock (file)
            {
                using (FileStream stream = new FileStream(file.Path, FileMode.Append))
                {
                    if (stream.Length != m.Offset || (ulong)(stream.Length + m.Data.Length) > file.Size)
                    {
                        throw new InvalidOperationException("The chunk does not continue the file.");
                    }
                    stream.Write(m.Data, 0, m.Data.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// The file is whole: a disk file goes into the disk; a file for a known user is offered to that user (kept until the user logs on);
        /// a file with a "groupID,senderID,guid" comment goes into the group's folder of the disk, and the group's other members are told of it.
        /// </summary>
        private byte[] UploadEnd(string sourceUserID, ClientType clientType, byte[] info)
        {
            StoredFile file = this.Find(FileMessage.Parse(info).ProjectID, f => f.SenderID == sourceUserID && !f.Complete);
            if ((ulong)new FileInfo(file.Path).Length != file.Size)
            {
                this.Drop(file);
                throw new InvalidOperationException("The file did not arrive whole.");
            }
            file.Complete = true;
            NDiskParameters disk = Comment4NDisk.Parse(file.Comment);
            if (disk != null)
            {
                this.MoveToDisk(file, disk.NetDiskID, disk.FilePath);
                return null;
            }
            bool toServer = string.IsNullOrEmpty(file.AccepterID) || NetServer.IsServerUser(file.AccepterID);
            string receiverID = toServer ? Comment4OfflineFile.ParseUserID(file.Comment) : file.AccepterID;
            if (receiverID != null && this.server.Users.ContainsKey(receiverID))
            {
                file.ReceiverID = receiverID;
                FileMessage request = new FileMessage { ProjectID = file.ProjectID, Name = file.Name, Size = file.Size, Comment = file.Comment, UserID = file.SenderID, Text = receiverID, Offset = file.IsFolder ? 1 : 0 };
                this.server.Send(receiverID, FileInformationTypes.Request, request.ToBytes(), file.SenderID, file.SenderType);
                return null;
            }
            string[] parts = (file.Comment ?? string.Empty).Split(',');
            if (toServer && parts.Length == 3 && parts[0].Length > 0)
            {
                this.MoveToDisk(file, string.Empty, parts[0] + ConstValues.PATH_SPLIT_CHAR + file.Name);
                GroupFileUploadedContract uploaded = new GroupFileUploadedContract { GroupID = parts[0], FileName = file.Name };
                this.server.RelayToGroup(file.SenderID, file.SenderType, parts[0], TalkBaseInfoTypes.GroupFileUploaded, CompactPropertySerializer.Default.Serialize(uploaded));
                return null;
            }
            this.Drop(file);
            throw new InvalidOperationException("The file names no receiver.");
        }

        private byte[] Accept(string sourceUserID, ClientType clientType, byte[] info)
        {
            StoredFile file = this.Find(FileMessage.Parse(info).ProjectID, f => f.ReceiverID == sourceUserID && f.Complete);
            this.Respond(file, true);
            return null;
        }

        /// <summary>
        /// The receiver asks for the bytes from Offset on (at most Size of them).
        /// </summary>
        private byte[] Pull(string sourceUserID, ClientType clientType, byte[] info)
        {
            FileMessage m = FileMessage.Parse(info);
            StoredFile file = this.Find(m.ProjectID, f => f.ReceiverID == sourceUserID && f.Complete);
            using (FileStream stream = File.OpenRead(file.Path))
            {
                stream.Position = m.Offset;
                byte[] buffer = new byte[(int)Math.Min(Math.Min(m.Size, (ulong)MaxChunk), (ulong)Math.Max(0, stream.Length - m.Offset))];
                int read = 0;
                while (read < buffer.Length)
                {
                    read += stream.Read(buffer, read, buffer.Length - read);
                }
                return buffer;
            }
        }

        private byte[] Received(string sourceUserID, ClientType clientType, byte[] info)
        {
            this.Drop(this.Find(FileMessage.Parse(info).ProjectID, f => f.ReceiverID == sourceUserID));
            return null;
        }

        private byte[] Reject(string sourceUserID, ClientType clientType, byte[] info)
        {
            StoredFile file = this.Find(FileMessage.Parse(info).ProjectID, f => f.ReceiverID == sourceUserID);
            this.Drop(file);
            this.Respond(file, false);
            return null;
        }

        /// <summary>
        /// The sender or the receiver gives the transfer up: the server forgets it.
        /// </summary>
        private byte[] Cancel(string sourceUserID, ClientType clientType, byte[] info)
        {
            this.Drop(this.Find(FileMessage.Parse(info).ProjectID, f => f.SenderID == sourceUserID || f.ReceiverID == sourceUserID));
            return null;
        }

        /// <summary>
        /// Tells the sender (a user, not the server's disk) whether the receiver took the file.
        /// The answer is the receiver's and carries no comment (the comment told the server where the file goes), but the answer to a file
        /// that a user sent to himself (the file assistant's) carries its comment: it is no friend's answer.
        /// </summary>
        private void Respond(StoredFile file, bool agree)
        {
            if (string.IsNullOrEmpty(file.SenderID))
            {
                return;
            }
            FileMessage response = new FileMessage { ProjectID = file.ProjectID, Name = file.Name, Size = file.Size, UserID = file.ReceiverID, Offset = agree ? 1 : 0 };
            response.Comment = file.ReceiverID == file.SenderID ? file.Comment : null;
            this.server.Send(file.SenderID, FileInformationTypes.Response, response.ToBytes());
        }

        private StoredFile Find(string projectID, Func<StoredFile, bool> allowed)
        {
            StoredFile file;
            lock (this.files)
            {
                this.files.TryGetValue(projectID ?? string.Empty, out file);
            }
            if (file == null || !allowed(file))
            {
                throw new InvalidOperationException("The server has no such transfer: " + projectID + ".");
            }
            return file;
        }

        /// <summary>
        /// Forgets the transfer and deletes the server's copy (not a disk file being downloaded).
        /// </summary>
        private void Drop(StoredFile file)
        {
            lock (this.files)
            {
                this.files.Remove(file.ProjectID);
            }
            if (!file.InDisk)
            {
                lock (file)
                {
                    File.Delete(file.Path);
                }
            }
        }
        #endregion

        private class StoredFile
        {
            public string ProjectID;
            public string Name;
            public string Comment;
            public string SenderID;
            public ClientType SenderType;
            public string AccepterID;
            public string ReceiverID;
            public ulong Size;
            public string Path;
            public volatile bool Complete;
            public bool InDisk;
            public bool IsFolder;
        }
    }
}
