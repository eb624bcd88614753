/*
 * Raises OnModelDirtyChange, copying a PropVal through CopyProperties only.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;


namespace InteractiveTutorial.EventPayloads
{
    internal class OnModelDirtyChangePayload : AppEvent<PropVal>
    {
        internal OnModelDirtyChangePayload(PropVal propVal)
            : base("OnModelDirtyChange")
        {
            CopyProperties(propVal);
        }
    }
}
