/*
 * Raises OnUpdateTutorialChange, filling the event data from a tutorial through both base copy
 * helpers.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnUpdateTutorialChangePayload : AppEvent<Tutorial>
    {
        internal OnUpdateTutorialChangePayload(Tutorial tutorial)
            : base("OnUpdateTutorialChange")
        {
            CopyProperties(tutorial);
            CopyNonPrimitiveProperties(tutorial);
        }
    }
}
