using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Inventor;
using RalleVan.Properties;
using Application = Inventor.Application;
using Icon = System.Drawing.Icon;

namespace RalleVan;

/// <summary>
/// The "Export 3D PDF" button: registers its button definition with the host's command manager
/// when constructed, shows the export dialog when clicked, and builds the lists that the export
/// dialog and the automation interface show.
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
        ButtonDefinition.OnExecute += ButtonDefinition_OnExecute;
    }

    public ButtonDefinition ButtonDefinition { get; }

    /// <summary>
    /// Shows the export dialog for the active document, filled from the saved preferences; its
    /// Publish command publishes and closes it.
    /// </summary>
    private void ButtonDefinition_OnExecute(NameValueMap context)
    {
        var preferences = new PdfPublishingPreferences();
        var recentTemplateFiles = new RecentlyUsedFiles();
        recentTemplateFiles.Load(preferences.RecentTemplateFiles);
        var viewModel = new PdfExportViewModel(new FontFamily(inventorApplication.GeneralOptions.TextAppearance),
            inventorApplication.GeneralOptions.TextSize)
        {
            AttributeTree = BuildAttributeTree(inventorApplication),
            Views = BuildViewsList(inventorApplication),
            TemplateFile = preferences.TemplateFile,
            OutputPath = Path.ChangeExtension(InventorUtils.GetActiveFileFullPath(inventorApplication), ".pdf"),
            OpenPdfAutomatically = preferences.OpenPdfAutomatically,
            AttachStepFile = preferences.AttachStepFileToPdf,
            MeshQuality = (int)preferences.ExportVisualizationMeshQuality,
            IsExportScopeLimitedToVisibleEntities = preferences.IsExportScopeLimitedToVisibleEntities,
            RecentTemplateFiles = recentTemplateFiles.GetList()
        };
        // The views that the document marks for publishing start selected.
        foreach (var view in viewModel.Views) view.IsIncluded = view.IsPublishSet;

        var window = new PdfExportDialog { DataContext = viewModel };
        viewModel.PublishCommand = new PublishCommand(window, viewModel, inventorApplication, automationInterface);
        viewModel.CancelCommand = new CancelCommand(window);
        viewModel.HelpCommand = new DumbCommand(() =>
            inventorApplication.HelpManager.DisplayHelpTopic(HelpIds.Namespace, HelpIds.IDD_SELMEVEX_PUBLISH_PDF_DIALOG_Name));
        viewModel.TemplateFileBrowseCommand = new TemplateFileBrowseCommand(viewModel, inventorApplication);
        viewModel.OutputLocationBrowseCommand = new OutputLocationBrowseCommand(viewModel, inventorApplication);
        viewModel.SelectAllAttributesWithValuesCommand = new DumbCommand(() =>
            DoAttributeTreeOperation(viewModel.AttributeTree, static parent => { }, child => child.IsIncluded = child.HasValue));
        // Toggling selects everything unless everything is selected already, which it clears.
        viewModel.ToggleAttributeSelectionCommand = new DumbCommand(() =>
        {
            var include = viewModel.AttributeTree.Any(parent => parent.IsIncluded != true);
            DoAttributeTreeOperation(viewModel.AttributeTree, parent => parent.IsIncluded = include, static child => { });
        });
        viewModel.ToggleViewSelectionCommand = new DumbCommand(() =>
        {
            var include = viewModel.Views.Any(view => !view.IsIncluded);
            foreach (var view in viewModel.Views) view.IsIncluded = include;
        });
        viewModel.ShowStepFileOptionsCommand = new DumbCommand(() => ShowStepFileOptions(window, preferences));
        viewModel.ShowAttachmentsCommand = new DumbCommand(() => ShowAttachments(window, viewModel));

        new WindowInteropHelper(window).Owner = new IntPtr(inventorApplication.MainFrameHWND);
        window.ShowDialog();
    }

    /// <summary>
    /// The STEP options live in the preferences, where Publish reads them: OK saves them there.
    /// </summary>
    private static void ShowStepFileOptions(Window owner, PdfPublishingPreferences preferences)
    {
        var stepOptions = new StepOptionsViewModel(preferences);
        var stepWindow = new Window
        {
            Title = Resources.STEP_file_options,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            Owner = owner
        };
        // Set before the control binds to it: OkCommand announces no change.
        stepOptions.OkCommand = new DumbCommand(() =>
        {
            stepOptions.SetPreferences(preferences);
            preferences.Save();
            stepWindow.Close();
        });
        stepWindow.Content = new StepExportOptionsControl { DataContext = stepOptions };
        stepWindow.ShowDialog();
    }

    /// <summary>
    /// Edits the dialog's list of attached files in place; each file carries the command that
    /// removes it from that list.
    /// </summary>
    private void ShowAttachments(Window owner, PdfExportViewModel viewModel)
    {
        var attachmentsWindow = new Window { Title = Resources.Attachments, Height = 300, Width = 500, Owner = owner };
        var attachments = new AttachmentsViewModel
        {
            AttachedFiles = viewModel.AttachedFiles,
            CloseCommand = new CancelCommand(attachmentsWindow)
        };
        attachments.BrowseCommand = new DumbCommand(() =>
        {
            var path = InventorUtils.GetFile(inventorApplication, Resources.Please_select_a_file_to_attach, "All Files (*.*)|*.*", true, "");
            if (!string.IsNullOrEmpty(path))
                viewModel.AttachedFiles.Add(new AttachedFileItem { FullPath = path, RemoveCommand = new RemoveCommand<AttachedFileItem>(viewModel.AttachedFiles) });
        });
        attachmentsWindow.Content = new AttachmentsControl { DataContext = attachments };
        attachmentsWindow.ShowDialog();
    }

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

    /// <summary>
    /// One parent per property set of the active document, one child per property, with the id
    /// "set name:property name". A child that changes updates its parent's mixed state. A set
    /// without properties is left out, as a parent's state comes from its children.
    /// </summary>
    public static ObservableCollection<AttributeTreeItem> BuildAttributeTree(Application inventorApplication)
    {
        var attributeTree = new ObservableCollection<AttributeTreeItem>();
        foreach (PropertySet propertySet in inventorApplication.ActiveDocument.PropertySets)
        {
            var parent = new AttributeTreeItem(propertySet.Name) { Name = propertySet.Name, DisplayName = propertySet.DisplayName, IsParent = true };
            var children = new ObservableCollection<AttributeTreeItem>();
            foreach (Property property in propertySet)
            {
                children.Add(new AttributeTreeItem(propertySet.Name + ":" + property.Name)
                {
                    Name = property.Name,
                    DisplayName = property.DisplayName,
                    HasValue = !string.IsNullOrEmpty(Convert.ToString(property.Value, CultureInfo.InvariantCulture)),
                    IsIncludedChanged = parent.UpdateIsIncluded
                });
            }
            if (children.Count == 0)
                continue;
            parent.Children = children;
            attributeTree.Add(parent);
        }
        return attributeTree;
    }

    /// <summary>
    /// The active document's design view representations. Parts and assemblies both carry them
    /// on their ComponentDefinition, which is reached late-bound.
    /// </summary>
    public static ObservableCollection<ViewItem> BuildViewsList(Application inventorApplication)
    {
        dynamic document = inventorApplication.ActiveDocument;
        DesignViewRepresentations representations = document.ComponentDefinition.RepresentationsManager.DesignViewRepresentations;
        return new ObservableCollection<ViewItem>(representations.Cast<DesignViewRepresentation>()
            .Select(view => new ViewItem { Name = view.Name, Type = view.DesignViewType, IsPublishSet = view.Publish }));
    }
}
