using Inventor;
using RalleVan.Properties;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace RalleVan
{
    public sealed partial class RalleVanServer
    {
        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            inventorApplication = addInSiteObject.Application;
            automationInterface.InventorApplication = inventorApplication;

            // The icons are kept as .ico bytes.
            AddToExportMenu(clientId, new Icon(new MemoryStream(Resources.Export3dPdfSmall)), new Icon(new MemoryStream(Resources.Export3dPdfBig)));
            // The add-in's own command bar, created once: the reset handlers put the button on it
            // and it into the sketch environment.
            if (firstTime)
                inventorApplication.UserInterfaceManager.CommandBars.Add(Resources.Export_3D_PDF, CommandBarInternalName, CommandBarTypeEnum.kRegularCommandBar, clientId);

            // The delegates are kept in fields, so that Deactivate removes the same instances.
            userInterfaceEvents = inventorApplication.UserInterfaceManager.UserInterfaceEvents;
            userInterfaceEventsSinkOnResetCommandBarsEventDelegate = UserInterfaceEvents_OnResetCommandBars;
            userInterfaceEventsSinkOnResetEnvironmentsEventDelegate = UserInterfaceEvents_OnResetEnvironments;
            new ComAwareEventInfo(typeof(UserInterfaceEventsSink_Event), "OnResetCommandBars").AddEventHandler(userInterfaceEvents, userInterfaceEventsSinkOnResetCommandBarsEventDelegate);
            new ComAwareEventInfo(typeof(UserInterfaceEventsSink_Event), "OnResetEnvironments").AddEventHandler(userInterfaceEvents, userInterfaceEventsSinkOnResetEnvironmentsEventDelegate);
        }
    }
}
