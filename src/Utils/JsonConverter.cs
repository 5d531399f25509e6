using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CaltaTo.Utils
{
    /// <summary>
    /// JSON text to and from objects, over Newtonsoft.Json.
    /// </summary>
    public static class JsonConverter
    {
        /// <summary>
        /// Serializes an object to one line of JSON, leaving out the properties named in ignore.
        /// </summary>
        public static string Serialize(object obj, List<string> ignore = null)
        {
            return Serialize<object>(obj, ignore);
        }

        public static string Serialize<T>(T obj, List<string> ignore = null)
        {
            var settings = new JsonSerializerSettings();
            if (ignore != null && ignore.Count > 0)
            {
                settings.ContractResolver = new IgnoreResolver(ignore);
            }
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// Reads JSON into T (dynamic gives a JObject or JArray); null or invalid text gives default.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Reads a JSON object into a Dictionary&lt;string, object&gt;, nested objects into
        /// dictionaries and arrays into lists; null or invalid text gives null.
        /// </summary>
        public static dynamic ToDictionary(string json)
        {
            var token = Deserialize<JToken>(json) as JObject;
            return token == null ? null : ToPlain(token);
        }

        private static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    return obj.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JArray array:
                    return array.Select(ToPlain).ToList();
                default:
                    return ((JValue)token).Value;
            }
        }

        private class IgnoreResolver : DefaultContractResolver
        {
            private readonly List<string> ignore;

            public IgnoreResolver(List<string> ignore)
            {
                this.ignore = ignore;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored = property.Ignored || ignore.Contains(property.PropertyName);
                return property;
            }
        }
    }
}
