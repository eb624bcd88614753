using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// This class encapsulates data about the active document in Inventor.
    /// </summary>
    internal class OnActiveDocumentValidPayload : AppEvent<ActiveDocument>
    {
        internal OnActiveDocumentValidPayload(ActiveDocument activeDoc)
            : base("OnActiveDocumentValid")
        {
            // A null document still creates the event, only without any copied properties.
            if (activeDoc != null)
                CopyProperties(activeDoc);
        }
    }
}
