/*
 * Sends the active document to a chosen Fusion workspace through one button per workspace, all
 * served by this single command. GetButtonOfWorkspace creates each button on first use and routes
 * its click, with the workspace name in the context, through ButtonDefinition_OnExecute. That
 * handler stores ActiveFusionWorkspace before the base handler runs. Starting presses that
 * workspace's button, records the context document, registers this as the active command and opens
 * the side panel at the workspace's first pane. Stopping undoes this for the workspace the add-in
 * server reports as active.
 */
using Inventor;
using MFGInterop.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.InventorAddins.Common;

namespace MFGInterop
{
    public sealed class SendToFusionWorkspaceCmd : CreateEditNodeCmd
    {
        #region Constructors
        //
        // Separate publish to fusion commands by MFG env appropriate for custom images on the ribbon
        //
        public SendToFusionWorkspaceCmd() : base()
        {
            // Empty until GetButtonOfWorkspace adds buttons; later lookups index it directly by
            // workspace.
            _buttonDefinitions = new Dictionary<FusionWorkspace, ButtonDefinition>();
        }

        #endregion Constructors

        #region Members
        private readonly Dictionary<FusionWorkspace, ButtonDefinition> _buttonDefinitions;
        #endregion Members

        #region Properties
        /// <summary>
        /// Static, so every instance shares it; it is set when the command starts and cleared when
        /// it stops, and UpdatePressedState compares it with the active edit document.
        /// </summary>
        public static Document ContextDocument
        {
            get;
            private set;
        }

        public FusionWorkspace ActiveFusionWorkspace
        {
            get;
            set;
        }

        #endregion Properties

        #region Overriders
        protected override void ButtonDefinition_OnExecute(NameValueMap context)
        {
            FusionWorkspace env = FusionWorkspace.eUndefined;
            if (context.Count > 0)
            {
                // Only the first entry's name is used, and Enum.Parse throws when it is not a
                // FusionWorkspace member name. Buttons made by GetButtonOfWorkspace always pass
                // the workspace's own name.
                env = (FusionWorkspace)Enum.Parse(typeof(FusionWorkspace), context.get_Name(1));
            }
            // An empty context leaves the workspace eUndefined, so StartCommand and
            // SetupInteraction do nothing.
            ActiveFusionWorkspace = env;
            base.ButtonDefinition_OnExecute(context);

        }

        public override void StartCommand()
        {
            if (ActiveFusionWorkspace != FusionWorkspace.eUndefined)
            {
                StartCommand(ActiveFusionWorkspace);
            }
        }

        public void StartCommand(FusionWorkspace env)
        {
            // The base start runs before the button is pressed and the panel is opened for this
            // workspace.
            base.StartCommand();

            // press the commmand button
            _buttonDefinitions[env].Pressed = true;

            // turn on side panel
            MFGInteropAddInServer.Instance.ActiveCommand = this;
            ContextDocument = Application.ActiveEditDocument;
            // collect steps
            ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGISendToFusionCmd, env);
            SidePanel.Instance.ShowSidePanel(WorkflowState.GetFirstPane(env));

        }

        public override void ExecuteCommand()
        {
            // check data document type and presence
            if (!CommandUtil.CheckDocumentType())
            {
                return;
            }
            // Starts only after the document type check passes; StartCommand still does nothing
            // while no workspace is chosen.
            StartCommand();
        }

        public override void StopCommand()
        {
            // only allow the command in progress to send stop
            if (MFGInteropAddInServer.Instance.ActiveCommand != this)
            {
                return;
            }

            // The workspace to stop comes from the add-in server, not from this command's
            // ActiveFusionWorkspace.
            StopCommand(MFGInteropAddInServer.Instance.ActiveFusionWorkspace);

            // other initialization
            MFGInteropAddInServer.Instance.ActiveCommand = null;

            SidePanel.Instance.HidePanel();
        }

        /// <summary>
        /// Update the pressed state of the button when the document window is activated.
        /// </summary>
        public void UpdatePressedState()
        {
            // For example, if the command started in document A, the button stays pressed while A
            // is the active edit document and shows unpressed once another document is activated.
            if (ContextDocument != null && MFGInteropAddInServer.Instance.ActiveFusionWorkspace != FusionWorkspace.eUndefined)
                _buttonDefinitions[MFGInteropAddInServer.Instance.ActiveFusionWorkspace].Pressed = (ContextDocument == Application.ActiveEditDocument);
        }


        public void StopCommand(FusionWorkspace env)
        {
            // do nothing if no env is active
            if (env == FusionWorkspace.eUndefined)
            {
                return;
            }

            try
            {
                // finish up
                StopInteraction();

                _buttonDefinitions[env].Pressed = false;

                ContextDocument = null;
                base.StopCommand();
            }
            catch (Exception ex)
            {
                // An error while stopping is shown in a message box instead of propagating to the
                // caller.
                CommandUtil.ShowIFIErrorMessageBox(ex.ToString());
            }

        }

