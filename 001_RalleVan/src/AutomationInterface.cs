/*
 * Turns a name-value map of export options into a PDF export setup, runs the publish, and reports
 * the outcome as a string. Publish reads each option with a default, builds the attribute tree,
 * view list, mesh quality and optional STEP settings, and places them in a PdfExportViewModel. It
 * then hands that model and this instance to PublishCommand, and may open the result afterwards.
 * Separately, AllowOnce sets a flag that exactly one later CheckAuthorization call consumes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Media;
using RalleVan.Properties;

namespace RalleVan;

[SupportedOSPlatform("windows")]
// Note: This class needs to be kept consistent with API documentation defined for this Add-In.
public sealed class AutomationInterface
{
    /// <summary>
    /// Keys looked up in the options map passed to Publish; the Step keys below are looked up in
    /// the nested map stored under STEPFileOptions instead.
    /// </summary>
    public const string AttachedFiles = nameof(AttachedFiles);
    public const string VisualizationQuality = nameof(VisualizationQuality);
    public const string LimitToEntitiesInDVRs = nameof(LimitToEntitiesInDVRs);
    public const string ExportDesignViewRepresentations = nameof(ExportDesignViewRepresentations);
    public const string ExportAllProperties = nameof(ExportAllProperties);
    public const string ExportProperties = nameof(ExportProperties);
    public const string ExportTemplate = nameof(ExportTemplate);
    public const string FileOutputLocation = nameof(FileOutputLocation);
    public const string ViewPDFWhenFinished = nameof(ViewPDFWhenFinished);
    public const string GenerateAndAttachSTEPFile = nameof(GenerateAndAttachSTEPFile);
    public const string STEPFileOptions = nameof(STEPFileOptions);
    public const string StepApplicationProtocolType = "ApplicationProtocolType";
    public const string StepAuthor = "Author";
    public const string StepAuthorization = "Authorization";
    public const string StepDescription = "Description";
    public const string StepExportFitTolerance = "ExportFitTolerance";
    public const string StepIncludeSketches = "IncludeSketches";
    public const string StepOrganization = "Organization";
    /// <summary>
    /// One-shot flag: set by AllowOnce and cleared by the first CheckAuthorization that sees it.
    /// </summary>
    private bool authorized;

    public Inventor.Application InventorApplication { get; set; }

    internal void AllowOnce() => authorized = true;

    public bool CheckAuthorization()
    {
        if (authorized)
        {
            // Clearing before returning true means a second call returns false until AllowOnce
            // runs again.
            authorized = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Publish
    /// </summary>
    /// <param name="document">Null uses the active document.</param>
    /// <param name="options">Export options</param>
    /// <returns>null for success otherwise an error message</returns>
    public string Publish(Inventor._Document document, Inventor.NameValueMap options)
    {
        // With a null document nothing is activated, so whichever document is already active stays
        // in use.
        document?.Activate();
        // An empty map as the default lets every STEP lookup below fall back to its own default
        // when the caller gave no STEP options.
        var stepFileOptions = NameValueMapHelpers.Get(options, STEPFileOptions, InventorApplication.TransientObjects.CreateNameValueMap());
        var attachedFiles = new ObservableCollection<AttachedFileItem>();
        foreach (var file in NameValueMapHelpers.Get(options, AttachedFiles, (string[])[])) attachedFiles.Add(new AttachedFileItem { FullPath = file });
        var exportAllAttributes = NameValueMapHelpers.Get(options, ExportAllProperties, true);
        var includedAttributeIds = NameValueMapHelpers.Get(options, ExportProperties, (string[])[]);
        var attributeTree = InventorMenuPublishButton.BuildAttributeTree(InventorApplication);
        // Only leaf entries are changed; parents are left untouched. When ExportAllProperties is
        // absent it defaults to true, so every child is included and the ExportProperties list is
        // ignored.
        InventorMenuPublishButton.DoAttributeTreeOperation(attributeTree, static parent => { },
            child => child.IsIncluded = exportAllAttributes || includedAttributeIds.Contains(child.Id));

        var desiredViews = NameValueMapHelpers.Get(options, ExportDesignViewRepresentations, (string[])[]);
        var views = InventorMenuPublishButton.BuildViewsList(InventorApplication);
        // Views are chosen by exact name match, so an absent ExportDesignViewRepresentations key
        // leaves no view included.
        foreach (var view in views) view.IsIncluded = desiredViews.Contains(view.Name);

        int meshQuality;
        // An absent key defaults to kMedium, which gives 1. Low gives 0, and kHigh, kVeryHigh or
        // any other value gives 2.
        switch (NameValueMapHelpers.Get(options, VisualizationQuality, Inventor.AccuracyEnum.kMedium))
        {
            case Inventor.AccuracyEnum.kLow: meshQuality = 0; break;
            case Inventor.AccuracyEnum.kMedium: meshQuality = 1; break;
            case Inventor.AccuracyEnum.kHigh: meshQuality = 2; break;
            case Inventor.AccuracyEnum.kVeryHigh: meshQuality = 2; break;
            default: meshQuality = 2; break;
        }

        var viewModel = new PdfExportViewModel(new FontFamily("Tahoma"), 12)
        {
            AttributeTree = attributeTree,
            AttachedFiles = attachedFiles,
            AttachStepFile = NameValueMapHelpers.Get(options, GenerateAndAttachSTEPFile, false),
            IsExportScopeLimitedToVisibleEntities = NameValueMapHelpers.Get(options, LimitToEntitiesInDVRs, true),
            MeshQuality = meshQuality,
            OutputPath = NameValueMapHelpers.Get(options, FileOutputLocation, ""),
            TemplateFile = NameValueMapHelpers.Get(options, ExportTemplate, ""),
            Views = views
        };

        var stepOptions = new StepOptionsViewModel();
        // STEP settings are read only when a STEP file is to be attached; otherwise stepOptions
        // keeps its own defaults.
        if (viewModel.AttachStepFile)
        {
            stepOptions.ApplicationProtocolType = NameValueMapHelpers.Get(stepFileOptions, StepApplicationProtocolType, 5);
            stepOptions.Author = NameValueMapHelpers.Get(stepFileOptions, StepAuthor, "");
            stepOptions.Authorization = NameValueMapHelpers.Get(stepFileOptions, StepAuthorization, "");
            stepOptions.Description = NameValueMapHelpers.Get(stepFileOptions, StepDescription, "");
            stepOptions.ExportFitTolerance = NameValueMapHelpers.Get(stepFileOptions, StepExportFitTolerance, 0.001);
            stepOptions.IncludeSketches = NameValueMapHelpers.Get(stepFileOptions, StepIncludeSketches, true);
            stepOptions.Organization = NameValueMapHelpers.Get(stepFileOptions, StepOrganization, "");
        }

        var publishCommand = new PublishCommand(null, viewModel, InventorApplication, this);
        publishCommand.Publish(false, stepOptions, out var error);

        // Only after a publish without error, passes the output path to the shell, so the default
        // PDF viewer opens it.
        if (string.IsNullOrEmpty(error) && NameValueMapHelpers.Get(options, ViewPDFWhenFinished, false))
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(viewModel.OutputPath) { UseShellExecute = true });

        // An empty error is turned into null, so a caller sees null on success whether the publish
        // reported "" or null.
        if (error == "")
            error = null;

        return error;
    }
}
