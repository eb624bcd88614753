/*
 * Connects the add-in to host application, dockable-window and user-input events and routes each
 * one to the add-in's own services. Selection and prehighlight events refresh the shared
 * HighlightSetIFI state for the active edit document. Close and undo-open events clean or park
 * that state so it does not keep references to a closing document. Opening a top-level assembly is
 * forwarded to FDX.Service, context menus are rewritten for the add-in's nodes, document
 * deactivation is cancelled during uploads, and hiding the side panel stops the active command.
 * Subscriptions are made in the constructor and released by ShutdownEvents, which the finalizer
 * also calls.
 */
using System;
using System.Collections.Generic;
using Inventor;
using File = System.IO.File;

namespace MFGInterop;

public sealed class InventorEventHandler
{
    /// <summary>
    /// Set outside this class and read only by DockableWindowEvents_OnHide, where the terminate
    /// state leaves the active command running.
    /// </summary>
    public static EnvironmentStateEnum EnvironmentState { get; set; }

    private readonly Application _inventorApp;
    private ApplicationEvents _applicationEvents;
    private DockableWindowsEvents _dockableWindowEvents;
    private UserInputEvents _userInputEvents;

    /// <summary>
    /// Every subscription added here must have a matching removal in ShutdownEvents.
    /// </summary>
    public InventorEventHandler(Application inventorApp)
    {
        _inventorApp = inventorApp;

        _applicationEvents = inventorApp.ApplicationEvents;
        _applicationEvents.OnApplicationOptionChange += ApplicationEvents_OnApplicationOptionChange;
        _applicationEvents.OnUndoOpenDocument += ApplicationEvents_OnUndoOpenDocument;
        _applicationEvents.OnDeactivateDocument += ApplicationEvents_OnDocumentDeactivated;
        _applicationEvents.OnOpenDocument += ApplicationEvents_OnOpenDocument;
        _applicationEvents.OnCloseDocument += ApplicationEvents_OnCloseDocument;
        _applicationEvents.OnCloseView += ApplicationEvents_OnCloseView;

        _dockableWindowEvents = inventorApp.UserInterfaceManager.DockableWindows.Events;
        _dockableWindowEvents.OnHelp += DockableWindowEvents_OnHelp;
        _dockableWindowEvents.OnHide += DockableWindowEvents_OnHide;

        _userInputEvents = inventorApp.CommandManager.UserInputEvents;
        _userInputEvents.OnStopPreSelect += UserInputEvents_OnStopPreSelect;
        _userInputEvents.OnPreSelect += UserInputEvents_OnPreSelect;
        _userInputEvents.OnUnSelect += UserInputEvents_OnUnSelect;
        _userInputEvents.OnSelect += UserInputEvents_OnSelect;
        _userInputEvents.OnContextMenu += UserInputEvents_OnContextMenuEventHandler;
    }

    /// <summary>
    /// Unsubscribes from every event; a second call does nothing.
    /// </summary>
    public void ShutdownEvents()
    {
        if (_applicationEvents != null)
        {
            _applicationEvents.OnApplicationOptionChange -= ApplicationEvents_OnApplicationOptionChange;
            _applicationEvents.OnUndoOpenDocument -= ApplicationEvents_OnUndoOpenDocument;
            _applicationEvents.OnDeactivateDocument -= ApplicationEvents_OnDocumentDeactivated;
            _applicationEvents.OnOpenDocument -= ApplicationEvents_OnOpenDocument;
            _applicationEvents.OnCloseDocument -= ApplicationEvents_OnCloseDocument;
            _applicationEvents.OnCloseView -= ApplicationEvents_OnCloseView;
            _applicationEvents = null;
        }

        if (_dockableWindowEvents != null)
        {
            _dockableWindowEvents.OnHelp -= DockableWindowEvents_OnHelp;
            _dockableWindowEvents.OnHide -= DockableWindowEvents_OnHide;
            _dockableWindowEvents = null;
        }

        if (_userInputEvents != null)
        {
            _userInputEvents.OnStopPreSelect -= UserInputEvents_OnStopPreSelect;
            _userInputEvents.OnPreSelect -= UserInputEvents_OnPreSelect;
            _userInputEvents.OnUnSelect -= UserInputEvents_OnUnSelect;
            _userInputEvents.OnSelect -= UserInputEvents_OnSelect;
            _userInputEvents.OnContextMenu -= UserInputEvents_OnContextMenuEventHandler;
            _userInputEvents = null;
        }
    }

