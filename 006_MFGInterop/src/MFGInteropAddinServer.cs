/*
 * Connects the add-in to Inventor and keeps its ribbon UI in step with what the user is doing, and
 * also supplies a base class for long-running processes that report progress. The server builds a
 * tab of workspace buttons on the Part and Assembly ribbons and rebuilds it when the ribbon is
 * reset. It enables or disables those buttons on environment and document changes, and registers
 * request types found by reflection with a request manager. Per-user settings live under a
 * registry subkey it creates. The event handlers and ribbon code index the shared Commands
 * dictionary by CMD_IDS, so it must hold the workspace command before any of them run. ProcessBase
 * turns message and percentage updates into ProgressChange events for a progress form.
 */
using Autodesk.InventorAddins.Properties;
using Inventor;
using MFGIProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Environment = Inventor.Environment;
using AdUIWrapper;
using MFGInterop.ViewModels;
using MFGInterop.ViewModels.Docking;

namespace MFGInterop
{
    /// <summary>
    /// This is the primary AddIn Server class that implements the ApplicationAddInServer interface
    /// that all Inventor AddIns are required to implement. The communication between Inventor and
    /// the AddIn is via the methods on this interface.
    /// </summary>
    [Guid(ADDIN_GUID)]
    public partial class MFGInteropAddInServer : ApplicationAddInServer, MFGEvents, IRegistryService
    {
        #region Fields

        /// <summary>
        /// Used by the Guid attribute; ADD_IN_CLSID_STRING must hold the same value in braces,
        /// because that string is the client id for the ribbon tab and the request manager.
        /// </summary>
        private const string ADDIN_GUID = "1060954F-C50A-4CDD-8EDD-3D1C69915120";
        internal const string ADD_IN_CLSID_STRING = "{1060954F-C50A-4CDD-8EDD-3D1C69915120}";
        /// <summary>
        /// Backing store for LoginData, which exposes it as the UserData interface.
        /// </summary>
        private UserDataImpl _userDataImpl;

        private UserInputEventHandler _userInputEventHandler;
        /// <summary>
        /// Compared against in the ActiveTheme setter, so icons are refreshed only on a real
        /// change.
        /// </summary>
        private ApplicationFrameColorTypeEnum _activeTheme;
        private InventorEventHandler _inventorEventHandler;
        private UserInterfaceEvents _userInterfaceEvents;
        private ApplicationEvents _applicationEvents;
        private UserInputEvents _userInputEvents;

        private const string RIBBON_PART_NAME = "Part";
        private const string RIBBON_ASSY_NAME = "Assembly";
        private const string RIBBON_TAB_NAME = "id_TabMFGInterop";
        private const string RIBBON_TAB_INSERT_AFTER_NAME = "id_OnlineTab";
        private const string RIBBON_PANEL_GENERATIVE = "id_panelGenerative";
        private const string RIBBON_PANEL_SIMULATION = "id_panelSimulation";
        private const string RIBBON_PANEL_MANUFACTURE = "id_panelManufacturing";
        private const string RIBBON_PANEL_DESIGN = "id_panelDesign";
        private const string COLLABORATE_RIBBON_TAB_ID = "id_OnlineTab";

        /// <summary>
        /// Maps each panel's internal id to its localized display name; AddButton reads the name
        /// from here when it has to create a panel, so every panel id passed to AddButton needs an
        /// entry.
        /// </summary>
        private readonly Dictionary<string, string> _panels;

        /// <summary>
        /// In-memory cache of workspaces whose welcome pane is known to be disabled; entries are
        /// only ever added, so it mirrors the registry for the rest of the session.
        /// </summary>
        private readonly List<FusionWorkspace> _disabledWelcomePanes = new List<FusionWorkspace>();

        /// <summary>
        /// Prefix of the per-workspace registry value names built in DisableWelcomePane and
        /// IsWelcomePaneDisabled.
        /// </summary>
        private const string REG_KEY_WELCOMEPANE_DISABLED = "WelcomePaneDisabled";

        private const string REG_KEY_LAUCHFUSIONAFTERUPLOADCOMPLETE = "LaunchFusionAfterUploadComplete";

