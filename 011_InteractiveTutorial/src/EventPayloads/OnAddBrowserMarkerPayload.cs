using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// This class encapsulates data about the user requesting to associate a marker with a browser element.
    /// </summary>
    internal class OnAddBrowserMarkerPayload : AppEvent<ClueProp>
    {
        internal OnAddBrowserMarkerPayload(ClueProp prop)
            : base("OnAddBrowserMarker")
        {
            // The data type is the same as in the command marker payload, so only the event name
            // separates the two.
            CopyProperties(prop);
        }
    }
}
