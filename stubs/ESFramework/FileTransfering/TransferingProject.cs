// Stand-in for ESPlus (the maker's closed library): a file transfer project and its events' delegates.
namespace ESPlus.FileTransceiver
{
    public interface ITransferingProject
    {
        string ProjectID { get; }
        string ProjectName { get; }
        bool IsSender { get; }
        string Sender { get; }
        ulong TotalSize { get; }
    }

    public class TransferingProject : ITransferingProject
    {
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string SenderID { get; set; }
        public string AccepterID { get; set; }
        public string Comment { get; set; }
        public ulong TotalSize { get; set; }
        public bool IsSender { get; set; }
        public string LocalSavePath { get; set; }
        public string OriginPath { get; set; }

        /// <summary>
        /// 传送的目的地：接收者；交给服务器的文件（离线文件）为服务器的用户ID（NetServer.IsServerUser），网盘传送为网盘的所有者。
        /// </summary>
        public string DestUserID { get; set; }

        /// <summary>
        /// 对方的用户ID。
        /// </summary>
        public string RemoteClientID { get; set; }

        /// <summary>
        /// 发送者，即 SenderID。
        /// </summary>
        public string Sender
        {
            get { return this.SenderID; }
        }
    }

    /// <summary>
    /// 发送文件的参数：每个数据块的字节数和两块之间的间隔（毫秒）。
    /// </summary>
    public class SendingFileParas
    {
        public SendingFileParas(int sendingPacketSize, int sendingIntervalInMSecs)
        {
            this.SendingPacketSize = sendingPacketSize;
            this.SendingIntervalInMSecs = sendingIntervalInMSecs;
        }

        public int SendingPacketSize { get; private set; }

        public int SendingIntervalInMSecs { get; private set; }
    }

    /// <summary>
    /// 续传项目的信息（仅被传递）。
    /// </summary>
    public class ResumedProjectItem
    {
    }

    public enum FileTransDisrupttedType
    {
        RejectedByReceiver = 0,
        ActiveCancel,
        DestCancel,
        NetworkError,
        InnerError
    }

    public delegate void CbFileSendedProgress(string projectID, ulong total, ulong transfered);

    public delegate void CbFileRequestReceived(string projectID, string senderID, ESFramework.ClientType senderType, string fileName, ulong totalSize, ResumedProjectItem resumedFileItem, string comment);
}
