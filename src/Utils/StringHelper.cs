using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaltaTo.Utils
{
    /// <summary>
    /// Builds the payloads the client sends.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// The group chat message {type, nickName, msg, classCode, className, sign}: type is the
        /// sender's role and sign is MessageChecker's signature under roomNo + signSalt, the key
        /// the receivers check it with.
        /// </summary>
        public static string GetSendMsg(string nickName, string text, int roleType, string roomNo, string classCode, string className, string signSalt)
        {
            var payload = new JObject
            {
                ["type"] = roleType,
                ["nickName"] = nickName,
                ["msg"] = text,
                ["classCode"] = classCode,
                ["className"] = className
            };
            payload["sign"] = MessageChecker.Sign(payload, roomNo + signSalt);
            return payload.ToString(Formatting.None);
        }
    }
}
