/*
 * Raises OnGetTutorialProgressFinished, filling the event data from a TutorialProgress through
 * both base copy helpers.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnGetTutorialProgressFinishedPayload : AppEvent<TutorialProgress>
    {
        internal OnGetTutorialProgressFinishedPayload(TutorialProgress tutorialProgress)
            : base("OnGetTutorialProgressFinished")
        {
            CopyProperties(tutorialProgress);
            CopyNonPrimitiveProperties(tutorialProgress);
        }
    }
}
