/*
 * Holds the state of a PDF export dialog for WPF data binding: commands set from outside, the
 * attribute tree, views, attached files, template and output paths, and export options, each
 * raising PropertyChanged when assigned. The validation properties hold no state; they check the
 * file system each time they are read. For that reason the TemplateFile and OutputPath setters
 * also announce the error, tooltip and colour names that depend on them. The view list is watched
 * both as a collection and item by item, so toggling IsIncluded on any view re-announces
 * ExportScopeWarningVisibility. Changing the export scope re-announces it as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RalleVan.Properties;

namespace RalleVan
{
    public class PdfExportViewModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the font settings once; they have no setters afterwards. Every other field starts
        /// at its default (null, false or 0) except attachedFiles, until the owner assigns it.
        /// </summary>
        public PdfExportViewModel(FontFamily fontFamily
            , double fontSize)
        {
            this.fontFamily = fontFamily;
            this.fontSize = fontSize;
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region commands

        /// <summary>
        /// The view model gives these commands no behaviour of its own. The setter raises a
        /// notification so that bindings made before the command is assigned still pick it up.
        /// </summary>
        public ICommand PublishCommand { get { return publishCommand; } set { publishCommand = value; FirePropertyChanged("PublishCommand"); } }
        public ICommand HelpCommand { get { return helpCommand; } set { helpCommand = value; FirePropertyChanged("HelpCommand"); } }
        public ICommand CancelCommand { get { return cancelCommand; } set { cancelCommand = value; FirePropertyChanged("CancelCommand"); } }
        public ICommand TemplateFileBrowseCommand { get { return templateFileBrowseCommand; } set { templateFileBrowseCommand = value; FirePropertyChanged("TemplateFileBrowseCommand"); } }
        public ICommand OutputLocationBrowseCommand { get { return outputLocationBrowseCommand; } set { outputLocationBrowseCommand = value; FirePropertyChanged("OutputLocationBrowseCommand"); } }
        public ICommand SelectAllAttributesWithValuesCommand { get { return selectAllAttributesWithValuesCommand; } set { selectAllAttributesWithValuesCommand = value; FirePropertyChanged("SelectAllAttributesWithValuesCommand"); } }
        public ICommand ToggleAttributeSelectionCommand { get { return toggleAttributeSelectionCommand; } set { toggleAttributeSelectionCommand = value; FirePropertyChanged("ToggleAttributeSelectionCommand"); } }
        public ICommand ToggleViewSelectionCommand { get { return toggleViewSelectionCommand; } set { toggleViewSelectionCommand = value; FirePropertyChanged("ToggleViewSelectionCommand"); } }
        public ICommand ShowStepFileOptionsCommand { get { return showStepFileOptionsCommand; } set { showStepFileOptionsCommand = value; FirePropertyChanged("ShowStepFileOptionsCommand"); } }
        public ICommand ShowAttachmentsCommand { get { return showAttachmentsCommand; } set { showAttachmentsCommand = value; FirePropertyChanged("ShowAttachmentsCommand"); } }
        #endregion
        #region public properties

        /// <summary>
        /// Replacing the collection raises a notification, but changes to the items inside it are
        /// not watched here.
        /// </summary>
        public ObservableCollection<AttributeTreeItem> AttributeTree { get { return attributeTree; } set { attributeTree = value; FirePropertyChanged("AttributeTree"); } }
        public ObservableCollection<ViewItem> Views
        {
            get
            {
                return views;
            }
            set
            {
                // Handlers are detached from the old collection and its items before the field is
                // replaced. Later changes to that old list then no longer re-announce the warning
                // on this view model.
                if (views != null)
                {
                    views.CollectionChanged -= ViewsCollectionChanged;
                    UnsubscribeFromViewPropertyChanges(views);
                }
                views = value;
                FirePropertyChanged("Views");
                // Views may be set to null, so subscription happens only for a real collection.
                if (views != null)
                {
                    views.CollectionChanged += ViewsCollectionChanged;
                    SubscribeToViewPropertyChanges(views);
                }
            }
        }

        /// <summary>
        /// Each item gets the handler so that a change to its IsIncluded flag reaches this view
        /// model. The collection's own event only reports items being added or removed.
        /// </summary>
        private void SubscribeToViewPropertyChanges(IEnumerable<ViewItem> collection)
        {
            foreach (var item in collection)
            {
                item.PropertyChanged += this.ViewPropertyChanged;
            }
        }

        private void UnsubscribeFromViewPropertyChanges(IEnumerable<ViewItem> collection)
        {
            foreach (var item in collection)
            {
                item.PropertyChanged -= this.ViewPropertyChanged;
            }
        }

        /// <summary>
        /// NewItems and OldItems are each null unless the change supplies them. On a Replace both
        /// are filled, so the incoming view is subscribed and the outgoing one unsubscribed.
        /// </summary>
        private void ViewsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                SubscribeToViewPropertyChanges(e.NewItems.Cast<ViewItem>());
            if (e.OldItems != null)
                UnsubscribeFromViewPropertyChanges(e.OldItems.Cast<ViewItem>());
        }

        /// <summary>
        /// Only IsIncluded affects the warning, so other item properties are ignored. Nothing is
        /// stored here because the warning is computed when it is read.
        /// </summary>
        private void ViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewItem.IsIncluded))
            {
                this.FirePropertyChanged(nameof(this.ExportScopeWarningVisibility));
            }
        }

        public string TemplateFile
        {
            get
            {
                return templateFile;
            }
            set
            {
                // Any string is accepted, including null. Problems surface through
                // TemplateFileError and the properties built on it, which is why those names are
                // announced here too.
                templateFile = value;
                FirePropertyChanged("TemplateFile");
                FirePropertyChanged("TemplateFileColor");
                FirePropertyChanged("TemplateFileError");
                FirePropertyChanged("TemplateFileTooltip");

            }
        }

        public string OutputPath
        {
            get { return outputPath; }
            set
            {
                outputPath = value;
                FirePropertyChanged("OutputPath");
                FirePropertyChanged("OutputPathColor");
                FirePropertyChanged("OutputPathError");
                FirePropertyChanged("OutputPathTooltip");
            }
        }

        /// <summary>
        /// Set directly by bindings, with no checks.
        /// </summary>
        public bool OpenPdfAutomatically { get { return openPdfAutomatically; } set { openPdfAutomatically = value; FirePropertyChanged("OpenPdfAutomatically"); } }
        public bool AttachStepFile { get { return attachStepFile; } set { attachStepFile = value; FirePropertyChanged("AttachStepFile"); } }
        /// <summary>
        /// The handler is copied to a local so that the null check and the call use the same
        /// delegate, even if a subscriber detaches in between.
        /// </summary>
        private void FirePropertyChanged([System.ComponentModel.Localizable(false)] string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<AttachedFileItem> AttachedFiles { get { return attachedFiles; } set { attachedFiles = value; FirePropertyChanged("AttachedFiles"); } }
        /// <summary>
        /// Stored as given; no range is enforced here.
        /// </summary>
        public int MeshQuality { get { return meshQuality; } set { meshQuality = value; FirePropertyChanged("MeshQuality"); } }

        public bool IsExportScopeLimitedToVisibleEntities
        {
            get { return isExportScopeLimitedToVisibleEntities; }
            set
            {
                isExportScopeLimitedToVisibleEntities = value;
                FirePropertyChanged(nameof(this.IsExportScopeLimitedToVisibleEntities));
                FirePropertyChanged(nameof(this.IsExportScopeNotLimitedToVisibleEntities));
                FirePropertyChanged(nameof(this.ExportScopeWarningVisibility));
            }
        }

        /// <summary>
        /// Mirror of IsExportScopeLimitedToVisibleEntities, for binding a second option control.
        /// Setting this to false stores true in the underlying flag, and the notifications for both
        /// names come from that property's setter.
        /// </summary>
        public bool IsExportScopeNotLimitedToVisibleEntities
        {
            get { return !this.IsExportScopeLimitedToVisibleEntities; }
            set { this.IsExportScopeLimitedToVisibleEntities = !value; }
        }
        public Visibility ExportScopeWarningVisibility
        {
            get
            {
                // Views is read only when the scope is limited, because the && stops early. For
                // example, if the scope is limited and all three views have IsIncluded false, the
                // result is Visible. If one view is included, or the scope is unlimited, the
                // result is Hidden, which still keeps the element's layout space.
                if (this.IsExportScopeLimitedToVisibleEntities && !this.Views.Any(v => v.IsIncluded))
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        #endregion

        #region properties not exposed in UI

        /// <summary>
        /// Kept only in this property; nothing in this class reads it.
        /// </summary>
        public BindingList<string> RecentTemplateFiles { get { return recentTemplateFiles; } set { recentTemplateFiles = value; FirePropertyChanged("RecentTemplateFiles"); } }

        #endregion

        #region validation

        public string TemplateFileTooltip
        {
            get
            {
                var error = this.TemplateFileError;
                
                // An empty error means the file is valid, so the tooltip shows the path itself.
                // Otherwise it shows the error text.
                return error == "" ? this.TemplateFile : error;
            }
        }
        /// <summary>
        /// return error string, or empty "" string if file is valid
        /// exception information in case of exception, otherwise empty if no error or error string
        /// </summary>
        public string TemplateFileError
        {
            get
            {
                try
                {
                    // An unset path gets the same message as a path that does not exist.
                    if (string.IsNullOrEmpty(TemplateFile))
                        return Resources.The_template_file_does_not_exist_;
                    // The FileInfo constructor can throw for a malformed path. The catch below
                    // turns that exception's message into the error text instead of letting it
                    // escape a binding.
                    var fileInfo = new FileInfo(TemplateFile);
                    if (!fileInfo.Exists)
                        return Resources.The_template_file_does_not_exist_;
                    return "";
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        public Brush TemplateFileColor
        {
            get
            {
                // A new brush is built on every read. The colour follows the same empty-string
                // test as the tooltip: an empty error gives the system text colour, and any error
                // gives red.
                return TemplateFileError == "" ? new SolidColorBrush(SystemColors.ControlTextColor) : new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        public string OutputPathTooltip
        {
            get
            {
                var error = this.OutputPathError;
                
                return error == "" ? this.OutputPath : error;
            }
        }

        /// <summary>
        /// return error string, or empty "" string if file is valid
        /// exception information in case of exception, otherwise empty if no error or error string
        /// </summary>
        public string OutputPathError
        {
            get
            {
                try
                {
                    // As with the template file, null or empty is reported as a missing path.
                    if (string.IsNullOrEmpty(OutputPath))
                        return Resources.The_output_path_does_not_exist_;
                    // Only the parent folder must exist; the PDF file itself is not required yet.
                    // For example, "C:\out\report.pdf" passes when "C:\out" exists and the
                    // extension matches. A root such as "C:\" gives a null directory name and is
                    // rejected. A bare "report.pdf" gives an empty directory name, which
                    // DirectoryInfo rejects by throwing, and that error is caught below.
                    var directoryName = Path.GetDirectoryName(OutputPath);
                    if (directoryName == null || !new DirectoryInfo(directoryName).Exists)
                        return Resources.The_output_path_does_not_exist_;
                    // The folder is checked first, so a path with both a missing folder and a
                    // wrong extension reports the folder. The comparison ignores case, so ".PDF"
                    // passes.
                    if (!OutputPath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                        return Resources.TheOutputPathShouldEndWithPdf;
                    return "";
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        public Brush OutputPathColor
        {
            get
            {
                // Same rule as TemplateFileColor: red whenever OutputPathError is not empty.
                return OutputPathError == "" ? new SolidColorBrush(SystemColors.ControlTextColor) : new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        /// <summary>
        /// The font values are fixed in the constructor, so no change notification is needed for
        /// them.
        /// </summary>
        public FontFamily FontFamily { get { return fontFamily; } }
        public double FontSize { get { return fontSize; } }

        #endregion

        #region Fields

        private ObservableCollection<AttributeTreeItem> attributeTree;
        private ObservableCollection<ViewItem> views;
        private string templateFile;
        private string outputPath;
        private bool openPdfAutomatically;
        private bool attachStepFile;
        private System.Windows.Input.ICommand publishCommand;
        private System.Windows.Input.ICommand helpCommand;
        private System.Windows.Input.ICommand cancelCommand;
        private System.Windows.Input.ICommand templateFileBrowseCommand;
        private System.Windows.Input.ICommand outputLocationBrowseCommand;
        private System.Windows.Input.ICommand selectAllAttributesWithValuesCommand;
        private System.Windows.Input.ICommand toggleAttributeSelectionCommand;
        private System.Windows.Input.ICommand toggleViewSelectionCommand;
        private System.Windows.Input.ICommand showStepFileOptionsCommand;
        private System.Windows.Input.ICommand showAttachmentsCommand;
        /// <summary>
        /// The only collection that is created up front, so AttachedFiles starts empty rather than
        /// null.
        /// </summary>
        private ObservableCollection<AttachedFileItem> attachedFiles = new ObservableCollection<AttachedFileItem>();
        private int meshQuality;
        private BindingList<string> recentTemplateFiles;
        /// <summary>
        /// Defaults to false, meaning the export is not limited to visible entities and the warning
        /// stays hidden.
        /// </summary>
        private bool isExportScopeLimitedToVisibleEntities;
        private readonly FontFamily fontFamily;
        private readonly double fontSize;

        #endregion
    }
}
