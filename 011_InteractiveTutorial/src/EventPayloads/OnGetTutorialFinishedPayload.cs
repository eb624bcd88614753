/*
 * Raises OnGetTutorialFinished, filling the event data from a tutorial through both base copy
 * helpers.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnGetTutorialFinishedPayload : AppEvent<Tutorial>
    {
        internal OnGetTutorialFinishedPayload(Tutorial tutorial)
            : base("OnGetTutorialFinished")
        {
            CopyProperties(tutorial);
            CopyNonPrimitiveProperties(tutorial);
        }
    }
}
