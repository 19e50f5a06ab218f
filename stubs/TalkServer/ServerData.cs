// The stand-in IM server's store (in memory), loaded from its data file.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalkServer
{
    public partial class UserData
    {
        public string UserID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// ESBasic.Security.SecurityHelper.MD5String2 of the password: what the client sends at logon.
        /// </summary>
        public string PasswordMD5 { get; set; }

        public string Phone { get; set; } = string.Empty;

        public bool IsAdmin { get; set; }

        /// <summary>
        /// A disabled account is refused at logon with LogonResult 2.
        /// </summary>
        public bool Disabled { get; set; }

        public string Signature { get; set; } = string.Empty;

        public int HeadImageIndex { get; set; }

        public byte[] HeadImageData { get; set; }

        public string OrgID { get; set; } = string.Empty;

        public string Position { get; set; } = string.Empty;

        /// <summary>
        /// Friends by catalog, as EvteMex.ZaltaVex.Friends keeps them: "catalog:id,id;catalog:id".
        /// </summary>
        public string Friends { get; set; } = string.Empty;

        /// <summary>
        /// The user's comment names for other users: ID -> comment name.
        /// </summary>
        public Dictionary<string, string> CommentNames { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Comma-separated unit IDs (as in EvteMex.ZaltaVex).
        /// </summary>
        public string NotDisturbs { get; set; } = string.Empty;

        public string TopChats { get; set; } = string.Empty;

        public string BlackList { get; set; } = string.Empty;

        public int Version { get; set; }
    }

    public partial class GroupData
    {
        public string GroupID { get; set; }

        public string Name { get; set; }

        public string CreatorID { get; set; }

        public string Announce { get; set; } = string.Empty;

        public List<string> Members { get; set; } = new List<string>();

        public List<string> Admins { get; set; } = new List<string>();
    }

    /// <summary>
    /// A department; its ID is its path ("Head/Research"), as EvteMex.OrayOrganization reads it.
    /// </summary>
    public class OrgData
    {
        public string ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The parent department where the ID is not a path under it (such as "DemoOrg" under "总部"); else empty.
        /// </summary>
        public string ParentID { get; set; }
    }

    public class ServerData
    {
        /// <summary>
        /// Answered to query 2040; the client compares it with its SystemToken.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Answered to query 2050: whether registration goes by phone.
        /// </summary>
        public bool PhoneRegister { get; set; }

        /// <summary>
        /// The options sent as JSON in FailureCause at a successful logon (IsAdmin is set per user).
        /// </summary>
        public JObject Options { get; set; } = new JObject();

        public List<UserData> Users { get; set; } = new List<UserData>();

        public List<GroupData> Groups { get; set; } = new List<GroupData>();

        public List<OrgData> Orgs { get; set; } = new List<OrgData>();

        /// <summary>
        /// Answered to the client's query for the sensitive words (TalkBaseInfoTypes.GetSensitiveWords).
        /// </summary>
        public List<string> SensitiveWords { get; set; } = new List<string>();

        /// <summary>
        /// Friend requests, in the order they were made (not in the data file).
        /// </summary>
        [JsonIgnore]
        public List<EvteMex.AddFriendRequest> FriendRequests { get; } = new List<EvteMex.AddFriendRequest>();

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        }
    }
}
