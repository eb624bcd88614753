/*
 * Reads get_document_settings through the server on a part, an assembly and a drawing, each opened
 * from JSON, and checks which setting groups each kind of document reports. The last test builds a
 * DocumentSettingsInfo and applies it with DocumentSettingsUtil.ApplyGeneralSettingsUpdates inside
 * a transaction named edit_document_settings. The UpdateDocumentSettings it fills lists each
 * applied field with its stored value, and a warning for each field that is refused or does not
 * fit the document.
 */
using System.Linq;
using System.Text.Json.Nodes;
using JalbeMex.Mcp;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Xunit;

namespace InvMcp.Tests;

/// <summary>
/// get_document_settings on each kind of document, through the server; the settings helper that
/// edit_document_settings runs in its transaction (whose undo name needs WPF), called as it does.
/// </summary>
public sealed partial class ToolTests
{
    /// <summary>
    /// Returns the generalSettings object for the document read without filePath, which is the one
    /// opened last.
    /// </summary>
    private JsonNode Settings() => Call("get_document_settings", new { })["data"]!["generalSettings"]!;

    [Fact]
    public void APartsSettingsAreItsUnitsStylesMaterialBomSketchDisplayAndParameters()
    {
        Open("Rod.ipt", """
            { "UnitsOfMeasure": { "LengthUnits": "kMillimeterLengthUnits" }, "ActiveLightingStyle": "Studio", "ActiveMaterial": "Bronze",
              "MaterialAssets": [ { "DisplayName": "Bronze" } ], "SketchSettings": { "XSnapSpacing": 0.5 },
              "DisplaySettings": { "ShowGroundPlane": true, "EdgeColor": { "Red": 10, "Green": 20, "Blue": 30 } },
              "ComponentDefinition": { "BOMStructure": "kPurchasedBOMStructure",
                "BOMQuantity": { "QuantityType": "kParameterBOMQuantity", "Parameter": "Length", "BaseUnits": "mm" },
                "Parameters": { "Model": [ { "Name": "d0", "Expression": "10 mm", "Units": "mm" } ],
                                "User": [ { "Name": "Length", "Expression": "d0 * 12", "Units": "mm" } ], "LinearDimensionPrecision": 3, "Tables": [ "Sizes.xlsx" ] } } }
            """);

        var settings = Settings();

        // The JSON gives no standard style, so Default Standard is what the document reports.
        Assert.Equal(("kMillimeterLengthUnits", "Studio", "Default Standard", "Bronze"), ((string)settings["lengthUnits"]!,
            (string)settings["activeLightingStyle"]!, (string)settings["activeStandardStyle"]!, (string)settings["activeMaterial"]!));
        var bom = settings["bomSettings"]!;
        // The unit quantity is the value of Length: d0 * 12 with d0 = 10 mm gives 120 mm.
        Assert.Equal(("kPurchasedBOMStructure", "kParameterBOMQuantity", "Length", "120 mm"), ((string)bom["bomStructure"]!,
            (string)bom["bomQuantityType"]!, (string)bom["bomBaseQuantity"]!, (string)bom["bomUnitQuantity"]!));
        // The part's sketch settings carry the snap spacing but no displayLineWeights value.
        Assert.Equal((0.5, null), ((double)settings["sketchSettings"]!["xSnapSpacing"]!, settings["sketchSettings"]!["displayLineWeights"]));
        // Colours are written as RGB(red,green,blue) from the colour's components.
        Assert.Equal((true, "RGB(10,20,30)"), ((bool)settings["displaySettings"]!["showGroundPlane"]!, (string)settings["displaySettings"]!["edgeColor"]!));
        var parameters = settings["parameterSettings"]!;
        // The total of 2 is the one model and one user parameter, and external table files are
        // listed by name.
        Assert.Equal((2, 1, 1, 3, "Sizes.xlsx"), ((int)parameters["totalParameterCount"]!, (int)parameters["modelParametersCount"]!,
            (int)parameters["userParametersCount"]!, (int)parameters["linearDimensionPrecision"]!, (string)parameters["externalParameterTableFiles"]![0]!));
        // Only a drawing reports drawingSettings.
        Assert.Null(settings["drawingSettings"]);
    }

    [Fact]
    public void AnAssemblysSettingsHaveNoMaterialOrAppearance()
    {
        Open("Frame.iam", """
            { "DisplaySettings": { "DisplayMode": "kWireframeRendering" }, "ComponentDefinition": { "BOMStructure": "kPhantomBOMStructure",
              "Parameters": { "Reference": [ { "Name": "d5", "Expression": "5 mm", "Units": "mm" } ] } } }
            """);

        var settings = Settings();

        // Without a BOMQuantity, the assembly reports kEachBOMQuantity with the unit quantity
        // Each, and its lighting style is Default.
        Assert.Equal(("kPhantomBOMStructure", "kEachBOMQuantity", "Each"), ((string)settings["bomSettings"]!["bomStructure"]!,
            (string)settings["bomSettings"]!["bomQuantityType"]!, (string)settings["bomSettings"]!["bomUnitQuantity"]!));
        Assert.Equal(("Default", "kWireframeRendering"), ((string)settings["activeLightingStyle"]!, (string)settings["displaySettings"]!["displayMode"]!));
        Assert.Equal(1, (int)settings["parameterSettings"]!["referenceParametersCount"]!);
        // An assembly reports no material.
        Assert.Null(settings["activeMaterial"]);
        Assert.Null(settings["drawingSettings"]);
    }