        #endregion

        public UserData LoginData => _userDataImpl;

        /// <summary>
        /// AddIn instance
        /// </summary>
        public static MFGInteropAddInServer Instance { get; private set; }
        /// <summary>
        /// Inventor application.
        /// </summary>
        public Inventor.Application InventorApplication { get; private set; }
        /// <summary>
        /// Inventor AddIn request manager.
        /// </summary>
        public Autodesk.InventorAddins.Common.FwRequestMgr RequestManager { get; private set; }
        /// <summary>
        /// Current command for Fusion.
        /// </summary>
        public CreateEditNodeCmd ActiveCommand { get; set; }
        /// <summary>
        /// Last active command for Fusion.
        /// </summary>
        public CreateEditNodeCmd LastActiveCommand { get; set; }
        /// <summary>
        /// Last activated Fusion workspace.
        /// </summary>
        public FusionWorkspace ActiveFusionWorkspace { get; set; }
        /// <summary>
        /// Inventor commands used by the AddIn for the UI.
        /// </summary>
        public Dictionary<CMD_IDS, Command> Commands { get; } = new Dictionary<CMD_IDS, Command>();

        /// <summary>
        /// Cache browsers of imported documents by parent document path and display name.
        /// Entries are removed when documents are updated or deleted.
        /// </summary>
        public readonly DerivedDocumentCaches DerivedPartCaches = new DerivedDocumentCaches();
 
        /// <summary>
        /// Is an import/update in progress?
        /// </summary>
        public bool UploadInProgress { get; private set; }

        /// <summary>
        /// Color theme of the interface.
        /// </summary>
        public ApplicationFrameColorTypeEnum ActiveTheme 
        {
            get { return _activeTheme; }
            set 
            {
                // Assigning the current theme again is a no-op, so repeated theme notifications do
                // not re-render every icon.
                if (value != _activeTheme)
                {
                    _activeTheme = value;
                    // Every registered command gets the new theme, so a command added to Commands
                    // after a theme change keeps whatever icon it was created with until the next
                    // change.
                    foreach (var command in Commands)
                    {
                        command.Value.UpdateIcon(_activeTheme);
                    }
                }
            }
        }

        /// <summary>
        /// Default constructor for the AddIn.
        /// </summary>
        public MFGInteropAddInServer()
        {
            // Runs before Inventor calls into the add-in; the panel names come from localized
            // resources.
            _panels = new Dictionary<string, string>() 
            {
                { RIBBON_PANEL_GENERATIVE, Properties.Resources.FusionRibbonPanelGenerativeName },
                { RIBBON_PANEL_SIMULATION, Properties.Resources.FusionRibbonPanelSimulationName },
                { RIBBON_PANEL_MANUFACTURE, Properties.Resources.FusionRibbonPanelManufactureName },
                { RIBBON_PANEL_DESIGN, Properties.Resources.FusionRibbonPanelDesignName }
            };
        }

        /// <summary>
        /// Reactivate Fusion Workspace.
        /// </summary>
        /// <param name="activeFusionWorkspace">Fusion workspace.</param>
        public void ReactivateCommand(FusionWorkspace activeFusionWorkspace)
        {
            // eUndefined means there is nothing to reactivate.
            if(activeFusionWorkspace != FusionWorkspace.eUndefined)
            {
                // A hard cast on a dictionary lookup: a missing key or an entry of another type
                // throws here, before the null check below is reached.
                SendToFusionWorkspaceCmd sendToFusionWorkspaceCmd = (SendToFusionWorkspaceCmd)Commands[CMD_IDS.OpenInFusionWorkspace];
                // Comparing the nullable result with false skips both a null command and a command
                // that is already running, so a reactivation never re-enters a running command.
                if (sendToFusionWorkspaceCmd?.CommandIsRunning == false)
                {
                    sendToFusionWorkspaceCmd.GetButtonOfWorkspace(activeFusionWorkspace).Execute();
                }
            }
        }

        public void ExecuteCommand(int commandId)
        {

        }

        public object Automation
        {
            get 
            { 
                return null; 
            }
        }


