using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    /// <summary>
    /// This class encapsulates data about the model data that is being sent to the application.
    /// </summary>
    internal class OnCaptureModelDataEventPayload : AppEvent<StepPropsData>
    {
        internal OnCaptureModelDataEventPayload(StepPropsData stepPropsData)
            : base("OnCaptureModelDataEvent")
        {
            // Null step data still creates the event, and it carries no copied properties.
            if (stepPropsData != null)
                CopyProperties(stepPropsData);
        }
    }
}
