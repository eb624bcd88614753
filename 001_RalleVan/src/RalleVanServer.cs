using System;
using RalleVan.Properties;
using Inventor;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Forms;
using Application = Inventor.Application;

namespace RalleVan
{
    /// <summary>
    /// This is the primary AddIn Server class that implements the Inventor ApplicationAddInServer
    /// interface that all Inventor AddIns are required to implement. The communication between Inventor
    /// and the AddIn is via the methods on this interface.
    /// </summary>
    [Guid("3EE52B28-D6E0-4EA4-8AA6-C2A266DEBB88")]
    [SupportedOSPlatform("windows")]
    public sealed partial class RalleVanServer : ApplicationAddInServer
    {
        // Constants used to identify the command bar
        // and the PMxPartSketchEnvironment it is added to.
        private const string CommandBarInternalName = "RalleVan:Toolbar";

        // Keep a persistent reference to these instances to access the automation interface,
        // otherwise it may appear to be Nothing because it is not instantiated after the constructor.
        private readonly AutomationInterface automationInterface = new AutomationInterface();

        // Keep a reference to the instance of Inventor.
        private Application? inventorApplication;
        private readonly string clientId;
        private InventorMenuPublishButton? publishButton;
        private UserInterfaceEvents? userInterfaceEvents;
        private UserInterfaceEventsSink_OnResetCommandBarsEventHandler? userInterfaceEventsSinkOnResetCommandBarsEventDelegate;
        private UserInterfaceEventsSink_OnResetEnvironmentsEventHandler? userInterfaceEventsSinkOnResetEnvironmentsEventDelegate;

        // Constant the PMxPartSketchEnvironment, this is the original
        // name since the file was originally named PMxPartSketchAddIn
        private const string PartSketchEnvironmentInternalName = "PMxPartSketchEnvironment";

        // Button on the File>Export 3d PDF... panel
        private const string Pdf3DButtonName = "RalleVan:Export3dPdfBtn";

        public RalleVanServer()
        {
            // Get the CLSID from the class attributes
            var attributeClsid = (GuidAttribute)System.Attribute.GetCustomAttribute(typeof(RalleVanServer), typeof(GuidAttribute))!;
            // The CLSID is wrapped in braces, for example "{3EE52B28-...}", the form used as the
            // client id.
            clientId = $"{{{attributeClsid.Value}}}";
        }

        private void AddToExportMenu(string addInClsidString, System.Drawing.Icon? publishIconSmall, System.Drawing.Icon? publishIconBig)
        {
            var fileExportControl = inventorApplication!.UserInterfaceManager.FileBrowserControls["Export"];

            // Create an Inventor menu request button
            publishButton = new(inventorApplication!, addInClsidString, Pdf3DButtonName,
                Resources.Export_3D_PDF, Resources.Exports_to_3D_PDF, Resources.Export_to_3D_PDF,
                publishIconSmall, publishIconBig, automationInterface);

            // Add a request button to the toolbar after Drawing > Export PDF...
            fileExportControl.ChildControls.AddButton(publishButton.ButtonDefinition, false, true, "AppFileExportPDFCmd");
            // The lookup by Pdf3DButtonName requires the button to have been added just before, in
            // the same collection.
            fileExportControl.ChildControls[Pdf3DButtonName].KeyTip = "3";
        }

        private void RemoveFromExportMenu()
        {
            // Remove this menu if it is still present
            var controlDef = inventorApplication!.CommandManager.ControlDefinitions[Pdf3DButtonName];
            // Every control that references the definition is deleted, wherever it was placed.
            foreach (CommandControl control in inventorApplication.UserInterfaceManager.AllReferencedControls(controlDef))
            {
                control.Delete();
            }
        }

        public void Deactivate()
        {
            // Runs outside the try, so an exception here propagates and skips the event and COM
            // cleanup below.
            RemoveFromExportMenu();

            // Clean up the event handlers so the environments can unload.
            try
            {
                // ComAwareEventInfo removes the handlers through the COM connection point, using
                // the same delegate instances that were stored when the handlers were added.
                var userInterfaceEventsSinkOnResetCommandBarsEvent = new ComAwareEventInfo(typeof(UserInterfaceEventsSink_Event), "OnResetCommandBars");
                var userInterfaceEventsSinkOnResetEnvironmentsEvent = new ComAwareEventInfo(typeof(UserInterfaceEventsSink_Event), "OnResetEnvironments");
                userInterfaceEventsSinkOnResetCommandBarsEvent.RemoveEventHandler(userInterfaceEvents, userInterfaceEventsSinkOnResetCommandBarsEventDelegate);
                userInterfaceEventsSinkOnResetEnvironmentsEvent.RemoveEventHandler(userInterfaceEvents, userInterfaceEventsSinkOnResetEnvironmentsEventDelegate);
                userInterfaceEventsSinkOnResetCommandBarsEventDelegate = null;
                userInterfaceEventsSinkOnResetEnvironmentsEventDelegate = null;
                userInterfaceEvents = null;

                // Release inventorApplication COM object on removal.
                if (Marshal.IsComObject(inventorApplication)) Marshal.ReleaseComObject(inventorApplication);
                inventorApplication = null;

                // Lets pending finalizers run and then collects, so remaining COM wrappers are
                // freed while the add-in unloads.
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        public void ExecuteCommand(int commandId)
        {
        }

        public object Automation => automationInterface;

        private void UserInterfaceEvents_OnResetCommandBars(ObjectsEnumerator commandBars, NameValueMap context)
        {
            try
            {
                // Inventor collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int commandBarNum = 1; commandBarNum <= commandBars.Count; ++commandBarNum)
                {
                    var commandBar = (CommandBar)commandBars[commandBarNum];
                    if (commandBar.InternalName == CommandBarInternalName)
                    {
                        // Inserts the button at position 0 of this add-in's own bar, then stops
                        // after the first match.
                        commandBar.Controls.AddButton(publishButton!.ButtonDefinition, 0);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        private void UserInterfaceEvents_OnResetEnvironments(ObjectsEnumerator environments, NameValueMap context)
        {
            try
            {
                for (int environmentNum = 1; environmentNum <= environments.Count; ++environmentNum)
                {
                    var environment = (Inventor.Environment)environments[environmentNum];
                    if (environment.InternalName == PartSketchEnvironmentInternalName)
                    {
                        // Only the environment whose internal name matches gets the command bar,
                        // and the loop stops at the first match.
                        environment.PanelBar.CommandBarList.Add(inventorApplication!.UserInterfaceManager.CommandBars[CommandBarInternalName]);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
    }
}
