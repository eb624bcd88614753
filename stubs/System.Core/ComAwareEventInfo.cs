// Stand-in for System.Core's ComAwareEventInfo, which Mono leaves unimplemented (its constructor
// throws NotImplementedException). An add-in built off Windows compiles this file in, and its own
// source then binds to it (warning CS0436). Without COM every event source is a managed object,
// so the handler is added or removed through the accessors of the declaring interface's event,
// as the framework's class does for a managed object.
namespace System.Runtime.InteropServices
{
    internal class ComAwareEventInfo
    {
        private readonly Reflection.EventInfo innerEventInfo;

        public ComAwareEventInfo(Type type, string eventName) => innerEventInfo = type.GetEvent(eventName);

        public void AddEventHandler(object target, Delegate handler) => innerEventInfo.AddEventHandler(target, handler);

        public void RemoveEventHandler(object target, Delegate handler) => innerEventInfo.RemoveEventHandler(target, handler);
    }
}
