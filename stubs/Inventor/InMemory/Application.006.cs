// Stand-in for the CAD host: what part 006 (MFGInterop) asks of the application, its options and
// its services. The help, the ribbon refresh and the colour theme have no window here: a help topic
// and a theme change are written to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public _Document ActiveEditDocument => ActiveDocument;
        public Inventor.Environment ActiveEnvironment => UserInterfaceManager.ActiveEnvironment;
        public string Caption => "CAD host (stand-in)";
        public Inventor.ClientResourceMaps ClientResourceMaps { get; } = new ClientResourceMaps();
        public Inventor.ColorSchemes ColorSchemes { get; } = new ColorSchemes();
        public string LanguageCode => "en-US";
        public string LanguageName => "English";
        public bool MRUEnabled { get; set; } = true;
        public bool SilentOperation { get; set; }
        public bool _IsReplayingTranscript => false;
        public Inventor.TransactionManager TransactionManager { get; } = new TransactionManager();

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
        public Inventor.Color HighlightColor { get; } = new Color { Opacity = 1, Red = 255, Green = 255, Blue = 0 };
        public Inventor.Color PrimarySelectColor { get; } = new Color { Opacity = 1, Red = 0, Green = 0, Blue = 255 };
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

    public partial class GeneralOptions
    {
        public bool EnablePrehighlight { get; set; } = true;
    }

    /// <summary>Has no help files: the topic asked for is written to standard error and kept.</summary>
    public partial class HelpManager : Inventor.HelpManager
    {
        public string LastTopic { get; private set; }

        public void DisplayHelpTopic(string HelpFileName, string HelpTopic)
        {
            LastTopic = $"{HelpFileName} {HelpTopic}";
            Console.Error.WriteLine($"[help] {LastTopic}");
        }
    }

    public partial class TransientObjects
    {
        /// <summary>A new collection, holding the items of the given one when there is one.</summary>
        public Inventor.ObjectCollection CreateObjectCollection(object Collection = null) =>
            new ObjectCollection(Collection as IEnumerable ?? new object[0]);
    }

    /// <summary>A collection the add-in fills; it is read as the host's object lists are, 1-based.</summary>
    public partial class ObjectCollection : ObjectsEnumerator, Inventor.ObjectCollection
    {
        public ObjectCollection(IEnumerable items) : base(items)
        {
        }
    }

    public partial class ObjectsEnumerator
    {
        public void Add(object Item) => items.Add(Item);

        internal void RemoveItem(object item) => items.Remove(item);

        internal void ClearItems() => items.Clear();
    }

    /// <summary>The stand-in has no undo: a transaction only marks where one would start and end.</summary>
    public partial class TransactionManager : Inventor.TransactionManager
    {
        public Inventor.Transaction StartTransaction(_Document Document, string DisplayName) => new Transaction();

        public Inventor.Transaction StartTransactionForDocumentOpen(string DisplayName) => new Transaction();
    }

    public partial class Transaction : Inventor.Transaction
    {
        public void End()
        {
        }

        public void Abort()
        {
        }
    }

    public partial class NameValueMap
    {
        public string get_Name(int Index) => entries[Index - 1].Key;

        public void Add(string Name, object Value) => entries.Add(new KeyValuePair<string, object>(Name, Value));
    }

    public partial class Environment
    {
        public Inventor.Application Application { get; internal set; }
    }
}
