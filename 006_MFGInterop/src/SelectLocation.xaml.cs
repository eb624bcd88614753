/*
 * A WPF side-panel control that collects everything needed to send the active Inventor part or
 * assembly to a cloud hub: the hub, the target project or folder, the file name, and, for
 * assemblies, which components go in. The constructor fills labels, sets the default name and
 * selection mode, then queues StartOver, which downloads hubs. A hub choice then flows through
 * RefreshProjects, DownloadProjects and DownloadContainerContent into the per-hub cache shared
 * with WorkflowState. RefreshProjectFolderTreeAndSelection binds that cache to the tree. Tree and
 * name changes pass through RefreshExistingFileState and RefreshUploadButtonState, which gate
 * cmdUpload, and upload ends in OnCreate or OnEdit.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Autodesk.DesktopConnector.API;
using Autodesk.Forge.Dm.Client;
using Autodesk.Http;
using Inventor;
using Autodesk.UIModel;
using Autodesk.WipDm.Client;
using MFGInterop.Configuration;
using MFGInterop.Properties;
using MFGInterop.Utilities;
using Application = System.Windows.Application;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using File = System.IO.File;
using HttpResponseException = Autodesk.Http.HttpResponseException;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using UserControl = System.Windows.Controls.UserControl;
using MFGInterop.Support;

namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for SelectLocation.xaml
    /// </summary>
    public sealed partial class SelectLocation
    {
        /// <summary>
        /// Bindable error flag, false by default. RefreshUploadButtonState keeps the upload button
        /// disabled while it is true.
        /// </summary>
        public static readonly DependencyProperty ErrStateProperty = DependencyProperty.Register("ErrState",
            typeof (bool), typeof (SelectLocation),
            new PropertyMetadata(false));

        public static readonly DependencyProperty ErrTextProperty = DependencyProperty.Register("ErrText",
            typeof (string), typeof (SelectLocation),
            new PropertyMetadata(""));

        /// <summary>
        /// Registry value name under which OnCreate stores the id of the hub last uploaded to.
        /// RefreshHubs reads it back as the default combo selection when the combo has no current
        /// choice.
        /// </summary>
        private const string LAST_USED_HUB = "LastUsedHub";
        /// <summary>
        /// Extension shown next to the name box and appended by GetCurrentName. TargetName also
        /// forces it onto assembly names, so every upload is named as a part file.
        /// </summary>
        private const string FILE_EXTENSION = ".ipt";

        /// <summary>
        /// Folder URN that OnCreate resolves from the selected tree item and passes as the upload
        /// destination.
        /// </summary>
        private string _lastUsedFolder;

        /// <summary>
        /// Cancellation source for general communication. CancelAnyComm cancels, disposes and
        /// clears it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Created lazily by CancelListingToken and handed to every GetFolderContent call.
        /// CancelFolderListing stops all folder listings in flight at once.
        /// </summary>
        private CancellationTokenSource _cancellationListingTokenSource;

        /// <summary>
        /// Hub id to reselect after the combo is rebuilt. It is filled by
        /// PrepareComboForDownloading and read by UpdateCombo.
        /// </summary>
        private string _savedHubsState;
        /// <summary>
        /// Hubs in the same order as cboHubs items, because UpdateCombo adds them in list order.
        /// CurrentSelectedHub and PrepareComboForDownloading index it by the combo's SelectedIndex.
        /// </summary>
        private List<HubItem> _teamHubs;

        /// <summary>
        /// Snapshot of containers that were expanded before a reload. Newly downloaded items
        /// matched with IsEqualTo get IsExpanded restored, so a refresh keeps the tree open where
        /// it was.
        /// </summary>
        private List<CloudItem> _oldExpandedContainerItemList = new List<CloudItem>();
        /// <summary>
        /// Per-hub project trees keyed by hub id, taken from WorkflowState so they outlive this
        /// control. A forced reload sets the hub's entry to null before downloading it again.
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<CloudItem>> _hub2Projects;

        /// <summary>
        /// Current destination: a project, a folder, or a file, in which case its parent container
        /// is used. It is restored from WorkflowState and rebound to fresh objects as downloads
        /// find equal items.
        /// </summary>
        private CloudItem _selectedItemForTargetLocation;

        /// <summary>
        /// True while UpdateCombo rebuilds the hub combo. CboHubs_SelectionChanged then ignores the
        /// selection events that Items.Clear and SelectedIndex raise.
        /// </summary>
        private bool _insideUpdateCombo;

        /// <summary>
        /// Lineage URN of a versioned file in the target container whose name matches the current
        /// one. OnCreate updates that lineage instead of creating a new file when the state is
        /// Existing and this is non-null.
        /// </summary>
        private string _foundLineage;

        /// <summary>
        /// Result of checking the current name against the target container. The field starts at
        /// Initializing, its default value, and RefreshExistingFileState and EnsureUniqueFileName
        /// move it to Existing or NoExisting.
        /// </summary>
        private enum FileExistsState
        {
            Initializing,
            Discovering,
            Existing,
            NoExisting
        }

        private FileExistsState _fileState;

        /// <summary>
        /// Persisted data of the node being edited. When non-null the control is in edit mode:
        /// InitializeForEdit hides the location expanders, upload runs OnEdit, and a folder
        /// selection is not required.
        /// </summary>
        private readonly IFINodePersistData _editData;

        /// <summary>
        /// Set once the user types in the name box. After that, hub or tree changes no longer
        /// replace or auto-number the name.
        /// </summary>
        private bool _bFileNameChangedByUser;
        /// <summary>
        /// Cleared by SetFileNameNoHandler so that assigning the name from code does not count as a
        /// user edit.
        /// </summary>
        private bool _bNameChangedHandlerEnabled = true;

        public bool ErrState
        {
            get { return (bool) GetValue(ErrStateProperty); }
            set { SetValue(ErrStateProperty, value); }
        }

        public string ErrText
        {
            get { return GetValue(ErrTextProperty) as string; }
            set { SetValue(ErrTextProperty, value); }
        }

        /// <summary>
        /// Returns the document's file name. An assembly such as "Gearbox.iam" becomes
        /// "Gearbox.ipt", and a part name is kept as it is. Returns null when the document or its
        /// path is null.
        /// </summary>
        public static string TargetName(_Document doc)
        {
            var fullFileName = doc?.FullFileName;
            if (fullFileName != null)
            {
                var name = Path.GetFileName(fullFileName);
                if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                    name = Path.ChangeExtension(name, FILE_EXTENSION);
                return name;
            }
            return null;
        }

        public SelectLocation(FusionWorkspace fusionWorkspace, IFINodePersistData editData = null)
        {
            _editData = editData;

            InitializeComponent();

            // Created here so that the first CancelAnyComm, reached through StartOver, has a
            // source to cancel.
            _cancellationTokenSource = new CancellationTokenSource();

            TitleText.Text = GetTitleForFSWorkspace(fusionWorkspace);

            SelectionExpanderText.Text = Properties.Resources.SelectionExpanderLabel;
            CopyLocationText.Text = Properties.Resources.CopyLocationLabel;
            TeamText.Text = Properties.Resources.TeamLabel;
            ProjectText.Text = Properties.Resources.ProjectLabel;
            cmdCancel.Content = Properties.Resources.CancelButton;
            cmdUpload.Content = Properties.Resources.UploadNewFileTitle;
            FileNameLabel.Text = Properties.Resources.SL_FileName;
            ExistingFileNameWarningLabel.Text = Properties.Resources.SL_Warning;
            InvalidFileNameWarningLabel.Text = Properties.Resources.BadFileName;
            HubsWarningLabel.Text = Properties.Resources.HubWarningLabel;
            SelectedLocationTitle.Text = Properties.Resources.SelectedFolderText;
            TooManyCompsMsg.Text = Properties.Resources.ComponentLimitMessage;
            SelectionTypeLabel.Text = Properties.Resources.Selection_SelectionType;
            AllVisiblePartsText.Text = Properties.Resources.Selection_SelectedAllParts;
            SelectedPartsText.Text = Properties.Resources.Selection_SelectedParts;

            var fusionTeamToolTip = FusionTeamInformationImage.ToolTip as ToolTip;
            if (fusionTeamToolTip != null)
                fusionTeamToolTip.Content = Properties.Resources.FusionTeamInformation_Tooltip;

            FusionLaunchExpanderText.Text = Properties.Resources.FusionLaunchLabel;
            LaunchFusionText.Text = Properties.Resources.LaunchFusionWhenCompleteLabel;

            FusionTeamTreeViewRefreshButton.ToolTip = Properties.Resources.RefreshButtonTooltip;
            CreateFolderButton.ToolTip = Properties.Resources.NewFolderButtonTooltip;

            // The launch checkbox starts from the stored preference, which OnCreate writes back on
            // every upload.
            LaunchFusionCheckBox.IsChecked = MFGInteropAddInServer.Instance.IsLaunchFusionAfterUploadComplete();

            // Shares the cache and last destination with WorkflowState, so reopening the panel
            // starts from the previous tree and selection.
            _hub2Projects = WorkflowState.Hub2Projects;
            _selectedItemForTargetLocation = WorkflowState.SelectedItem;

            // Default name comes from the document the command started on, with the extension
            // split off. FileNameExt then always shows the fixed part extension.
            var fileName = SeparateNameExt(TargetName(MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument));
            SetFileNameNoHandler(fileName.Item1);
            FileNameExt.Text = FILE_EXTENSION;
            // Resetting the user flag lets EnsureUniqueFileName and later hub or tree changes
            // still rename automatically.
            _bFileNameChangedByUser = false;
            EnsureUniqueFileName();

            // Component selection applies only when the active document is an assembly and a
            // command is running. Otherwise the whole selection expander is hidden.
            if (MFGInteropAddInServer.Instance.ActiveCommand != null && MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument?.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                MFGInteropAddInServer.Instance.ActiveCommand.SelectionChanged += ActiveCommand_SelectionChanged;

                var totalCompNum = MFGInteropAddInServer.Instance.ActiveCommand?.TotalComponentCount ?? 0;
                var selectCompNum = MFGInteropAddInServer.Instance.ActiveCommand?.SelectedComponentCount ?? 0;

                // Example with total below MAX_RECOMMENDED_COMPONENTS and nothing preselected: all
                // visible parts is checked and selected parts is not. Reaching the recommended
                // limit, or having a preselection, checks selected parts. All visible parts is
                // disabled once total exceeds MAX_COMPONENTS.
                btnAllVisibleParts.IsChecked = totalCompNum < Constants.MAX_RECOMMENDED_COMPONENTS;
                btnSelectedParts.IsChecked = totalCompNum >= Constants.MAX_RECOMMENDED_COMPONENTS || selectCompNum > 0;
                btnAllVisibleParts.IsEnabled = totalCompNum <= Constants.MAX_COMPONENTS;

                // Between the two limits the selected-parts option gets the label that marks it as
                // recommended.
                if (totalCompNum >= Constants.MAX_RECOMMENDED_COMPONENTS && totalCompNum <= Constants.MAX_COMPONENTS)
                {
                    btnSelectedParts.Content = Properties.Resources.Selection_SelectedPartsRecommended;
                }

                // Selection starts only when creating and no interaction is already active. The
                // argument is true for a small assembly with no preselection, matching the
                // all-visible default.
                if (_editData == null && MFGInteropAddInServer.Instance.ActiveCommand != null && !(MFGInteropAddInServer.Instance.ActiveCommand.Interaction?.IsActive ?? false))
                {
                    MFGInteropAddInServer.Instance.ActiveCommand?.StartSelection(totalCompNum < Constants.MAX_RECOMMENDED_COMPONENTS && selectCompNum == 0);
                    EnableSelecting();
                }
            }
            else
            {
                SelectionExpander.Visibility = Visibility.Collapsed;
            }

            if (_editData != null)
                InitializeForEdit();

            // The short delay plus Dispatcher.Invoke runs StartOver on the UI thread after the
            // constructor has returned. Hub downloading therefore begins once the control is
            // constructed.
            Task.Delay(10).ContinueWith(_ => Dispatcher.Invoke(StartOver));
        }

        /// <summary>
        /// Raised by the running command whenever the pick set changes. The warning, the select
        /// button counter and the upload gate all follow the new count.
        /// </summary>
        private void ActiveCommand_SelectionChanged(object sender, CreateEditNodeCmd.SelectionChangeEventArgs e)
        {
            RefreshTooManyCompsUI(e.SelectionCount);
            RefreshSelectButton(e.SelectionCount);
            RefreshUploadButtonState();
        }

        /// <summary>
        /// Cancels anything pending, reloads hubs, and reapplies the radio button colours, which
        /// depend on the current theme.
        /// </summary>
        public void StartOver()
        {
            CancelAnyComm();
            RefreshHubs();

            RefreshRadioButtonUI(btnAllVisibleParts);
            RefreshRadioButtonUI(btnSelectedParts);
        }

        /// <summary>
        /// Maps the target workspace to a title. The generative, simulation and manufacturing cases
        /// get their own strings, and any other value falls back to the design and modeling title.
        /// </summary>
        private static string GetTitleForFSWorkspace(FusionWorkspace fsWorkspace)
        {
            switch (fsWorkspace)
            {
                case FusionWorkspace.eGenerativeStructuralComponent:
                case FusionWorkspace.eGenerativeFluidPath:
                    return Properties.Resources.SelectLocationTitleGenreative;
                case FusionWorkspace.eSimulationThermal:
                case FusionWorkspace.eSimulationThermalStress:
                case FusionWorkspace.eSimulationDynamicEventSimulation:
                case FusionWorkspace.eSimulationShapeOptimization:
                case FusionWorkspace.eSimulationNonlinearStaticStress:
                case FusionWorkspace.eSimulationPlasticInjectionMolding:
                case FusionWorkspace.eSimulationStaticStress:
                case FusionWorkspace.eSimulationStructuralBuckling:
                case FusionWorkspace.eSimulationModalFrequencies:
                case FusionWorkspace.eSimulationElectronicsCooling:
                case FusionWorkspace.eSimulationQuasiStaticEventSimulation:
                    return Properties.Resources.SelectLocationTitleSimulation;
                case FusionWorkspace.eManufactureAdditive:
                case FusionWorkspace.eManufactureSubtractive:
                case FusionWorkspace.eManufactureManualInspection:
                    return Properties.Resources.SelectLocationTitleManufacturing;
                default:
                    return Properties.Resources.SelectLocationTitleDesignModeling;
            }
        }

        /// <summary>
        /// Setting the state also enables upload exactly when the state is NoExisting.
        /// RefreshUploadButtonState may override that right after with its stricter checks.
        /// </summary>
        private FileExistsState FileState
        {
            get { return _fileState; }
            set
            {
                _fileState = value;
                cmdUpload.IsEnabled = _fileState == FileExistsState.NoExisting;
            }
        }

        /// <summary>
        /// Cancels, disposes and clears both sources. Calling it with nothing pending does nothing,
        /// so every refresh path calls it freely before starting new work.
        /// </summary>
        private void CancelAnyComm()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            CancelFolderListing();
        }
        private void CancelFolderListing()
        {
            if (_cancellationListingTokenSource != null)
            {
                _cancellationListingTokenSource.Cancel();
                _cancellationListingTokenSource.Dispose();
                _cancellationListingTokenSource = null;
            }
        }

        /// <summary>
        /// A new listing source is created on first use after each cancellation. Later listings
        /// thus get a fresh token instead of an already-cancelled one.
        /// </summary>
        private CancellationToken CancelListingToken
        {
            get
            {
                if (_cancellationListingTokenSource == null)
                {
                    _cancellationListingTokenSource = new CancellationTokenSource();
                }
                return _cancellationListingTokenSource.Token;
            }
        }

        /// <summary>
        /// Leaving the panel stops all downloads. The async methods also check WasDeactivated
        /// before touching the UI.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            CancelAnyComm();
        }

        private void RefreshHubs()
        {
            if (WasDeactivated)
                return;
            CancelAnyComm();

            // Remembers the current hub, or the registry default, then shows a disabled
            // placeholder while hubs download.
            PrepareComboForDownloading(cboHubs, _teamHubs, ref _savedHubsState, MFGInteropAddInServer.Instance.GetRegStrValue(LAST_USED_HUB));

            DownloadHubs();
        }

        /// <summary>
        /// Async void, so all failures must be handled here. An empty hub list opens the team setup
        /// pane. Otherwise the combo is rebuilt, the selected hub becomes active, and its projects
        /// are force-reloaded.
        /// </summary>
        private async void DownloadHubs()
        {
            if (WasDeactivated)
                return;

            ShowRunningLine();
            FusionTeamTreeViewRefreshButton.IsEnabled = false;
            try
            {
                // Awaited on the UI context, so _teamHubs is replaced before the combo is rebuilt
                // from it.
                _teamHubs = await CloudService.Instance().GetHubs();

                if (_teamHubs == null || _teamHubs.Count == 0)
                {
                    Dispatcher.Invoke(() => SidePanel.Instance.ShowSidePanel(WorkflowState.GetTeamSetupPane()));
                    FusionTeamTreeViewRefreshButton.IsEnabled = true;
                }
                else
                {
                    // make selection so that project folders show up
                    Dispatcher.Invoke(() =>
                    {
                        cboHubs.IsEnabled = true;
                        UpdateCombo(cboHubs, _teamHubs, _savedHubsState);

                        var hub = CurrentSelectedHub();
                        CloudService.Instance().SetActiveHub(hub);
                        RefreshProjects(hub?.Id, false, true);
                    });
                }
            }
            catch (Exception e)
            {
                FusionTeamTreeViewRefreshButton.IsEnabled = true;
                // A cancellation that was requested is silent. Other cancellations, such as
                // timeouts, fall through to the error pane with the exception text.
                if (e is TaskCanceledException && ((TaskCanceledException)e).CancellationToken.IsCancellationRequested)
                    return;

                Dispatcher.Invoke(() =>
                {
                    SidePanel.Instance.ShowSidePanel(new MessagePane(Properties.Resources.ErrorTitle,
                            Properties.Resources.ErrorMsgCantAccessTeamProject + GetErrorStrFromException(e)));
                });
            }
        }

        /// <summary>
        /// A combo that has items but is disabled is already downloading, so the saved state is
        /// left alone. Otherwise the current item's id, or the default, is kept for UpdateCombo,
        /// and the combo shows one italic placeholder item.
        /// </summary>
        private void PrepareComboForDownloading<T>(Selector cbo, IReadOnlyList<T> arr, ref string savedHubsState, string defaultValue) where T: ForgeEntityItem
        {
            if (cbo.HasItems && !cbo.IsEnabled)
                return;

            // Assumes the combo items line up with arr. UpdateCombo builds them in the same order.
            if (cbo.HasItems && cbo.SelectedIndex >= 0)
                savedHubsState = arr[cbo.SelectedIndex].Id;
            else
                savedHubsState = defaultValue;

            cbo.IsEnabled = false;
            cbo.Items.Clear();
            cbo.Items.Add(Properties.Resources.DownloadingCboText);
            cbo.SelectedIndex = 0;
            cbo.FontStyle = FontStyles.Italic;
            // A hub switch makes pending folder listings useless, so they are cancelled here.
            CancelFolderListing();
        }

        /// <summary>
        /// Walks the whole tree depth first, adding every expanded container. Collapsed containers
        /// are still searched, because their children may be expanded.
        /// </summary>
        private static void CollectExpandedContainerItems(IReadOnlyCollection<CloudItem> collection, ref List<CloudItem> expandedContainerItems)
        {
            if (collection == null || expandedContainerItems == null)
                return;

            foreach (var ci in collection)
            {
                if (ci is ContainerItem containerItem)
                {
                    if (containerItem.IsExpanded)
                        expandedContainerItems.Add(containerItem);
                    
                    CollectExpandedContainerItems(containerItem.Children, ref expandedContainerItems);
                }
            }
        }

        /// <summary>
        /// ContainerFromItem returns containers only for generated items. Objects inside collapsed
        /// or not yet generated branches therefore give null, and callers treat null as nothing to
        /// change.
        /// </summary>
        public static TreeViewItem FindTviFromObject(ItemsControl ic, object o)
        {
            if (ic == null || o == null)
            {
                return null;
            }
            // Search for the object model in first level children (recursively)
            var tvi = ic.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;

            if (tvi != null)
            {
                return tvi;
            }
            // Loop through user object models
            foreach (var item in ic.Items)
            {
                tvi = FindTviFromObject(ic.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem, o);
                if (tvi != null)
                {
                    return tvi;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true on success or on a requested cancellation, so callers do not show the
        /// empty-hub warning. Returns false on other errors or deactivation. A non-forced call with
        /// a non-empty cached list returns immediately without any request.
        /// </summary>
        private async Task<bool> DownloadProjects(string hubId, bool bForceUpdate = false)
        {
            if (bForceUpdate)
            {
                if (_hub2Projects.ContainsKey(hubId))
                {
                    // Before a forced reload the expanded containers are recorded, so the rebuilt
                    // tree can reopen them.
                    _oldExpandedContainerItemList.Clear();
                    CollectExpandedContainerItems(_hub2Projects[hubId], ref _oldExpandedContainerItemList);
                    _hub2Projects[hubId] = null;
                }
            }
            else if (_hub2Projects.ContainsKey(hubId) && _hub2Projects[hubId].Count > 0)
                return true;

            try
            {
                var projects = await CloudService.Instance().GetProjects(hubId);

                if (WasDeactivated)
                    return false;

                // A fresh collection replaces the cached one, and the tree sees it only when the
                // next rebind assigns it.
                _hub2Projects[hubId] = new ObservableCollection<CloudItem>();
                foreach (var prj in projects)
                {
                    var item = _oldExpandedContainerItemList.Find(it => it.IsEqualTo(prj));
                    // Expansion is restored only when the matched old item was also a project.
                    prj.IsExpanded = item is ProjectItem;
                    // Permission is queried one project at a time inside the loop. Project items
                    // cannot be downloaded in parallel.
                    prj.HasWritePermission = await FusionTeam.HasWritePermissionToFolder(prj.Id, prj.RootFolderUrn);
                    _hub2Projects[hubId].Add(prj);

                    // Rebinds the remembered target to the new object, so selection survives the
                    // reload.
                    if (prj.IsEqualTo(_selectedItemForTargetLocation))
                    {
                        _selectedItemForTargetLocation = prj;
                        _selectedItemForTargetLocation.IsSelected = true;
                    }
                }

                // Each project's top-level folders are listed at the same time, all within this
                // one hub.
                var folderTasks = new List<Task>();
                foreach (var t in _hub2Projects[hubId])
                {
                    folderTasks.Add(DownloadFolders(t as ProjectItem, _selectedItemForTargetLocation));
                }
                await Task.WhenAll(folderTasks);
            }
            catch (TaskCanceledException e)
            {
                return e.CancellationToken.IsCancellationRequested;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Projects are the top of the tree. For deeper items it walks Parent to the root and
        /// returns that root if it is a project, otherwise null.
        /// </summary>
        private ProjectItem GetRootProject(CloudItem cloudItem)
        {
            if (cloudItem == null)
                return null;

            if (cloudItem is ProjectItem projectItem)
                return projectItem;

            while (cloudItem.Parent != null)
                cloudItem = cloudItem.Parent;

            return cloudItem as ProjectItem;
        }

        /// <summary>
        /// Loads one container and, when asked, one more level of subfolders. The inner calls use
        /// the default false. A null parent counts as success, and errors give true only for a
        /// requested cancellation.
        /// </summary>
        private async Task<bool> DownloadFolders(ContainerItem parent, CloudItem selectedItem, bool bFetchChildRecursively = false)
        {
            if (parent == null)
            {
                return true;
            }

            try
            {
                await DownloadContainerContent(parent, selectedItem);
                if (bFetchChildRecursively)
                {
                    var folderTasks = new List<Task>();
                    foreach (var t in parent.Children)
                    {
                        if (t is FolderItem subFolder)
                        {
                            folderTasks.Add(DownloadFolders(subFolder, selectedItem));
                        }
                    }
                    await Task.WhenAll(folderTasks);
                }
            }
            catch (Exception ex)
            {
                return ex is TaskCanceledException && ((TaskCanceledException)ex).CancellationToken.IsCancellationRequested;
            }

            return true;
        }

        /// <summary>
        /// Attention!!!! Do NOT call this over hubs simultaneously. Folder tree state (including selection) is incorrect.
        /// </summary>
        private async Task<bool> DownloadContainerContent(ContainerItem parent, CloudItem focusItem)
        {
            // Folders list their own URN and projects their root folder URN. Any other container
            // has nothing to list and reports success.
            var folderUrn = (parent as FolderItem)?.FolderUrn ?? (parent as ProjectItem)?.RootFolderUrn;
            if (folderUrn == null)
                return true;

            try
            {
                var downloadData = await CloudService.Instance().GetFolderContent(folderUrn, 0, CancelListingToken);

                // The old children are copied before clearing, so the rebuild can reuse the
                // existing objects.
                var oldChildren = new List<CloudItem>(parent.Children);
                parent.Children.Clear();

                var itemList = downloadData.Item1;
                // Case-insensitive ordinal order. For example "beta", "Alpha" and "Gamma" display
                // as "Alpha", "beta", "Gamma".
                itemList = itemList.OrderBy(c => c.Text, StringComparer.OrdinalIgnoreCase).ToList();
                
                foreach (var item in itemList)
                {
                    // An item seen before keeps its old object, along with that object's loaded
                    // children, expansion and selection. Only genuinely new items are set up
                    // below.
                    var oldItem = oldChildren.Find(it => it.IsEqualTo(item));
                    if (oldItem != null)
                    {
                        parent.Children.Add(oldItem);
                        continue;
                    }

                    if (item is ContainerItem cItem)
                    {
                        var expandedItem = _oldExpandedContainerItemList.Find(it => it.IsEqualTo(cItem));
                        // Expansion is restored only if the matched snapshot entry was a
                        // container.
                        cItem.IsExpanded = expandedItem is ContainerItem;
                        var project = GetRootProject(parent);
                        // Attention!!!! Do NOT call these async methods simultaneously. Server's BFC(Backend For Client) cannot handle these in parallel manner
                        cItem.HasWritePermission = await FusionTeam.HasWritePermissionToFolder(project?.Id, (cItem as FolderItem)?.FolderUrn);
                    }
                    item.Parent = parent;
                    // Once the focus item is found it is selected, becomes the target, and is
                    // cleared. At most one child is selected per call.
                    if (focusItem != null)
                    {
                        if (item.IsEqualTo(focusItem))
                        {
                            item.IsSelected = true;
                            _selectedItemForTargetLocation = item;
                            focusItem = null;
                        }
                    }
                    parent.Children.Add(item);
                }
                return true;
            }
            catch (Exception ex)
            {
                return ex is TaskCanceledException && ((TaskCanceledException)ex).CancellationToken.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Shown after a failed project download: warning visible, upload off, progress hidden. The
        /// hub combo stays usable so the user can pick another hub.
        /// </summary>
        private void SwitchToEmptyHubState()
        {
            HubsWarning.Visibility = Visibility.Visible;
            EnableAllControlsExceptHubs(false);
            ShowRunningLine(false);
            cboHubs.IsEnabled = true;
            FileNameWarning.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fills the combo with hub names and selects the one whose id equals savedState. For
        /// example hubs with ids "a" and "b" and savedState "b" give index 1. An unknown or null
        /// state falls back to 0.
        /// </summary>
        private void UpdateCombo<T>(Selector cbo, IEnumerable<T> items, string savedState) where T : ForgeEntityItem
        {
            _insideUpdateCombo = true;
            cbo.Items.Clear();
            cbo.FontStyle = FontStyles.Normal;

            var index = -1;
            foreach (var hub in items)
            {
                cbo.Items.Add(hub.Text);
                if (savedState == hub.Id)
                    index = cbo.Items.Count - 1;
            }

            if (index == -1)
                index = 0;

            cbo.SelectedIndex = index;

            _insideUpdateCombo = false;
        }

        /// <summary>
        /// Ignores the events of a rebuild, and of the placeholder phase, because the combo is
        /// disabled then. A real user choice makes that hub active and rebinds it from the cache
        /// when possible.
        /// </summary>
        private void CboHubs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_insideUpdateCombo)
                return;

            RefreshUploadButtonState();

            if (!cboHubs.IsEnabled)
                return;

            if (cboHubs.Items.Count == 0)
                return;

            var selectedHub = CurrentSelectedHub();

            CloudService.Instance().SetActiveHub(selectedHub);

            // bChangeHub is true and bForceUpdate is false, so a cached hub is shown at once and
            // the current destination is cleared.
            RefreshProjects(selectedHub.Id, true);
        }

        /// <summary>
        /// Reactivates the starting document if another one is being edited, because both paths
        /// read ActiveDocument. Creating first requires CheckUnresolvedOrOldDocument to pass.
        /// </summary>
        private async void CmdUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument != MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument)
                MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument.Activate();

            if (_editData == null)
            {
                if (CommandUtil.CheckUnresolvedOrOldDocument())
                    await OnCreate();
            }
            else OnEdit();
        }

        /// <summary>
        /// Gathers the hub, project, name, folder and component selection, then asks the user to
        /// save. It builds an upload request and runs it through CommandSupportMgr, and finally
        /// refreshes the folder so the new file appears.
        /// </summary>
        private async Task OnCreate()
        {
            
            var doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;

            var hub = CurrentSelectedHub();
            if (hub == null)
                return;
            
            var name = GetCurrentName();

            var project = GetParentProject(_selectedItemForTargetLocation);
            if (project == null)
                return;

            ObjectsEnumerator occurrences = null;
            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                && MFGInteropAddInServer.Instance.ActiveCommand != null)
            {
                // The pick set is read before the save prompt, which may interact with the
                // document.
                occurrences = MFGInteropAddInServer.Instance.ActiveCommand.Interaction.GetObjectsEnumerator();
            }

            // Stops here if the user declines to save. Nothing has been written to the registry or
            // uploaded yet.
            if (!CommandUtil.AskForSaveActiveDocument())
                return;

            // Projects resolve to their root folder and folders to themselves. A file resolves to
            // its parent's folder, so uploading next to a file lands in the same folder.
            if (_selectedItemForTargetLocation is ProjectItem)
                _lastUsedFolder = project.RootFolderUrn;
            else if (_selectedItemForTargetLocation is FolderItem)
                _lastUsedFolder = ((FolderItem)_selectedItemForTargetLocation).FolderUrn;
            else if (_selectedItemForTargetLocation is FileItem)
            {
                if (_selectedItemForTargetLocation.Parent is FolderItem folderParent)
                    _lastUsedFolder = folderParent.FolderUrn;
                else if (_selectedItemForTargetLocation.Parent is ProjectItem projectParent)
                    _lastUsedFolder = projectParent.RootFolderUrn;
            }

            MFGInteropAddInServer.Instance.SetRegStrValue(LAST_USED_HUB, hub.Id);

            var design = new InvFileSnapshot();
            UploadRequestData.DeriveInfo deriveInfo = null;
            string fileName = doc.FullFileName;
            // An assembly is uploaded as a derived part written to a temporary part file, which
            // the upload deletes afterward. A part uploads its own file, with no positional
            // representation.
            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                deriveInfo = new UploadRequestData.DeriveInfo
                {
                    FullDocumentName = doc.FullDocumentName,
                    SelectedOccs = occurrences
                };
                var asmDoc = (AssemblyDocument)doc;

                if (DocumentUtils.IsModelStateDocument(doc))
                    design.ModelStateName = asmDoc.ComponentDefinition.ModelStates.ActiveModelState.Name;
                design.DesignViewName = asmDoc.ComponentDefinition.RepresentationsManager.ActiveDesignViewRepresentation.Name;
                design.PositionalRepName = asmDoc.ComponentDefinition.RepresentationsManager.ActivePositionalRepresentation.Name;

                fileName = CommandUtil.CreateTempIptFileName();
            }
            else
            {
                var partDoc = (PartDocument)doc;
                if (DocumentUtils.IsModelStateDocument(doc))
                    design.ModelStateName = partDoc.ComponentDefinition.ModelStates.ActiveModelState.Name;

                design.DesignViewName = partDoc.ComponentDefinition.RepresentationsManager.ActiveDesignViewRepresentation.Name;
                design.PositionalRepName = string.Empty;
            }

            // Updates the existing lineage only when a same-named versioned file was found.
            // Otherwise a new file is created.
            var useExistingFile = _fileState == FileExistsState.Existing && _foundLineage != null;
            var fileToUploadInfo = new FileToUploadInfo()
            {
                _destination = new UploadDestinationInfo()
                {
                    _hubId = hub.Id,
                    _projectId = project.Id,
                    _folderUrn = _lastUsedFolder
                },
                _lineage = useExistingFile ? _foundLineage : null,
                _update = useExistingFile,
                _fullFileName = fileName,
                _filename = name,
                _deleteInputFileAfterwards = deriveInfo != null
            };
          
            MFGInteropAddInServer.Instance.SetLaunchFusionAfterUploadComplete(LaunchFusionCheckBox.IsChecked.GetValueOrDefault());

            var uploadRequestData = new UploadRequestData(doc, fileToUploadInfo, deriveInfo, design)
            {
                TargetFusionWorkspace = (int)MFGInteropAddInServer.Instance.ActiveFusionWorkspace,
                OpenInFusionAfterUpload = LaunchFusionCheckBox.IsChecked.GetValueOrDefault()
            };
            
            CommandSupportMgr.Execute(uploadRequestData);

            // A selected file is stored as its parent, so the next session opens on the container.
            WorkflowState.SelectedItem = _selectedItemForTargetLocation is FileItem ? _selectedItemForTargetLocation.Parent : _selectedItemForTargetLocation;

            // An update does not change the folder listing, so the folder is reloaded only after a
            // new file.
            if (!useExistingFile)
                await RefreshContainerContentAsync(_selectedItemForTargetLocation);
        }

        /// <summary>
        /// Reloads just the container holding cloudItem, or cloudItem itself when it is a
        /// container. It records expanded containers first, then rebinds with bChangeHub false to
        /// keep the current selection. focusItem, when given, is selected after the reload.
        /// </summary>
        private async Task RefreshContainerContentAsync(CloudItem cloudItem, CloudItem focusItem = null)
        {
            if ((cloudItem is FileItem ? cloudItem.Parent : cloudItem) is ContainerItem parent)
            {
                var hubId = CurrentSelectedHub()?.Id;
                if (hubId != null)
                {
                    _oldExpandedContainerItemList.Clear();
                    CollectExpandedContainerItems(_hub2Projects[hubId], ref _oldExpandedContainerItemList);
                }

                ShowRunningLine();
                await DownloadContainerContent(parent, focusItem);
                ShowRunningLine(false);
                RefreshProjectFolderTreeAndSelection(CurrentSelectedHub().Id, false);
            }
        }

        /// <summary>
        /// For an assembly it records the selected occurrences as reference keys in the edit data
        /// and downloads the stored version to a temporary part file. A null download result
        /// aborts. For a part it only queries the file info.
        /// </summary>
        private void OnEdit()
        {
            var doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;

            VersionedFileItem lastVersionFile;
            bool bMissingWipFile; // if the input file we're editing has become missing at this time

            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                if (MFGInteropAddInServer.Instance.ActiveCommand != null)
                {
                    var selectedOccs = MFGInteropAddInServer.Instance.ActiveCommand.Interaction.GetObjectsEnumerator();
                    _editData.SelectedOccsKeys = DocumentUtils.CreateRefKeys(doc, selectedOccs);
                }
                
                var tempFileName = CommandUtil.CreateTempIptFileName();
                var downloadSupport = new DownloadCommandSupport(new FileToDownloadInfo
                {
                    IfiNodeId = _editData.IFINodeInternalName,
                    LineageUrn = _editData.LineageUrn,
                    VersionUrn = _editData.VersionUrn,
                    IsDownloadTipVersion = false,
                    FullFilePath = tempFileName,
                    IsUseCache = false,
                }, true);
                downloadSupport.Execute();

                var downloadResult = downloadSupport.DownloadedFileResult;
                if (downloadResult == null)
                {
                    return;
                }

                lastVersionFile = downloadResult.FileItem;
                bMissingWipFile = downloadResult.IsWipFileMissing;

                if (string.IsNullOrEmpty(downloadResult.FullFilePath))
                {
                    CommandUtil.CreateTempIptFileName();
                }
            }
            else
            {
                var queryResult = CommandUtil.QueryFileInfo(_editData.LineageUrn, _editData.VersionUrn, false);
                // A missing source object on the server does not abort. The stored target
                // workspace is reapplied and the update still runs.
                bMissingWipFile = queryResult.Item1 == CloudServiceResult.IsWipObjectMissing;
                lastVersionFile = queryResult.Item2;
            }

            if (bMissingWipFile)
            {
                if (string.IsNullOrWhiteSpace(_editData.FileName))
                    Path.GetFileNameWithoutExtension(doc.FullFileName);
                else
                    _ = _editData.FileName;

                MFGInteropAddInServer.Instance.ActiveFusionWorkspace = (FusionWorkspace) _editData.TargetWorkspace;
            }
            else if (lastVersionFile == null)
                return;

            // Always true here, because OnEdit runs only when _editData is non-null.
            var isChecked = _editData != null;
            CommandSupportMgr.Execute(new UpdateRequestData(doc, true, _editData, isChecked));
        }

        /// <summary>
        /// Prefixes the readable reason with the localized error header.
        /// </summary>
        public static string GetErrorStrFromException(Exception ex)
        {
            return Properties.Resources.ErrorDescrHeader + GetErrorStrFromExceptionRaw(ex);
        }

        /// <summary>
        /// Three server error codes, compared case-insensitively, map to localized messages, and
        /// any other code returns the server's own message. HTTP 404 reads as a deleted file, and
        /// other statuses read, for example, "&lt;prefix&gt;500 - Internal Server Error". Any other
        /// exception returns its Message.
        /// </summary>
        public static string GetErrorStrFromExceptionRaw(Exception ex)
        {
            if (ex is WipDmException wipDmException)
            {
                var wipDmError = wipDmException.WipDmError;
                if (string.Equals(wipDmError.ErrorCode, "LIN_NOT_FOUND", StringComparison.OrdinalIgnoreCase))
                    return Properties.Resources.LinkedFileDeleted;
                if (string.Equals(wipDmError.ErrorCode, "SEC_READ_ACCESS_DENIED", StringComparison.OrdinalIgnoreCase))
                    return Properties.Resources.ErrAccessDenied;
                if (string.Equals(wipDmError.ErrorCode, "CONTAINER_CHILD_NAME_EXISTS", StringComparison.OrdinalIgnoreCase))
                    return Properties.Resources.DuplicateFolderError;
                return wipDmError.Message;
            }
            else if (ex is HttpResponseException httpResponseException)
            {
                var statusCode = (int) httpResponseException.Response.StatusCode;
                var reasonPhrase = httpResponseException.Response.ReasonPhrase;
                if(statusCode == 404)
                    return Properties.Resources.LinkedFileDeleted;
                return $"{Properties.Resources.HttpStatusCode}{statusCode} - {reasonPhrase}";
            }
            return ex.Message;
        }

        /// <summary>
        /// Despite the name, the upload button is the only control it changes.
        /// </summary>
        private void EnableAllControlsExceptHubs(bool bEnable)
        {
            cmdUpload.IsEnabled = bEnable;
        }

        /// <summary>
        /// Rejects an empty name and any name containing * \ | : " &lt; &gt; ? or /. For example
        /// "Bracket:2" is invalid while "Bracket-2" passes.
        /// </summary>
        internal static bool IsFileNameValid(string fileName)
        {
            if (fileName.Length <= 0)
                return false;

            return fileName.IndexOfAny("*\\|:\"<>?/".ToCharArray()) == -1;
        }

        /// <summary>
        /// Checks run from strongest to weakest and the first failure wins: a bad component count,
        /// edit mode, a missing or read-only destination, a bad or existing name, and finally the
        /// hub state and error flag.
        /// </summary>
        private void RefreshUploadButtonState()
        {
            // for defensive consideration, treat the error conditions at first, before any happy path logic
            var selectedCompCount = MFGInteropAddInServer.Instance?.ActiveCommand?.SelectedPartsCount ?? 0;

            // if the Selected Parts button is checked, then check whether selection is empty,
            // and check whether too many parts are selected
            // disable upload button in these cases
            if ((btnSelectedParts.IsChecked ?? false) && selectedCompCount < 1 || selectedCompCount > Constants.MAX_COMPONENTS)
            {
                cmdUpload.IsEnabled = false;
                return;
            }
            // Upload button must be enabled in edit mode(if above cases not hit)
            if (_editData != null)
            {
                cmdUpload.IsEnabled = true;
                return;
            }
            // Folder selection required when not in edit mode
            if (ProjectFolderTree.SelectedItem == null)
            {
                cmdUpload.IsEnabled = false;
                return;
            }

            // If a project or folder is selected that the user does not have write permissions to, then disable the Upload button.
            if (ProjectFolderTree.SelectedItem is ContainerItem containerItem)
            {
                if (!containerItem.HasWritePermission)
                {
                    cmdUpload.IsEnabled = false;
                    return;
                }
            }

            // A selected file uploads into its parent, so the parent's permission decides.
            if (ProjectFolderTree.SelectedItem is FileItem fileItem && fileItem.Parent is ContainerItem containerItemParent)
            {
                if (!containerItemParent.HasWritePermission)
                {
                    cmdUpload.IsEnabled = false;
                    return;
                }
            }

            // ensure not to overwrite
            if (!IsFileNameValid(TrimmedFileName)
                || FileState == FileExistsState.Existing
                || MFGInteropAddInServer.Instance?.ActiveCommand == null)
            {
                cmdUpload.IsEnabled = false;
                return;
            }

            // now treating in case not edit mode
            if (cboHubs.IsEnabled && cboHubs.SelectedIndex >= 0)
            {
                cmdUpload.IsEnabled = !ErrState && _selectedItemForTargetLocation != null;
            }
            else
            {
                cmdUpload.IsEnabled = false;
            }
        }

        /// <summary>
        /// Null when hubs are not loaded or nothing is selected. Otherwise the hub at the combo's
        /// index, which relies on UpdateCombo's ordering.
        /// </summary>
        private HubItem CurrentSelectedHub()
        {
            return _teamHubs != null && _teamHubs.Count > 0 && cboHubs.SelectedIndex >= 0
                ? _teamHubs[cboHubs.SelectedIndex]
                : null;
        }

        /// <summary>
        /// Builds the path shown as the destination, for example "HubName/Project/Folder/Sub". File
        /// items are skipped because only projects and folders are appended. It then rechecks the
        /// name against that container.
        /// </summary>
        private void RefreshSelectedLocation()
        {
            if (_selectedItemForTargetLocation != null)
            {
                var hub = CurrentSelectedHub();
                if (hub != null)
                {
                    SelectedLocation.Text = hub.Text;
                }
                foreach (CloudItem pathItem in GetHierarchyPathRootFromProject(_selectedItemForTargetLocation))
                {
                    if (pathItem is ProjectItem pathProject)
                    {
                        SelectedLocation.Text += "/" + pathProject.Text;
                    }
                    else if (pathItem is FolderItem pathFolder)
                    {
                        SelectedLocation.Text += "/" + pathFolder.Text;
                    }
                }
                var project = GetParentProject(_selectedItemForTargetLocation);
                RefreshExistingFileState(_selectedItemForTargetLocation);
            }
            else
            {
                SelectedLocation.Text = string.Empty;
            }
        }

        /// <summary>
        /// Compares the full name with extension, ignoring case, against every child of the target
        /// container. For example "bracket.IPT" already present makes "Bracket" Existing. An
        /// invalid name only shows the invalid warning and leaves FileState unchanged.
        /// </summary>
        private void RefreshExistingFileState(CloudItem selectedItem)
        {
            if (IsFileNameValid(TrimmedFileName))
            {
                CloudItem foundItem = null;

                if (selectedItem is FileItem)
                    selectedItem = selectedItem.Parent;

                if (selectedItem is ContainerItem container)
                {
                    var targetName = GetCurrentName();
                    foundItem =
                        container.Children.FirstOrDefault(
                            x => string.Equals(x.Text, targetName, StringComparison.OrdinalIgnoreCase));
                }
                _foundLineage = (foundItem as VersionedFileItem)?.LineageUrn;

                if (foundItem != null)
                {
                    FileState = FileExistsState.Existing;
                    ExistingFileNameWarningLabel.Visibility = Visibility.Visible;
                    InvalidFileNameWarningLabel.Visibility = Visibility.Collapsed;
                    FileNameWarning.Visibility = Visibility.Visible;
                }
                else
                {
                    FileState = FileExistsState.NoExisting;
                    FileNameWarning.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                ExistingFileNameWarningLabel.Visibility = Visibility.Collapsed;
                InvalidFileNameWarningLabel.Visibility = Visibility.Visible;
                FileNameWarning.Visibility = Visibility.Visible;
            }

            RefreshUploadButtonState();
        }

        /// <summary>
        /// Calls RestoreMSDV on the running command before hiding the panel, then stops all
        /// downloads.
        /// </summary>
        private void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MFGInteropAddInServer.Instance.ActiveCommand != null)
                MFGInteropAddInServer.Instance.ActiveCommand.RestoreMSDV();

            SidePanel.Instance.HidePanel();
            CancelAnyComm();
        }

        /// <summary>
        /// A non-forced call with a cached hub just rebinds the tree. Otherwise it cancels pending
        /// work and downloads with the combo and refresh button disabled, then shows either the
        /// tree or the empty-hub state.
        /// </summary>
        private async void RefreshProjects(string hubId, bool bChangeHub = false, bool bForceUpdate = false)
        {
            if (WasDeactivated)
                return;

            cboHubs.IsEnabled = false;

            if (!bForceUpdate && RefreshProjectFolderTreeAndSelection(hubId, bChangeHub))
            {
                cboHubs.IsEnabled = true;
                return;
            }

            CancelAnyComm();
            ShowRunningLine();
            FusionTeamTreeViewRefreshButton.IsEnabled = false;
            var bSuccess = await DownloadProjects(hubId, bForceUpdate);
            FusionTeamTreeViewRefreshButton.IsEnabled = true;
            cboHubs.IsEnabled = true;
            ShowRunningLine(false);

            if (!bSuccess)
            {
                SwitchToEmptyHubState();
                return;
            }

            HubsWarning.Visibility = Visibility.Collapsed;
            RefreshProjectFolderTreeAndSelection(hubId, bChangeHub);
        }

        /// <summary>
        /// Returns false when the hub is not cached, or when a hub change finds no running command,
        /// which sends callers to download. Otherwise it binds the hub's projects to the tree and
        /// either clears the selection on a hub change or restores the previous one. It then
        /// updates the name and location text and returns true.
        /// </summary>
        private bool RefreshProjectFolderTreeAndSelection(string hubId, bool bChangeHub)
        {
            if (_hub2Projects.ContainsKey(hubId))
            {
                var previous = _selectedItemForTargetLocation;
                // Deselecting before the ItemsSource swap stops the old tree from leaving a stale
                // highlighted item.
                if (_selectedItemForTargetLocation != null)
                    _selectedItemForTargetLocation.IsSelected = false;

                ProjectFolderTree.ItemsSource = _hub2Projects[hubId];

                if (bChangeHub && _selectedItemForTargetLocation != null)
                {
                    _selectedItemForTargetLocation.IsSelected = false;
                    
                    var tvItem = FindTviFromObject(ProjectFolderTree, _selectedItemForTargetLocation);
                    if (tvItem != null)
                        tvItem.IsSelected = false;
                }

                if (bChangeHub)
                {
                    // Unless the user typed a name, a hub change resets it to the document's name.
                    if (!_bFileNameChangedByUser)
                    {
                        if(MFGInteropAddInServer.Instance.ActiveCommand == null)
                            return false;

                        var fileName = SeparateNameExt(TargetName(MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument));
                        SetFileNameNoHandler(fileName.Item1);
                    }

                    if (previous != null)
                    {
                        previous.IsSelected = false;
                    }
                    _selectedItemForTargetLocation = null;
                }
                else // recover from upper state
                {
                    _selectedItemForTargetLocation = previous;
                }

                if (_selectedItemForTargetLocation != null)
                {
                    _selectedItemForTargetLocation.IsSelected = true;

                    var tvItem = FindTviFromObject(ProjectFolderTree, _selectedItemForTargetLocation);
                    if (tvItem != null)
                        tvItem.IsSelected = true;
                }

                EnsureUniqueFileName();
                RefreshSelectedLocation();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forces a full reload of the current hub's projects and folders. The button is disabled
        /// while hubs download.
        /// </summary>
        private void FusionTeamTreeViewRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            var hubId = CurrentSelectedHub().Id;
            RefreshProjects(hubId, false, true);
        }

        /// <summary>
        /// Exact, case-sensitive comparison of display text. With bCheckFolder only folder children
        /// count.
        /// </summary>
        private static bool CheckDuplicateChildName(ContainerItem parentItem, string itemName, bool bCheckFolder)
        {
            foreach (var item in parentItem.Children.Where(_ => !bCheckFolder || _ is FolderItem))
            {
                if (item.Text == itemName)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the localized default name, numbered if taken. If base name N exists it tries "N
        /// ( 0 )", then "N ( 1 )", and so on. A null parent gives an empty string.
        /// </summary>
        private static string DefaultItemName(ContainerItem parentItem, bool bCheckFolder)
        {
            if (parentItem == null)
                return string.Empty;

            var idx = 0;
            var name = bCheckFolder ? Properties.Resources.CreateFolder_DefaultName : Properties.Resources.CreateProject_DefaultName;
            var tryName = name;
            while (CheckDuplicateChildName(parentItem, tryName, bCheckFolder))
            {
                tryName = $"{name} ( {idx} )";
                ++idx;
            }

            return tryName;
        }

        /// <summary>
        /// Works only when a project or folder is the target. It expands that node, asks for a
        /// name, creates the folder, then reloads the parent and selects the new folder.
        /// </summary>
        private async void CreateFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(_selectedItemForTargetLocation is FolderItem
                || _selectedItemForTargetLocation is ProjectItem))
            {
                return;
            }

            // expand the project or folder we're creating this folder in.
            var tvitem = FindTviFromObject(ProjectFolderTree, _selectedItemForTargetLocation);
            if (tvitem != null)
                tvitem.IsExpanded = true;

            // Projects create under their root folder, folders under themselves.
            string parentUrn = (_selectedItemForTargetLocation as ProjectItem)?.RootFolderUrn ?? (_selectedItemForTargetLocation as FolderItem)?.FolderUrn;
            
            var dlg = new CreateFolderDialog(DefaultItemName(_selectedItemForTargetLocation as ContainerItem, true));
            var ret = dlg.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                CreateFolderButton.IsEnabled = false;
                string newFolderUrn;
                try
                {
                    newFolderUrn =
                        await CloudService.Instance().CreateFolder(dlg.FolderName, parentUrn, ex =>
                        {
                            // Creation failures reported through the callback show a message box
                            // instead of throwing.
                            CommandUtil.ShowIFIErrorMessageBox(Properties.Resources.CreateFolder_Failed, Properties.Resources.CreateFolder_Failed, MessageBoxButton.OK, MessageBoxResult.None);
                        });
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    throw;
                }


                await RefreshContainerContentAsync(_selectedItemForTargetLocation, new FolderItem()
                {
                    FolderUrn = newFolderUrn,
                    ParentUrn = parentUrn
                });
                CreateFolderButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hiding the progress line also re-evaluates the upload button, since a finished download
        /// may change permissions and the tree.
        /// </summary>
        private void ShowRunningLine(bool bShow = true)
        {
            RunningLine.Visibility = bShow ? Visibility.Visible : Visibility.Hidden;
            if (!bShow)
                RefreshUploadButtonState();
        }

        /// <summary>
        /// Walks Parent until a project is found. It returns null for null input or when no
        /// ancestor is a project.
        /// </summary>
        private static ProjectItem GetParentProject(CloudItem item)
        {
            if (item != null)
            {
                if(item is ProjectItem projectItem)
                    return projectItem;

                return GetParentProject(item.Parent);
            }

            return null;
        }

        private void ProjectFolderTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private string TrimmedFileName => FileNameEdit.Text.Trim();

        /// <summary>
        /// Trimmed name plus the fixed extension, for example "  Bracket " becomes "Bracket.ipt".
        /// </summary>
        private string GetCurrentName()
        {
            return TrimmedFileName + FileNameExt.Text;
        }

        /// <summary>
        /// Renames automatically only when the user has not typed a name and a destination exists.
        /// Names are compared without extension and case-sensitively. For example "Bracket", with
        /// children "Bracket.ipt" and "Bracket1.ipt", becomes "Bracket2".
        /// </summary>
        private void EnsureUniqueFileName()
        {
            if (_selectedItemForTargetLocation == null || _bFileNameChangedByUser)
                return;

            // Resets the state to NoExisting first, because the result is always a name that does
            // not clash.
            FileState = FileExistsState.NoExisting;

            var cItem = _selectedItemForTargetLocation as ContainerItem ?? _selectedItemForTargetLocation.Parent as ContainerItem;
            if (cItem == null)
                return;

            if (cItem.Children.FirstOrDefault(child => SeparateNameExt(child.Text).Item1 == TrimmedFileName) == null)
                return;

            var idx = 0;
            var fileName = TrimmedFileName;
            while (cItem.Children.FirstOrDefault(child => SeparateNameExt(child.Text).Item1 == fileName) != null)
            {
                fileName = TrimmedFileName;
                ++idx;
                fileName += idx.ToString();
            }

            SetFileNameNoHandler(fileName);
        }

        /// <summary>
        /// Any change from typing marks the name as user-owned and rechecks it against the target.
        /// </summary>
        private void FileNameEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_bNameChangedHandlerEnabled)
                return;

            _bFileNameChangedByUser = true;
            RefreshExistingFileState(_selectedItemForTargetLocation);
        }

        /// <summary>
        /// Disables the TextChanged handler around the assignment, so setting the name from code
        /// does not count as a user edit.
        /// </summary>
        private void SetFileNameNoHandler(string value)
        {
            _bNameChangedHandlerEnabled = false;
            FileNameEdit.Text = value;
            _bNameChangedHandlerEnabled = true;
        }

        /// <summary>
        /// Separate trailing extension for a string representation of a file name
        /// </summary>
        private static Tuple<string, string> SeparateNameExt(string val)
        {
            // Splits at the last dot. "a.b.ipt" gives ("a.b", ".ipt"), "Readme" gives ("Readme",
            // ""), and null gives (null, "").
            var idx = val?.LastIndexOf('.') ?? -1;
            if (idx < 0)
                return new Tuple<string, string>(val, "");
            else
                return new Tuple<string, string>(val.Substring(0, idx), val.Substring(idx));
        }

        /// <summary>
        /// Enter uploads when the button is enabled and the name state has been settled by a check.
        /// </summary>
        private void FileNameEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && cmdUpload.IsEnabled)
            {
                // for counting unique filename not sufficient to allow overwriting. cmdUpload will be disabled in this case
                if (FileState == FileExistsState.Existing || FileState == FileExistsState.NoExisting)
                {
                    CmdUpload_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Recurses up to the project and returns the chain from the project down to the item
        /// itself.
        /// </summary>
        private static List<CloudItem> GetHierarchyPathRootFromProject(CloudItem item)
        {
            var lst = new List<CloudItem> { item };
            if (item is ProjectItem)
                return lst;

            lst = GetHierarchyPathRootFromProject(item.Parent);
            lst.Add(item);
            return lst;
        }

        /// <summary>
        /// Clearing the tree selection clears the destination. Otherwise the name is reset, unless
        /// the user typed one, and the path text and upload state are rebuilt. Picking file
        /// "Bracket.ipt" suggests "Bracket", which EnsureUniqueFileName then turns into "Bracket1",
        /// since that file is a sibling.
        /// </summary>
        private void ProjectFolderTree_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (MFGInteropAddInServer.Instance.ActiveCommand == null)
                return; // if accident happens
            
            if (ProjectFolderTree.SelectedItem == null)
            {
                _selectedItemForTargetLocation = null;
                SelectedLocation.Text = string.Empty;
                FileNameWarning.Visibility = Visibility.Collapsed;
                ExistingFileNameWarningLabel.Visibility = Visibility.Collapsed;
                InvalidFileNameWarningLabel.Visibility = Visibility.Collapsed;
                RefreshUploadButtonState();
                return;
            }
            _selectedItemForTargetLocation = ProjectFolderTree.SelectedItem as CloudItem;
            if (!_bFileNameChangedByUser)
            {
                FileNameWarning.Visibility = Visibility.Collapsed;
                ExistingFileNameWarningLabel.Visibility = Visibility.Collapsed;
                InvalidFileNameWarningLabel.Visibility = Visibility.Collapsed;

                var fileName = _selectedItemForTargetLocation is VersionedFileItem
                            ? SeparateNameExt(_selectedItemForTargetLocation.Text)
                            : SeparateNameExt(TargetName(MFGInteropAddInServer.Instance.ActiveCommand
                                .OriginalActiveDocument));

                SetFileNameNoHandler(fileName.Item1);
            }

            

            EnsureUniqueFileName();
            var hub = CurrentSelectedHub();
            if (hub != null)
            {
                SelectedLocation.Text = hub.Text;
            }

            foreach (var pathItem in GetHierarchyPathRootFromProject(_selectedItemForTargetLocation))
            {
                if (pathItem is ProjectItem pathProject)
                {
                    SelectedLocation.Text += "/" + pathProject.Text;
                }
                else if (pathItem is FolderItem pathFolder)
                {
                    SelectedLocation.Text += "/" + pathFolder.Text;
                }
            }

            RefreshUploadButtonState();
            RefreshExistingFileState(_selectedItemForTargetLocation);
        }

        /// <summary>
        /// The Expanded event reaches this handler from nested items too, so OriginalSource
        /// identifies which node opened. Its child containers are then listed ahead of time so
        /// their own expanders show content.
        /// </summary>
        private async void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            var cItem = (e.OriginalSource as TreeViewItem)?.DataContext as ContainerItem;

            var tasks = new List<Task>();
            if (cItem?.Children != null)
            {
                foreach (var ci in cItem.Children)
                {
                    if (ci is ContainerItem containerItem)
                    {
                        tasks.Add(DownloadFolders(containerItem, _selectedItemForTargetLocation));
                    }
                }
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Syncs the templated expander toggle with the item, since the click arrives on the toggle
        /// button and not on the item.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }

            if (!(toggleButton.TemplatedParent is TreeViewItem tviParent))
            {
                return;
            }

            tviParent.IsExpanded = toggleButton.IsChecked.Value;
        }

        /// <summary>
        /// With a selection, the warning is shown only when the pick exceeds MAX_COMPONENTS. With
        /// no selection it is shown when the whole assembly exceeds it. That branch never hides the
        /// warning.
        /// </summary>
        private void RefreshTooManyCompsUI(int selectCount)
        {
            if (selectCount > 0)
            {
                TooManyComps.Visibility = selectCount > Constants.MAX_COMPONENTS ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                var totalCompNum = MFGInteropAddInServer.Instance.ActiveCommand?.TotalComponentCount ?? 0;
                if (totalCompNum > Constants.MAX_COMPONENTS)
                {
                    TooManyComps.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Pushes the pick count to the select button resource, if the template defines one.
        /// </summary>
        private void RefreshSelectButton(int selectCount)
        {
            // select button
            var selectButton = TryFindResource("theSelectButton") as UIMSelectButton;
            if (selectButton != null)
            {
                selectButton.SelectionCount = selectCount;
            }
        }

        /// <summary>
        /// Tells the command whether all visible parts are meant. When the starting document is the
        /// one being edited, it selects everything or clears the pick to match.
        /// </summary>
        private void BtnSelectionType_OnClick(object sender, RoutedEventArgs e)
        {
            var radioBtn = (RadioButton)sender;
            MFGInteropAddInServer.Instance.ActiveCommand.SelectAll = radioBtn == btnAllVisibleParts;

            // in case there is any half pick
            if (MFGInteropAddInServer.Instance.ActiveCommand.OriginalActiveDocument == MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument)
            {
                if (radioBtn == btnAllVisibleParts)
                {
                    MFGInteropAddInServer.Instance.ActiveCommand.Select(true);
                }
                else
                {
                    MFGInteropAddInServer.Instance.ActiveCommand.ClearSelections();
                }
            }

            RefreshRadioButtonUI(radioBtn);
            EnableSelecting();
        }

        /// <summary>
        /// Colours the named CheckMark and Border ellipses of the template for the current light or
        /// dark theme. A missing part is skipped.
        /// </summary>
        private static void RefreshRadioButtonUI(RadioButton radioButton)
        {
            if (radioButton == null)
                return;

            bool isDarkMode = MFGInteropAddInServer.Instance.ActiveTheme == Inventor.ApplicationFrameColorTypeEnum.kApplicationFrameColorDarkType;

            // find if any nested object using specified name in the control's template
            var controlTemplate = (ControlTemplate)radioButton.Template;
            var checkMark = controlTemplate.FindName("CheckMark", radioButton) as Ellipse;
            if (checkMark != null)
            {
                if (radioButton.IsChecked.Value)
                    checkMark.Fill = new BrushConverter().ConvertFrom(isDarkMode ? "#808080" : "#D3DEEC") as SolidColorBrush;
                else
                    checkMark.Fill = new SolidColorBrush(Colors.Transparent);
            }
            var border = controlTemplate.FindName("Border", radioButton) as Ellipse;
            if (border != null)
            {
                border.Stroke = new BrushConverter().ConvertFrom(isDarkMode ? "#D9D9D9" : "#88919F") as SolidColorBrush;
            }
        }

        /// <summary>
        /// Interactive picking and the select button are on only in selected-parts mode, and the
        /// upload gate is rechecked.
        /// </summary>
        private void EnableSelecting()
        {
            var isSelectParts = btnSelectedParts.IsChecked ?? false;
            MFGInteropAddInServer.Instance.ActiveCommand.EnableSelection(isSelectParts);

            var selectButton = TryFindResource("theSelectButton") as UIMSelectButton;
            if (selectButton != null)
            {
                selectButton.Visibility = isSelectParts ? Visibility.Visible : Visibility.Collapsed;
                selectButton.IsActive = isSelectParts;
            }
            RefreshUploadButtonState();
        }

        /// <summary>
        /// Edit mode hides the location and launch sections. Empty stored keys mean all components.
        /// Otherwise the stored reference keys are turned back into objects and selected again.
        /// </summary>
        private void InitializeForEdit()
        {
            CopyLocationExpander.Visibility = Visibility.Collapsed;
            FusionLaunchExpander.Visibility = Visibility.Collapsed;

            var isAllComp = string.IsNullOrEmpty(_editData.SelectedOccsKeys);
            btnAllVisibleParts.IsChecked = isAllComp;
            btnSelectedParts.IsChecked = !isAllComp;
            MFGInteropAddInServer.Instance.ActiveCommand?.StartSelection(isAllComp);
            EnableSelecting();

            var doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;
            if (!isAllComp)
            {
                var selectedComp = DocumentUtils.GetObjectsFromRefKeys(doc, _editData.SelectedOccsKeys);
                if (selectedComp.Count > 0)
                {
                    MFGInteropAddInServer.Instance.ActiveCommand?.SelectObjects(selectedComp);
                }
            }
        }
    }
}
