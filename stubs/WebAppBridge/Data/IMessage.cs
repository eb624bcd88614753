// Stand-in for the web-app bridge library: a message between the pages and the host, named by
// its event and carrying its data, which the bridge sends to the pages as JSON.
namespace WebAppBridge.Data
{
    public partial interface IMessage
    {
        string Event { get; }
        object Data { get; }
    }

    /// <summary>A message that a page posted to the bridge: {"event": ..., "data": ...}.</summary>
    public partial class Message : IMessage
    {
        public Message(string eventName, object data)
        {
            Event = eventName;
            Data = data;
        }

        public string Event { get; }
        public object Data { get; }

        public override string ToString() => Messaging.Json.Serialize(new System.Collections.Generic.Dictionary<string, object> { { "event", Event }, { "data", Data } });
    }
}
