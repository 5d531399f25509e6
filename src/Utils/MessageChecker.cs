using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace CaltaTo.Utils
{
    /// <summary>
    /// The signature of a group chat message. A message is a JSON object whose "sign" field is
    /// the MD5 (MD5Encrypt.Encrypt) of its other top-level fields, sorted by name and written as
    /// name=value joined by '&amp;', followed by the key (room number + sign salt). A nested
    /// object (such as ext) counts as its one-line JSON text.
    /// </summary>
    public static class MessageChecker
    {
        /// <summary>
        /// True when rawMsg is a JSON object whose sign matches its fields under the key.
        /// </summary>
        public static bool CheckMessageSign(string rawMsg, string key)
        {
            JObject payload;
            try
            {
                // Text is read as written (no date parsing), so the fields sign as they were sent.
                using (var reader = new JsonTextReader(new StringReader(rawMsg ?? "")) { DateParseHandling = DateParseHandling.None })
                {
                    payload = JToken.ReadFrom(reader) as JObject;
                }
            }
            catch (JsonException)
            {
                return false;
            }
            if (payload == null)
            {
                return false;
            }
            var sign = payload["sign"] as JValue;
            if (sign == null || sign.Type != JTokenType.String)
            {
                return false;
            }
            return string.Equals((string)sign, Sign(payload, key), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The sign of the payload's fields other than "sign" under the key.
        /// </summary>
        internal static string Sign(JObject payload, string key)
        {
            var fields = payload.Properties()
                .Where(p => p.Name != "sign")
                .OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + (p.Value is JValue value ? Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString(Formatting.None)));
            return MD5Encrypt.Encrypt(string.Join("&", fields) + key);
        }
    }
}