        internal void OnRegisterClientRequests()
        {
            // Idempotent: a second call while a manager exists does nothing, so requests are never
            // registered twice.
            if (RequestManager == null)
            {
                RequestManager = new Autodesk.InventorAddins.Common.FwRequestMgr(InventorApplication, ADD_IN_CLSID_STRING);
                RegisterClientRequests();
            }
        }

        internal void OnUnRegisterClientRequests()
        {
            // Detaching and nulling the manager lets a later OnRegisterClientRequests build a
            // fresh one and register the requests again.
            if (RequestManager != null)
            {
                RequestManager.Detach();
                RequestManager = null;
            }
        }

        private void RegisterClientRequests()
        {
            Type[] assemblyTypes;
            try
            {
                // Reflection over this assembly finds every request type, so adding a new
                // FwRequest subclass is enough to register it.
                assemblyTypes = GetType().Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // Where a UI framework is missing its classes fail to load; the requests still do.
                assemblyTypes = e.Types;
            }
            // ReflectionTypeLoadException.Types holds null for each type that failed to load, so
            // the null test is needed; only concrete classes deriving from FwRequest are passed to
            // AddRequest.
            var types = assemblyTypes.Where(t => t != null && t.IsClass == true && t.IsAbstract == false && t.IsSubclassOf(typeof(Autodesk.InventorAddins.Common.FwRequest)) == true);
            foreach (var type in types)
            {
                RequestManager.AddRequest(type);
            }
        }

        private void UserInterfaceEvents_OnEnvironmentChange(Environment environment, EnvironmentStateEnum environmentState, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            // The event is always reported as not handled, and the environment state is recorded
            // for both the before and after timings.
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            InventorEventHandler.EnvironmentState = environmentState;

            if(beforeOrAfter != EventTimingEnum.kAfter)
            {
                return;
            }

            // Starts false, so any state other than activate or resume, such as a deactivation,
            // disables the workspace buttons at the end of the method.
            var value = false;
            if(environmentState == EnvironmentStateEnum.kActivateEnvironmentState ||
                environmentState == EnvironmentStateEnum.kResumeEnvironmentState)
            {
                value = ShouldEnableRibbonButtons(environment);

                // These three buttons change only on activate or resume; other states leave them
                // as they were.
                Commands[CMD_IDS.DeleteFusionNode].ButtonDefinition.Enabled = value;
                Commands[CMD_IDS.UpdateFusionNode].ButtonDefinition.Enabled = value;
                Commands[CMD_IDS.OpenInFusion].ButtonDefinition.Enabled = value;
                ((SendToFusionWorkspaceCmd)Commands[CMD_IDS.OpenInFusionWorkspace]).EnableSelection(Instance.ActiveCommand?.OriginalActiveDocument == environment.Application.ActiveDocument);
            }

            ((SendToFusionWorkspaceCmd)Commands[CMD_IDS.OpenInFusionWorkspace]).EnableButtons(value);

        }


        public static bool IsAssemblyEnvironment(string envName)
        {
            // Exact, case-sensitive comparison of the environment's internal name; weldment
            // editing counts as an assembly environment.
            return envName == "AMxAssemblyEnvironment" || envName == "AMxWeldmentEnvironment";
        }

        public static bool IsPartEnvironment(string envName)
        {
            // Sheet metal counts as a part environment, so both get the ribbon buttons.
            return envName == "PMxPartEnvironment" || envName == "MBxSheetMetalEnvironment";
        }

        public static bool IsComponentEnvironment(string envName)
        {
            return IsPartEnvironment(envName) || IsAssemblyEnvironment(envName);
        }

        public static bool IsInPlaceEdit(Environment environment)
        {
            // True when a sub-document is being edited inside the active document, for example a
            // part edited in place within an assembly; false when there is no active document.
            return environment.Application.ActiveDocument != null && environment.Application.ActiveEditDocument != environment.Application.ActiveDocument;
        }

        public static bool IsInSubstitute(Document document)
        {
            // Only assembly documents can be in a substitute model state; parts, other documents
            // and null all give false, as does an assembly with no active model state.
            if (document is AssemblyDocument assembly) {
                var activeModelState = assembly.ComponentDefinition.ModelStates.ActiveModelState;
                if (activeModelState == null) {
                    return false;
                }
                return activeModelState.ModelStateType == ModelStateTypeEnum.kSubstituteModelStateType;
            }
            return false;
        }

