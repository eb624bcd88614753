using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.Versioning;
using Inventor;
using Application = Inventor.Application;

namespace RalleVan;

/// <summary>
/// The "Export 3D PDF" button: registers its button definition with the host's command manager
/// when constructed, and builds the lists that the export dialog and the automation interface show.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class InventorMenuPublishButton
{
    private readonly Application inventorApplication;
    private readonly AutomationInterface automationInterface;

    public InventorMenuPublishButton(Application inventorApplication, string clientId, string internalName,
        string displayName, string description, string tooltip, Icon standardIcon, Icon largeIcon,
        AutomationInterface automationInterface)
    {
        this.inventorApplication = inventorApplication;
        this.automationInterface = automationInterface;
        ButtonDefinition = inventorApplication.CommandManager.ControlDefinitions.AddButtonDefinition(displayName,
            internalName, CommandTypesEnum.kNonShapeEditCmdType, clientId, description, tooltip, standardIcon, largeIcon);
    }

    public ButtonDefinition ButtonDefinition { get; }

    /// <summary>
    /// Runs parentOperation on each parent of the tree and childOperation on each of its children.
    /// </summary>
    public static void DoAttributeTreeOperation(ObservableCollection<AttributeTreeItem> attributeTree,
        Action<AttributeTreeItem> parentOperation, Action<AttributeTreeItem> childOperation)
    {
        foreach (var parent in attributeTree)
        {
            parentOperation(parent);
            foreach (var child in parent.Children)
                childOperation(child);
        }
    }

    // Phase 2 of issue 3: the tree from the active document's properties.
    public static ObservableCollection<AttributeTreeItem> BuildAttributeTree(Application inventorApplication) =>
        throw new NotImplementedException();

    // Phase 2 of issue 3: the active document's design view representations.
    public static ObservableCollection<ViewItem> BuildViewsList(Application inventorApplication) =>
        throw new NotImplementedException();
}
