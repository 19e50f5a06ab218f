// Stand-in for ESFramework (the maker's closed library): the client side of the network disk kept by the stand-in server.
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Application.FileTransfering;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using Newtonsoft.Json;

namespace ESFramework.Boost.NetworkDisk.Passive
{
    public interface INDiskOutter
    {
        SharedDirectory GetSharedDirectory(string ownerID, string netDiskID, string dirPath);

        NetworkDiskState GetNetworkDiskState(string netDiskID);

        /// <summary>
        /// Uploads asynchronously: one file transfer, whose comment Comment4NDisk parses.
        /// </summary>
        void Upload(string ownerID, string netDiskID, string localFilePath, string remoteFilePath);

        /// <summary>
        /// Asks the server to send the file; NDiskPassiveHandler receives the transfer to savePath.
        /// </summary>
        OperationResult Download(string ownerID, string netDiskID, string remotePath, string savePath, bool isFile);

        OperationResult Delete(string ownerID, string netDiskID, string dirPath, List<string> fileNames, List<string> dirShortNames);
    }

    public class NDiskOutter : INDiskOutter
    {
        private readonly IFileOutter fileOutter;
        private readonly ICustomizeOutter customizeOutter;

        public NDiskOutter(IFileOutter fileOutter, ICustomizeOutter customizeOutter)
        {
            this.fileOutter = fileOutter;
            this.customizeOutter = customizeOutter;
        }

        public SharedDirectory GetSharedDirectory(string ownerID, string netDiskID, string dirPath)
        {
            return this.Query<SharedDirectory>(FileInformationTypes.DiskList, new FileMessage { UserID = ownerID ?? string.Empty, Name = netDiskID, Text = dirPath });
        }

        public NetworkDiskState GetNetworkDiskState(string netDiskID)
        {
            return this.Query<NetworkDiskState>(FileInformationTypes.DiskState, new FileMessage { Name = netDiskID });
        }

        public void Upload(string ownerID, string netDiskID, string localFilePath, string remoteFilePath)
        {
            string projectID;
            this.fileOutter.BeginSendFile(ownerID ?? string.Empty, localFilePath, Comment4NDisk.BuildComment(netDiskID, remoteFilePath), new SendingFileParas(20480, 0), out projectID);
        }

        public OperationResult Download(string ownerID, string netDiskID, string remotePath, string savePath, bool isFile)
        {
            try
            {
                return this.Query<OperationResult>(FileInformationTypes.DiskDownload, new FileMessage { UserID = ownerID ?? string.Empty, Name = netDiskID, Text = remotePath, Comment = Comment4NDisk.BuildComment(netDiskID, savePath) });
            }
            catch (Exception ex)
            {
                return new OperationResult(false, ex.Message);
            }
        }

        public OperationResult Delete(string ownerID, string netDiskID, string dirPath, List<string> fileNames, List<string> dirShortNames)
        {
            string names = JsonConvert.SerializeObject(new { Dir = dirPath, Files = fileNames, Dirs = dirShortNames });
            return this.Query<OperationResult>(FileInformationTypes.DiskDelete, new FileMessage { UserID = ownerID ?? string.Empty, Name = netDiskID, Text = names });
        }

        private T Query<T>(int informationType, FileMessage message)
        {
            byte[] reply = this.customizeOutter.Query(informationType, message.ToBytes());
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(reply));
        }
    }

    /// <summary>
    /// Receives the files the server sends for INDiskOutter.Download: a request from the server whose comment is a disk comment is accepted to the save path it carries.
    /// Handles no custom information.
    /// </summary>
    public class NDiskPassiveHandler : IIntegratedCustomizeHandler
    {
        private IFileOutter fileOutter;
        private IAgileLogger logger;

        public void Initialize(IFileOutter fileOutter, object owner, IAgileLogger logger)
        {
            this.fileOutter = fileOutter;
            this.logger = logger;
            this.fileOutter.FileRequestReceived += new CbFileRequestReceived(this.FileOutter_FileRequestReceived);
        }

        private void FileOutter_FileRequestReceived(string projectID, string senderID, ClientType senderType, string fileName, ulong totalSize, ResumedProjectItem resumedFileItem, string comment)
        {
            NDiskParameters para = Comment4NDisk.Parse(comment);
            if (para == null || !string.IsNullOrEmpty(senderID))
            {
                return;
            }
            try
            {
                this.fileOutter.BeginReceiveFile(projectID, para.FilePath);
            }
            catch (Exception ex)
            {
                if (this.logger != null)
                {
                    this.logger.Log(ex, "ESFramework.Boost.NetworkDisk.Passive.NDiskPassiveHandler", ErrorLevel.Standard);
                }
            }
        }

        public bool CanHandle(int informationType)
        {
            return false;
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
        }
    }
}
