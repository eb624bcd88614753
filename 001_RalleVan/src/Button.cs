/*
 * Base for toolbar buttons in Inventor. Its constructor registers a button definition with the
 * application's command manager. It then subscribes the abstract ButtonDefinition_OnExecute to
 * that definition's OnExecute event, so each subclass supplies only the click behaviour. The
 * definition is exposed through ButtonDefinition so callers can place it in the user interface.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace RalleVan;

[SupportedOSPlatform("windows")]
internal abstract class Button
{
    public Button(Guid addInClientId, string displayName, string internalName,
        Inventor.ButtonDisplayEnum toolTipButtonDisplay, string toolTip, string iconResource, string iconName,
        Inventor.Application inventorApplication,
        Inventor.CommandTypesEnum commandType = Inventor.CommandTypesEnum.kNonShapeEditCmdType)
    {
        InventorApplication = inventorApplication;
        buttonDefinition = inventorApplication.CommandManager.ControlDefinitions.AddButtonDefinition(
            displayName, internalName, commandType, addInClientId, iconName, toolTip, toolTipButtonDisplay,
            iconResource);
        // The handler is stored in a field before subscribing, so the exact delegate instance
        // attached to the event stays referenced for the life of the button.
        buttonDefinitionOnExecuteEventDelegate = ButtonDefinition_OnExecute;
        buttonDefinition.OnExecute += buttonDefinitionOnExecuteEventDelegate;
    }

    protected readonly Inventor.Application InventorApplication;
    private readonly Inventor.ButtonDefinition buttonDefinition;
    private readonly Inventor.ButtonDefinitionSink_OnExecuteEventHandler buttonDefinitionOnExecuteEventDelegate;
    protected abstract void ButtonDefinition_OnExecute(Inventor.NameValueMap context);

    public Inventor.ButtonDefinition ButtonDefinition { get { return buttonDefinition; } }
}
