// Stand-in for the CAD host: what part 006 (MFGInterop) asks of the application, its options and
// its services. The ribbon refresh and the colour theme have no window here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public Inventor.Environment ActiveEnvironment => UserInterfaceManager.ActiveEnvironment;
        public string Caption => "CAD host (stand-in)";
        public Inventor.ClientResourceMaps ClientResourceMaps { get; } = new ClientResourceMaps();
        public Inventor.ColorSchemes ColorSchemes { get; } = new ColorSchemes();
        public string LanguageCode => "en-US";
        public string LanguageName => "English";
        public bool MRUEnabled { get; set; } = true;
        public bool _IsReplayingTranscript => false;

        public bool IsInventorFile(string FullFileName) =>
            new[] { ".ipt", ".iam", ".idw", ".dwg", ".ipn" }.Contains(System.IO.Path.GetExtension(FullFileName).ToLowerInvariant());

        public void RefreshRibbonForComparison()
        {
        }

        /// <summary>Changes the colour theme as the user does in the options, and tells the add-ins.</summary>
        public void ChangeTheme(ApplicationFrameColorTypeEnum theme)
        {
            ((ApplicationEvents)ApplicationEvents).RaiseOnApplicationOptionChange(EventTimingEnum.kBefore);
            ColorSchemes.ApplicationFrameColor = theme;
            ((ApplicationEvents)ApplicationEvents).RaiseOnApplicationOptionChange(EventTimingEnum.kAfter);
        }
    }

    public partial class SoftwareVersion
    {
        public int Major => 29;
        public int Minor => 0;
    }

    public partial class ColorScheme
    {
        public Inventor.Color HighlightColor { get; } = Color.Of(255, 255, 0);
        public Inventor.Color PrimarySelectColor { get; } = Color.Of(0, 0, 255);
    }

    public partial class ColorSchemes : Inventor.ColorSchemes
    {
        public ApplicationFrameColorTypeEnum ApplicationFrameColor { get; set; } = ApplicationFrameColorTypeEnum.kApplicationFrameColorLightType;
    }

    public partial class ClientResourceMaps : Inventor.ClientResourceMaps
    {
        public Dictionary<string, ClientResourceMap> Maps { get; } = new Dictionary<string, ClientResourceMap>();

        public Inventor.ClientResourceMap Add(string ClientId, int Id) => Maps[$"{ClientId}:{Id}"] = new ClientResourceMap();
    }

    /// <summary>The browser icons of a client, by theme name; one theme is the active one.</summary>
    public partial class ClientResourceMap : Inventor.ClientResourceMap
    {
        public Dictionary<string, Inventor.NameValueMap> Themes { get; } = new Dictionary<string, Inventor.NameValueMap>();
        public string ActiveTheme { get; private set; }

        public void SetBrowserIconData(Inventor.NameValueMap IconData, string ThemeName, bool IsActive)
        {
            Themes[ThemeName] = IconData;
            if (IsActive)
                ActiveTheme = ThemeName;
        }
    }

    /// <summary>The stand-in's projects are a single user's, none is kept in a vault.</summary>
    public partial class DesignProject
    {
        public DesignProjectTypeEnum ProjectType => DesignProjectTypeEnum.kSingleUserDesignProject;
    }

    public partial class GeneralOptions
    {
        public bool EnablePrehighlight { get; set; } = true;
    }

    public partial class ObjectsEnumerator
    {
        public void Add(object Item) => items.Add(Item);

        internal void RemoveItem(object item) => items.Remove(item);
    }

    public partial class TransactionManager
    {
        /// <summary>A transaction around a document's creation: on no document yet, so it records nothing.</summary>
        public Inventor.Transaction StartTransactionForDocumentOpen(string DisplayName) => StartTransaction(null, DisplayName);
    }

    public partial class NameValueMap
    {
        public string get_Name(int Index) => entries[Index - 1].Key;
    }

    public partial class Environment
    {
        public Inventor.Application Application { get; internal set; }
    }
}
