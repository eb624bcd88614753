// Stand-in for the CAD host: materials and appearances (assets) and the host's asset libraries. A
// document's own assets are JSON sections of its file (see DocumentKinds.cs); the application has
// one library, "Stand-in Library", whose few materials and appearances are set here, and which is
// the active library of both kinds. An appearance that is applied to an object is copied into the
// object's document first, as the host does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Asset : Inventor.Asset
    {
        [JsonProperty]
        public string DisplayName { get; set; }

        [JsonProperty]
        public string CategoryName { get; set; }

        [JsonProperty]
        public string Description { get; set; }

        public AssetTypeEnum AssetType { get; internal set; }

        /// <summary>Copies the asset into the document, or gives the document's asset of that name.</summary>
        public Inventor.Asset CopyTo(object Target, bool ReplaceExisting = false)
        {
            var assets = (Assets)(AssetType == AssetTypeEnum.kAssetTypeMaterial ? ((Document)Target).MaterialAssets : ((Document)Target).AppearanceAssets);
            var existing = assets.Items.FirstOrDefault(asset => asset.DisplayName == DisplayName);
            if (existing != null && !ReplaceExisting)
                return existing;
            assets.Items.Remove(existing);
            var copy = new Asset { DisplayName = DisplayName, CategoryName = CategoryName, Description = Description, AssetType = AssetType };
            assets.Items.Add(copy);
            return copy;
        }
    }

    public partial class Assets : Inventor.Assets
    {
        public Assets(List<Asset> items, AssetTypeEnum assetType)
        {
            Items = items;
            foreach (var asset in items)
                asset.AssetType = assetType;
        }

        internal List<Asset> Items { get; }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public partial class AssetLibrary : Inventor.AssetLibrary
    {
        private readonly List<Asset> materials;
        private readonly List<Asset> appearances;

        public AssetLibrary(string displayName, List<Asset> materials, List<Asset> appearances)
        {
            DisplayName = displayName;
            this.materials = materials;
            this.appearances = appearances;
        }

        public string DisplayName { get; }
        public Inventor.Assets MaterialAssets => new Assets(materials, AssetTypeEnum.kAssetTypeMaterial);
        public Inventor.Assets AppearanceAssets => new Assets(appearances, AssetTypeEnum.kAssetTypeAppearance);
    }

    public partial class AssetLibraries : Inventor.AssetLibraries
    {
        private readonly List<AssetLibrary> libraries;

        public AssetLibraries(params AssetLibrary[] libraries) => this.libraries = libraries.ToList();

        public IEnumerator GetEnumerator() => libraries.GetEnumerator();
    }

    public partial class Application
    {
        private static Asset NewAsset(string name, string category) => new Asset { DisplayName = name, CategoryName = category };

        private readonly AssetLibrary library = new AssetLibrary("Stand-in Library",
            new List<Asset> { NewAsset("Default", "Miscellaneous"), NewAsset("Steel", "Metal"), NewAsset("Aluminum", "Metal"), NewAsset("ABS Plastic", "Plastic") },
            new List<Asset> { NewAsset("Default", "Miscellaneous"), NewAsset("Red", "Paint"), NewAsset("Blue", "Paint"), NewAsset("Chrome", "Metal") });

        public Inventor.AssetLibrary ActiveAppearanceLibrary => library;
        public Inventor.AssetLibrary ActiveMaterialLibrary => library;
        public Inventor.AssetLibraries AssetLibraries => new AssetLibraries(library);
    }
}
