using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CaltaTo.Utils
{
    /// <summary>
    /// Member lookups on dynamic values.
    /// </summary>
    public static class DynamicUtil
    {
        /// <summary>
        /// True when the value has the named key or property: a dictionary (JsonConverter.ToDictionary,
        /// ExpandoObject), a JObject (JsonConverter.Deserialize&lt;dynamic&gt;) or a plain or
        /// anonymous object. Null has none.
        /// </summary>
        public static bool IsPropertyExist(dynamic obj, string name)
        {
            object value = obj;
            switch (value)
            {
                case null:
                    return false;
                case IDictionary<string, object> dictionary:
                    return dictionary.ContainsKey(name);
                case JObject jObject:
                    return jObject.ContainsKey(name);
                default:
                    return value.GetType().GetProperty(name) != null;
            }
        }
    }
}
