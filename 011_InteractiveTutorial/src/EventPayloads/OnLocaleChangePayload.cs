/*
 * Raises OnLocaleChange, copying the locale through CopyProperties only.
 */
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnLocaleChangePayload : AppEvent<Locale>
    {
        internal OnLocaleChangePayload(Locale locale)
            : base("OnLocaleChange")
        {
            CopyProperties(locale);
        }
    }
}
