// The stand-in IM server's store (in memory), loaded from its data file.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalkServer
{
    public class UserData
    {
        public string UserID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// ESBasic.Security.SecurityHelper.MD5String2 of the password: what the client sends at logon.
        /// </summary>
        public string PasswordMD5 { get; set; }

        public string Phone { get; set; }

        public bool IsAdmin { get; set; }

        /// <summary>
        /// A disabled account is refused at logon with LogonResult 2.
        /// </summary>
        public bool Disabled { get; set; }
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

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        }
    }
}
