/*
 * Raises OnGetSharedListFinished, filling the event data from a SharedWithList through both base
 * copy helpers.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnGetSharedListPayload : AppEvent<SharedWithList>
    {
        internal OnGetSharedListPayload(SharedWithList sharedWithList)
            : base("OnGetSharedListFinished")
        {
            CopyProperties(sharedWithList);
            CopyNonPrimitiveProperties(sharedWithList);
        }
    }
}
