// Stand-in for the web-app bridge library: the handler that a web service registers with the
// bridge, the dispatcher that sends messages to its pages, and the JSON the bridge speaks
// (System.Text.Json: names from [JsonPropertyName], else the property's own name).
using System;
using System.Text.Json;
using WebAppBridge.Data;

namespace WebAppBridge.Messaging
{
    public partial interface IMessageHandler
    {
        /// <summary>A page has connected to the web service.</summary>
        void OnConnectionReady();

        void OnMessageReceived(IMessage message);

        /// <summary>A page asks for a command; args is the JSON the page sent with it.</summary>
        void OnCommand(string commandId, string args);
    }

    public partial interface IMessageDispatcher
    {
        /// <summary>Sends the message to the connected pages, or to the next page that connects.</summary>
        void Send(IMessage message);
    }

    public static partial class Json
    {
        public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json);

        public static object Deserialize(Type type, string json) => JsonSerializer.Deserialize(json, type);

        public static string Serialize(object value) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object));

        public static string Serialize(Type type, object value) => JsonSerializer.Serialize(value, type);
    }
}
