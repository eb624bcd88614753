/*
 * Gives the library configuration form a UI Automation identity: the automation id is the owner
 * control's Name, and the control type is the one mapped from the Window role.
 */
namespace Autodesk.AdUiaSupport;

public class ConfigureLibraryFormAccessibleObject : UiaAccessibleObjectBase
{
    public ConfigureLibraryFormAccessibleObject(System.Windows.Forms.Control owner) : base(owner)
    {
    }

    protected override string GetAutomationIdCore()
    {
        return Owner.Name;
    }

    protected override int GetControlTypeCore()
    {
        return AccessibleRoleControlTypeMap.GetControlType(System.Windows.Forms.AccessibleRole.Window);
    }
}
