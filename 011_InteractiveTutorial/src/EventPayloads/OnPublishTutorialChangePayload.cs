/*
 * Raises OnPublishTutorialChange, filling the event data from a tutorial through both base copy
 * helpers.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnPublishTutorialChangePayload : AppEvent<Tutorial>
    {
        internal OnPublishTutorialChangePayload(Tutorial tutorial)
            : base("OnPublishTutorialChange")
        {
            CopyProperties(tutorial);
            CopyNonPrimitiveProperties(tutorial);
        }
    }
}
