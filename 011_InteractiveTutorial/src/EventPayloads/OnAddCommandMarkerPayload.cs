using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// This class encapsulates data about the user requesting to associate a marker with an Inventor UI command.
    /// </summary>
    internal class OnAddCommandMarkerPayload : AppEvent<ClueProp>
    {
        /// <summary>
        /// This shares ClueProp with OnAddBrowserMarkerPayload, so "OnAddCommandMarker" is the only
        /// thing that marks it as a command marker.
        /// </summary>
        internal OnAddCommandMarkerPayload(ClueProp prop) 
            : base("OnAddCommandMarker")
        {
            CopyProperties(prop);
        }
    }
}
