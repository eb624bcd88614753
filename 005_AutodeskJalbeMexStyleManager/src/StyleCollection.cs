/*
 * Represents one style library file as a collection of styles and manages its lifecycle: the
 * constructor records a localized display name and reads the file's internal name and version
 * through the Inventor styles manager, and LoadStyles later parses the XML in stages. The styles
 * are built from elements of a single shared XmlDocument, so DeleteStyle, RenameStyle and
 * ImportStyle edit that document and the style list together, then set the edited flag that Save
 * checks before writing. Version and read-only checks decide whether saving and migration are
 * permitted. Load failures unload everything, and Reload prepares the collection to be parsed
 * again.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace Autodesk.JalbeMex.StyleManager
{
    public class StyleCollection
    {
        /// <summary>
        /// The owning library; ImportStyle uses it to find the collections that a style's substyles
        /// belong to.
        /// </summary>
        private StyleLibrary _styleLibrary;
        /// <summary>
        /// Full path with any trailing directory separator removed; it is both the file that is
        /// read and the file that Save writes.
        /// </summary>
        private string _path;
        /// <summary>
        /// Filled by the styles manager only when the file exists at construction; LoadStyles uses
        /// it as the root element name in its XPath, and rename uses it as the Collection attribute
        /// of substyle references.
        /// </summary>
        private string _internalName;
        private GlobalizedString _names;
        private int _version;
        private ArrayList _styles;
        /// <summary>
        /// Stage of lazy loading; LoadStyles only advances it forward through
        /// LoadedStyleCollection, LoadedStyleNames and LoadedStyles, and Unload drops it to
        /// Unloaded.
        /// </summary>
        private LoadStatusEnum _loadStatus;
        /// <summary>
        /// Stays Unknown until DetectVersionStatus runs, and ReadWriteStatus treats Unknown as
        /// read-only for an existing file.
        /// </summary>
        private VersionStatusEnum _versionStatus;
        private XmlDocument _xml;
        /// <summary>
        /// Set by every successful structural edit, including edits made to other collections'
        /// referencing styles during a rename; cleared only by Save.
        /// </summary>
        private bool _edited;
        private string _errorText;
        private bool _displayLoadErrors;
        /// <summary>
        /// Element and attribute names used to build the XPath queries over the library XML.
        /// </summary>
        private static string StyleElementName = "Style";
        private static string SubstyleElementName = "SubStyle";
        private static string CollectionAttributeName = "Collection";
        private static string VersionAttributeName = "Version";
        private static string NameElementName = "Name";
        private static string LanguageAttributeName = "Language";

        /// <summary>
        /// Throws ArgumentNullException for a null library or path and ArgumentException for an
        /// empty path, after the field defaults above have already been set.
        /// </summary>
        public StyleCollection(ref StyleLibrary theStyleLibrary, ref string thePath)
        {
            this._names = new GlobalizedString();
            this._styles = new ArrayList();
            this._loadStatus = LoadStatusEnum.Unknown;
            this._versionStatus = VersionStatusEnum.Unknown;
            this._xml = new XmlDocument();
            this._displayLoadErrors = true;

            if (theStyleLibrary == null || thePath == null) {
                throw new ArgumentNullException();
            }

            if (String.Compare(thePath, String.Empty) == 0) {
                throw new ArgumentException();
            }

            _styleLibrary = theStyleLibrary;
            // For example, "C:\Styles\" becomes "C:\Styles", so the file name taken next is
            // "Styles" rather than empty.
            _path = System.IO.Path.GetFullPath(thePath).TrimEnd(System.IO.Path.DirectorySeparatorChar);

            try {
                int theLocale = Utilities.oApprentice.Locale;
                string strDefault = System.IO.Path.GetFileName(_path);
                string strTemp;
                string item0 = "";
                string item1 = "";
                string item2 = "";
                // The file name is passed as the resource key, so a localized display name can be
                // found for known library files.
                strTemp = SafeLoadString(ref strDefault, ref item0, ref item1, ref item2);
                // The name is stored under the host application's current locale, which is the
                // locale the indexer and GetStyle later look up.
                LocalizedString localizedName = new LocalizedString(ref theLocale, ref strTemp);
                this._names.Add(ref localizedName);
            } catch (Exception exc) {
                throw;
            }

            // A missing file leaves the internal name null and the version 0; the collection still
            // reaches LoadedStyleCollection, but LoadStyles reports Unloaded until the file
            // exists.
            if (File.Exists(_path)) {
                this.GetInternalNameAndVersion(ref _internalName, ref _version);
            }
            this._loadStatus = LoadStatusEnum.LoadedStyleCollection;
        }

        public StyleLibrary StyleLibrary
        {
            get
            {
                return this._styleLibrary;
            }
        }

        public string Path
        {
            get
            {
                return this._path;
            }
        }

        public string InternalName
        {
            get
            {
                return this._internalName;
            }
        }

        /// <summary>
        /// Exposed as "Name"; with no argument it returns the name for locale 0.
        /// </summary>
        [IndexerName("Name")]
        public LocalizedString this[int locale=0]
        {
            get
            {
                return this._names.GetString(ref locale);
            }
        }

        public GlobalizedString Names
        {
            get
            {
                return this._names;
            }
        }

        public int Version
        {
            get
            {
                return this._version;
            }
        }

        /// <summary>
        /// Reading this property can trigger a full parse of the file, and can show an error dialog
        /// if that parse fails.
        /// </summary>
        public ArrayList Styles
        {
            get
            {
                this.LoadStyles();
                return this._styles;
            }
        }

        public LoadStatusEnum LoadStatus
        {
            get
            {
                return this._loadStatus;
            }
        }

        public VersionStatusEnum VersionStatus
        {
            get
            {
                return this._versionStatus;
            }
        }

        public string ErrorText
        {
            get
            {
                return this._errorText;
            }
        }

        public bool DisplayLoadErrors
        {
            get
            {
                return this._displayLoadErrors;
            }
            set
            {
                this._displayLoadErrors = value;
            }
        }

        /// <summary>
        /// An existing file counts as writable only if it lacks the read-only attribute and
        /// DetectVersionStatus has classified it as older or current; a newer or unclassified file
        /// is protected. A file that does not exist yet is always writable.
        /// </summary>
        public ReadWriteStatusEnum ReadWriteStatus
        {
            get
            {
                ReadWriteStatusEnum status = ReadWriteStatusEnum.ReadWriteFiles;
                if (File.Exists(this._path)) {
                    if ((File.GetAttributes(this._path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                        status = ReadWriteStatusEnum.ReadOnlyFiles;
                    } else if (this._versionStatus == VersionStatusEnum.NewerVersion || this._versionStatus == VersionStatusEnum.Unknown) {
                        status = ReadWriteStatusEnum.ReadOnlyFiles;
                    }
                 } else {
                     status = ReadWriteStatusEnum.ReadWriteFiles;
                 }
                 return status;
            }
        }

        /// <summary>
        /// True only for an older-version library that is writable and either not yet on disk or
        /// not in the Unknown or Unloaded load state.
        /// </summary>
        public bool MigrationAllowed
        {
            get
            {
                bool fileExistance = File.Exists(this._path);
                bool loadStatus = ((this._loadStatus != LoadStatusEnum.Unknown) && (this._loadStatus != LoadStatusEnum.Unloaded));
                bool versionStatus = (this._versionStatus == VersionStatusEnum.OlderVersion);
                bool readwriteStatus = (this.ReadWriteStatus == ReadWriteStatusEnum.ReadWriteFiles);

                if ((!fileExistance || loadStatus) && versionStatus) {
                    return readwriteStatus;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Acts only after Unload (or before DetectVersionStatus ever ran), since only then is the
        /// version status Unknown. It re-reads the version and resets to LoadedStyleCollection so
        /// the next LoadStyles parses the file again. The internal name is left as it was.
        /// </summary>
        public void Reload()
        {
            this._errorText = String.Empty;
            if (this._versionStatus == VersionStatusEnum.Unknown) {
                string strDummy = "";
                int intVersion = 0;
                this.GetInternalNameAndVersion(ref strDummy, ref intVersion);
                this._version = intVersion;
                this._styles.Clear();
                this._loadStatus = LoadStatusEnum.LoadedStyleCollection;
            }
        }

        /// <summary>
        /// Loads on demand, then scans linearly. The name is matched in the locale of the given
        /// string, ignoring case, so "Default" finds a style named "DEFAULT". Styles with no name
        /// in that locale are skipped.
        /// </summary>
        public Style GetStyle(ref LocalizedString localizedString)
        {
            // LoadStyles returns Unloaded both for a missing file and for a failed parse, so
            // either case reports no style.
            if (this.LoadStyles() == LoadStatusEnum.Unloaded) {
                return null;
            }
            foreach (Style style in this._styles) {
                LocalizedString lcl = style[localizedString.Locale];
                if(lcl != null && String.Compare(lcl.Text, localizedString.Text, true) == 0 ) {
                    return style;
                }
            }
            return null;
        }

        /// <summary>
        /// For example, a library version of 3 against a template version of 5 gives OlderVersion.
        /// The result is stored, and it changes ReadWriteStatus and MigrationAllowed.
        /// </summary>
        public VersionStatusEnum DetectVersionStatus(ref int templateVersion)
        {
            if (this._version < templateVersion) {
                this._versionStatus = VersionStatusEnum.OlderVersion;
            } else if (this._version > templateVersion) {
                this._versionStatus = VersionStatusEnum.NewerVersion;
            } else {
                this._versionStatus = VersionStatusEnum.CurrentVersion;
            }
            return this._versionStatus;
        }

        /// <summary>
        /// Proceeds as long as either collection loads. Every style in the first collection is
        /// first marked Unique. Then each style in the second collection is paired with the first
        /// collection's style of the same locale-0 name, and Style.DetermineDifferences is called
        /// with that style or with null when the first collection has none.
        /// </summary>
        public static void DetermineDifferences(ref StyleCollection firstStyleCollection, ref StyleCollection secondStyleCollection)
        {
            if (firstStyleCollection != null && secondStyleCollection != null) {
                LoadStatusEnum firstCollectionLoadStatus = firstStyleCollection.LoadStyles();
                LoadStatusEnum secondCollectionLoadStatus = secondStyleCollection.LoadStyles();
                if (firstCollectionLoadStatus == LoadStatusEnum.LoadedStyles || secondCollectionLoadStatus == LoadStatusEnum.LoadedStyles) {
                    if (firstCollectionLoadStatus == LoadStatusEnum.LoadedStyles) {
                        foreach (Style firstStyle in firstStyleCollection._styles) {
                            firstStyle.MatchStatus = Style.MatchStatusEnum.Unique;
                        }
                    }
                    if (secondCollectionLoadStatus == LoadStatusEnum.LoadedStyles) {
                        foreach (object item in secondStyleCollection._styles) {
                            Style secondStyle = (Style)item;
                            LocalizedString secondStyleName = secondStyle[0];
                            Style foundStyle = firstStyleCollection.GetStyle(ref secondStyleName);
                            Style.DetermineDifferences(ref secondStyle, ref foundStyle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses a style that this collection cannot find by its locale-0 name, and refuses with
        /// a warning dialog any style that other styles still use as a substyle.
        /// </summary>
        public bool DeleteStyle(ref Style theStyle)
        {
            if (theStyle == null) {
                return false;
            }
            LocalizedString defaultStyleName = theStyle[0];
            if (GetStyle(ref defaultStyleName) == null) {
                return false;
            }
            if (theStyle.Superstyles.Count != 0) {
                string warningText;
                string messageName = "StyleDeleteFailureMessageN";
                defaultStyleName = theStyle[0];
                string styleText = defaultStyleName.Text;
                string item1 = "";
                string item2 = "";
                warningText = SafeLoadString(ref messageName, ref styleText, ref item1, ref item2);
                defaultStyleName.Text = styleText;

                // Each referencing style is listed as "collection name > style name" below the
                // resource message.
                foreach (Style superstyle in theStyle.Superstyles) {
                    warningText += Environment.NewLine;
                    warningText += String.Format("{0} > {1}", superstyle.StyleCollection[0].Text, superstyle[0].Text);
                }
                string captionName = "StyleDeleteResultCaption";
                string captionItem0 = "";
                string captionItem1 = "";
                string captionItem2 = "";
                MessageBox.Show(warningText, SafeLoadString(ref captionName, ref captionItem0, ref captionItem1, ref captionItem2), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Remove the dependency information from the substyles.
            foreach (Style substyle in theStyle.Substyles) {
                substyle.RemoveSuperstyle(ref theStyle);
            }

            // Remove the style's own element from the XmlDocument, then the style from the list.
            theStyle.XmlElement.ParentNode.RemoveChild(theStyle.XmlElement);
            // The element is removed from the XmlDocument first, so the document that Save writes
            // matches the list.
            this._styles.Remove(theStyle);

            this._edited = true;
            return true;
        }

        // Rename the style.
        public bool RenameStyle(ref Style theStyle, ref string theNewName)
        {
            int intLocale = theStyle[0].Locale;
            LocalizedString ls = new LocalizedString(ref intLocale, ref theNewName);

            //check the new name for conflicts
            if (GetStyle(ref ls) != null && String.Compare(theStyle[0].Text, theNewName, true) != 0) {
                string messageName = "RenameStyleConflictMessage";
                string item0 = "";
                string item1 = "";
                string item2 = "";
                string sMessage = SafeLoadString(ref messageName, ref item0, ref item1, ref item2);
                string captionName = "StyleRenameFailedCaption";
                string captionItem0 = "";
                string captionItem1 = "";
                string captionItem2 = "";
                string caption = SafeLoadString(ref captionName, ref captionItem0, ref captionItem1, ref captionItem2);
                MessageBox.Show(sMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            } else {
 
            try {
                // Update this style in the XmlDocument.
                theStyle.XmlElement.SelectSingleNode(string.Format("{0}[@{1}=\"{2}\"]", NameElementName, LanguageAttributeName, theStyle[0].Locale)).InnerText = theNewName;

                // Update all dependents in XmlDocument - i.e. those styles which have this style as a substyle.
                foreach (Style cStyle in theStyle.Superstyles) {
                    XmlElement xmlStyleElement = cStyle.XmlElement;
                    // Matches SubStyle elements anywhere under the referencing style that name
                    // this collection by internal name in the same locale; the text check below
                    // narrows them to references to this style.
                    foreach (XmlNode nodeSubstyle in xmlStyleElement.SelectNodes(string.Format(".//{0}[@{1}=\"{2}\" and @{3}=\"{4}\"]",
                                                                                                SubstyleElementName,
                                                                                                CollectionAttributeName,
                                                                                                theStyle.StyleCollection.InternalName,
                                                                                                LanguageAttributeName,
                                                                                                theStyle[0].Locale.ToString())
                                                                                                )) {
                        // Compared here: a quote in the name would break an XPath.
                        if (nodeSubstyle.InnerText == theStyle[0].Text) {
                            nodeSubstyle.InnerText = theNewName;
                        }
                    }
                    // The referencing style may live in another collection, which is why that
                    // collection's own edited flag is set so its file gets saved as well.
                    cStyle.StyleCollection._edited = true;
                }

                // Update the LocalizedString style object.
                theStyle[0].Text = theNewName;

                this._edited = true;
                return true;
            } catch (Exception exc) {
                // Do nothing.
            }
            }
            return false;
        }

        /// <summary>
        /// Substyles are imported first, each into the collection of this library whose internal
        /// name matches its source collection. A substyle is imported only when it is missing there
        /// or when deepCopy is set, and any failure stops the import with false.
        /// </summary>
        public bool ImportStyle(ref Style theStyle, ref bool deepCopy)
        {
            bool result = false;
            foreach (object item in theStyle.Substyles) {
                Style substyle = (Style)item;
                string substyleCollectionName = substyle.StyleCollection.InternalName;
                StyleCollection substyleCollection = this._styleLibrary.GetStyleCollection(ref substyleCollectionName);
                bool bSubstyleOkay = true;
                LocalizedString substyleName = substyle[0];
                if (substyleCollection.GetStyle(ref substyleName) == null || deepCopy == true) {
                    bSubstyleOkay = substyleCollection.ImportStyle(ref substyle, ref deepCopy);
                }
                if (!bSubstyleOkay) {
                    return false;
                }
            }

            LocalizedString styleName = theStyle[0];
            Style style = this.GetStyle(ref styleName);
            // ImportNode makes a deep copy owned by this collection's document, which is required
            // before the node can be appended here.
            XmlNode nodeLocal = this._xml.ImportNode(theStyle.XmlElement, true);

            if (style == null) {
                try {
                    // Add a reference to the style.
                    _xml.DocumentElement.AppendChild(nodeLocal);
                    StyleCollection thisCollection = this;
                    XmlElement elementLocal = (XmlElement)nodeLocal;
                    Style newStyle = new Style(ref _styleLibrary, ref thisCollection, ref elementLocal);
                    // The dependency graph is built now because its substyles were imported above
                    // and can therefore be resolved.
                    newStyle.BuildStyleDependencyGraph();
                    nodeLocal = elementLocal;
                    result = AddStyle(newStyle);
                } catch (Exception e) {
                    return false;
                }
            } else {

                // The existing style's own node, found by name in any case as GetStyle finds it.
                XmlNode oldStyle = style.XmlElement;

                // Okay, now overwrite the style.
                if (oldStyle != null) {
                    try {
                        // The old node is swapped for the imported copy, and the existing Style
                        // object is refreshed from the source, so references held by other styles
                        // stay valid.
                        _xml.DocumentElement.RemoveChild(oldStyle);
                        _xml.DocumentElement.AppendChild(nodeLocal);
                        result = style.CloneFromSource(ref theStyle, ref nodeLocal);
                    } catch (Exception e) {
                        // Put the old style node back.
                        if (nodeLocal.ParentNode != null) {
                            _xml.DocumentElement.RemoveChild(nodeLocal);
                        }
                        // The old node is re-appended only if the removal above happened,
                        // restoring the previous document content.
                        if (oldStyle.ParentNode == null) {
                            _xml.DocumentElement.AppendChild(oldStyle);
                        }
                        return false;
                    }
                }
            }
            // Set whenever the method reaches this point, even if AddStyle or CloneFromSource
            // returned false.
            this._edited = true;
            return result;
        }

        /// <summary>
        /// Writes only when ReadWriteStatus permits and something was edited. Returns true when no
        /// unsaved edits remain, so an edited read-only, newer or unclassified library returns
        /// false, as does a failed write.
        /// </summary>
        public bool Save()
        {
            if (this.ReadWriteStatus == ReadWriteStatusEnum.ReadWriteFiles) {
                try {
                    if (this._edited) {
                        this._xml.Save(this._path);
                    }
                    this._edited = false;
                } catch (Exception exc) {
                    // Do nothing.
                }
            }
            return !this._edited;
        }

        /// <summary>
        /// Parses lazily in two passes. The first loads the XML and creates a Style for each Style
        /// element directly under the root element named by the internal name. The second builds
        /// dependency graphs only after every style exists, since a style may reference another in
        /// the same collection. Later calls at LoadedStyles do no work. Any failure unloads the
        /// collection and records the error text.
        /// </summary>
        public LoadStatusEnum LoadStyles()
        {
            if (! File.Exists(_path)) {
                return LoadStatusEnum.Unloaded;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            string        errorText = string.Empty;

            try {
                if (this._loadStatus == LoadStatusEnum.LoadedStyleCollection) {
                    // Load file.
                    _xml.Load(_path);

                    // Create styles.
                    Style style;
                    foreach (XmlElement element in this._xml.SelectNodes(string.Format("{0}/{1}", _internalName, StyleElementName))) {
                        XmlElement node = element;
                        style = null;
                        try {
                            StyleCollection thisCollection = this;
                            style = new Style(ref _styleLibrary, ref thisCollection, ref node);
                        } catch (Exception ex) {
                            // The constructor threw, so the exception message becomes the reported
                            // error text.
                            errorText = (style != null) ? style.ErrorText : ex.Message;
                            throw;
                        }

                        AddStyle(style);
                    }

                    this._loadStatus = LoadStatusEnum.LoadedStyleNames;
                }


                if (this._loadStatus == LoadStatusEnum.LoadedStyleNames) {
                    foreach (Style style in _styles) {
                        try {
                            // A failed graph build reports that style's own error text.
                            style.BuildStyleDependencyGraph();
                        } catch (Exception ex) {
                            errorText = style.ErrorText;
                            throw;
                        }
                    }
                    this._loadStatus = LoadStatusEnum.LoadedStyles;
                }
            } catch(Exception exc) {
                // Unload leaves the status at Unloaded, which this method then returns; only
                // Reload makes parsing possible again.
                this.Unload();

                // Show error message.
                this._errorText = errorText;
                // Set DisplayLoadErrors to false to record the error in ErrorText without a
                // dialog.
                if (this._displayLoadErrors) {
                    string sMessage = this._errorText;
                    string captionName = "StyleLibraryErrorCaption";
                    string item0 = "";
                    string item1 = "";
                    string item2 = "";
                    string caption = SafeLoadString(ref captionName, ref item0, ref item1, ref item2);
                    MessageBox.Show(sMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // The cursor is restored on both success and the handled-failure path.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            return this._loadStatus;
        }

        // Unload the current style collection and enable reload.
        public void Unload()
        {
            // Free up collection elements.
            this._version = 0;
            this._styles.Clear();
            this._loadStatus = LoadStatusEnum.Unloaded;
            this._versionStatus = VersionStatusEnum.Unknown;
            this._xml.RemoveAll();
        }

        /// <summary>
        /// Does anything only once styles have been fully loaded.
        /// </summary>
        public void Dump()
        {
            if (this._styles.Count > 0 && this._loadStatus == LoadStatusEnum.LoadedStyles) {
                foreach (Style style in this._styles) {
                    style.Dump();
                }
            }
        }

        // Load the Internal Name for this style collection.
        private bool GetInternalNameAndVersion(ref string theInternalName, ref int theVersion)
        {
            try {
                if (Utilities.oInventorServer != null) {
                    Inventor.StylesManager stylesManager = Utilities.oInventorServer.StylesManager;
                    if (stylesManager != null) {
                        stylesManager.GetStyleLibraryInfo(this._path, out theInternalName, out theVersion);
                        return true;
                    }
                }
            } catch (Exception e) {
                // Do nothing.
            }
            return false;
        }

        // Add a style to the style collection.
        private bool AddStyle(Style theStyle)
        {
            if (_styles.Contains(theStyle)) {
                return false;
            }

            _styles.Add(theStyle);

            return true;
        }

        /// <summary>
        /// Removes only the list entry found by name; unlike DeleteStyle it leaves the XML,
        /// dependency links and edited flag untouched.
        /// </summary>
        public bool RemoveStyle(ref LocalizedString styleName)
        {
            Style style = this.GetStyle(ref styleName);
            if (style == null) {
                return false;
            }

            this._styles.Remove(style);

            return true;
        }

        // Enumerators.
        public enum LoadStatusEnum
        {
            Unknown = 0,
            Unloaded = 1,
            LoadedStyleCollection = 2,
            LoadedStyleNames = 3,
            LoadedStyles = 4
        }

        public enum ReadWriteStatusEnum
        {
            Unknown = 0,
            ReadOnlyFiles = 1,
            ReadWriteFiles = 2
        }

        public enum VersionStatusEnum
        {
            Unknown = 0,
            OlderVersion = 1,
            CurrentVersion = 2,
            NewerVersion = 3
        }

        #region Support Functions
        /// <summary>
        /// Looks up a resource string by name from the style resources through the shared utility,
        /// passing along the three item strings.
        /// </summary>
        private static String SafeLoadString(ref string strName, [Optional, DefaultParameterValue("")]  ref string item0, [Optional, DefaultParameterValue("")]  ref string item1, [Optional, DefaultParameterValue("")]  ref string item2)
        {
            var resources = StyleManager.StyleResources; 
            return Utilities.SafeLoadString(ref resources, ref strName, ref item0, ref item1, ref item2);
        }
        #endregion
    }
}
