/*
 * Defines three message contracts. The first describes a missed audio or video call between two
 * users. The second carries a multimedia chat payload as raw bytes to one recipient, with an
 * optional image size. The third pairs a multimedia message's GUID and recipient with a second,
 * transferred GUID.
 */
using System;

namespace TalkBase
{
	public class MissMediaCallContract
	{
		/// <summary>
		/// 未接的视频通话或者语音通话记录
		/// </summary>
		public CommunicateMediaType MissCallType{ get; set; } = CommunicateMediaType.Audio;

		/// <summary>
		/// Stamped with the local time when the contract object is created unless overwritten;
		/// MissCallType likewise defaults to Audio.
		/// </summary>
		public DateTime OccurrenceTime { get; set; } = DateTime.Now;

		public MissMediaCallContract()
		{
		}

		public string SourceUserID { get; set; }

		public string DestUserID { get; set; }
	}

	public class MultiMediaChatMessageContract
	{
		/// <summary>
		/// Starts as an empty string rather than a fresh GUID, so it stays empty unless assigned.
		/// </summary>
		private string guid = string.Empty;

		public string GUID { get { return this.guid; } set { guid = value; } }

		/// <summary>
		/// 接收者
		/// </summary>
		public string Accepter { get; set; }

		/// <summary>
		/// 内容
		/// </summary>
		public byte[] Info { get; set; }

		/// <summary>
		/// ImageWidth and ImageHeight default to 0, and neither constructor sets them.
		/// </summary>
		public int ImageWidth { get; set; }

		public int ImageHeight { get; set; }

		public MultiMediaChatMessageContract()
		{

		}

		public MultiMediaChatMessageContract(string _accepter, byte[] _info)
		{
			this.Accepter = _accepter;
			this.Info = _info;
		}
	}

	/// <summary>
	/// 离线 多媒体消息 转存 合同
	/// </summary>
	public class MultiMediaChatMessageTransferedContract
	{
		private string guid = string.Empty;

		public string GUID { get { return guid; } set { guid = value; } }

		/// <summary>
		/// 接收者
		/// </summary>
		public string AccepterID { get; set; }

		/// <summary>
		/// Second GUID, set together with the recipient by the two-argument constructor; GUID
		/// itself stays empty unless assigned.
		/// </summary>
		public string TransferedGuid { get; set; }

		public MultiMediaChatMessageTransferedContract()
		{

		}

		public MultiMediaChatMessageTransferedContract(string _accepter, string _TransferedGuid)
		{
			this.AccepterID = _accepter;
			this.TransferedGuid = _TransferedGuid;
		}
	}
}
