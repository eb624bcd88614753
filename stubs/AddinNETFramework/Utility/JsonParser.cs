// Stand-in for the add-in framework library: its JSON writer (System.Text.Json, the same JSON
// that the web-app bridge reads back).
using System.Text.Json;

namespace AddinNETFramework.Utility
{
    public static partial class JsonParser
    {
        public static string Stringify(object value) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object));
    }
}
