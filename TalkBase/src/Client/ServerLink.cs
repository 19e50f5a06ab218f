using System.Text;
using ESPlus.Rapid;
using ESPlus.Serialization;

namespace TalkBase.Client
{
    /// <summary>
    /// 通过引擎的 CustomizeOutter 发送与请求，契约用 CompactPropertySerializer 序列化。
    /// </summary>
    internal class ServerLink
    {
        private IRapidPassiveEngine engine;

        public IRapidPassiveEngine Engine
        {
            get { return this.engine; }
            set { this.engine = value; }
        }

        public static byte[] Serialize<T>(T obj)
        {
            return CompactPropertySerializer.Default.Serialize<T>(obj);
        }

        public static T Deserialize<T>(byte[] info)
        {
            if (info == null || info.Length == 0)
            {
                return default(T);
            }
            return CompactPropertySerializer.Default.Deserialize<T>(info, 0);
        }

        public static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public static string Utf8(byte[] info)
        {
            return info == null ? null : Encoding.UTF8.GetString(info);
        }

        public byte[] Query(int informationType, byte[] info)
        {
            return this.engine.CustomizeOutter.Query(informationType, info);
        }

        public TResult Query<TContract, TResult>(int informationType, TContract contract)
        {
            return Deserialize<TResult>(this.Query(informationType, Serialize<TContract>(contract)));
        }

        /// <summary>
        /// 发给服务器。
        /// </summary>
        public void Send<TContract>(int informationType, TContract contract)
        {
            this.engine.CustomizeOutter.Send(informationType, Serialize<TContract>(contract));
        }

        /// <summary>
        /// 经服务器转发给用户（对方离线时由服务器保留到其下次登录）。
        /// </summary>
        public void SendTo(string destUserID, int informationType, byte[] info)
        {
            this.engine.CustomizeOutter.Send(destUserID, informationType, info);
        }
    }
}
