/*
 * Sends usage waypoints named by enum members, each tagged with the state name SMFGInterop and an
 * optional dictionary of string attributes. The public methods differ only in which attribute they
 * attach, if any. All of them go through the private overload, which builds a CIPState and
 * CIPWaypoint and sends them through the add-in server's Inventor application. Enum member names
 * are sent as text through ToString, so renaming a member changes what is sent.
 */
using AddinNETFramework;
using System.Collections.Generic;

namespace MFGInterop
{
    public static class ADPUtil
    {
        private enum ADPStateName
        {
            SMFGInterop,
        }

        private enum ADPAttributeName
        {
            AMFGIUploadType,
            AMFGIWorkspace,
        }

        public enum ADPWaypointName
        {
            WMFGISendToFusionCmd,
            WMFGIOpenInFusionCmd,
            WMFGIEditCmd,
            WMFGIOpenInWebCmd,
            WMFGIUpdateIFINodeCmd,
            WMFGIDeleteIFINodeCmd,
            WMFGINewTeam,
            WMFGIUploadFinished,
            WMFGIFusionInstall,
            WMFGIFusionOpen,
            WMFGIWebOpen,
            WMFGIUpdateOpenInFusionCmd
        }

        public enum ADPUploadType
        {
            VNewFile,
            VNewVersion
        }

        public static void CreateCmdWaypoint(ADPWaypointName wpCmd, FusionWorkspace workspace)
        {
            // An undefined workspace sends no attributes at all, rather than an attribute whose
            // value is eUndefined.
            if (workspace == FusionWorkspace.eUndefined)
            {
                ADPUtil.CreateWaypoint(wpCmd, null);
            }
            else
            {
                Dictionary<string, string> dictionary = new()
                {
                    { ADPAttributeName.AMFGIWorkspace.ToString(), workspace.ToString() },
                };
                ADPUtil.CreateWaypoint(wpCmd, dictionary);
            }
        }

        public static void CreateUploadWaypoint(ADPUploadType type)
        {
            // Attaches the upload kind, e.g. AMFGIUploadType = VNewFile, always under the
            // WMFGIUploadFinished waypoint.
            Dictionary<string, string> dictionary = new()
            {
                { ADPAttributeName.AMFGIUploadType.ToString(), type.ToString() },
            };
            ADPUtil.CreateWaypoint(ADPWaypointName.WMFGIUploadFinished, dictionary);
        }

        public static void CreateWaypoint(ADPWaypointName name)
        {
            ADPUtil.CreateWaypoint(name, null);
        }

        private static void CreateWaypoint(ADPWaypointName waypointName, Dictionary<string, string> attributes)
        {
            CIPState cipstate = new(ADPStateName.SMFGInterop.ToString(), attributes);
            new CIPWaypoint(waypointName.ToString(), cipstate).SendCIP(MFGInteropAddInServer.Instance.InventorApplication);
        }
    }
}
