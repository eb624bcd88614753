using AddinNETFramework;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// Sends an event handler's packet on to the pages under the packet's own event name, with
    /// its data.
    /// </summary>
    internal class PacketPayload : AppEvent<PacketBase>
    {
        internal PacketPayload(PacketBase packet)
            : base(packet.LwsEvent)
        {
            CopyProperties(packet);
            CopyNonPrimitiveProperties(packet);
        }
    }
}
