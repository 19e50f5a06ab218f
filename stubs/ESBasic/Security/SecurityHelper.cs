// Stand-in for ESBasic (the maker's closed library): the password hash that the client sends and the server stores.
using System.Security.Cryptography;
using System.Text;

namespace ESBasic.Security
{
    public static class SecurityHelper
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes of the text, as 32 upper-case hex digits.
        /// </summary>
        public static string MD5String2(string source)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source ?? string.Empty));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
