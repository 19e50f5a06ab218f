// The stand-in IM server's network disk: a folder per disk ID under the server's own folder, holding each user's folder and each group's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ESFramework;
using ESFramework.Boost.NetworkDisk;
using ESPlus.Application.FileTransfering;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalkServer
{
    public partial class FileService
    {
        private const string OtherOwnerMessage = "只能访问服务器上的网盘。";

        /// <summary>
        /// The files of a folder; a folder nobody has written to yet is empty.
        /// </summary>
        private byte[] DiskList(string sourceUserID, ClientType clientType, byte[] info)
        {
            FileMessage m = FileMessage.Parse(info);
            SharedDirectory result = new SharedDirectory { DirectoryPath = m.Text };
            if (!string.IsNullOrEmpty(m.UserID))
            {
                result.Exception = OtherOwnerMessage;
                return Reply(result);
            }
            DirectoryInfo dir = new DirectoryInfo(this.DiskPath(m.Name, m.Text));
            if (dir.Exists)
            {
                foreach (FileInfo file in dir.GetFiles())
                {
                    result.FileList.Add(new FileDetail { Name = file.Name, Size = (ulong)file.Length, CreateTime = file.CreationTime });
                }
            }
            result.Valid = true;
            return Reply(result);
        }

        /// <summary>
        /// The room of the asking user on the disk: DiskQuota, and the bytes in the user's folder.
        /// </summary>
        private byte[] DiskState(string sourceUserID, ClientType clientType, byte[] info)
        {
            DirectoryInfo dir = new DirectoryInfo(this.DiskPath(FileMessage.Parse(info).Name, sourceUserID));
            ulong used = 0;
            if (dir.Exists)
            {
                foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
                {
                    used += (ulong)file.Length;
                }
            }
            return Reply(new NetworkDiskState { TotalSize = this.DiskQuota, SizeUsed = used });
        }

        /// <summary>
        /// Offers a disk file to the asking user as a transfer from the server, with the comment the client gave.
        /// </summary>
        private byte[] DiskDownload(string sourceUserID, ClientType clientType, byte[] info)
        {
            FileMessage m = FileMessage.Parse(info);
            if (!string.IsNullOrEmpty(m.UserID))
            {
                return Reply(new OperationResult(false, OtherOwnerMessage));
            }
            string path = this.DiskPath(m.Name, m.Text);
            if (!File.Exists(path))
            {
                return Reply(new OperationResult(false, Directory.Exists(path) ? "不能下载文件夹。" : "文件不存在。"));
            }
            StoredFile file = new StoredFile { ProjectID = Guid.NewGuid().ToString(), Name = Path.GetFileName(path), Comment = m.Comment, SenderID = string.Empty, ReceiverID = sourceUserID, Size = (ulong)new FileInfo(path).Length, Path = path, Complete = true, InDisk = true };
            lock (this.files)
            {
                this.files[file.ProjectID] = file;
            }
            FileMessage request = new FileMessage { ProjectID = file.ProjectID, Name = file.Name, Size = file.Size, Comment = file.Comment, UserID = string.Empty, Text = m.UserID };
            this.server.Send(sourceUserID, FileInformationTypes.Request, request.ToBytes());
            return Reply(new OperationResult(true, null));
        }

        private byte[] DiskDelete(string sourceUserID, ClientType clientType, byte[] info)
        {
            FileMessage m = FileMessage.Parse(info);
            if (!string.IsNullOrEmpty(m.UserID))
            {
                return Reply(new OperationResult(false, OtherOwnerMessage));
            }
            JObject names = JObject.Parse(m.Text);
            string dir = (string)names["Dir"];
            List<string> missing = new List<string>();
            foreach (JToken name in (names["Files"] as JArray) ?? new JArray())
            {
                string path = this.DiskPath(m.Name, dir + ConstValues.PATH_SPLIT_CHAR + (string)name);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else
                {
                    missing.Add((string)name);
                }
            }
            foreach (JToken name in (names["Dirs"] as JArray) ?? new JArray())
            {
                string path = this.DiskPath(m.Name, dir + ConstValues.PATH_SPLIT_CHAR + (string)name);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    missing.Add((string)name);
                }
            }
            return Reply(missing.Count == 0 ? new OperationResult(true, null) : new OperationResult(false, "不存在：" + string.Join("，", missing)));
        }

        /// <summary>
        /// A whole upload becomes the disk file at the path (replacing what was there).
        /// </summary>
        private void MoveToDisk(StoredFile file, string netDiskID, string path)
        {
            string target = this.DiskPath(netDiskID, path);
            lock (this.files)
            {
                this.files.Remove(file.ProjectID);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (file.IsFolder)
            {
                // a folder comes as a zip of it: unpacked into a folder of its name
                ZipFile.ExtractToDirectory(file.Path, target);
                File.Delete(file.Path);
                return;
            }
            File.Delete(target);
            File.Move(file.Path, target);
        }

        /// <summary>
        /// The local path of a disk path ('\' or '/' separated) on a disk; nothing outside the disk folder.
        /// </summary>
        private string DiskPath(string netDiskID, string path)
        {
            string full = this.diskFolder;
            foreach (string part in ((netDiskID ?? string.Empty) + "/" + (path ?? string.Empty)).Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == "." || part == "..")
                {
                    throw new ArgumentException("Invalid disk path: " + path);
                }
                full = Path.Combine(full, part);
            }
            return full;
        }

        private static byte[] Reply(object result)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
        }
    }
}
