/*
 * Edits an existing Fusion export node in the browser. A click records the active edit document.
 * StartCommand then reads the data model stored for the first selected item, checks hub access and
 * that the model is current, and switches the assembly to the model state, design view and
 * positional representation recorded there before opening the side panel at the edit pane. The
 * names active before the switch are kept in inherited fields so RestoreMSDV can put them back.
 * StopCommand is accepted only while this is the registered active command; it hides the panel,
 * ends the interaction and then runs the base stop.
 */
using System;
using System.Linq;
using Inventor;
using MFGInterop.Properties;
using System.Windows;
using MFGInterop.Utilities;
using System.Windows.Forms;
using Autodesk.InventorAddins.Common;

namespace MFGInterop
{
    internal sealed class EditFusionNodeCmd : CreateEditNodeCmd
    {
        #region Constructors

        /// <summary>
        /// Registers the button under a fixed internal name as a non-shape-edit command, taking its
        /// label, title and description from resources.
        /// </summary>
        public EditFusionNodeCmd() : base()
        {
            // command definition
            CreateButton(Resources.EditIFINode, "Autodesk:MFGInterop:EditFusionBrowserNode", CommandTypesEnum.kNonShapeEditCmdType,
                                    Resources.EditIFINodeTitle, Resources.EditIFINodeDescription);
            ButtonDefinition.IntroducedInVersion = "2022";
            ButtonDefinition.Enabled = true;
        }
        #endregion Constructors

        #region Overriders

        protected override void ButtonDefinition_OnExecute(NameValueMap context)
        {
            // Kept so RestoreMSDV later works on the document the edit began in rather than
            // whatever document is active at that time.
            OriginalActiveDocument = Application.ActiveEditDocument;

            StartCommand();
        }

        public override void ButtonDefinition_OnHelp(NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            MFGInteropAddInServer.ShowHelpTopic("TOOLTIP_APPMFGINTEROPINFOCMD");
            // Help is shown, yet the event is still reported as not handled.
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public override void ExecuteCommand()
        {
            // Executing only ends the command; StopCommand ignores the call unless this is the
            // active command.
            StopCommand();
        }

        public override void StartCommand()
        {
            // Clears highlighting left from an earlier command before the new edit starts.
            HighlightSetIFI.Clean();

            Document doc = Application.ActiveEditDocument;
            SelectSet selectSet = doc?.SelectSet;

            // Nothing selected, nothing to edit
            if (selectSet == null || selectSet.Count <= 0) { return; }

            // Inventor select sets are 1-based, so index 1 is the first selected item; only that
            // item's data model is read.
            IFINodePersistData persistData = CommandUtil.ReadDataModel(doc, selectSet[1]);
            if (persistData == null) { return; }

            // Stops quietly when the hub or version recorded in the node cannot be reached.
            if (!FusionTeamCommand.CanAccessFTHub(persistData.HubId, persistData.VersionUrn)) { return; }

            // Check if data model was found and up to date
            if (!CommandUtil.CheckAndUpdateDataModel(doc, persistData))
            {
                return;
            }

            // Selected entire component.
            SelectAll = string.IsNullOrEmpty(persistData.SelectedOccsKeys);

            // The base start runs only after every check has passed, so a rejected selection never
            // reaches it.
            base.StartCommand();

            // Switch to the representations stored in the data model
            SwitchMSDVForEdit(persistData);

            // collect steps
            ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGIEditCmd, (FusionWorkspace)persistData.TargetWorkspace);

            // hack(we avoid an exception later) 
            if (!Enum.IsDefined(typeof(FusionWorkspace), persistData.TargetWorkspace))
            {
                // Returns before the side panel opens when the stored workspace value is not a
                // defined FusionWorkspace member; the waypoint above has already been recorded by
                // then.
                return;
            }

            // turn on side panel
            MFGInteropAddInServer.Instance.ActiveCommand = this;
            // Registering this as the active command first is what lets StopCommand accept the
            // later stop; the first pane shown depends on the stored data.
            SidePanel.Instance.ShowSidePanel(WorkflowState.GetFirstPaneForEdit(persistData));
        }

