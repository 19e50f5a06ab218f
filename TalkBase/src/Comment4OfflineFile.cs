using System;
using ESFramework;

namespace TalkBase
{
    /// <summary>
    /// 离线文件的传输备注：接收者ID、发送端类型和附加信息（如消息GUID），以 OFFLINE_TAG 分隔。
    /// </summary>
    public static class Comment4OfflineFile
    {
        public const string OFFLINE_TAG = "#OfflineFile#";

        /// <summary>
        /// 匿名备注的前缀。
        /// </summary>
        public const string ANONYMITY_COMMENT = "#Anonymity#";

        public static string BuildComment(string destUserID, ClientType clientType, string extra)
        {
            return destUserID + OFFLINE_TAG + ((int)clientType).ToString() + OFFLINE_TAG + extra;
        }

        /// <summary>
        /// 不是离线文件的备注时返回 null。
        /// </summary>
        public static string ParseUserID(string comment)
        {
            ClientType clientType;
            return ParseUserID(comment, out clientType);
        }

        public static string ParseUserID(string comment, out ClientType clientType)
        {
            clientType = ClientType.PC;
            string[] parts = Split(comment);
            if (parts == null)
            {
                return null;
            }
            clientType = (ClientType)int.Parse(parts[1]);
            return parts[0];
        }

        /// <summary>
        /// 附加信息；不是离线文件的备注时返回 null。
        /// </summary>
        public static string ParseGuID(string comment)
        {
            string[] parts = Split(comment);
            return parts == null ? null : parts[2];
        }

        private static string[] Split(string comment)
        {
            if (comment == null)
            {
                return null;
            }
            string[] parts = comment.Split(new string[] { OFFLINE_TAG }, StringSplitOptions.None);
            int type;
            return parts.Length == 3 && int.TryParse(parts[1], out type) ? parts : null;
        }
    }
}
