// Stand-in for the UI Automation support library's base accessible object: a control's
// accessible object whose automation id and control type subclasses may override.
using System.Windows.Forms;

namespace Autodesk.AdUiaSupport
{
    public class UiaAccessibleObjectBase : Control.ControlAccessibleObject
    {
        public UiaAccessibleObjectBase(Control owner) : base(owner)
        {
        }

        protected virtual string GetAutomationIdCore()
        {
            return Owner.Name;
        }

        protected virtual int GetControlTypeCore()
        {
            return AccessibleRoleControlTypeMap.GetControlType(Role);
        }
    }
}
