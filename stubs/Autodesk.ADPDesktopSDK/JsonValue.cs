// Stand-in for the assistant panel SDK's JSON value: an object or value read from and written to
// JSON text (Newtonsoft.Json underneath).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.ADPDesktopSDK
{
    public class JsonValue
    {
        private readonly JToken token;

        /// <summary>An empty JSON object.</summary>
        public JsonValue() : this(new JObject())
        {
        }

        private JsonValue(JToken token) => this.token = token;

        public static JsonValue FromJsonString(string json) =>
            new JsonValue(JToken.Parse(json, new JsonLoadSettings { LineInfoHandling = LineInfoHandling.Ignore }));

        public static implicit operator JsonValue(string value) => new JsonValue(new JValue(value));

        /// <summary>A member of an object; setting one adds or replaces it.</summary>
        public JsonValue this[string key]
        {
            get => token[key] is JToken member ? new JsonValue(member) : null;
            set => token[key] = value.token;
        }

        public bool ContainsKey(string key) => token is JObject obj && obj.ContainsKey(key);

        /// <summary>The value as JSON text on one line (a string comes quoted).</summary>
        public override string ToString() => token.ToString(Formatting.None);
    }
}
