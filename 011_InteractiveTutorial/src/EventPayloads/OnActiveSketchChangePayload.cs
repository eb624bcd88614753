/*
 * Builds the OnActiveSketchChange event from a PropVal, handing it to both CopyProperties and
 * CopyNonPrimitiveProperties.
 */
using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnActiveSketchChangePayload : AppEvent<PropVal>
    {
        internal OnActiveSketchChangePayload(PropVal propVal)
            : base("OnActiveSketchChange")
        {
            CopyProperties(propVal);
            CopyNonPrimitiveProperties(propVal);
        }
    }
}
