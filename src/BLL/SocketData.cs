using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaltaTo.BLL
{
    /// <summary>
    /// A message from an H5 page: the module it is for (the WebSocketManager.ActionList key), the
    /// action (the handler's method name) and its parameters, e.g.
    /// {"module":"StudentVote","action":"StopVote","param":{"voteId":"12"}}.
    /// </summary>
    public class SocketData
    {
        public string module { get; set; }
        public string action { get; set; }
        public JObject param { get; set; }

        /// <summary>
        /// A parameter as text: a string as it is, a number, flag, object or array as its JSON; null
        /// when missing.
        /// </summary>
        public string GetParam(string name)
        {
            JToken token = param?[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }
    }
}
