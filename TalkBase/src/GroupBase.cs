using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace TalkBase
{
    /// <summary>
    /// 群组的基类：成员、管理员、群名片与群设置。
    /// </summary>
    [Serializable]
    public class GroupBase : IGroup
    {
        private List<string> memberList = new List<string>();
        private List<string> administratorList = new List<string>();
        private NickNameDictionary nickNameDicationary = new NickNameDictionary();

        public string GroupID { get; set; } = string.Empty;

        public string ID
        {
            get { return this.GroupID; }
        }

        public string Name { get; set; } = string.Empty;

        public string CommentName { get; set; } = string.Empty;

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(this.CommentName) ? this.Name : this.CommentName; }
        }

        public bool IsUser
        {
            get { return false; }
        }

        public UnitType UnitType
        {
            get { return UnitType.Group; }
        }

        public LastWordsRecord LastWordsRecord { get; set; }

        public GroupType GroupType { get; set; } = GroupType.Normal;

        public string CreatorID { get; set; } = string.Empty;

        public DateTime CreateTime { get; set; } = DateTime.Now;

        public List<string> MemberList
        {
            get { return this.memberList; }
        }

        public int MemberCount
        {
            get { return this.memberList.Count; }
        }

        public List<string> GetAdministratorIDList()
        {
            return this.administratorList;
        }

        public void AddMember(string userID)
        {
            if (!this.memberList.Contains(userID))
            {
                this.memberList.Add(userID);
            }
        }

        public void RemoveMember(string userID)
        {
            this.memberList.Remove(userID);
        }

        public string Announce { get; set; } = string.Empty;

        /// <summary>
        /// 1 为全员禁言。
        /// </summary>
        public int IsBanWords { get; set; }

        public bool IsBanWords2
        {
            get { return this.IsBanWords == 1; }
        }

        /// <summary>
        /// 1 为私密群。
        /// </summary>
        public int IsPrivate { get; set; }

        public bool IsPrivate2
        {
            get { return this.IsPrivate == 1; }
        }

        public string BusinessInfo { get; set; } = string.Empty;

        public void SetAdmin(string targetID, bool isAdd)
        {
            if (isAdd)
            {
                if (!this.administratorList.Contains(targetID))
                {
                    this.administratorList.Add(targetID);
                }
            }
            else
            {
                this.administratorList.Remove(targetID);
            }
        }

        /// <summary>
        /// 成员ID -> 群名片。还没有群名片的成员取得 null。
        /// </summary>
        public NickNameDictionary NickNameDicationary
        {
            get { return this.nickNameDicationary; }
        }

        Dictionary<string, string> IGroup.NickNameDicationary
        {
            get { return this.nickNameDicationary; }
        }

        public void UpdateMemberNickname(string memberID, string nickname)
        {
            this.nickNameDicationary[memberID] = nickname;
        }

        public byte[] HeadImageData { get; set; }

        public Image HeadImage
        {
            get { return this.HeadImageData == null ? null : Image.FromStream(new MemoryStream(this.HeadImageData)); }
        }
    }

    /// <summary>
    /// 群名片表：按成员ID取群名片，没有这一项时为 null。
    /// </summary>
    [Serializable]
    public class NickNameDictionary : Dictionary<string, string>
    {
        public new string this[string memberID]
        {
            get
            {
                string nickname;
                return this.TryGetValue(memberID, out nickname) ? nickname : null;
            }
            set { base[memberID] = value; }
        }
    }
}
