// Stand-in for the CAD host: its commands and user interface in memory. Control definitions
// (buttons with a real OnExecute event), the file-browser menus (File > Export holds the host's
// AppFileExportPDFCmd), command bars, environments with their panel bars, and the user-interface
// events that the stand-in raises when it resets command bars or environments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class CommandManager : Inventor.CommandManager
    {
        public Inventor.ControlDefinitions ControlDefinitions { get; } = new ControlDefinitions();
    }

    public partial class ControlDefinitions : Inventor.ControlDefinitions
    {
        /// <summary>
        /// This holds only the definitions added through AddButtonDefinition, including the two
        /// that UserInterfaceManager's constructor adds. In Inventor the collection also holds the
        /// host's built-in commands, so any other built-in name throws here.
        /// </summary>
        private readonly Dictionary<string, ButtonDefinition> definitions = new Dictionary<string, ButtonDefinition>();

        public Inventor.ControlDefinition this[string InternalName] =>
            definitions.TryGetValue(InternalName, out var definition)
                ? definition
                : throw new ArgumentException($"No control definition is named '{InternalName}'.");

        /// <summary>The internal name must be new. The icons are kept as given.</summary>
        public Inventor.ButtonDefinition AddButtonDefinition(string DisplayName, string InternalName,
            CommandTypesEnum Classification, object ClientId, object DescriptionText = null, object ToolTipText = null,
            object StandardIcon = null, object LargeIcon = null, ButtonDisplayEnum ButtonDisplay = default)
        {
            if (definitions.ContainsKey(InternalName))
                throw new ArgumentException($"A control definition named '{InternalName}' already exists.");
            var definition = new ButtonDefinition(InternalName, DisplayName)
            {
                ClientId = ClientId as string,
                Description = DescriptionText as string,
                ToolTipText = ToolTipText as string,
                StandardIcon = StandardIcon,
                LargeIcon = LargeIcon,
            };
            definitions.Add(InternalName, definition);
            return definition;
        }
    }

    public partial class ButtonDefinition : Inventor.ButtonDefinition
    {
        public ButtonDefinition(string internalName, string displayName)
        {
            InternalName = internalName;
            DisplayName = displayName;
        }

        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;

        public string InternalName { get; }
        public string DisplayName { get; }
        public string Description { get; set; }
        public string ToolTipText { get; set; }
        public object StandardIcon { get; set; }
        public object LargeIcon { get; set; }

        /// <summary>Runs the command as a click on one of its controls does.</summary>
        public void Execute() => OnExecute?.Invoke(new NameValueMap());
    }

    public partial class UserInterfaceManager : Inventor.UserInterfaceManager
    {
        /// <summary>
        /// Only these three environments exist in this stub; Inventor has many more, one for each
        /// kind of document and sketch.
        /// </summary>
        private static readonly string[] EnvironmentNames =
        {
            "PMxPartEnvironment", "PMxPartSketchEnvironment", "AMxAssemblyEnvironment",
        };

        private readonly UserInterfaceEvents userInterfaceEvents = new UserInterfaceEvents();

        public UserInterfaceManager(ControlDefinitions controlDefinitions)
        {
            var export = new CommandControl("Export", "Export", null);
            FileBrowserControls.Add(export);
            var exportPdf = (ButtonDefinition)controlDefinitions.AddButtonDefinition("PDF", "AppFileExportPDFCmd",
                CommandTypesEnum.kNonShapeEditCmdType, null);
            export.ChildControls.AddButton(exportPdf, false, true, null);
            // the host's own command that turns the view to face the selected object
            controlDefinitions.AddButtonDefinition("Look At", "AppLookAtCmd", CommandTypesEnum.kNonShapeEditCmdType, null);
        }

        public CommandControls FileBrowserControls { get; } = new CommandControls();
        Inventor.CommandControls Inventor.UserInterfaceManager.FileBrowserControls => FileBrowserControls;
        public Inventor.CommandBars CommandBars { get; } = new CommandBars();
        public Inventor.Environments Environments { get; } = new Environments(EnvironmentNames);
        public Inventor.UserInterfaceEvents UserInterfaceEvents => userInterfaceEvents;

        /// <summary>Every control, in the menus and on the command bars, that runs the definition.</summary>
        public Inventor.ObjectsEnumerator AllReferencedControls(Inventor.ControlDefinition ControlDefinition) =>
            new ObjectsEnumerator(FileBrowserControls.Descendants()
                .Concat(CommandBars.Cast<CommandBar>().SelectMany(bar => bar.Controls.Descendants()))
                .Where(control => control.ControlDefinition == ControlDefinition));

        /// <summary>Resets every command bar, as the host does when the user resets its user interface.</summary>
        public void ResetCommandBars() => userInterfaceEvents.RaiseOnResetCommandBars(new ObjectsEnumerator(CommandBars), new NameValueMap());

        public void ResetEnvironments() => userInterfaceEvents.RaiseOnResetEnvironments(new ObjectsEnumerator(Environments), new NameValueMap());
    }

    public partial class UserInterfaceEvents : Inventor.UserInterfaceEvents
    {
        public event UserInterfaceEventsSink_OnResetCommandBarsEventHandler OnResetCommandBars;
        public event UserInterfaceEventsSink_OnResetEnvironmentsEventHandler OnResetEnvironments;

        public void RaiseOnResetCommandBars(Inventor.ObjectsEnumerator commandBars, Inventor.NameValueMap context) =>
            OnResetCommandBars?.Invoke(commandBars, context);

        public void RaiseOnResetEnvironments(Inventor.ObjectsEnumerator environments, Inventor.NameValueMap context) =>
            OnResetEnvironments?.Invoke(environments, context);
    }

    /// <summary>The controls of a menu or of a command bar, in their order.</summary>
    public partial class CommandControls : Inventor.CommandControls, Inventor.CommandBarControls
    {
        private readonly List<CommandControl> controls = new List<CommandControl>();

        public Inventor.CommandControl this[string InternalName] =>
            controls.FirstOrDefault(control => control.InternalName == InternalName)
            ?? throw new ArgumentException($"No control is named '{InternalName}'.");

        /// <summary>Puts the button after (or before) the target control, or last when there is none.</summary>
        public Inventor.CommandControl AddButton(Inventor.ButtonDefinition ButtonDefinition, bool UseLargeIcon, bool ShowText,
            string TargetControlInternalName, bool InsertBeforeTargetControl = false)
        {
            // UseLargeIcon and ShowText are ignored in this stub; in Inventor they set the icon
            // size and whether the control shows its text.
            var target = controls.FindIndex(control => control.InternalName == TargetControlInternalName);
            return Insert(target < 0 ? controls.Count : InsertBeforeTargetControl ? target : target + 1, ButtonDefinition);
        }

        /// <summary>Puts the button before the control at the given position, 1 (or less) being the first.</summary>
        public Inventor.CommandBarControl AddButton(Inventor.ButtonDefinition ButtonDefinition, int Before) =>
            Insert(Math.Max(0, Math.Min(Before - 1, controls.Count)), ButtonDefinition);

        public void Add(CommandControl control) => controls.Add(control.In(this));

        public void Remove(CommandControl control) => controls.Remove(control);

        public IEnumerable<CommandControl> Descendants() =>
            controls.SelectMany(control => new[] { control }.Concat(control.ChildControls.Descendants()));

        public IEnumerator GetEnumerator() => controls.ToList().GetEnumerator();

        private CommandControl Insert(int index, Inventor.ButtonDefinition definition)
        {
            var control = new CommandControl(definition.InternalName, definition.DisplayName, definition).In(this);
            controls.Insert(index, control);
            return control;
        }
    }

    public partial class CommandControl : Inventor.CommandControl, Inventor.CommandBarControl
    {
        private CommandControls parent;

        public CommandControl(string internalName, string displayName, Inventor.ControlDefinition controlDefinition)
        {
            InternalName = internalName;
            DisplayName = displayName;
            ControlDefinition = controlDefinition;
        }

        public string InternalName { get; }
        public string DisplayName { get; }
        public Inventor.ControlDefinition ControlDefinition { get; }
        public CommandControls ChildControls { get; } = new CommandControls();
        Inventor.CommandControls Inventor.CommandControl.ChildControls => ChildControls;
        public string KeyTip { get; set; }

        public void Delete() => parent?.Remove(this);

        internal CommandControl In(CommandControls controls)
        {
            parent = controls;
            return this;
        }
    }

    public partial class CommandBars : Inventor.CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        public Inventor.CommandBar this[string InternalName] =>
            bars.FirstOrDefault(bar => bar.InternalName == InternalName)
            ?? throw new ArgumentException($"No command bar is named '{InternalName}'.");

        public IEnumerator GetEnumerator() => bars.ToList().GetEnumerator();
    }

    public partial class CommandBar : Inventor.CommandBar
    {
        public CommandBar(string internalName) => InternalName = internalName;

        public string InternalName { get; }
        public CommandControls Controls { get; } = new CommandControls();
        Inventor.CommandBarControls Inventor.CommandBar.Controls => Controls;
    }

    public partial class Environments : Inventor.Environments
    {
        private readonly List<Environment> environments;

        public Environments(IEnumerable<string> internalNames) =>
            environments = internalNames.Select(name => new Environment(name)).ToList();

        public IEnumerator GetEnumerator() => environments.GetEnumerator();
    }

    public partial class Environment : Inventor.Environment
    {
        public Environment(string internalName) => InternalName = internalName;

        public string InternalName { get; }
        public Inventor.PanelBar PanelBar { get; } = new PanelBar();
    }

    public partial class PanelBar : Inventor.PanelBar
    {
        public Inventor.CommandBarList CommandBarList { get; } = new CommandBarList();
    }

    public partial class CommandBarList : Inventor.CommandBarList
    {
        private readonly List<Inventor.CommandBar> bars = new List<Inventor.CommandBar>();

        public void Add(Inventor.CommandBar CommandBar) => bars.Add(CommandBar);

        public IEnumerator GetEnumerator() => bars.GetEnumerator();
    }
}
