using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// This class encapsulates data about the active document in Inventor.
    /// This data will be picked up by the browser app.
    /// </summary>
    internal class OnActiveDocumentSavedPayload : AppEvent<ActiveDoc>
    {
        internal OnActiveDocumentSavedPayload(ActiveDoc activeDoc)
            : base("OnActiveDocumentSaved")
        {
            // Unlike the Valid payload, this constructor does not check activeDoc for null.
            CopyProperties(activeDoc);
        }
    }
}
