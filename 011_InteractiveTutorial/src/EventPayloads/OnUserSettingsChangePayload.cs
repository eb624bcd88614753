/*
 * Raises OnUserSettingsChange, filling the event data from the user settings through both base
 * copy helpers.
 */
using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;
using WebAppBridge.Messaging;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnUserSettingsChangePayload : AppEvent<UserSettings>
    {
        internal OnUserSettingsChangePayload(UserSettings user)
            : base("OnUserSettingsChange")
        {
            CopyProperties(user);
            CopyNonPrimitiveProperties(user);
        }
    }
}
