/*
 * Gathers material or appearance assets for one Inventor document, opened by path or taken as the
 * active document, from the document itself and from asset libraries. searchLocation decides which
 * sources are read, and each chosen collection is passed to MaterialUtil.FindMaterials, which
 * applies the regex filter and appends matches to one shared list. Document assets come first,
 * then libraries in the order they were resolved. All work runs inside InventorContext.Invoke, and
 * exceptions come back as a failed Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Inventor;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Static tool container found through the McpServerToolType attribute; holds no state.
/// </summary>
[McpServerToolType]
internal sealed class MaterialTools
{
    [McpServerTool(Name = "find_materials")]
    [Description(@"Finds material or appearance information from an Inventor document. Returns a list of all available materials or appearances in the document and asset library.

ASSET TYPES:
• Material (assetType: kAssetTypeMaterial): Defines physical properties like density, thermal conductivity, etc. Only available in part documents (.ipt files). The active material is used for mass calculations and physical properties.
• Appearance (assetType: kAssetTypeAppearance): Defines visual properties like color, texture, finish, etc. Available in both part and assembly documents.

ASSETS RETURNED:
• All assets of the specified type available in the document's collection (MaterialAssets or AppearanceAssets)
• All assets from asset libraries accessible to the application

USAGE:
• For materials: Works with part documents only (.ipt files)
• For appearances: Works with both part and assembly documents

EXAMPLES:
• find_materials() - Find materials from active part document (default: searches in document and active library)
• find_materials(assetType: kAssetTypeMaterial) - Find materials from active part document
• find_materials(assetType: kAssetTypeAppearance) - Find appearances from active document
• find_materials(assetType: kAssetTypeAppearance, filePath: 'C:\\\\Assemblies\\\\Box.iam') - Find appearances from specific assembly document
• find_materials(searchLocation: 'Document') - Find only in-document materials/appearances
• find_materials(searchLocation: 'Active') - Find only in active library
• find_materials(searchLocation: 'MyMaterialLibrary') - Find in specific library by name
• find_materials(filter: {'name': '^Steel.*'}) - Find materials/appearances with names starting with 'Steel'
• find_materials(filter: {'description': '.*aluminum.*', 'isUsed': 'true'}) - Find used materials/appearances with 'aluminum' in description
• find_materials(filter: {'categoryName': 'Metals'}) - Find all materials/appearances in 'Metals' category

SEARCH LOCATION VALUES:
• Empty (default): Search in document and active library
• 'Document': Search only in-document materials/appearances
• 'Active': Search only in the active library
• Library name: Search in a specific library by name")]
    public static Result<List<MaterialInfo>> FindMaterials(
        [Description("The type of asset to retrieve: kAssetTypeMaterial for materials, kAssetTypeAppearance for appearances. Defaults to kAssetTypeMaterial.")]
        AssetTypeEnum assetType = AssetTypeEnum.kAssetTypeMaterial,
        [Description("The full path to the Inventor document. If empty, uses the active document. For materials, must be a part document (.ipt file). For appearances, can be a part or assembly document.")] 
        string filePath = "",
        [Description("Optional Model State name to query. If empty, uses the currently active Model State.")]
        string modelStateName = "",
        [Description(@"Specifies where to search for materials/appearances. Options:
• Empty (default): Search in document and active library
• 'Document': Search only in-document materials/appearances
• 'Active': Search only in the active library
• Library name: Search in a specific library by name (must match a library name from the active project's MaterialLibraries or AppearanceLibraries, or an AssetLibrar name matching is case-insensitive.

Use MaterialSearchLocation constants: MaterialSearchLocation.Document, MaterialSearchLocation.Active")]
        string searchLocation = "",
        [Description(@"Optional dictionary of property filters. Each key is a property name and value is a regular expression pattern to match. Materials/appearances must match ALL specified filters to be included in results.

SUPPORTED PROPERTIES:
• 'displayName' - Material/appearance displayName
• 'description' - Description text
• 'categoryName' - Category name
• 'appearanceLocalType' - Appearance local type (appearances only, as string). Supported values: kGenericAssetType, kCeramicAssetType, kConcreteAssetType, kGlazingAssetType, kMasonryAssetType, kMetalAssetType, kMetallicPaintAssetType, kMirrorAssetType, kPlasticAssetType, kSolidGlassAssetType, kStoneAssetType, kWallPaintAssetType, kWaterAssetType, kWoodAssetType
• 'isUsed' - Whether asset is used (true/false as string)
• 'isReadOnly' - Whether asset is read-only (true/false as string)
• 'hasTexture' - Whether asset has texture (true/false as string)
• 'keyWords' - Keywords associated with the material/appearance (as string)
• 'majorColor' - Major Color associated with the appearance (as string formatted as 'RGB(255,255,255)').

FILTER EXAMPLES:
• { 'displayName': '^Steel.*' } - Find materials/appearances with names starting with 'Steel'
• { 'description': '.*aluminum.*' } - Find materials/appearances with 'aluminum' in description (case-insensitive)
• { 'isUsed': 'true' } - Find only materials/appearances that are currently used
• { 'displayName': '^Steel', 'isUsed': 'false' } - Find materials/appearances starting with 'Steel' that are not used
• { 'categoryName': 'Metals' } - Find materials/appearances in 'Metals' category
• { 'appearanceLocalType': 'kMetalAssetType' } - Find only metal appearances (appearances only)
• { 'appearanceLocalType': '^(kMetal|kWood)AssetType' } - Find metal or wood appearances (appearances only)
• { 'keyWords': '.*steel.*' } - Find materials/appearances with 'steel' in keywords (case-insensitive)
• { 'majorColor': 'RGB(255,0,0)' } - Find appearances with the major color in 'red'

Regular expression syntax follows .NET regex standards. Patterns are matched case-insensitively. Special characters like . * + ? ^ $ [ ] ( ) { } | \\ need to be escaped if you want to match them literally.")] 
        Dictionary<string, string>? filter = null)
    {
        // The explicit generic argument fixes the return type for every branch of the lambda.
        return InventorContext.Invoke<Result<List<MaterialInfo>>>(invApp =>
        {
            try
            {
                // The third argument is false, so unlike OpenFile's default the document is not
                // requested visible and activated; an empty filePath is passed through for
                // FileName2Doc to resolve.
                var doc = DocumentUtil.FileName2Doc(filePath, modelStateName, false);
                if (doc == null)
                {
                    // An empty path means the active document was wanted, so the message names
                    // that case instead of a file.
                    var errorMessage = string.IsNullOrEmpty(filePath) 
                        ? "No active document found" 
                        : $"Document not found: {filePath}";
                    return new Result<List<MaterialInfo>>
                    {
                        Success = false,
                        Message = errorMessage,
                        Data = null
                    };
                }

                // Shared accumulator; every FindMaterials call below appends to it, and repeats
                // across sources are not removed here.
                var materialInfos = new List<MaterialInfo>();

                // Determine search location behavior
                var searchInDocument = false;   // document assets
                var searchInActive = false;     // active library
                var searchInAll = false;        // all libraries
                // Set only when searchLocation is not empty, "Document", "Active" or "All"; it is
                // then compared with library display names.
                string? specificLibraryName = null;

                // Blank or whitespace-only input gives the default: document assets plus the
                // active library for the chosen asset type.
                if (string.IsNullOrWhiteSpace(searchLocation))
                {
                    searchInDocument = true;
                    searchInActive = true;
                }
                else
                {
                    var loc = searchLocation.Trim();
                    if (string.Equals(loc, "Document", StringComparison.OrdinalIgnoreCase))
                    {
                        searchInDocument = true;
                    }
                    else if (string.Equals(loc, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        searchInActive = true;
                    }
                    else if (string.Equals(loc, "All", StringComparison.OrdinalIgnoreCase))
                    {
                        // "All" searches the document and every entry in invApp.AssetLibraries,
                        // which can include the active library, so its assets may be listed twice.
                        searchInDocument = true;
                        searchInAll = true;
                    }
                    else
                    {
                        // Any other value is treated as a library name. If no library matches,
                        // nothing is searched, not even the document, and the call still succeeds
                        // with an empty list.
                        specificLibraryName = loc;
                    }
                }

                // Resolve asset libraries for active, all or specific cases
                var librariesToSearch = new List<AssetLibrary>();
                // searchInActive is set only by the "Active" keyword or the default, and no other
                // flag that adds libraries is set with it, so the else-if never has to choose
                // between them.
                if (searchInActive)
                {
                    // Active library is chosen per asset type; for any other AssetTypeEnum value
                    // no library is added.
                    if (assetType == AssetTypeEnum.kAssetTypeAppearance)
                    {
                        librariesToSearch.Add(invApp.ActiveAppearanceLibrary);
                    }
                    else if (assetType == AssetTypeEnum.kAssetTypeMaterial)
                    {
                        librariesToSearch.Add(invApp.ActiveMaterialLibrary);
                    }
                }
                else if (searchInAll || !string.IsNullOrEmpty(specificLibraryName))
                {
                    // Example: searchLocation "mymateriallibrary" matches a library whose
                    // DisplayName is "MyMaterialLibrary", since the comparison ignores case.
                    // Several libraries with that name would all be added.
                    foreach (AssetLibrary lib in invApp.AssetLibraries)
                    {
                        // In "All" mode specificLibraryName is null and every library passes;
                        // otherwise only display-name matches are kept.
                        if (searchInAll || string.Equals(lib.DisplayName, specificLibraryName, StringComparison.OrdinalIgnoreCase))
                        {
                            librariesToSearch.Add(lib);
                        }
                    }
                }

                // Search document assets when requested and applicable
                if (searchInDocument)
                {
                    // Only part and assembly documents supply document assets; for other document
                    // types, such as drawings, this step adds nothing.
                    if (doc is PartDocument partDoc)
                    {
                        if (assetType == AssetTypeEnum.kAssetTypeMaterial)
                        {
                            MaterialUtil.FindMaterials(partDoc.MaterialAssets, materialInfos, filter);
                        }
                        else
                        {
                            MaterialUtil.FindMaterials(partDoc.AppearanceAssets, materialInfos, filter);
                        }
                    }
                    else if (doc is AssemblyDocument asmDoc)
                    {
                        if (assetType == AssetTypeEnum.kAssetTypeMaterial)
                        {
                            MaterialUtil.FindMaterials(asmDoc.MaterialAssets, materialInfos, filter);
                        }
                        else
                        {
                            MaterialUtil.FindMaterials(asmDoc.AppearanceAssets, materialInfos, filter);
                        }
                    }
                }

                // Search resolved libraries
                foreach (var lib in librariesToSearch)
                {
                    // Any asset type other than material reads AppearanceAssets, here and in the
                    // document branch above.
                    if (assetType == AssetTypeEnum.kAssetTypeMaterial)
                    {
                        MaterialUtil.FindMaterials(lib.MaterialAssets, materialInfos, filter);
                    }
                    else
                    {
                        MaterialUtil.FindMaterials(lib.AppearanceAssets, materialInfos, filter);
                    }
                }

                // Logs the total count found across document and libraries together, with the
                // document's full file name.
                LoggerService.Get("MaterialTools")?.LogInformation(
                    "Retrieved {Count} {AssetType}(s) from {FilePath}",
                    materialInfos.Count, assetType, doc.FullFileName);
                
                // Success is true even when materialInfos is empty, as with an unmatched library
                // name or a filter nothing satisfies.
                return new Result<List<MaterialInfo>>
                {
                    Success = true,
                    Message = "Success",
                    Data = materialInfos
                };
            }
            catch (Exception ex)
            {
                // An exception from any step, including opening the document or an invalid regex
                // in FindMaterials, is logged under "MaterialTools" and returned with null Data.
                var errorMessage = $"Exception while getting assets: {ex.Message}";
                LoggerService.Get("MaterialTools")?.LogError(ex, errorMessage);
                return new Result<List<MaterialInfo>>
                {
                    Success = false,
                    Message = errorMessage,
                    Data = null
                };
            }
        });
    }
}
