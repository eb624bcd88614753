// Stand-in for the web-app bridge library: an event that the host sends to the pages. Its data
// is a set of named values; the copy methods take them from an object's public properties (named
// by [JsonPropertyName], else by the property's own name).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;
using WebAppBridge.Data;

namespace WebAppBridge.Events
{
    public partial class AppEvent<T> : IMessage
    {
        protected readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public AppEvent(string eventName) => Event = eventName;

        public string Event { get; }
        public object Data => data;

        /// <summary>Copies the strings, numbers, flags and enums of the source; a null source has none.</summary>
        protected void CopyProperties(T source) => Copy(source, true);

        /// <summary>Copies the objects and arrays of the source, which go to the pages as nested JSON.</summary>
        protected void CopyNonPrimitiveProperties(T source) => Copy(source, false);

        private void Copy(T source, bool primitives)
        {
            if (source == null)
                return;
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var primitive = type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
                if (primitive != primitives || property.GetIndexParameters().Length > 0)
                    continue;
                var name = property.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? property.Name;
                data[name] = property.GetValue(source);
            }
        }

        public override string ToString() => Event;
    }
}
