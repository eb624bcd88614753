using Inventor;

namespace MFGInterop;

/// <summary>
/// Wraps the interaction and selection events of a CreateEditNodeCmd and forwards their callbacks
/// to it.
/// </summary>
public sealed class Interaction
{
    private InteractionEvents _interactionEvents;
    private SelectEvents _selectEvents;
    private readonly CreateEditNodeCmd _parentCmd;

    public Interaction(CreateEditNodeCmd parentCmd)
    {
        _interactionEvents = null;
        _selectEvents = null;
        _parentCmd = parentCmd;
    }

    /// <summary>
    /// Makes the host's interaction events for the command of the given internal name and routes
    /// their selection, termination and help to the command.
    /// </summary>
    public void Setup(Application application, string commandInternalName)
    {
        _interactionEvents = application.CommandManager.CreateInteractionEvents();
        _interactionEvents.Name = commandInternalName;
        _interactionEvents.OnTerminate += InteractionEvents_OnTerminate;
        _interactionEvents.OnHelp += InteractionEvents_OnHelp;
        _selectEvents = _interactionEvents.SelectEvents;
        _selectEvents.OnPreSelect += SelectEvents_OnPreSelect;
        _selectEvents.OnSelect += SelectEvents_OnSelect;
        _selectEvents.OnUnSelect += SelectEvents_OnUnSelect;
    }

    /// <summary>
    /// Unhooks the events and stops the interaction.
    /// </summary>
    public void StopInteraction()
    {
        if (_selectEvents != null)
        {
            _selectEvents.OnPreSelect -= SelectEvents_OnPreSelect;
            _selectEvents.OnSelect -= SelectEvents_OnSelect;
            _selectEvents.OnUnSelect -= SelectEvents_OnUnSelect;
            _selectEvents = null;
        }

        if (_interactionEvents != null)
        {
            _interactionEvents.OnTerminate -= InteractionEvents_OnTerminate;
            _interactionEvents.OnHelp -= InteractionEvents_OnHelp;
            _interactionEvents.Stop();
            _interactionEvents = null;
        }

        IsActive = false;
    }

    /// <summary>
    /// Filters apply to both click and window selection; without the window filters a drag-box
    /// would pick other entity types.
    /// </summary>
    public void SetFilter()
    {
        if (_selectEvents != null)
        {
            _selectEvents.AddSelectionFilter(SelectionFilterEnum.kAssemblyOccurrenceFilter);
            _selectEvents.AddSelectionFilter(SelectionFilterEnum.kAssemblyLeafOccurrenceFilter);
            _selectEvents.AddSelectionFilter(SelectionFilterEnum.kPartBodyFilter);
            _selectEvents.WindowSelectEnabled = true; // since so many child comps to select, to speed it up
            _selectEvents.AddWindowSelectionFilter(SelectionFilterEnum.kAssemblyOccurrenceFilter);
            _selectEvents.AddWindowSelectionFilter(SelectionFilterEnum.kAssemblyLeafOccurrenceFilter);
            _selectEvents.AddWindowSelectionFilter(SelectionFilterEnum.kPartBodyFilter);
        }
    }

    public void ClearFilter()
    {
        _selectEvents?.ClearSelectionFilter();
    }

    public void ClearSelections()
    {
        _selectEvents?.ResetSelections();
    }

    public void AddSelection(object itemToAdd)
    {
        _selectEvents?.AddToSelectedEntities(itemToAdd);
    }

    public void RemoveFromSelection(object itemToRemove)
    {
        _selectEvents?.RemoveFromSelectedEntities(itemToRemove);
    }

    public int QuerySelections()
    {
        // Not selecting is treated as zero selections, not an error.
        if (!IsSelecting())
        {
            return 0;
        }

        return _selectEvents.SelectedEntities.Count;
    }

    public ObjectsEnumerator GetObjectsEnumerator()
    {
        if (!IsSelecting())
            return null;

        return _selectEvents.SelectedEntities;
    }

    // UI/DataModel will be updated by OnSelect() callback
    public void SetObjectsEnumerator(ObjectsEnumerator selectedOccs)
    {
        // A null list is ignored rather than clearing the selection.
        if (!IsSelecting() || selectedOccs == null)
            return;

        // DeSelect the "current" parts first to reset their positions (affects HoopsExport)
        ClearSelections();

        // Suppress the events when selecting and adding to the selection
        _selectEvents.Enabled = false;
        // Events are off while adding so OnSelect does not fire once per item; callers rely on a
        // later update instead.
        foreach (object o in selectedOccs)
        {
            _selectEvents.AddToSelectedEntities(o);
        }
        _selectEvents.Enabled = true;
    }

    public bool IsSelecting()
    {
        return _selectEvents != null;
    }

    private void InteractionEvents_OnHelp(EventTimingEnum beforeOrAfter, NameValueMap context,
        out HandlingCodeEnum handlingCode)
    {
        handlingCode = HandlingCodeEnum.kEventHandled;
        // The parent decides the final code; the value set above is overwritten.
        _parentCmd.ButtonDefinition_OnHelp(context, out handlingCode);
    }

    // listeners that are active
    // because no ui, so no enable button. need a way to prevent more than one command from being invoked
    public bool IsActive { get; private set; }

    public void StartInteraction()
    {
        _interactionEvents?.Start();
        // IsActive follows whether events exist, so Start on null leaves it false.
        IsActive = _interactionEvents != null;
    }

    public bool EnableSelection(bool bEnable)
    {
        // Returns the state before the change, so a caller can restore it later.
        var bRet = _selectEvents?.Enabled ?? false;

        // Turning selection on or off also restarts the interaction if it was terminated.
        if (!IsActive)
        {
            // started new event handler, or if terminated, this will restart
            StartInteraction();
        }

        if (_selectEvents != null) _selectEvents.Enabled = bEnable;

        return bRet;
    }

    public void InteractionEvents_OnTerminate()
    {
        // cleanup when get termination notification

        // command may not stop normally, eg, installation removal, etc.
        _parentCmd.StopCommand();

        // Cleared after StopCommand so the next EnableSelection restarts the interaction.
        IsActive = false;
        _parentCmd?.RefreshPartsCountUI();
    }

    public void SelectEvents_OnPreSelect(ref object preSelectEntity, out bool doHighlight,
        ref ObjectCollection morePreSelectEntities, SelectionDeviceEnum selectionDevice,
        Point modelPosition, Point2d viewPosition, View view)
    {
        _parentCmd.OnPreSelect(ref preSelectEntity, out doHighlight, ref morePreSelectEntities,
            selectionDevice, modelPosition, viewPosition, view);
    }

    public void SelectEvents_OnSelect(ObjectsEnumerator justSelectedEntities, SelectionDeviceEnum selectionDevice,
        Point modelPosition, Point2d viewPosition, View view)
    {
        _parentCmd.OnSelect(justSelectedEntities, selectionDevice, modelPosition, viewPosition, view);
    }

    public void SelectEvents_OnUnSelect(ObjectsEnumerator unSelectedEntities, SelectionDeviceEnum selectionDevice,
        Point modelPosition, Point2d viewPosition, View view)
    {
        _parentCmd.OnUnSelect(unSelectedEntities, selectionDevice, modelPosition, viewPosition, view);
    }
}
