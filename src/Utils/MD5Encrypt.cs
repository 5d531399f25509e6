using System.Security.Cryptography;
using System.Text;

namespace CaltaTo.Utils
{
    /// <summary>
    /// MD5 digests and the request signature.
    /// </summary>
    public static class MD5Encrypt
    {
        /// <summary>
        /// The request-signing key (App.config SignKey or TestSignKey, set by App.InitConfig).
        /// </summary>
        public static string Key;

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string Encrypt(string text)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            var builder = new StringBuilder();
            foreach (var b in hash)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// The signature of a request's content: MD5 of the content followed by the key.
        /// </summary>
        public static string Sign(string content)
        {
            return Encrypt(content + Key);
        }
    }
}
