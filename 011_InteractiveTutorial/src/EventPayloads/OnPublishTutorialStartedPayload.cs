/*
 * Raises OnPublishTutorialStarted, filling the event data from a tutorial through both base copy
 * helpers.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnPublishTutorialStartedPayload : AppEvent<Tutorial>
    {
        internal OnPublishTutorialStartedPayload(Tutorial tutorial)
            : base("OnPublishTutorialStarted")
        {
            CopyProperties(tutorial);
            CopyNonPrimitiveProperties(tutorial);
        }
    }
}
