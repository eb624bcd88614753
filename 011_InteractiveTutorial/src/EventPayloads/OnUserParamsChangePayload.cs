/*
 * Raises OnUserParamsChange, copying a UserParams through CopyProperties only.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnUserParamsChangePayload : AppEvent<UserParams>
    {
        internal OnUserParamsChangePayload(UserParams userParams)
            : base("OnUserParamsChange")
        {
            CopyProperties(userParams);
        }
    }
}
