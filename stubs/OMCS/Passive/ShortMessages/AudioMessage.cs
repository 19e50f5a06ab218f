// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: a voice message, the data that is stored and sent.
// A serializable data class (public settable properties, parameterless ctor); FTPPlayManager raises its play events.
using System;
using System.Collections.Generic;
using ESBasic;
using ESBasic.Serialization;

namespace OMCS.Passive.ShortMessages
{
    [Serializable]
    public class AudioMessage
    {
        public AudioMessage()
        {
            this.ID = Guid.NewGuid().ToString("N");
            this.Frames = new List<byte[]>();
        }

        public AudioMessage(int format, string speakerID, int spanInMSecs, List<byte[]> frames)
            : this()
        {
            this.Format = format;
            this.SpeakerID = speakerID;
            this.SpanInMSecs = spanInMSecs;
            this.Frames = frames;
        }

        [field: NonSerialized]
        public event CbGeneric<AudioMessage> PlayFinished;

        [field: NonSerialized]
        public event CbGeneric<AudioMessage> PlayInterrupted;

        /// <summary>
        /// 消息的唯一标识。
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 音频格式（调用方总传 0）。
        /// </summary>
        public int Format { get; set; }

        public string SpeakerID { get; set; }

        /// <summary>
        /// 语音时长（毫秒）。
        /// </summary>
        public int SpanInMSecs { get; set; }

        /// <summary>
        /// 编码后的音频帧。
        /// </summary>
        public List<byte[]> Frames { get; set; }

        /// <summary>
        /// 语音时长（毫秒），即 SpanInMSecs。
        /// </summary>
        [NotSerializedCompactly]
        public int LengthMS
        {
            get { return this.SpanInMSecs; }
        }

        /// <summary>
        /// 本地附加的数据（消息ID），不随消息发送。
        /// </summary>
        [NotSerializedCompactly]
        public object Tag { get; set; }

        public string GetUniqueID()
        {
            return this.ID;
        }

        /// <summary>
        /// 播放完（finished 为 true）或被停止时，由 FTPPlayManager 调用。
        /// </summary>
        internal void OnPlayEnded(bool finished)
        {
            CbGeneric<AudioMessage> handler = finished ? this.PlayFinished : this.PlayInterrupted;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
