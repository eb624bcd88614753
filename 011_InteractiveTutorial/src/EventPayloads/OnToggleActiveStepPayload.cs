/*
 * Raises OnToggleActiveStep, copying a StringData through CopyProperties only.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnToggleActiveStepPayload : AppEvent<StringData>
    {
        internal OnToggleActiveStepPayload(StringData stringData)
            : base("OnToggleActiveStep")
        {
            CopyProperties(stringData);
        }
    }
}
