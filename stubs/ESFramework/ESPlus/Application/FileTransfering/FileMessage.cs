// Stand-in for ESPlus (the maker's closed library): the file-transfer messages that the engine stand-in and the stand-in server (stubs/TalkServer) exchange as custom information.
using System.IO;
using System.Text;

namespace ESPlus.Application.FileTransfering
{
    /// <summary>
    /// Information types of the file transfer and the network disk; negative, so they never meet the application's own types.
    /// </summary>
    internal static class FileInformationTypes
    {
        // queries from a client to the server
        public const int UploadBegin = -1001;   // ProjectID, Name, Size, Comment, UserID = accepter (null: the server), Offset = 1 for a folder (sent as a zip of it)
        public const int UploadChunk = -1002;   // ProjectID, Offset, Data
        public const int UploadEnd = -1003;     // ProjectID
        public const int Accept = -1004;        // ProjectID
        public const int Pull = -1005;          // ProjectID, Offset, Size = the most bytes wanted; reply: the bytes
        public const int Reject = -1006;        // ProjectID
        public const int Cancel = -1007;        // ProjectID, Text = cause
        public const int Received = -1008;      // ProjectID: the receiver has every byte
        public const int DiskList = -1010;      // UserID = owner, Name = netDiskID, Text = path; reply: SharedDirectory (JSON)
        public const int DiskState = -1011;     // Name = netDiskID; reply: NetworkDiskState (JSON)
        public const int DiskDownload = -1012;  // UserID = owner, Name = netDiskID, Text = remote path, Comment = the comment of the transfer; reply: OperationResult (JSON)
        public const int DiskDelete = -1013;    // UserID = owner, Name = netDiskID, Text = JSON { Dir, Files, Dirs }; reply: OperationResult (JSON)

        // one-way messages from the server to a client
        public const int Request = -1020;       // ProjectID, Name, Size, Comment, UserID = sender, Text = the user the transfer is addressed to, Offset = 1 for a folder
        public const int Response = -1021;      // ProjectID, Name, Size, Comment, UserID = accepter, Offset = 1 when accepted
    }

    internal class FileMessage
    {
        public string ProjectID;
        public string Name;
        public string Comment;
        public string UserID;
        public string Text;
        public ulong Size;
        public long Offset;
        public byte[] Data;

        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            foreach (string s in new string[] { this.ProjectID, this.Name, this.Comment, this.UserID, this.Text })
            {
                w.Write(s != null);
                w.Write(s ?? string.Empty);
            }
            w.Write(this.Size);
            w.Write(this.Offset);
            w.Write(this.Data == null ? -1 : this.Data.Length);
            if (this.Data != null)
            {
                w.Write(this.Data);
            }
            w.Flush();
            return ms.ToArray();
        }

        public static FileMessage Parse(byte[] bytes)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8);
            string[] s = new string[5];
            for (int i = 0; i < s.Length; i++)
            {
                bool present = r.ReadBoolean();
                string value = r.ReadString();
                s[i] = present ? value : null;
            }
            FileMessage m = new FileMessage { ProjectID = s[0], Name = s[1], Comment = s[2], UserID = s[3], Text = s[4] };
            m.Size = r.ReadUInt64();
            m.Offset = r.ReadInt64();
            int length = r.ReadInt32();
            m.Data = length < 0 ? null : r.ReadBytes(length);
            return m;
        }
    }
}
