/*
 * Builds and tears down the add-in's run-time state when the host loads and unloads it. Activate
 * sets the static Instance and application, the user data and log file, and fills the command
 * table. It then subscribes to user-interface, application and command events, creates the side
 * panel, and finally registers client requests and adds the ribbon tab. Deactivate stops the
 * active command, removes the ribbon, requests and panel, detaches every event, and clears the
 * shared state last.
 */
using Inventor;

namespace MFGInterop
{
    public partial class MFGInteropAddInServer
    {
        /// <summary>
        /// Called by the host when it loads the add-in: makes the commands, listens to the host's
        /// events, registers the requests and puts the tab on the part and assembly ribbons.
        /// </summary>
        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            // The commands read Instance and the application in their constructors.
            Instance = this;
            InventorApplication = addInSiteObject.Application;
            _userDataImpl = new UserDataImpl();
            LogFile.Instance = new LogFile(Properties.Resources.FusionInterop);
            ActiveTheme = InventorApplication.ColorSchemes.ApplicationFrameColor;

            // Each command is stored under its id in Commands, which Deactivate clears.
            Commands.Add(CMD_IDS.OpenInFusionWorkspace, new SendToFusionWorkspaceCmd());
            Commands.Add(CMD_IDS.UpdateFusionNode, new UpdateIFINodeCmd());
            Commands.Add(CMD_IDS.OpenInFusion, new OpenInFusionCmd());
            Commands.Add(CMD_IDS.DeleteFusionNode, new DeleteIFINodeCmd());
            Commands.Add(CMD_IDS.OpenInWebBrowser, new OpenInWebBrowserCmd());
            Commands.Add(CMD_IDS.EditFusionNode, new EditFusionNodeCmd());
            Commands.Add(CMD_IDS.HowTo, new HowToCmd());
            Commands.Add(CMD_IDS.UpdateOpenInFusion, new UpdateOpenInFusionCmd());
            Commands.Add(CMD_IDS.FDXImport, new FDX.BaseImportCmd());

            // The event source objects are kept in fields so that Deactivate detaches from the
            // same objects it subscribed to.
            _userInterfaceEvents = InventorApplication.UserInterfaceManager.UserInterfaceEvents;
            _userInterfaceEvents.OnEnvironmentChange += UserInterfaceEvents_OnEnvironmentChange;
            _userInterfaceEvents.OnResetRibbonInterface += UserInterfaceEventsSink_OnResetRibbonInterface;
            _applicationEvents = InventorApplication.ApplicationEvents;
            _applicationEvents.OnActivateDocument += ApplicationEventsSink_OnActivateDocument;
            _userInputEvents = InventorApplication.CommandManager.UserInputEvents;
            _userInputEvents.OnActivateCommand += UserInputEventsSink_OnActivateCommand;
            _userInputEventHandler = new UserInputEventHandler();
            _inventorEventHandler = new InventorEventHandler(InventorApplication);
            // Creates the dockable window up front; ShowSidePanel would also create it on first
            // use.
            SidePanel.Instance.CreateSidePanel();

            // Requests and the ribbon come last, after all the commands exist.
            OnRegisterClientRequests();
            AddToRibbonBar();
        }

        /// <summary>
        /// Called by the host when it unloads the add-in: undoes what Activate did.
        /// </summary>
        public void Deactivate()
        {
            // A running command is stopped first, while the ribbon, panel and handlers are still
            // in place.
            ActiveCommand?.StopCommand();
            RemoveFromRibbonBar();
            OnUnRegisterClientRequests();
            SidePanel.Instance.DeleteSidePanel();

            // The event handler shuts down its own subscriptions before it is dropped.
            _inventorEventHandler.ShutdownEvents();
            _inventorEventHandler = null;
            _userInputEventHandler = null;
            _userInputEvents.OnActivateCommand -= UserInputEventsSink_OnActivateCommand;
            _applicationEvents.OnActivateDocument -= ApplicationEventsSink_OnActivateDocument;
            _userInterfaceEvents.OnEnvironmentChange -= UserInterfaceEvents_OnEnvironmentChange;
            _userInterfaceEvents.OnResetRibbonInterface -= UserInterfaceEventsSink_OnResetRibbonInterface;
            _userInputEvents = null;
            _applicationEvents = null;
            _userInterfaceEvents = null;

            // The command table, log file, application and Instance are cleared only after every
            // subscription is gone.
            Commands.Clear();
            LogFile.Instance = null;
            InventorApplication = null;
            Instance = null;
        }
    }
}
