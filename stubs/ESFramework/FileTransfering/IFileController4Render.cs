// Stand-in for ESPlus (the maker's closed library): the file controller a chat renderer listens to.
using ESBasic;
using ESPlus.FileTransceiver;

namespace ESPlus.Application.FileTransfering
{
    /// <summary>
    /// 文件传送过程中的事件。
    /// </summary>
    public interface IFileTransferingEvents
    {
        event CbGeneric<ITransferingProject> FileTransStarted;
        event CbFileSendedProgress FileTransProgress;
        event CbGeneric<ITransferingProject, FileTransDisrupttedType, string> FileTransDisruptted;
        event CbGeneric<ITransferingProject> FileTransCompleted;
        event CbGeneric<ITransferingProject> FileResumedTransStarted;
    }

    public interface IFileController4Render
    {
        event CbGeneric<ITransferingProject> FileRequestSent;
        event CbFileRequestReceived FileRequestReceived;

        IFileTransferingEvents FileTransferingEvents { get; }

        void CancelTransfering(string projectID);
        void BeginReceiveFile(string projectID, string savePath);
        void RejectFile(string projectID);
        ITransferingProject GetProject(string projectID);
    }

    /// <summary>
    /// 不支持重新接收的文件控制器的标记。
    /// </summary>
    public interface IBaseFileController
    {
    }

    public static class FileTransferingHelper
    {
        /// <summary>
        /// 传送中断原因的说明文字。
        /// </summary>
        public static string GetDescription4DisrupttedType(FileTransDisrupttedType type, bool isSender)
        {
            switch (type)
            {
                case FileTransDisrupttedType.RejectedByReceiver:
                    return isSender ? "对方拒绝接收文件" : "您拒绝接收文件";
                case FileTransDisrupttedType.ActiveCancel:
                    return isSender ? "您取消了发送" : "您取消了接收";
                case FileTransDisrupttedType.DestCancel:
                    return isSender ? "对方取消了接收" : "对方取消了发送";
                case FileTransDisrupttedType.NetworkError:
                    return "网络中断";
                default:
                    return "传送中断";
            }
        }
    }
}

namespace ESPlus.Application.FileTransfering.Passive
{
    using ESBasic;
    using ESPlus.FileTransceiver;

    /// <summary>
    /// 客户端的文件收发器。
    /// </summary>
    public interface IFileOutter : IFileController4Render
    {
        /// <summary>
        /// 接收方对文件请求的回复（同意或拒绝）。
        /// </summary>
        event CbGeneric<ITransferingProject, bool> FileResponseReceived;

        /// <summary>
        /// 发送文件；accepterID 为 null 时文件交给服务器（离线文件）。
        /// </summary>
        void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, out string projectID);

        void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, string projectID);

        void BeginSendFile2(string accepterID, string filePath, string comment, SendingFileParas paras, string projectID);

        /// <summary>
        /// 取消传送，cause 随 FileTransDisruptted 事件带回。
        /// </summary>
        void CancelTransfering(string projectID, string cause);

        ITransferingProject GetTransferingProject(string projectID);
    }
}