        public static bool IsModifiable(Document document) 
        {
            // A null document counts as not modifiable, so an empty session disables the buttons.
            if (document == null) { return false; }
            return document.IsModifiable;
        }

        /// <summary>
        /// All four conditions must hold. Example: a modifiable part in the part environment, not
        /// edited in place, gives true; the same part edited in place inside an assembly makes
        /// isInPlace true and the result false, as does an assembly whose active model state is a
        /// substitute.
        /// </summary>
        public static bool ShouldEnableRibbonButtons(Environment environment)
        {
            var isCompEnv = IsComponentEnvironment(environment.InternalName);
            var isInPlace = IsInPlaceEdit(environment);
            var document = environment.Application.ActiveDocument;
            var isModifiable = IsModifiable(document);
            var isInSubstitute = IsInSubstitute(document);
            return isCompEnv && !isInPlace && isModifiable && !isInSubstitute;
        }

        void UserInterfaceEventsSink_OnResetRibbonInterface(NameValueMap context)
        {
            try 
            {
                // Removing before adding keeps a reset from leaving two copies of the tab; any
                // failure is shown to the user rather than thrown back to Inventor.
                RemoveFromRibbonBar();
                AddToRibbonBar();
            }
            catch (Exception ex)
            {
                CommandUtil.ShowIFIErrorMessageBox(ex.ToString(), null, MessageBoxButton.OK, MessageBoxResult.None);
            }
        }

        void ApplicationEventsSink_OnActivateDocument(Document document, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            // Only the after timing acts, because the environment and active document are settled
            // by then; the event is reported as handled for both timings.
            if(beforeOrAfter == EventTimingEnum.kAfter)
            {
                var value = ShouldEnableRibbonButtons(InventorApplication.UserInterfaceManager.ActiveEnvironment);

                var sendToFusionCmd = (SendToFusionWorkspaceCmd)Commands[CMD_IDS.OpenInFusionWorkspace];
                sendToFusionCmd.EnableButtons(value);
                // Resyncs the pressed look of the workspace buttons with the newly active
                // document.
                sendToFusionCmd.UpdatePressedState();
            }

            handlingCode = HandlingCodeEnum.kEventHandled;
        }
        
        private static void UserInputEventsSink_OnActivateCommand(string commandName, NameValueMap context)
        {
            // Ordinal, case-sensitive prefix test: starting any command outside the add-in's own
            // command-name prefix hides the side panel, while the add-in's own commands leave it
            // open.
            if (commandName.StartsWith("Autodesk:MFGInterop:", StringComparison.Ordinal) == false)
            { 
                SidePanel.Instance.HidePanel();
            }
        }
    
