// Stand-in for the third-party fastJSON library: JSON.Instance.ToJSON / ToObject / Parse and
// JSONParameters, handing the work on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public sealed class JSONParameters
    {
        public JSONParameters()
        {
            SerializeNullValues = true;
            UseExtensions = true;
            UseEscapedUnicode = true;
        }

        /// <summary>Whether members whose value is null are written.</summary>
        public bool SerializeNullValues { get; set; }
        /// <summary>Whether objects carry a "$type" member naming their .NET type.</summary>
        public bool UseExtensions { get; set; }
        /// <summary>Anonymous objects are written plainly, without type names.</summary>
        public bool EnableAnonymousTypes { get; set; }
        /// <summary>Whether characters outside ASCII are written as \uXXXX.</summary>
        public bool UseEscapedUnicode { get; set; }
    }

    public sealed class JSON
    {
        public static readonly JSON Instance = new JSON();

        private JSON()
        {
        }

        public string ToJSON(object obj, JSONParameters param)
        {
            var p = param ?? new JSONParameters();
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = p.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                TypeNameHandling = p.UseExtensions && !p.EnableAnonymousTypes ? TypeNameHandling.Objects : TypeNameHandling.None,
                StringEscapeHandling = p.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>Fills a new object of the given type from the JSON text.</summary>
        public object ToObject(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }

        /// <summary>
        /// Reads JSON into plain values: objects become Dictionary&lt;string, object&gt;, arrays
        /// List&lt;object&gt;, whole numbers long, other numbers double, and strings, booleans and null
        /// stay as they are.
        /// </summary>
        public object Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                return ToPlain(JToken.ReadFrom(reader));
            }
        }

        private static object ToPlain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in ((JObject)t).Properties())
                        d[p.Name] = ToPlain(p.Value);
                    return d;
                case JTokenType.Array:
                    var l = new List<object>();
                    foreach (var i in (JArray)t)
                        l.Add(ToPlain(i));
                    return l;
                case JTokenType.Integer:
                    var v = ((JValue)t).Value;
                    return v is long ? v : (double)t;
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)t).Value);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)t).Value;
            }
        }
    }
}
