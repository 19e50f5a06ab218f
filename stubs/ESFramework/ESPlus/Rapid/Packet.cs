// Stand-in for ESPlus (the maker's closed library): the frames that the engine stand-in and the stand-in server (stubs/TalkServer) exchange over TCP.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using ESFramework;

[assembly: InternalsVisibleTo("TalkServer")]

namespace ESPlus.Rapid
{
    internal enum PacketKind : byte
    {
        Logon = 1,              // SourceUserID, Text = password, ClientType
        LogonReply,             // Result = LogonResult, Text = FailureCause
        QueryBeforeLogin,       // InformationType, Text = message
        QueryBeforeLoginReply,  // Text
        Information,            // one-way: SourceUserID, DestUserID, InformationType, Body
        Query,                  // RequestID, InformationType, Body
        QueryReply,             // RequestID, Result = 0 or 1 (then Text is the error), Body
        KickedOut
    }

    /// <summary>
    /// One frame: a 4-byte little-endian length, then the fields below.
    /// </summary>
    internal class Packet
    {
        public PacketKind Kind;
        public int RequestID;
        public int InformationType;
        public int Result;
        public ClientType ClientType;
        public string SourceUserID;
        public string DestUserID;
        public string Text;
        public byte[] Body;

        public void WriteTo(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(0);
            w.Write((byte)this.Kind);
            w.Write(this.RequestID);
            w.Write(this.InformationType);
            w.Write(this.Result);
            w.Write((int)this.ClientType);
            WriteString(w, this.SourceUserID);
            WriteString(w, this.DestUserID);
            WriteString(w, this.Text);
            w.Write(this.Body == null ? -1 : this.Body.Length);
            if (this.Body != null)
            {
                w.Write(this.Body);
            }
            w.Flush();
            byte[] frame = ms.ToArray();
            BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Null when the stream ends cleanly before a frame.
        /// </summary>
        public static Packet ReadFrom(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            if (head == null)
            {
                return null;
            }
            byte[] data = ReadExactly(stream, BitConverter.ToInt32(head, 0));
            if (data == null)
            {
                throw new EndOfStreamException();
            }
            BinaryReader r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            Packet p = new Packet();
            p.Kind = (PacketKind)r.ReadByte();
            p.RequestID = r.ReadInt32();
            p.InformationType = r.ReadInt32();
            p.Result = r.ReadInt32();
            p.ClientType = (ClientType)r.ReadInt32();
            p.SourceUserID = ReadString(r);
            p.DestUserID = ReadString(r);
            p.Text = ReadString(r);
            int bodyLength = r.ReadInt32();
            p.Body = bodyLength < 0 ? null : r.ReadBytes(bodyLength);
            return p;
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            w.Write(s != null);
            if (s != null)
            {
                w.Write(s);
            }
        }

        private static string ReadString(BinaryReader r)
        {
            return r.ReadBoolean() ? r.ReadString() : null;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    if (read == 0)
                    {
                        return null;
                    }
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }
}
