using System;
using System.Collections;
using System.Collections.Generic;
using Inventor;
using MFGInterop.Extensions;
using MFGInterop.Properties;

namespace MFGInterop
{
    /// <summary>
    /// Base for commands that let the user pick part occurrences in the active assembly; only part
    /// occurrences are ever counted or kept selected.
    /// </summary>
    public abstract class CreateEditNodeCmd : FusionTeamCommand
    {
        /// <summary>
        /// Are we selecting all occurrences or has the user made a selection.
        /// Default to true ( select all ) and set it to false if we find specific
        /// occurrences selected when we start the interaction.
        /// </summary>
        public bool SelectAll { get; set; }

        public Interaction Interaction { get; private set; }

        /// <summary>
        /// Names of the model state, design view and positional representation active when this command was started.
        /// </summary>
        protected string OriginalModelStateName, OriginalDesignViewName, OriginalPosRepName;

        /// <summary>
        /// Most part occurrences an assembly may hold to be sent or updated.
        /// </summary>
        public const int AssemblySizeMax = Constants.MAX_COMPONENTS;

        protected CreateEditNodeCmd()
        {
            Interaction = null;
            SelectAll = true;
        }

        public virtual void RestoreMSDV()
        {
        }

        /// <summary>
        /// Get the count of components in an assembly or objects enumerator
        /// </summary>
        public static int ComponentCount(object obj, bool bCountAll = true)
        {
            // Documents other than assemblies, and unknown objects, count as zero.
            return obj switch
            {
                AssemblyDocument doc => ComponentCount(doc.ComponentDefinition.Occurrences, bCountAll),
                ObjectsEnumerator enumerator => ComponentCount(enumerator, bCountAll),
                _ => 0
            };
        }


        /// <summary>
        /// Get the count of components in an occurrences collection
        /// </summary>
        private static int ComponentCount(ComponentOccurrences occurrences, bool bCountAll = true)
        {
            return ComponentCount(occurrences?.AllLeafOccurrences, bCountAll);
        }


        /// <summary>
        /// Gets the count of components in a collection of occurrences in which case, no subassemblies will be leaf, 
        /// or ObjectsEnumerator objects
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="bCountAll">If true, it counts all component occurrences.
        /// If false, the counting stops after 500 occurrences.</param>
        /// <returns></returns>
        private static int ComponentCount(IEnumerable collection, bool bCountAll = true)
        {
            var count = 0;
            if (collection == null) return count;

            foreach (var entity in collection)
            {
                if (entity is ComponentOccurrence entityOcc && entityOcc.IsPartOccurrence())
                    count++;
                // With bCountAll false, counting stops once it passes 500, so the result can be
                // 501 at most in that mode.
                if (!bCountAll && count > AssemblySizeMax)
                    break;
            }

            return count;
        }

        public virtual void SetupInteraction()
        {
            try
            {
                Interaction = new Interaction(this);

                // Update the filter.
                string cmdInternalName = GetInteractionInternalName();
                Interaction.Setup(Application, cmdInternalName);
            }
            catch (Exception e)
            {
                CommandUtil.ShowIFIErrorMessageBox(e.ToString());
            }
        }

