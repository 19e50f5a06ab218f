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
        /// 发送者，即 SenderID。
        /// </summary>
        public string Sender
        {
            get { return this.SenderID; }
        }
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
