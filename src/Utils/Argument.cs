using System;
using System.Collections.Generic;

namespace CaltaTo.Utils
{
    /// <summary>
    /// The launch arguments: the query of the caltato launch link, or the JSON that a later launch
    /// hands over, by name.
    /// </summary>
    public static class Argument
    {
        public static Dictionary<string, dynamic> Args = new Dictionary<string, dynamic>();

        /// <summary>
        /// Adds each key=value of the link's query (after "?", split at "&amp;", values URL-decoded).
        /// </summary>
        public static void SetParameter(string url)
        {
            int start = url.IndexOf('?');
            if (start < 0)
            {
                return;
            }
            foreach (var pair in url.Substring(start + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                Args[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }

        /// <summary>
        /// Adds the entries of a serialized argument object (a JSON object).
        /// </summary>
        public static void DeserializeArgs(string json)
        {
            var args = JsonConverter.Deserialize<Dictionary<string, object>>(json);
            if (args == null)
            {
                return;
            }
            foreach (var arg in args)
            {
                Args[arg.Key] = arg.Value;
            }
        }

        public static void AddParam(Dictionary<string, object> args, string key, object value)
        {
            args[key] = value;
        }
    }
}