        /// <summary>
        /// Sets up the interacation for using the active document.
        /// If the active document is a part (or anything not an assembly) then leave
        /// the interaction null.
        /// </summary>
        public void StartSelection(bool bSelectAll)
        {
            // Events for a command that is no longer active are ignored.
            if (MFGInteropAddInServer.Instance.ActiveCommand != this)
                return;

            _Document activeDoc = Application.ActiveDocument;

            if (activeDoc == null) return;
            // Only assembly documents will work.
            if (activeDoc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                return;


            // Setups the selection filter and the interaction object.
            SetupInteraction();

            // Setup up highlight overrides
            HighlightSetIFI.Allow = false;

            // Make or modify selection filters and start the interaction
            Interaction.SetFilter();
            // The interaction must be running before Select so that it can add to its own
            // selection set.
            Interaction.StartInteraction();

            Select(bSelectAll);
        }

        /// <summary>
        /// Closes down the interaction object, if one existed.
        /// </summary>
        public void StopInteraction()
        {
            if (Interaction != null)
            {
                Interaction.StopInteraction();
                Interaction = null;

                // Restore highlight overrides
                HighlightSetIFI.Allow = true;
            }

            RefreshPartsCountUI();
        }

        /// <summary>
        /// Enables or disables selection.  Toggles the hand cursor.
        /// Only works if the interaction object was set.
        /// </summary>
        public void EnableSelection(bool bEnable)
        {
            _Document activeDoc = Application.ActiveDocument;

            if (activeDoc == null ||
                activeDoc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                return;

            // When the user has switched documents, only the count display is refreshed and
            // selection is not started.
            if (MFGInteropAddInServer.Instance.ActiveCommand?.OriginalActiveDocument != activeDoc)
            {
                RefreshPartsCountUI();
                return;
            }

            // Needed to begin the process of selecting occurrences.  
            if (Interaction == null)
                StartSelection(false);

            Interaction?.EnableSelection(bEnable);
        }

        /// <summary>
        /// Gets the count of parts in the assembly document
        /// </summary>
        public int TotalComponentCount => ComponentCount(MFGInteropAddInServer.Instance.ActiveCommand?
            .OriginalActiveDocument, false);

        /// <summary>
        /// Throws when there is no active command or original document, because the null result is
        /// cast to int.
        /// </summary>
        public int SelectedComponentCount => (int)MFGInteropAddInServer.Instance.ActiveCommand?.OriginalActiveDocument?
            .SelectedOccurrenceCount();

        /// <summary>
        /// end users of this command can receive selection events via SelectionChanged
        /// </summary>
        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public sealed class SelectionChangeEventArgs : EventArgs
        {
            public int SelectionCount { get; }
            public string StatusString { get; }

            public SelectionChangeEventArgs(int selectionCount, string status)
            {
                SelectionCount = selectionCount;
                StatusString = status;
            }
        }

        /// <summary>
        /// Get the name used to configure the behavior of
        /// the interaction object.  This determines whether 
        /// assemblies or part occurrences can be selected
        /// or excluded.
        /// </summary>
        /// <returns></returns>
        protected abstract string GetInteractionInternalName();

        /// <summary>
        /// Only highlight ComponentOccurrences.
        /// </summary>
        /// <param name="preSelectEntity"></param>
        /// <param name="doHighlight"></param>
        /// <param name="morePreSelectEntities"></param>
        /// <param name="selectionDevice"></param>
        /// <param name="modelPosition"></param>
        /// <param name="viewPosition"></param>
        /// <param name="view"></param>
        public virtual void OnPreSelect(ref object preSelectEntity, out bool doHighlight,
            ref ObjectCollection morePreSelectEntities, SelectionDeviceEnum selectionDevice, Point modelPosition,
            Point2d viewPosition, View view)
        {
            // Only component occurrences are highlighted on hover; other entities are shown
            // without highlight.
            doHighlight = preSelectEntity is ComponentOccurrence;
        }

        public virtual void OnSelect(ObjectsEnumerator justSelectedEntities, SelectionDeviceEnum selectionDevice,
            Point modelPosition,
            Point2d viewPosition, View view)
        {
            // If the Interaction object is null, these events are not meant for this command.
            // Just ignore these events.
            if (Interaction == null)
                return;

            // Prevent recursion when we programmatically put the occurrences back into the selection set.
            if (_addingSelections)
                return;

            // This select event should have no effect if the doc is not active (e.g. when inserting a component)
            if (MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument != Application.ActiveEditDocument)
                return;

            // Only picks in the graphics window are expanded into part occurrences; browser picks
            // pass through unchanged.
            if (selectionDevice == SelectionDeviceEnum.kGraphicsWindowSelection)
            {
                // Stop Notifications, so the re-selection doesn't trigger another OnSelect() event.
                var hadSelections = Interaction.EnableSelection(false);

                // Assemblies, patterns and pattern elements are replaced by the part occurrences
                // they contain, so the set holds only parts.
                foreach (var selectedEntity in justSelectedEntities)
                {
                    // If the entity is not a part occurrence, we need to remove it and
                    // add the part occurrences it contains instead.
                    if (selectedEntity is not ComponentOccurrence occurrence ||
                        !occurrence.IsPartOccurrence())
                    {
                        // Remove the proxy or element/instance of an occurrence collection.
                        Interaction.RemoveFromSelection(selectedEntity);

                        // Finds the occurrences in a compound object whether it is a proxy object or an element.
                        foreach (var foundOccurrence in GetPartsFromCompoundObject(selectedEntity))
                            // Add the occurrence to the selection set.
                            Interaction.AddSelection(foundOccurrence);
                    }
                }

                // If it was enabled when we entered OnSelect, re-enable it before exit.
                if (hadSelections) Interaction.EnableSelection(true);
            }

            RefreshPartsCountUI();
        }

        public virtual void OnUnSelect(ObjectsEnumerator unSelectedEntities, SelectionDeviceEnum selectionDevice,
            Point modelPosition, Point2d viewPosition, View view)
        {
            // If the Interaction object is null, these events are not meant for this command.
            // Just ignore these events.
            if (Interaction == null)
                return;

            // This select event should have no effect if the doc is not active (e.g. when inserting a component)
            if (MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument != Application.ActiveEditDocument)
                return;

            // Unselecting a compound object removes all the parts it contains, mirroring the
            // expansion done in OnSelect.
            if (selectionDevice == SelectionDeviceEnum.kGraphicsWindowSelection)
            {
                // Temporarily stop notifications
                var hadSelections = Interaction.EnableSelection(false);

                foreach (var selectedEntity in unSelectedEntities)
                {
                    // If the entity is not a part occurrence, remove the part occurrences it contains from the set.
                    if (selectedEntity is not ComponentOccurrence occurrence ||
                        !occurrence.IsPartOccurrence())
                        // Finds the occurrences in a compound object whether it is a proxy object or an element.
                        foreach (var foundOccurrence in GetPartsFromCompoundObject(selectedEntity))
                            // Remove the occurrence from the selection set.
                            Interaction.RemoveFromSelection(foundOccurrence);
                }

                // If it was enabled when we entered here, re-enable it before we exit
                if (hadSelections) Interaction.EnableSelection(true);
            }

            RefreshPartsCountUI();
        }

        /// <summary>
        /// Clear selections made with this command.
        /// Only works if the interaction object was set.
        /// </summary>
        public virtual void ClearSelections()
        {
            if (Interaction == null)
                return;
            Interaction.ClearSelections();
            RefreshPartsCountUI();
        }

        private bool _addingSelections; // Prevent recursion when we programmatically put the occurrences back into the selection set.

        public void Select(bool bSelectAll = false)
        {
            if (Interaction == null) return;

            // This must be done in all cases to disable any default selection.
            if (!Interaction.IsActive || !Interaction.IsSelecting()) Interaction.EnableSelection(true);

            // have to check this after Interaction.EnableSelection
            if (MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument != Application.ActiveDocument)
                // now that we've toggled selection on/off, the command can't continue anyway, so stop here
                return;

            var ad = Application.ActiveDocument as AssemblyDocument;
            if (ad == null) return;

            SelectAll = bSelectAll;

            // While this flag is set, OnSelect returns early, so adding occurrences here does not
            // trigger the expansion logic again.
            _addingSelections = true;

            if (bSelectAll)
            {
                var occsAll = ad.ComponentDefinition.Occurrences.AllLeafOccurrences;
                // Notifications are turned off before adding every leaf part; they are not turned
                // back on in this method.
                Interaction.EnableSelection(false);
                foreach (ComponentOccurrence oc in occsAll)
                    if (oc.IsPartOccurrence())
                        Interaction.AddSelection(oc);
            }
            else
            {
                // add individual or assemblies
                foreach (var obj in ad.SelectSet)
                {
                    if (obj is ComponentOccurrence occ && occ.IsPartOccurrence())
                        Interaction.AddSelection(occ);
                    else
                        // Compound objects are replaced by the part occurrences they contain.
                        foreach (var foundOccurrence in GetPartsFromCompoundObject(obj))
                            Interaction.AddSelection(foundOccurrence);
                }

                // The document's own selection is cleared once its items are moved into the
                // interaction.
                ad.SelectSet.Clear();
            }

            // The flag is not reset if AddSelection throws.
            _addingSelections = false;
            RefreshPartsCountUI();
        }

        public void SelectObjects(ObjectsEnumerator objects)
        {
            if (Interaction == null) return;
            if (!(Application.ActiveDocument is AssemblyDocument)) return;

            _addingSelections = true;

            foreach (var obj in objects)
            {
                if (obj is ComponentOccurrence occ && occ.IsPartOccurrence())
                    Interaction.AddSelection(occ);
            }

            _addingSelections = false;
            RefreshPartsCountUI();
        }

        /// <summary>
        /// Gets a list of the part occurrences within a compound structure such as 
        /// an occurrence, an occurrence pattern or a pattern element.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static IEnumerable<ComponentOccurrence> GetPartsFromCompoundObject(object obj)
        {
            List<ComponentOccurrence> occurrences = new();

            switch (obj)
            {
                case ComponentOccurrence occ:
                    // Gets the component occurrences within this occurrence, if there are any.
                    occ.GetPartOccurrences(occurrences);
                    break;
                case OccurrencePattern pattern:
                    // Gets the component occurrences within this occurrence pattern, if there are any.
                    pattern.GetPartOccurrences(occurrences);
                    break;
                case OccurrencePatternElement element:
                    element.GetPartOccurrences(occurrences);
                    break;
            }

            return occurrences;
        }


        /// <summary>
        /// Refreshes the UI for the just the parts count.  Doesn't require access to the 
        /// manager.
        /// </summary>
        public void RefreshPartsCountUI()
        {
            // In select-all mode the total is capped at 501 instead of walking the current
            // selection.
            SelectedPartsCount = SelectAll
                ? TotalComponentCount
                : ComponentCount(Interaction?.GetObjectsEnumerator());

            // safe to calculate the status string 
            var status = string.Format(Resources.SelectedComponentCount,
                Interaction?.IsSelecting() == true ? SelectedPartsCount : 0);

            // pass the event along to SelectionChanged
            var eveArgs = new SelectionChangeEventArgs(SelectedPartsCount, status);
            SelectionChanged?.Invoke(this, eveArgs);
        }

        public int SelectedPartsCount { get; private set; }
    }
}
