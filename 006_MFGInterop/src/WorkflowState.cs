/*
 * Picks the side panel pane for each step of sending a design to Fusion: welcome, sign-in,
 * location selection, install prompt and success. The static Properties object gathers destination
 * data (hub, lineage, Desktop Connector flag, display name, folder) that later panes and
 * OpenResult read; GetFirstPane clears it at the start of each flow. A document found in a Desktop
 * Connector location skips location selection: a progress dialog checks its content, fills
 * Properties and jumps straight to the success or install pane. Button callbacks continue the flow
 * by handing the next pane to SidePanel.Instance.ShowSidePanel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Inventor;
using MFGInterop.Properties;
using LocationTypeEnum = Inventor.LocationTypeEnum;
using MFGInterop.Utilities;
using Autodesk.Forge.Dm.Client.Entities.Generic;


#pragma warning disable CS8625
#pragma warning disable CS8603
#pragma warning disable IDE0051, IDE0060

namespace MFGInterop
{
    public class WorkflowState
    {
        internal static CloudItem SelectedItem { get; set; }
        internal static IPC.Properties Properties { get; } = new();
        /// <summary>
        /// Static state, so its contents outlive a single flow; GetFirstPane does not clear it.
        /// </summary>
        internal static Dictionary<string, ObservableCollection<CloudItem>> Hub2Projects { get; } = new();

        /// <summary>
        /// A null workspace is treated as eDesignModeling for the welcome check and selection pane,
        /// but the welcome pane itself is then built with eUndefined.
        /// </summary>
        public static EnhancedUserControl GetFirstPane(FusionWorkspace? fusionWorkspace)
        {
            // Clearing first stops a new flow from inheriting the previous destination.
            Properties.Clear();
            // Resource strings for the panes follow the current UI culture from here on.
            Resources.Culture = System.Globalization.CultureInfo.CurrentUICulture;
            if (MFGInteropAddInServer.Instance.IsWelcomePaneDisabled(fusionWorkspace ?? FusionWorkspace.eDesignModeling))
            {
                return MFGInteropAddInServer.Instance.LoginData.Login() ? GetSelectionPane(fusionWorkspace ?? FusionWorkspace.eDesignModeling) : GetAutodeskIDPanel();
            }

            return fusionWorkspace == null ? new WelcomePane() : new WelcomePane(fusionWorkspace.Value);
        }

        /// <summary>
        /// Editing skips the welcome pane; the target workspace comes from the persisted integer,
        /// defaulting to eDesignModeling when data or its TargetWorkspace is null, and data is
        /// passed on to the selection pane.
        /// </summary>
        public static EnhancedUserControl GetFirstPaneForEdit(IFINodePersistData data)
        {
            return MFGInteropAddInServer.Instance.LoginData.Login() ? GetSelectionPane((FusionWorkspace)(data?.TargetWorkspace ?? (int)FusionWorkspace.eDesignModeling), data) : GetAutodeskIDPanelForEdit(data);
        }

        /// <summary>
        /// Continue retries Login(); if it still fails nothing happens and this pane stays. On
        /// success the selection pane uses the currently active workspace.
        /// </summary>
        public static EnhancedUserControl GetAutodeskIDPanel() => new MessagePane(Resources.SendYourDesingTitle, Resources.NeedToSignIn, new MessagePane.ButtonDef(Resources.ContinueButton, ((MessagePane pane) =>
        {
            if (MFGInteropAddInServer.Instance.LoginData.Login())
            {
                SidePanel.Instance.ShowSidePanel(GetSelectionPane(MFGInteropAddInServer.Instance.ActiveFusionWorkspace));
            }
        })));

        /// <summary>
        /// Same as GetAutodeskIDPanel, but keeps the edit data and its stored workspace when moving
        /// on.
        /// </summary>
        public static EnhancedUserControl GetAutodeskIDPanelForEdit(IFINodePersistData data) => new MessagePane(Resources.SendYourDesingTitle,
            Resources.NeedToSignIn, new MessagePane.ButtonDef(Resources.ContinueButton, ((MessagePane pane) =>
        {
            if (MFGInteropAddInServer.Instance.LoginData.Login())
            {
                SidePanel.Instance.ShowSidePanel(GetSelectionPane((FusionWorkspace)(data?.TargetWorkspace ?? (int)FusionWorkspace.eDesignModeling), data));
            }
        })));

        private static EnhancedUserControl GetSuccessPane()
        {
            // Desktop Connector results get their own title and body text.
            var titleLine = Properties.isDesktopConnector ? Resources.DCTitle : Resources.UploadCompletedTitle;
            var bodyLine = Properties.isDesktopConnector ? Resources.DCSuccessLine : Resources.UploadCompletedMessage;
            // These side effects (recording the active workspace and stopping the active command)
            // happen when the pane is built, before any button is pressed.
            Properties.SetFusionWorkspace(MFGInteropAddInServer.Instance.ActiveFusionWorkspace);
            MFGInteropAddInServer.Instance.ActiveCommand?.StopCommand();
            // GetOpenFileWebLink may return null, in which case the pane is built without a
            // browser link.
            return new MessagePane(titleLine, bodyLine, Resources.UploadCompleteBlockText, GetOpenFileWebLink(), null,
                new MessagePane.ButtonDef(Resources.OpenInFusionButton, (pane) =>
                {
                    ADPUtil.CreateWaypoint(ADPUtil.ADPWaypointName.WMFGIFusionOpen);
                    // OpenResult reads the shared Properties as they are when the button is
                    // clicked.
                    OpenResult(Properties);
            
                    SidePanel.Instance.HidePanel();
                }));
        }

        internal static void OpenResult(IPC.Properties properties)
        {
            // If the derived part is missing, one regeneration is attempted from the node recorded
            // by the last upload, followed by a single re-query; any final status other than Ok or
            // F3dMissing shows an error. Example: DerivedPartMissing with no LastNodeKey becomes
            // Unspecified and ends in the error box.
            var destinationStatus = FusionTeam.DestinationStatus(properties.inventorLineage, properties.f3dguid, out var fileItem);
            if (destinationStatus == FusionTeam.Status.DerivedPartMissing)
            {
                // Reset so that if regeneration cannot run or fails, the switch falls through to
                // the error message.
                destinationStatus = FusionTeam.Status.Unspecified;
                if (!string.IsNullOrEmpty(UploadRequest.LastNodeKey))
                {
                    var document = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;
                    var node = DocModelBrowser.FindIFINode(document, UploadRequest.LastNodeKey);
                    var data = CommandUtil.ReadDataModel(document, node);
                    if (data != null && FusionTeam.DeriveAndUpload(document, data))
                        destinationStatus = FusionTeam.DestinationStatus(properties.inventorLineage, properties.f3dguid, out fileItem);
                }
            }
            switch (destinationStatus)
            {
                case FusionTeam.Status.Ok:
                    // Opens the file by the lineage URN of the returned item in the recorded hub.
                    IPC.Fusion.OpenFusion(fileItem.LineageUrn, properties.hub);
                    break;
                case FusionTeam.Status.F3dMissing:
                    // Without an f3d, the design is opened through the AnyCAD route using the
                    // collected properties.
                    IPC.Fusion.OpenAnyCad(properties);
                    break;
                default:
                    CommandUtil.ShowIFIErrorMessageBox(Resources.OpenInFusion_UnspecifiedError);
                    break;
            }
        }

        private static EnhancedUserControl GetInstallPane()
        {
            static void Link1Action(MessagePane linksPane)
            {
                // Cancel is disabled while the install window is created and shown; Ready is read
                // right after Show returns, and the waypoint is recorded only if it is true at
                // that moment.
                linksPane.cmdCancel.IsEnabled = false;
                var installWindow = new FusionInstallWindow();
                installWindow.Show();
                linksPane.cmdCancel.IsEnabled = true;
                if (installWindow.Ready)
                    ADPUtil.CreateWaypoint(ADPUtil.ADPWaypointName.WMFGIFusionInstall);
            }

            var link1 = new MessagePane.ButtonDef(Resources.InstallFusionTitle, Link1Action);
            var link2 = GetOpenFileWebLink();
            // A Desktop Connector upload reuses its success line here, since no Fusion upload
            // message applies.
            var bodyText = Properties.isDesktopConnector ? Resources.DCSuccessLine : Resources.InstallFusionLine;
            return new MessagePane(Resources.InstallFusionTitle, bodyText, Resources.InstallFusionBlock, link1, link2, null);
        }

        private static MessagePane.ButtonDef GetOpenFileWebLink()
        {
            // Returns null when no open link can be built from Properties, and callers pass that
            // null on to MessagePane.
            if (!IPC.Fusion.ConstructOpenLink(Properties, out var openAddress))
                return null;
            void LinkAction(MessagePane linksPane)
            {
                ADPUtil.CreateWaypoint(ADPUtil.ADPWaypointName.WMFGIWebOpen);
                IPC.Fusion.OpenBrowser(openAddress);
            };
            return new MessagePane.ButtonDef(Resources.InstallFusionViewInBrowser, LinkAction);
        }

        public static EnhancedUserControl GetTeamSetupPane()
        {
            static void LinkAction(MessagePane pane)
            {
                ADPUtil.CreateWaypoint(ADPUtil.ADPWaypointName.WMFGINewTeam);
                IPC.Fusion.OpenBrowser(IPC.Fusion.ConstructTeamHubSetupLink());
            }
            // The link opens team hub setup in the browser; Continue then goes to the selection
            // pane for the active workspace.
            return new MessagePane(Resources.SendYourDesingTitle, Resources.TeamSetupLine, "", new MessagePane.ButtonDef(Resources.TeamSetupLink1, LinkAction), null,
                new MessagePane.ButtonDef(Resources.ContinueButton, pane => SidePanel.Instance.ShowSidePanel(GetSelectionPane(MFGInteropAddInServer.Instance.ActiveFusionWorkspace))));
        }

        public static EnhancedUserControl GetSelectionPane(FusionWorkspace fusionWorkspace, IFINodePersistData editData=null)
        {
            // With no active document, or one not stored through Desktop Connector, the user picks
            // a location in SelectLocation, which receives any edit data.
            var doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;
            if (doc != null)
            {
                doc.GetLocationFoundIn(out _, out var locationType);
                if (locationType == LocationTypeEnum.kDesktopConnectorDocumentLocation)
                {
                    // Both objects are disposed when this block exits, after the dialog's result
                    // has been read.
                    using var processor = new CheckDesktopContentProcess();
                    using var progressForm = new ProgressForm(processor, Resources.FusionInterop);
                    processor.Doc = doc;
                    // ShowDialog blocks until the content check finishes or is cancelled, so
                    // Result is final when the switch reads it.
                    progressForm.ShowDialog(new ParentWindowWrapper());
                    switch (processor.Result.Status)
                    {
                        case CheckDesktopContentProcess.ResultStatus.eOk:
                            Properties.hub = processor.Result.HubName;
                            Properties.inventorLineage = processor.Result.LineageUrn;
                            Properties.isDesktopConnector = true;
                            Properties.f3ddisplayname = Path.GetFileNameWithoutExtension(doc.FullFileName);
                            // A Desktop Connector document has no Fusion folder, so the folder is
                            // cleared and the name comes from the local file.
                            Properties.f3dfolder = string.Empty;
                            return SuccessPanel();
                        case CheckDesktopContentProcess.ResultStatus.eCancelled:
                            return new MessagePane(Resources.DCTitle, Resources.ErrorDCCancelled, Resources.ErrorDCDataGeneral);
                        default:
                            return new MessagePane(Resources.DCTitle, Resources.ErrorDCDataLine1, Resources.ErrorDCDataGeneral);
                    }
                }
            }

            return new SelectLocation(fusionWorkspace, editData);
        }

        /// <summary>
        /// The success pane appears only when Fusion is detected locally; otherwise the install
        /// pane offers installation or a browser link.
        /// </summary>
        public static EnhancedUserControl SuccessPanel() => MFGInterop.Utilities.FusionInstallUtility.IsFusionInstalled() ? GetSuccessPane() : GetInstallPane();
    }
}

#pragma warning restore CS8625
#pragma warning restore CS8603
#pragma warning restore IDE0051, IDE0060
