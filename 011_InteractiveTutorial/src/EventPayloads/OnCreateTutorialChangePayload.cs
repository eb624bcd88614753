using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// This class encapsulates data about the input for the Create Tutorial form.
    /// </summary>
    internal class OnCreateTutorialChangePayload : AppEvent<Tutorial>
    {
        internal OnCreateTutorialChangePayload(Tutorial tutorial)
            : base("OnCreateTutorialChange")
        {
            // A null tutorial sends the event empty. The two copy steps are skipped together,
            // never one alone.
            if (tutorial != null)
            {
                CopyProperties(tutorial);
                CopyNonPrimitiveProperties(tutorial);
            }
        }
    }
}