    [Fact]
    public void ADrawingsSettingsAreItsDrawingSheetSketchAndParameterSettingsWithoutStylesBomOrDisplay()
    {
        Open("Layout.idw", """
            { "Sheets": [ { "Name": "Sheet:1" } ], "Parameters": { "User": [ { "Name": "Scale", "Expression": "2", "Units": "ul" } ] },
              "SketchSettings": { "DisplayLineWeights": true },
              "DrawingSettings": { "BitmapResolution": 200, "DimensionTextAlignment": "kMaintainCenteredTextAlignment",
                "SheetSettings": { "SheetLabel": "Blatt", "SheetColor": { "Red": 250, "Green": 250, "Blue": 240 } } } }
            """);

        var settings = Settings();

        var drawing = settings["drawingSettings"]!;
        Assert.Equal((200, "kMaintainCenteredTextAlignment", "Blatt", "RGB(250,250,240)"), ((int)drawing["bitmapResolution"]!,
            (string)drawing["dimensionTextAlignment"]!, (string)drawing["sheetSettings"]!["sheetLabel"]!, (string)drawing["sheetSettings"]!["sheetColor"]!));
        // A drawing's sketch settings include the line weight type kExactLineWeights, which the
        // JSON does not set.
        Assert.Equal((true, "kExactLineWeights"), ((bool)settings["sketchSettings"]!["displayLineWeights"]!, (string)settings["sketchSettings"]!["lineWeightType"]!));
        Assert.Equal(1, (int)settings["parameterSettings"]!["userParametersCount"]!);
        // A drawing reports no lighting style, BOM or display settings.
        Assert.Equal(new JsonNode?[] { null, null, null }, new[] { settings["activeLightingStyle"], settings["bomSettings"], settings["displaySettings"] });
    }

    [Fact]
    public void SettingsAreAppliedFieldByFieldAndWhatIsRefusedOrNotOfTheDocumentsKindBecomesAWarning()
    {
        var bracket = Open("Bracket.ipt", Bracket);
        // Mixes fields that apply with ones that must fail: stone is not a mass unit, and a
        // precision of 9 is above the 0 to 8 range. The unit quantity, line weight type and
        // deferred updates cannot be set on a part.
        var settings = new DocumentSettingsInfo
        {
            LengthUnits = "millimeter",
            MassUnits = "stone",
            ActiveMaterial = "Steel",
            BOMSettings = new BomSettingsInfo { BOMStructure = "Phantom", BOMQuantityType = "kParameterBOMQuantity", BOMBaseQuantity = "Width", BOMBaseUnits = "mm", BOMUnitQuantity = "3" },
            DisplaySettings = new DisplaySettingsInfo { ShowGroundPlane = true, EdgeColor = "RGB(255,0,0)" },
            SketchSettings = new SketchSettingsInfo { LineWeightType = "kLineWeightRanges" },
            ParameterSettings = new ParameterSettingsInfo { LinearDimensionPrecision = 9 },
            DrawingSettings = new DrawingSettingsInfo { DeferUpdates = true },
        };

        // The lambda returns Success with the filled result, and InvokeTransaction hands back that
        // result.
        var result = InventorContext.InvokeTransaction(invApp =>
        {
            var updated = new UpdateDocumentSettings();
            DocumentSettingsUtil.ApplyGeneralSettingsUpdates(invApp, bracket, settings, updated);
            return (ETxnStatus.Success, updated);
        }, "edit_document_settings");

        // Applied fields are keyed by their JSON path and hold the value as stored: millimeter
        // becomes kMillimeterLengthUnits, Phantom becomes kPhantomBOMStructure, and true is the
        // string "true".
        Assert.Equal(new[] { ("lengthUnits", "kMillimeterLengthUnits"), ("activeMaterial", "Steel"), ("bomSettings.bomStructure", "kPhantomBOMStructure"),
            ("bomSettings.bomQuantityType", "kParameterBOMQuantity"), ("bomSettings.bomBaseQuantity", "Width"), ("bomSettings.bomBaseUnits", "mm"),
            ("displaySettings.showGroundPlane", "true"), ("displaySettings.edgeColor", "RGB(255,0,0)") },
            result.UpdatedSettings.Select(setting => (setting.Key, setting.Value)));
        // Each warning starts with the field's path. A refused field is not applied and does not
        // stop the fields after it.
        Assert.Equal(new[] { "massUnits: unknown units 'stone'", "parameterSettings.linearDimensionPrecision: A dimension precision is 0 to 8 places.",
            "bomSettings.bomUnitQuantity: cannot be set on a kPartDocumentObject document", "sketchSettings.lineWeightType: cannot be set on a kPartDocumentObject document",
            "drawingSettings.deferUpdates: cannot be set on a kPartDocumentObject document" }, result.Warnings);
        var part = (Inventor.PartDocument)bracket;
        // The refused unit quantity leaves the part at 20 mm rather than 3, while the material and
        // the ground plane did change.
        Assert.Equal(("Steel", "20 mm", true), (part.ActiveMaterial.DisplayName, part.ComponentDefinition.BOMQuantity.UnitQuantity, bracket.DisplaySettings.ShowGroundPlane));
    }
}