        // switch to active representations stored in data model
        private void SwitchMSDVForEdit(IFINodePersistData data)
        {
            Document doc = Application.ActiveEditDocument;

            bool oldSilentOperation = Application.SilentOperation;
            // Silent operation stays on for every switch below and is put back in the finally
            // block, including on the early return or an exception.
            Application.SilentOperation = true;
            try
            {
                AssemblyDocument asmDoc = doc as AssemblyDocument;
                // For a non-assembly document nothing is switched and PersistData is not set here.
                if (asmDoc != null)
                {
                    PersistData = data;
                    // Passed to the DocumentUtils lookups below, which resolve the keys stored in
                    // the data model within this document.
                    RefKeyMgr keyMgr = new RefKeyMgr(doc);

                    AssemblyComponentDefinition asmCompDef = asmDoc.ComponentDefinition;
                    ModelStates msMgr = asmCompDef.ModelStates;

                    // Save and set active model states
                    // Missing model state is not an error when in the middle of generate
                    if (DocumentUtils.IsModelStateDocument(doc))
                    {
                        // The active name is recorded even when no switch follows, so RestoreMSDV
                        // always has a name to compare against.
                        string msOriginal = msMgr.ActiveModelState.Name;
                        OriginalModelStateName = msOriginal;
                        ModelState msExpected = DocumentUtils.GetModelState(data.ModelStateKey, keyMgr);
                        // A model state key that no longer resolves is skipped rather than treated
                        // as an error, and activation is skipped when the expected state is
                        // already active.
                        if (msExpected != null && !msExpected.Name.Equals(msOriginal))
                            msExpected.Activate();
                    }

                    // Save and set active dv
                    string dvOriginal = asmCompDef.RepresentationsManager.ActiveDesignViewRepresentation.Name;
                    OriginalDesignViewName = dvOriginal;

                    DesignViewRepresentation dvToActivate = DocumentUtils.GetDesignView(data.DesignViewKey, data.DesignViewName, doc, keyMgr);
                    // The stored design view is activated only when it resolves and its name
                    // differs from the active one.
                    if (dvToActivate != null && !dvToActivate.Name.Equals(dvOriginal))
                        dvToActivate.Activate();

                    // Save and set active rep
                    string prepOriginal = asmCompDef.RepresentationsManager.ActivePositionalRepresentation.Name;
                    OriginalPosRepName = prepOriginal;

                    PositionalRepresentation prepToActivate = DocumentUtils.GetPositionalRepresentation(data.PositionalRepKey, keyMgr);
                    // Ordinal comparison treats a null lookup as different from any name. For
                    // example, with "Master" active and no representation found,
                    // string.Equals(null, "Master") is false, the inner null check returns, and
                    // "Master" stays active.
                    if (!string.Equals(prepToActivate?.Name, prepOriginal, StringComparison.Ordinal))
                    {
                        if (prepToActivate == null)
                            return;
                        prepToActivate.Activate();
                    }

                }
            }
            finally
            {
                // Puts back whatever silent setting was in place before the switch.
                Application.SilentOperation = oldSilentOperation;
            }
        }

        /// <summary>
        /// Puts back the model state, design view and positional representation recorded by
        /// SwitchMSDVForEdit; it does nothing if no data model was stored or the edited document is
        /// not an assembly.
        /// </summary>
        public override void RestoreMSDV()
        {
            if (PersistData == null)
            {
                return;
            }

            Document doc = OriginalActiveDocument;
            AssemblyDocument asmDoc = doc as AssemblyDocument;

            if (asmDoc == null)
            {
                return;
            }

            RefKeyMgr keyMgr = new RefKeyMgr(doc);
            AssemblyComponentDefinition compDef = asmDoc.ComponentDefinition;

            // Read before the model state is restored, so the design view comparison below uses
            // the view that was active before that step.
            string currentdvName = compDef.RepresentationsManager.ActiveDesignViewRepresentation.Name;

            // Restore model state
            if (DocumentUtils.IsModelStateDocument(doc))
            {
                // The stored key only decides whether this step runs; the state actually activated
                // is looked up by the recorded original name.
                ModelState originalMs = DocumentUtils.GetModelState(PersistData.ModelStateKey, keyMgr);
                string currentMsName = compDef.ModelStates.ActiveModelState.Name;
                if (originalMs != null)
                {
                    // With a null recorded name the ?. expression yields null, not false, so
                    // activation is skipped; a name equal to the current one also skips it.
                    if (OriginalModelStateName?.Equals(currentMsName) == false)
                        compDef.ModelStates[OriginalModelStateName].Activate();
                }
            }

            //Set back display view
            DesignViewRepresentation originalDv = DocumentUtils.GetDesignView(null, OriginalDesignViewName, doc, keyMgr);
            // The design view is looked up by the recorded original name alone, with no key.
            if (originalDv != null)
            {
                if (OriginalDesignViewName?.Equals(currentdvName) == false)
                    originalDv.Activate();
            }

            // Restore positional rep
            string currentPosRepName = compDef.RepresentationsManager.ActivePositionalRepresentation.Name;
            // As with model states, the stored key only decides whether the step runs, and the
            // representation activated is found by OriginalPosRepName.
            PositionalRepresentation originalPosRep = DocumentUtils.GetPositionalRepresentation(PersistData.PositionalRepKey, keyMgr);
            if (originalPosRep != null)
            {
                if (OriginalPosRepName?.Equals(currentPosRepName) == false)
                    compDef.RepresentationsManager.PositionalRepresentations[OriginalPosRepName].Activate();
            }
        }

        public override void StopCommand()
        {
            // only allow the command in progress to send stop    
            if (MFGInteropAddInServer.Instance.ActiveCommand != this)
            {
                return;
            }

            // Remembered as the last active command before the active slot is cleared.
            MFGInteropAddInServer.Instance.LastActiveCommand = MFGInteropAddInServer.Instance.ActiveCommand;
            MFGInteropAddInServer.Instance.ActiveCommand = null;

            SidePanel.Instance.HidePanel();

            // finish up
            StopInteraction();
            // The panel is hidden and the interaction stopped before the base stop runs.
            base.StopCommand();
        }

        protected override string GetInteractionInternalName()
        {
            // A fixed interaction name for this command, separate from the button's internal name.
            return "Autodesk:MFGInterop:EditCmdInteraction";
        }
        #endregion Overriders
    }
}
