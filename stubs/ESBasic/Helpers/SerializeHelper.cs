// Stand-in for ESBasic (the maker's closed library): binary serialization of [Serializable] objects that restores the runtime type.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ESBasic.Helpers
{
    public static class SerializeHelper
    {
        public static byte[] SerializeObject(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 从 buff 的 offset 处起 count 个字节还原对象（类型即序列化时对象的实际类型）。
        /// </summary>
        public static object DeserializeBytes(byte[] buff, int offset, int count)
        {
            using (MemoryStream stream = new MemoryStream(buff, offset, count))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
