/*
 * Raises OnWebDialogClosed and adds no data of its own.
 */
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnWebDialogClosedPayload : AppEvent<string>
    {
        internal OnWebDialogClosedPayload()
            : base("OnWebDialogClosed")
        {
        }
    }
}