        private void AddTab(string ribbonName)
        {
            var userInterfaceMgr = InventorApplication.UserInterfaceManager;

            try
            {
                // Everything in this method sits inside one try, so a missing ribbon, or any
                // failure while adding buttons, silently stops the remaining buttons from being
                // added.
                var ribbon = userInterfaceMgr.Ribbons[ribbonName];

                try
                {
                    // The lookup is used only to test whether the tab exists; an ArgumentException
                    // is taken to mean it does not and leads to creating it.
                    var rtab = ribbon.RibbonTabs[RIBBON_TAB_NAME];
                }
                catch (ArgumentException)
                {
                    // The new tab is placed after the collaborate tab and owned by this add-in's
                    // client id.
                    RibbonTab rtab = ribbon.RibbonTabs.Add(Properties.Resources.FusionRibbonTabName, RIBBON_TAB_NAME, ADD_IN_CLSID_STRING, RIBBON_TAB_INSERT_AFTER_NAME, false, false);
                    try
                    {
                        // Setting the key tip is best effort; a failure still leaves the tab in
                        // place.
                        rtab.KeyTip = "O3";
                    }
                    catch { }
                }

                var sendToFusionCmd = (SendToFusionWorkspaceCmd)Commands[CMD_IDS.OpenInFusionWorkspace];
                // Panels are created on demand by AddButton, so the first button for each panel id
                // creates that panel, and call order sets button order within a panel.
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eGenerativeStructuralComponent), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_GENERATIVE, keyTip: "GS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eGenerativeFluidPath), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_GENERATIVE, keyTip: "GF");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationStaticStress), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, keyTip: "SS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationDynamicEventSimulation), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, keyTip: "DS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationQuasiStaticEventSimulation), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, keyTip: "QS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationPlasticInjectionMolding), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, keyTip: "PI");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationElectronicsCooling), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, keyTip: "EC");
                // Buttons from here with slideOut set go into the simulation panel's slide-out
                // area rather than onto its face.
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationModalFrequencies), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, slideOut: true, keyTip: "MF");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationThermal), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, slideOut: true, keyTip: "ST");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationThermalStress), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, slideOut: true, keyTip: "TS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationNonlinearStaticStress), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, slideOut: true, keyTip: "NS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationStructuralBuckling), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, slideOut: true, keyTip: "SB");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eSimulationShapeOptimization), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_SIMULATION, slideOut: true, keyTip: "SO");
                // Runs after the simulation panel has been created by the calls above; if it
                // throws, the manufacture and design buttons after it are skipped by the outer
                // catch.
                userInterfaceMgr.Ribbons[ribbonName].RibbonTabs[RIBBON_TAB_NAME].RibbonPanels[RIBBON_PANEL_SIMULATION].SlideOutKeyTip = "I";
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eManufactureAdditive), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_MANUFACTURE, keyTip: "MA");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eManufactureSubtractive), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_MANUFACTURE, keyTip: "MS");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eManufactureManualInspection), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_MANUFACTURE, keyTip: "MM");
                AddButton(sendToFusionCmd.GetButtonOfWorkspace(FusionWorkspace.eDesignModeling), userInterfaceMgr, ribbonName, RIBBON_TAB_NAME, RIBBON_PANEL_DESIGN, keyTip: "DM");
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Both a missing ribbon and a missing tab are swallowed, so deleting a tab that was never
        /// added does nothing.
        /// </summary>
        private void DeleteTab(string ribbonName)
        {
            var userInterfaceMgr = InventorApplication.UserInterfaceManager;

            try
            {
                var ribbon = userInterfaceMgr.Ribbons[ribbonName];

                try
                {
                    ribbon.RibbonTabs[RIBBON_TAB_NAME].Delete();
                }
                catch (System.Exception)
                {
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Adds one button to a ribbon panel, creating the panel when createPanel is true. Panel
        /// creation happens only when the lookup threw an ArgumentException or the tab has no
        /// panels; any other lookup failure leaves panel null and the method returns. The new panel
        /// takes its display name from _panels and the button definition's client id. Every failure
        /// is swallowed, so a button that cannot be added is simply absent.
        /// </summary>
        private void AddButton(ButtonDefinition def, UserInterfaceManager mgr, string ribbonName, string tabName, string panelName, bool createPanel = true, string addAfter = "", bool slideOut = false, string keyTip = "")
        {
            try
            {
                var tab = mgr.Ribbons[ribbonName].RibbonTabs[tabName];

                RibbonPanel panel = null;

                try
                {
                    panel = tab.RibbonPanels[panelName];
                }
                catch (Exception ex)
                {
                    if (!createPanel)
                    {
                        return;
                    }

                    if (ex is ArgumentException || tab.RibbonPanels.Count == 0)
                    {
                        panel = tab.RibbonPanels.Add(_panels[panelName], panelName, def.ClientId, addAfter, false);
                    }
                }

                if (panel == null)
                {
                    return;
                }

                // Slide-out buttons go into the panel's slide-out collection and are added with
                // the large-icon argument false; face buttons get true.
                var ccParent = slideOut ? panel.SlideoutControls : panel.CommandControls;
                // The as cast can yield null, and then setting KeyTip throws inside the inner
                // catch, which ignores it.
                var button = ccParent.AddButton(def, !slideOut, true, "", false)
                    as CommandControl;

                if (!string.IsNullOrWhiteSpace(keyTip))
                {
                    try
                    {
                        button.KeyTip = keyTip;
                    }
                    catch { }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Removes a button only from the panel's face controls, looked up by the definition's
        /// internal name; a missing panel returns early and any other failure is ignored.
        /// </summary>
        private void DeleteButton(ButtonDefinitionObject def, UserInterfaceManager mgr, string ribbonName, string tabName, string panelName)
        {
            try
            {
                var tab = mgr.Ribbons[ribbonName].RibbonTabs[tabName];
                RibbonPanel panel = null;

                try
                {
                    panel = tab.RibbonPanels[panelName];
                }
                catch (System.Exception)
                {
                    return;
                }
                panel.CommandControls[def.InternalName].Delete();
            }
            catch (System.Exception)
            {

            }
        }

        private void AddToRibbonBar()
        {
            var userInterfaceMgr = InventorApplication.UserInterfaceManager;
            AddToRibbonBar(userInterfaceMgr);
        }
        
        private void AddToRibbonBar(UserInterfaceManager userInterfaceMgr)
        {
            // The tabs are created only when collaboration is enabled, while the ribbon refresh
            // below runs either way.
            if (Instance.CollaborationEnabled)
            {
                AddTab("Part");
                AddTab("Assembly");
            }
            InventorApplication.RefreshRibbonForComparison();
        }

        private void RemoveFromRibbonBar()
        {
            var userInterfaceMgr = InventorApplication.UserInterfaceManager;
            // Deletes from both ribbons without checking CollaborationEnabled, which is harmless
            // when no tab exists.
            DeleteTab("Part");
            DeleteTab("Assembly");
        }

        /// <summary>
        /// Lock off of main forms Inventor interaction
        /// </summary>
        public void OnUploadStared()
        {
            // Only sets the flag that other code reads through UploadInProgress.
            UploadInProgress = true;
            
        }

        /// <summary>
        /// Release lock off of main forms Inventor interaction
        /// </summary>
        public void OnUploadEnded()
        {
            UploadInProgress = false;
        }

        private bool? _collaborationEnabled;
        internal bool CollaborationEnabled
        {
            get 
            {
                // The registry is read once per instance, and the cached result stays in use until
                // the add-in is reloaded.
                if (_collaborationEnabled.HasValue == false)
                {
                    // A using on a null key is allowed and skips disposal, so a missing registry
                    // key just keeps the default.
                    using (var lmKey = GetLMRegistryKey())
                    {
                        // Defaults to enabled: a missing key or value gives 1. Example:
                        // EnableCollaboration set to 0 gives false, and any non-zero value gives
                        // true.
                        var tempValue = 1;
                        if (lmKey != null)
                        {
                            tempValue = (int)lmKey.GetValue("EnableCollaboration", 1);
                        }
                        _collaborationEnabled = tempValue != 0;
                    }
                }

                return (bool)_collaborationEnabled;
            }
        }

       internal void DisableWelcomePane(FusionWorkspace fusionWorkspace)
        {
            // A repeat call for the same workspace returns before touching the registry.
            if (_disabledWelcomePanes.Contains(fusionWorkspace))
            {
                return;
            }

            _disabledWelcomePanes.Add(fusionWorkspace);

            using (var key = GetUserRegistryKey())
            {
                // The value name is the prefix plus the enum name without its first character; for
                // example eDesignModeling becomes WelcomePaneDisabledDesignModeling.
                var entryName = REG_KEY_WELCOMEPANE_DISABLED + fusionWorkspace.ToString().Substring(1);
                key.SetValue(entryName, 1);
            }
        }

       internal bool IsWelcomePaneDisabled(FusionWorkspace fusionWorkspace)
        {
            // A cache hit skips the registry read.
            if (_disabledWelcomePanes.Contains(fusionWorkspace))
            {
                return true;
            }

            using (var key = GetUserRegistryKey())
            {
                var entryName = REG_KEY_WELCOMEPANE_DISABLED + fusionWorkspace.ToString().Substring(1);
                // An absent value reads as 0, meaning the pane is shown. A non-zero value is
                // cached, so clearing it in the registry later is not seen in this session.
                var value = (int)key.GetValue(entryName, 0);
                if (value != 0)
                {
                    _disabledWelcomePanes.Add(fusionWorkspace);
                }
            }

            return _disabledWelcomePanes.Contains(fusionWorkspace);
        }

        internal void SetLaunchFusionAfterUploadComplete(bool bFlag)
        {
            SetRegBoolValue(REG_KEY_LAUCHFUSIONAFTERUPLOADCOMPLETE, bFlag);
        }

        internal bool IsLaunchFusionAfterUploadComplete()
        {
            return GetRegBoolValue(REG_KEY_LAUCHFUSIONAFTERUPLOADCOMPLETE);
        }

        private static string GetHelpFilePath()
        {
            var version = Instance.InventorApplication.SoftwareVersion;
            // Builds the help file name from the running application's major and minor version;
            // for example Major 5 and Minor 2 give ADMMain_5_2.chm.
            return $"ADMMain_{version.Major}_{version.Minor}.chm";
        }

        public static bool ShowHelpTopic(string strReference)
        {
            var helpFilePath = GetHelpFilePath();

            // inventor's help manager will go look for this file
            var helpMgr = Instance.InventorApplication.HelpManager;
            // Returns false only when there is no help manager; otherwise it returns true after
            // the display call, whether or not the topic exists.
            if (helpMgr == null)
            {
                return false;
            }
            helpMgr.DisplayHelpTopic(helpFilePath, strReference);

            return true;
        }

        private static Microsoft.Win32.RegistryKey GetLMRegistryKey()
        {
            // Returns null when the current-user version key is missing or any step throws; the
            // caller must dispose a non-null result.
            Microsoft.Win32.RegistryKey lmkey = null;
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\Inventor\Current Version");
                if (key != null)
                {
                    // The RegistryVersion value under the current-user key names the version
                    // subkey, which is then opened read-only under HKEY_LOCAL_MACHINE.
                    string registryVersionString = key.GetValue("RegistryVersion").ToString();
                    string lmKeyString = @"Software\Autodesk\Inventor\" + registryVersionString;
                    lmkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(lmKeyString);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in MFGInteropAddInServer.GetLMRegistryKey() " + e.Message);
            }
            return lmkey;
        }

        /// <summary>
        /// Opens, creating it if absent, a writable MFGI subkey under the current user's version
        /// key, separate from the application's own values; it returns null when the version key is
        /// missing or an exception occurs.
        /// </summary>
        private static Microsoft.Win32.RegistryKey GetUserRegistryKey()
        {
            Microsoft.Win32.RegistryKey userKey = null;
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\Inventor\Current Version");
                if (key != null)
                {
                    string registryVersionString = key.GetValue("RegistryVersion").ToString();
                    // use a different one for Inventor so that we don't collide w/ Inventor's keys
                    string MFGIKeyString = @"Software\Autodesk\Inventor\" + registryVersionString + "\\MFGI";
                    userKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(MFGIKeyString);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in MFGInteropAddInServer.GetUserRegistryKey() " + e.Message);
            }
            return userKey;
        }

        public string GetRegStrValue(string key)
        {
            using (Microsoft.Win32.RegistryKey userKey = GetUserRegistryKey())
            {
                // Returns null when the value is absent.
                return (string)userKey.GetValue(key);
            }
        }

        public void SetRegStrValue(string key, string value)
        {
            using (Microsoft.Win32.RegistryKey userKey = GetUserRegistryKey())
            {
                userKey.SetValue(key, value);
            }
        }

        public bool GetRegBoolValue(string key)
        {
            bool value = false;
            using (Microsoft.Win32.RegistryKey userKey = GetUserRegistryKey())
            {
                try
                {
                    // A missing value makes GetValueKind throw, and the catch turns that into
                    // false; a null user key also ends in the catch.
                    switch(userKey.GetValueKind(key)) {
                        case Microsoft.Win32.RegistryValueKind.DWord:
                            // Both DWORD and QWORD values are accepted and any non-zero value
                            // means true; a value of any other kind, such as a string, leaves the
                            // result false.
                            value = (int)userKey.GetValue(key, 0) != 0;
                            break;
                        case Microsoft.Win32.RegistryValueKind.QWord:
                            value = (long)userKey.GetValue(key, 0L) != 0;
                            break;
                    }
                }
                catch { }
            }
            return value;
        }
        
        public void SetRegBoolValue(string key, bool value)
        {
            using (Microsoft.Win32.RegistryKey userKey = GetUserRegistryKey())
            {
                // Stored as a DWORD of 1 or 0, which GetRegBoolValue reads back through its DWord
                // case.
                userKey.SetValue(key, value ? 1 : 0);
            }
        }

        public int GetRegIntValue(string key, int defValue = 0)
        {
            int value = defValue;
            using (Microsoft.Win32.RegistryKey userKey = GetUserRegistryKey())
            {
                try
                {
                    // Only DWORD values are read; for example GetRegIntValue("x", 5) returns 5
                    // when "x" is missing or stored as a string.
                    if (userKey.GetValueKind(key) == Microsoft.Win32.RegistryValueKind.DWord)
                    {
                        value = (int)userKey.GetValue(key, defValue);
                    }
                }
                catch { }
            }
            return value;
        }

        public void SetRegIntValue(string key, int value)
        {
            using (Microsoft.Win32.RegistryKey userKey = GetUserRegistryKey())
            {
                // An int is written as a DWORD, so it round-trips through GetRegIntValue.
                userKey.SetValue(key, value);
            }
        }
    }
}



namespace MFGInterop
{
     /// <summary>
     /// Abstract class used to implements a process with a form for progress
     /// that it can call back and update the progress bar.
     /// </summary>
     public abstract class ProcessBase : System.IDisposable
     {
         #region Delegates

         /// <summary>
         /// Delegate for the ProgressChanged event.
         /// </summary>
         /// <param name="e">Process event arguments.</param>
         public delegate void ProgressChangeHandler(ProcessEventArgs e);

         #endregion
         #region Fields

         /// <summary>
         /// Dialog for process.
         /// </summary>
         protected ProgressForm Dlg;

         #endregion
         #region Properties

         /// <summary>
         /// Gets or sets the delegate for the ProgressChanged event.
         /// </summary>
         public event ProgressChangeHandler ProgressChange;

         #endregion
         #region Methods

         /// <summary>
         /// Method to set the pointer for the progress form.
         /// </summary>
         /// <param name="form">Progress form.</param>
         public void SetProgressForm(ProgressForm form)
         {
             // Only the first form is kept; later calls are ignored until Dispose clears the
             // field.
             if (null == Dlg)
             {
                 Dlg = form;
             }
         }

         /// <summary>
         /// Method to start the process
         /// </summary>
         public abstract void StartAction();

         public void Dispose()
         {
             // Disposal only drops the form reference, which lets SetProgressForm accept a new
             // form afterwards.
             Dlg = null;
         }

         /// <summary>
         /// Method to cancel the process if it is running.
         /// </summary>
         public abstract void Cancel();

         #region Event Methods

         /// <summary>
         /// Method called to update both the progressbar and the message.
         /// </summary>
         /// <param name="message">Message for progress dialog.</param>
         protected void OnProgressChange(string message)
         {
             // A message-only update is sent with a percentage of -1.
             this.OnProgressChange(message, -1);
         }

         /// <summary>
         /// Method called to update the progress bar.
         /// </summary>
         /// <param name="percentage">Percentage for progress bar.</param>
         protected void OnProgressChange(int percentage)
         {
             // A percentage-only update is sent with an empty message.
             this.OnProgressChange(string.Empty, percentage);
         }

         /// <summary>
         /// Method that fires the progress change event to be handled by the
         /// progress dialog to update the labels.
         /// </summary>
         /// <param name="message">Message for progress dialog.</param>
         /// <param name="percentage">Percentage for progress bar.</param>
         protected void OnProgressChange(string message, int percentage)
         {
             var e = new ProcessEventArgs
             {
                 Message = message,
                 Percentage = percentage,
             };

             // With no subscribers nothing happens; otherwise the handlers run synchronously on
             // the calling thread before this method returns.
             ProgressChange?.Invoke(e);
         }

         #endregion
         #endregion
     }
}
