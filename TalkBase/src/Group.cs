/*
 * Defines the group contract on top of IUnit: creator, creation time, members, administrators,
 * announcement, member nicknames and head image. A form interface also displays one group at a
 * screen location.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalkBase
{
    public interface IGroup : IUnit
    {
        GroupType GroupType { get; }
        string CreatorID { get; }
        DateTime  CreateTime { get; }      

        List<string> MemberList { get; }
        List<string> GetAdministratorIDList();

        void AddMember(string userID);
        void RemoveMember(string userID);

        string Announce { get; set; }        

        /// <summary>
        /// Each flag appears twice, as a settable int and a read-only bool. How the int maps to the
        /// bool is left to implementers.
        /// </summary>
        int IsBanWords { get; set; }
        bool IsBanWords2 { get; }

        int IsPrivate { get; set; }
        bool IsPrivate2 { get; } 

        string BusinessInfo { get; set; }//业务信息，用来对应业务系统的组的数据对象。
      

        void  SetAdmin(string targetID, bool isAdd);


        Dictionary<string, string> NickNameDicationary { get; }
        void UpdateMemberNickname(string memberID, string nickname);

        byte[] HeadImageData { get; set; }
        Image HeadImage { get; } 

    }
     
    public interface IGroupInformationForm
    {
        void SetGroup(IGroup group, Point location);
    }
   
     
}
