// Stand-in for the UI Automation support library's map from a WinForms accessible role to a UI
// Automation control type id (the UIA_*ControlTypeId numbers); roles without one map to Custom.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Autodesk.AdUiaSupport
{
    public static class AccessibleRoleControlTypeMap
    {
        private const int Custom = 50025;

        private static readonly Dictionary<AccessibleRole, int> s_map = new Dictionary<AccessibleRole, int>
        {
            { AccessibleRole.PushButton, 50000 },
            { AccessibleRole.CheckButton, 50002 },
            { AccessibleRole.ComboBox, 50003 },
            { AccessibleRole.Text, 50004 },
            { AccessibleRole.ListItem, 50007 },
            { AccessibleRole.List, 50008 },
            { AccessibleRole.MenuItem, 50011 },
            { AccessibleRole.RadioButton, 50013 },
            { AccessibleRole.StaticText, 50020 },
            { AccessibleRole.ToolTip, 50022 },
            { AccessibleRole.Grouping, 50026 },
            { AccessibleRole.Table, 50036 },
            { AccessibleRole.Window, 50032 },
            { AccessibleRole.Dialog, 50032 },
            { AccessibleRole.Client, 50033 },
        };

        public static int GetControlType(AccessibleRole role)
        {
            return s_map.TryGetValue(role, out var controlType) ? controlType : Custom;
        }
    }
}