    /// <summary>
    /// Releases the subscriptions if ShutdownEvents was never called explicitly.
    /// </summary>
    ~InventorEventHandler()
    {
        ShutdownEvents();
    }

    private void ApplicationEvents_OnApplicationOptionChange(EventTimingEnum beforeOrAfter, NameValueMap context,
        out HandlingCodeEnum handlingCode)
    {
        handlingCode = HandlingCodeEnum.kEventHandled;

        // Only the after-timing reads the color scheme, so the theme reflects option values that
        // have already been applied.
        if (beforeOrAfter == EventTimingEnum.kAfter)
            MFGInteropAddInServer.Instance.ActiveTheme = _inventorApp.ColorSchemes.ApplicationFrameColor;
    }

    // When opening a document undone or redone, its highlights can no longer reconnected
    private static void ApplicationEvents_OnUndoOpenDocument(_Document documentObject,
        EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
    {
        // Only the after-timing parks the highlight sets.
        if (EventTimingEnum.kAfter == beforeOrAfter)
        {
            // CleanForUndo acts only when this is HighlightSetIFI's current document. It moves the
            // live sets into the undo slots, and the next Update for the same document restores
            // them instead of creating new ones.
            HighlightSetIFI.CleanForUndo((Document)documentObject);
        }

        handlingCode = HandlingCodeEnum.kEventHandled;
    }

    private static void ApplicationEvents_OnDocumentDeactivated(_Document documentObject,
        EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
    {
        // Cancelling keeps the current document active until the upload flag clears.
        if (MFGInteropAddInServer.Instance.UploadInProgress)
        {
            // do NOT allow switching while upload is in progress
            handlingCode = HandlingCodeEnum.kEventCanceled;
            return;
        }

        handlingCode = HandlingCodeEnum.kEventHandled;
    }

    private static void ApplicationEvents_OnOpenDocument(_Document documentObject, string fullDocumentName,
        EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
    {
        handlingCode = HandlingCodeEnum.kEventHandled;

        // Have to filter not for parameters or for translated replacements, but for document
        if (beforeOrAfter == EventTimingEnum.kAfter && documentObject != null &&
            documentObject.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject &&
            !fullDocumentName.StartsWith("**", StringComparison.Ordinal))
        {
            bool isDocumentOpen;
            // An empty context is treated as a plain top-level open.
            if (context.Count == 0)
            {
                isDocumentOpen = true;
            }
            else
            {
                // Some documents, and possibly some doc conversions,
                // have two OnOpenDocument sequences for a single doc
                // Ignore the child when the root is not open
                string topLevelDoc = string.Empty;
                try
                {
                    // A missing key makes the indexer throw. The catch leaves topLevelDoc empty,
                    // so the comparison below fails and the event is ignored.
                    topLevelDoc = context["TopLevelFilename"]?.ToString();
                }
                catch
                {
                    // ignored
                }

                // The match is case-insensitive. For example, TopLevelFilename "Top.iam" with
                // fullDocumentName "top.iam" counts as the root. A child "Sub.iam" opened under
                // "Top.iam" does not match, and a null value never matches.
                isDocumentOpen = string.Compare(topLevelDoc, fullDocumentName, StringComparison.OrdinalIgnoreCase) == 0;
            }

            if (!isDocumentOpen)
            {
                return;
            }

            // Only after-timing, non-null assembly documents whose name doesn't start with "**"
            // and that are the top-level open reach this call.
            FDX.Service.OnAssemblyOpen(documentObject as _AssemblyDocument, fullDocumentName);
        }
    }

    private static void ApplicationEvents_OnCloseDocument(_Document documentObject, string fullDocumentName,
        EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
    {
        handlingCode = HandlingCodeEnum.kEventHandled;
        // The side panel is hidden on both timings and for every document type, not only when
        // HighlightSetIFI holds this document.
        SidePanel.Instance.HidePanel();

        if (beforeOrAfter == EventTimingEnum.kBefore)
        {
            // ensure highlight references to documentObject are removed before proceeding.
            HighlightSetIFI.Clean((Document)documentObject);
        }
    }

    private static void ApplicationEvents_OnCloseView(View viewObject, EventTimingEnum beforeOrAfter,
        NameValueMap context, out HandlingCodeEnum handlingCode)
    {
        handlingCode = HandlingCodeEnum.kEventHandled;

        // The check runs before the close, while the document's Views collection still counts the
        // closing view.
        if (beforeOrAfter == EventTimingEnum.kBefore && LastView(viewObject))
        {
            // On Closing all views ensure the derived part cache document is closed
            // This is not done as a command, because updates/commands cannot and should not be done during close view events
            MFGInteropAddInServer.Instance.DerivedPartCaches.CleanUpDerivedParts(viewObject.Document);
            // Unlike OnCloseDocument, this clears HighlightSetIFI unconditionally, not only for
            // viewObject's document.
            HighlightSetIFI.Clean();
        }
    }

    // the API for View.Close() after the event handler for CloseDocument() has seemingly removed the Views object causing a segment fault
    // when accessing this related View (false returned)
    private static bool LastView(View view)
    {
        Document doc = view?.Document;
        // A null view or null document yields null == 1, which is false. A count of exactly 1
        // means the view being closed is the document's last.
        return doc?.Views.Count == 1;
    }

    private void DockableWindowEvents_OnHelp(DockableWindow dockableWindow, NameValueMap context,
        out HandlingCodeEnum handlingCode)
    {
        handlingCode = HandlingCodeEnum.kEventHandled;

        try
        {
            // The internal name is compared case-insensitively. Any other window keeps
            // kEventHandled.
            if ((_inventorApp != null) &&
                (string.Compare(dockableWindow.InternalName, "MFGInteropSidePanel", StringComparison.OrdinalIgnoreCase) == 0))
            {
                MFGInteropAddInServer.ShowHelpTopic("REDIRECT_IDD_MFGI_WELCOMEPANE");
                handlingCode = HandlingCodeEnum.kEventNotHandled;
            }
        }
        catch (Exception e)
        {
            // Any exception is shown to the user with its full text instead of propagating into
            // the host.
            CommandUtil.ShowIFIErrorMessageBox(e.ToString());
        }
    }

    private static void UserInputEvents_OnStopPreSelect(Point modelPosition, Point2d viewPosition, View view)
    {
        // With nothing to highlight, Update clears the prehighlight set and rebuilds the select
        // set from the document's current selection.
        HighlightSetIFI.Update(MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument, null, null);
    }

    private static void UserInputEvents_OnPreSelect(ref object preSelectEntity, out bool doHighlight,
        ref ObjectCollection morePreSelectEntities, SelectionDeviceEnum selectionDevice, Point modelPosition,
        Point2d viewPosition, View view)
    {
        // doHighlight is always true, so the host's own prehighlight is never suppressed. The
        // checks below only decide whether the add-in's set is updated.
        doHighlight = true;
        if (!MFGInteropAddInServer.Instance.InventorApplication.GeneralOptions.EnablePrehighlight)
        {
            return;
        }

        if (selectionDevice != SelectionDeviceEnum.kGraphicsWindowSelection)
        {
            return;
        }

        // Only graphics-window prehighlights, with prehighlighting enabled in the general options,
        // reach Update.
        HighlightSetIFI.Update(MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument, preSelectEntity, null);
    }

    private static void UserInputEvents_OnUnSelect(ObjectsEnumerator unSelectedEntities,
        SelectionDeviceEnum selectionDevice, Point modelPosition, Point2d viewPosition, View view)
    {
        // The unselected entities are passed so that Update skips them when it rebuilds the select
        // set from the document's SelectSet.
        HighlightSetIFI.Update(MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument, null, unSelectedEntities);
    }

    private static void UserInputEvents_OnSelect(ObjectsEnumerator justSelectedEntities,
        ref ObjectCollection moreSelectedEntities, SelectionDeviceEnum selectionDevice, Point modelPosition,
        Point2d viewPosition, View view)
    {
        if (selectionDevice != SelectionDeviceEnum.kGraphicsWindowSelection)
        {
            return;
        }

        // Selections from other devices are ignored, as is a null active edit document.
        Document doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument;
        if (doc == null)
        {
            return;
        }

        HighlightSetIFI.Update(doc, null, null);
    }

    private static void UserInputEvents_OnContextMenuEventHandler(SelectionDeviceEnum selectionDevice,
        NameValueMap additionalInfo, CommandBar commandBar)
    {
        if (commandBar == null)
            return;

        // Right-clicking in graphics window brings up menu for other commands not invoked by this AddIn
        if (Command.ImportedDataExchangeCompFromCurSel() != null)
            return;

        // Reset context menu
        if (MFGInteropAddInServer.Instance.ActiveCommand != null)
        {
            // The controls are copied first so that deleting them doesn't alter the collection
            // being enumerated. While an add-in command runs, only the host's how-to entry is
            // kept.
            List<CommandBarControl> controls = new List<CommandBarControl>();
            foreach (CommandBarControl control in commandBar.Controls)
                controls.Add(control);
            foreach (CommandBarControl control in controls)
            {
                if (control.InternalName != "AppHowToCmd")
                    control.Delete();
            }
        }
        // Published nodes get their commands, in place of the host's delete and how-to; the root folder its how-to
        else if (DocumentUtils.AllowShowIFIMenu())
        {
            var app = MFGInteropAddInServer.Instance.InventorApplication;
            var commands = MFGInteropAddInServer.Instance.Commands;
            // The selection is copied into a transient collection once and reused by both checks
            // below.
            var selected = (ObjectsEnumerator)app.TransientObjects.CreateObjectCollection(app.ActiveDocument.SelectSet);
            if (DocModelBrowser.AllSelectedAreIFINodes(app.ActiveEditDocument, selected))
            {
                // Each of these buttons is inserted before the host's delete entry without
                // replacing it, so the five appear in array order ahead of it. The delete button
                // added next then replaces that entry.
                foreach (var id in new[] { CMD_IDS.EditFusionNode, CMD_IDS.UpdateFusionNode, CMD_IDS.UpdateOpenInFusion, CMD_IDS.OpenInFusion, CMD_IDS.OpenInWebBrowser })
                    AddButtonToMenu(commandBar, commands[id].ButtonDefinition, "AppDeleteCmd", true, false);
                AddButtonToMenu(commandBar, commands[CMD_IDS.DeleteFusionNode].ButtonDefinition, "AppDeleteCmd", true, true);
            }
            // The how-to button replaces the host's own how-to entry when every selected item is a
            // node or the root node is selected.
            if (DocModelBrowser.AllSelectedAreIFINodes(app.ActiveEditDocument, selected) || DocModelBrowser.IsRootNodeSelected(selected))
                AddButtonToMenu(commandBar, commands[CMD_IDS.HowTo].ButtonDefinition, "AppHowToCmd", true, true);
        }
    }

    /// <summary>
    /// Positions are 1-based. The loop counts up to the first control whose internal name matches,
    /// so index is that control's position, or one past it when before is false. If no control
    /// matches, index ends at Count + 1, replaceControl stays null and nothing is deleted.
    /// </summary>
    private static CommandBarControl AddButtonToMenu(CommandBar bar, ButtonDefinition def, string placeBeforeInternalName,
        bool before, bool replace)
    {
        CommandBarControls barControls = bar.Controls;
        int index = 1;
        CommandBarControl replaceControl = null;

        foreach (CommandBarControl control in barControls)
        {
            if (control.InternalName == placeBeforeInternalName)
            {
                if (!before)
                {
                    index++;
                }

                replaceControl = control;
                break;
            }

            index++;
        }

        // Only an index below Count is used as an insert position; any other index appends the
        // button at the end. For example, with four controls and the match third, before=true
        // inserts at 3, ahead of the match.
        CommandBarControl newControl = (index < barControls.Count)
            ? barControls.AddButton(def, index)
            : barControls.AddButton(def);

        // The matched control is deleted only after the new button exists, and only when replace
        // was requested.
        if (replace && replaceControl != null)
        {
            replaceControl.Delete();
        }

        return newControl;
    }

    private static void DockableWindowEvents_OnHide(DockableWindow dockableWindow, EventTimingEnum beforeOrAfter,
        NameValueMap context, out HandlingCodeEnum handlingCode)
    {
        // Any window whose client id differs from this fixed id is left alone.
        if (dockableWindow.ClientId != "{1060954F-C50A-4CDD-8EDD-3D1C69915120}")
        {
            handlingCode = HandlingCodeEnum.kEventHandled;
            return;
        }

        // Some commands turn off windows in the ribbon while open, but leave panel open (ExportImportAssembly)
        if (EnvironmentState == EnvironmentStateEnum.kTerminateEnvironmentState)
        {
            // In the terminate environment state, the panel is hidden without stopping the active
            // command.
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            return;
        }

        // cancel the current command if there is one (such as Edit/Create)
        MFGInteropAddInServer.Instance.ActiveCommand?.StopCommand();
        // At any other time, hiding the panel stops the active command if one exists.
        handlingCode = HandlingCodeEnum.kEventNotHandled;
    }
}