        public override void ButtonDefinition_OnHelp(NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            MFGInteropAddInServer.ShowHelpTopic("TOOLTIP_APPMFGINTEROPINFOCMD");
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void EnableButtons(bool bEnable)
        {
            foreach (ButtonDefinition def in _buttonDefinitions.Values)
            {
                def.Enabled = bEnable;
            }

            // Overrides the loop's value for manual inspection: that button is enabled only when
            // bEnable is true and the active edit document is a part.
            _buttonDefinitions[FusionWorkspace.eManufactureManualInspection].Enabled = bEnable && Application.ActiveEditDocument?.isPartDocument() == true;
        }
        #endregion Overriders

        /// <summary>
        /// Update icon to current theme colors.
        /// </summary>
        /// <param name="theme"></param>
        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
            // Light or dark icons follow the add-in server's active theme.
            bool isLight = MFGInteropAddInServer.Instance.ActiveTheme ==
                ApplicationFrameColorTypeEnum.kApplicationFrameColorLightType;
            foreach (KeyValuePair<FusionWorkspace, ButtonDefinition> item in _buttonDefinitions)
            {
                var resources = new ResourceCoordinator(item.Key);
                var largeIcon = resources.ButtonIcon(isLight);
                // The small icon is derived from the large one at 16 by 16. When there is no large
                // icon, or the result is not exactly 16 by 16, the workspace's own small icon is
                // used instead.
                var smallIcon = largeIcon != null ? new System.Drawing.Icon(largeIcon, 16, 16) : null;
                if (smallIcon == null || smallIcon.Height != 16 || smallIcon.Width != 16)
                {
                    smallIcon = resources.ButtonSmallIcon(isLight);
                }
                stdole.IPictureDisp largeIconDisp = largeIcon != null ? PictureDispConverter.ToIPictureDisp(largeIcon) : null;
                stdole.IPictureDisp smallIconDisp = smallIcon != null ? PictureDispConverter.ToIPictureDisp(smallIcon) : null;

                // Either icon can end up null when the resources supply none.
                item.Value.StandardIcon = smallIconDisp;
                item.Value.LargeIcon = largeIconDisp;
            }
        }

        /// <summary>
        /// The button of a workspace, made on first use under the name
        /// "Autodesk:MFGInterop:SendToFusionWorkspaceCmd:" + workspace, with the texts and icons of
        /// the workspace. A click runs this command with the workspace name first in the context.
        /// </summary>
        public ButtonDefinition GetButtonOfWorkspace(FusionWorkspace workspace)
        {
            if (!_buttonDefinitions.TryGetValue(workspace, out var def))
            {
                var resources = new ResourceCoordinator(workspace);
                // The internal name is a constant prefix followed by the enum name, so each
                // workspace gets its own control definition.
                def = Application.CommandManager.ControlDefinitions.AddButtonDefinition(resources.ButtonDisplayName,
                    Constants.INTERNAL_SEND_TO_FUSION_WORKSPACE_COMMAND + workspace, CommandTypesEnum.kNonShapeEditCmdType,
                    MFGInteropAddInServer.ADD_IN_CLSID_STRING, resources.ButtonTooltipBody, resources.ButtonTooltipCaption);
                def.ProgressiveToolTip.Title = resources.ButtonTooltipCaption;
                def.ProgressiveToolTip.Description = resources.ButtonTooltipBody;
                def.ProgressiveToolTip.ExpandedDescription = resources.ButtonTooltipExtraBody;
                def.ProgressiveToolTip.Image = PictureDispConverter.ToIPictureDisp(resources.ButtonTooltipBitmap);
                // The click context is replaced by a new map holding only the workspace name,
                // which ButtonDefinition_OnExecute parses back into the enum.
                def.OnExecute += context =>
                {
                    var workspaceContext = Application.TransientObjects.CreateNameValueMap();
                    workspaceContext.Add(workspace.ToString(), workspace.ToString());
                    ButtonDefinition_OnExecute(workspaceContext);
                };
                def.OnHelp += ButtonDefinition_OnHelp;
                _buttonDefinitions.Add(workspace, def);
                // Refreshes the icons of every registered button, including the new one, under the
                // current theme.
                UpdateIcon(MFGInteropAddInServer.Instance.ActiveTheme);
            }
            return def;
        }

        public override void SetupInteraction()
        {
            // Without a chosen workspace no interaction is set up, since
            // GetInteractionInternalName needs that workspace's button.
            if (ActiveFusionWorkspace == FusionWorkspace.eUndefined)
            {
                return;
            }
            base.SetupInteraction();
        }

        protected override string GetInteractionInternalName()
        {
            // The interaction takes the internal name of the active workspace's button.
            return _buttonDefinitions[ActiveFusionWorkspace].InternalName;
        }
    }
}
