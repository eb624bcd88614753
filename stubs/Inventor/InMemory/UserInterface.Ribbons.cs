// Stand-in for the CAD host: the ribbons (the "Part" and "Assembly" ribbons, each with the host's
// "id_OnlineTab" tab), the dockable windows' events, the command state and the user-interface and
// user-input events that part 006 (MFGInterop) uses. The stand-in raises the context menu's event
// when a test opens the menu as the user would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class UserInterfaceManager
    {
        public Application Application { get; internal set; }
        /// <summary>
        /// Only the Part and Assembly ribbons exist in this stub, so the indexer throws for any
        /// other name; Inventor also has other ribbons, such as ZeroDoc and Drawing.
        /// </summary>
        public Inventor.Ribbons Ribbons { get; } = new Ribbons("Part", "Assembly");
    }

    public partial class UserInterfaceEvents
    {
        public event UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler OnResetRibbonInterface;
    }

    public partial class Ribbons : Inventor.Ribbons
    {
        private readonly List<Ribbon> ribbons;

        public Ribbons(params string[] internalNames) => ribbons = internalNames.Select(name => new Ribbon(name)).ToList();

        public Inventor.Ribbon this[string InternalName] =>
            ribbons.FirstOrDefault(ribbon => ribbon.InternalName == InternalName)
            ?? throw new ArgumentException($"No ribbon is named '{InternalName}'.");

        public IEnumerator GetEnumerator() => ribbons.GetEnumerator();
    }

    public partial class Ribbon : Inventor.Ribbon
    {
        public Ribbon(string internalName)
        {
            InternalName = internalName;
            RibbonTabs.Add("Collaborate", "id_OnlineTab", null);
        }

        public string InternalName { get; }
        public Inventor.RibbonTabs RibbonTabs { get; } = new RibbonTabs();
    }

    public partial class RibbonTabs : Inventor.RibbonTabs
    {
        private readonly List<RibbonTab> tabs = new List<RibbonTab>();

        public Inventor.RibbonTab this[string InternalName] =>
            tabs.FirstOrDefault(tab => tab.InternalName == InternalName)
            ?? throw new ArgumentException($"No ribbon tab is named '{InternalName}'.");

        /// <summary>Puts the tab after (or before) the target tab, or last when there is none.</summary>
        public Inventor.RibbonTab Add(string DisplayName, string InternalName, string ClientId, string TargetTabInternalName = "",
            bool InsertBeforeTargetTab = false, bool Contextual = false)
        {
            if (tabs.Any(tab => tab.InternalName == InternalName))
                throw new ArgumentException($"A ribbon tab named '{InternalName}' already exists.");
            // ClientId and Contextual are ignored in this stub; in Inventor, Contextual makes a
            // tab that shows only in its context.
            var tab = new RibbonTab(this, InternalName, DisplayName);
            var target = tabs.FindIndex(t => t.InternalName == TargetTabInternalName);
            tabs.Insert(target < 0 ? tabs.Count : InsertBeforeTargetTab ? target : target + 1, tab);
            return tab;
        }

        internal void Remove(RibbonTab tab) => tabs.Remove(tab);

        public IEnumerator GetEnumerator() => tabs.ToList().GetEnumerator();
    }

    public partial class RibbonTab : Inventor.RibbonTab
    {
        private readonly RibbonTabs parent;

        public RibbonTab(RibbonTabs parent, string internalName, string displayName)
        {
            this.parent = parent;
            InternalName = internalName;
            DisplayName = displayName;
        }

        public string InternalName { get; }
        public string DisplayName { get; }
        public string KeyTip { get; set; }
        public Inventor.RibbonPanels RibbonPanels { get; } = new RibbonPanels();

        public void Delete() => parent.Remove(this);
    }

    public partial class RibbonPanels : Inventor.RibbonPanels
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public int Count => panels.Count;

        public Inventor.RibbonPanel this[string InternalName] =>
            panels.FirstOrDefault(panel => panel.InternalName == InternalName)
            ?? throw new ArgumentException($"No ribbon panel is named '{InternalName}'.");

        public Inventor.RibbonPanel Add(string DisplayName, string InternalName, string ClientId, string TargetPanelInternalName = "",
            bool InsertBeforeTargetPanel = false)
        {
            var panel = new RibbonPanel(InternalName, DisplayName);
            var target = panels.FindIndex(p => p.InternalName == TargetPanelInternalName);
            panels.Insert(target < 0 ? panels.Count : InsertBeforeTargetPanel ? target : target + 1, panel);
            return panel;
        }

        public IEnumerator GetEnumerator() => panels.GetEnumerator();
    }

    public partial class RibbonPanel : Inventor.RibbonPanel
    {
        public RibbonPanel(string internalName, string displayName)
        {
            InternalName = internalName;
            DisplayName = displayName;
        }

        public string InternalName { get; }
        public string DisplayName { get; }
        public CommandControls CommandControls { get; } = new CommandControls();
        Inventor.CommandControls Inventor.RibbonPanel.CommandControls => CommandControls;
        public CommandControls SlideoutControls { get; } = new CommandControls();
        Inventor.CommandControls Inventor.RibbonPanel.SlideoutControls => SlideoutControls;
        public string SlideOutKeyTip { get; set; }
    }

    public partial class CommandControls
    {
        public int Count => controls.Count;

        public Inventor.CommandBarControl AddButton(Inventor.ButtonDefinition ButtonDefinition) => Insert(controls.Count, ButtonDefinition);
    }

    public partial class ButtonDefinition
    {
        public event ButtonDefinitionSink_OnHelpEventHandler OnHelp;

        public string ClientId { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Pressed { get; set; }
        public string IntroducedInVersion { get; set; }
        public Inventor.ProgressiveToolTip ProgressiveToolTip { get; } = new ProgressiveToolTip();
    }

    public partial class ProgressiveToolTip : Inventor.ProgressiveToolTip
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ExpandedDescription { get; set; }
        public object Image { get; set; }
    }

    public partial class CommandManager
    {
        /// <summary>No command of the host runs in the stand-in, so the select command is the active one.</summary>
        public string ActiveCommand => "AppSelectNorthwestArrowCmd";
        public Inventor.UserInputEvents UserInputEvents { get; } = new UserInputEvents();

        /// <summary>
        /// The body is empty in this stub, so no command is stopped; in Inventor this call ends the
        /// command that is running.
        /// </summary>
        public void StopActiveCommand()
        {
        }

        /// <summary>The interaction of the commands that pick occurrences is not modelled by the stand-in.</summary>
        public Inventor.InteractionEvents CreateInteractionEvents() => throw new NotImplementedException();
    }

    public partial class UserInputEvents : Inventor.UserInputEvents
    {
        public event UserInputEventsSink_OnActivateCommandEventHandler OnActivateCommand;
        public event UserInputEventsSink_OnPreSelectEventHandler OnPreSelect;
        public event UserInputEventsSink_OnStopPreSelectEventHandler OnStopPreSelect;
        public event UserInputEventsSink_OnSelectEventHandler OnSelect;
        public event UserInputEventsSink_OnUnSelectEventHandler OnUnSelect;
        public event UserInputEventsSink_OnContextMenuEventHandler OnContextMenu;

        /// <summary>Opens the context menu with the given entries and returns it as the add-ins left it.</summary>
        public CommandBar RaiseOnContextMenu(SelectionDeviceEnum device, params string[] entries)
        {
            var menu = new CommandBar("ContextMenu");
            foreach (var entry in entries)
                menu.Controls.Add(new CommandControl(entry, entry, null));
            OnContextMenu?.Invoke(device, new NameValueMap(), menu);
            return menu;
        }
    }

    public partial class DockableWindows
    {
        public Inventor.DockableWindowsEvents Events { get; } = new DockableWindowsEvents();

        public IEnumerator GetEnumerator() => windows.ToList().GetEnumerator();
    }

    /// <summary>A dockable window; it has no screen, so its child window is only kept.</summary>
    public partial class DockableWindow
    {
        public int Child { get; private set; }

        public void AddChild(int HWND) => Child = HWND;
    }

    public partial class DockableWindowsEvents : Inventor.DockableWindowsEvents
    {
        public event DockableWindowsEventsSink_OnHelpEventHandler OnHelp;
        public event DockableWindowsEventsSink_OnHideEventHandler OnHide;
    }
}
