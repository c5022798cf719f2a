// Stand-in for MiniJSON (the small JSON reader/writer shipped with Unity projects), handing the work on to
// Newtonsoft.Json: objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other
// numbers as double, bool, string, null. Deserialize answers null for text that is not JSON, as MiniJSON does.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static partial class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                return Plain(JToken.ReadFrom(reader));
            }
            catch (JsonException) { return null; }
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return token.Select(Plain).ToList();
                case JTokenType.Integer: return (long)token;
                case JTokenType.Float: return (double)token;
                default: return ((JValue)token).Value;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
