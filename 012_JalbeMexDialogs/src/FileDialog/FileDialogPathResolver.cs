/*
 * Resolves text typed into a file dialog into existing folders (as shell PIDLs) or file paths on a
 * thread-pool task, then raises ResolverFinished on the thread that constructed the resolver. Each
 * public Parse*Async method runs the matching private parse and packs the outcome into
 * PathResolverFinishedEventArgs. It then hands the args to OnResolverFinished, which drops them
 * once Cancel has been called. Directory parsing handles environment variables, wildcard filters,
 * search-ms text, relative paths and shortcuts. File parsing splits each entry into folder and
 * name, tries filter extensions and falls back to .lnk shortcuts. PathListForHistory and
 * ResolvingPath are overwritten by each parse and reported with the event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace JalbeMex.Dialogs.FileDialog
{
    internal class FileDialogPathResolver
    {
        /// <summary>
        /// Cleared at the start of each parse and filled with the resolved folder, the resolved
        /// file paths or the .lnk paths that led to them; the same list object is put into the
        /// event args.
        /// </summary>
        public List<string> PathListForHistory { get; set; } = new List<string>();

        // Constructor
        public FileDialogPathResolver(object owner, FileDialogData dlgData)
        {
            // Captures the constructing thread's dispatcher; Dispatcher.FromThread returns null
            // for a thread without one, and then no ResolverFinished event is raised and the
            // save-dialog extension lookup is skipped.
            DispatcherMain = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            _Owner = owner;
            _CurrentDir = dlgData.CurrentDir;
            _IsOpenFileDialog = dlgData.IsOpenFileDialog;
            // Clones the selected filter spec so the background parse works on its own array even
            // if the dialog's filter selection changes while it runs.
            _FilterSpec = (string[])dlgData.Filter.GetSelectedFilterSpec().Clone();
            _FileDialogInterface = dlgData.FileDialogInterface;
        }

        // Used to invoke resolver finished event in main thread
        public Dispatcher DispatcherMain { private get; set; }

        /// <summary>
        /// The flag is guarded by _LockObj because parsing runs inside Task.Run, so it may be
        /// written and read on different threads.
        /// </summary>
        public void Cancel()
        {
            lock (_LockObj)
            {
                _IsCanceled = true;
            }
        }

        public bool IsCanceled()
        {
            lock (_LockObj)
            {
                return _IsCanceled;
            }
        }

        // ResolverFinished event
        public event EventHandler ResolverFinished;
        protected void OnResolverFinished(EventArgs e)
        {
            if (!IsCanceled())
            {
                // Invoke is synchronous, so the background task waits until the handlers on the
                // dispatcher thread have returned.
                DispatcherMain?.Invoke(() => { ResolverFinished?.Invoke(this, e); });
            }
        }

        // ResolvingPath property
        public string ResolvingPath { get; set; }

        // Resolve 0..N full file path name
        public Task ParseAsFileAsync(List<string> pathList)
        {
            // Runs on the thread pool; ParseAsFile fills fullFilePathList with every path it
            // resolved, and the result is either OK or the first failure.
            return Task.Run(() =>
            {
                var result = EPathNameResult.OK;
                var fullFilePathList = new List<string>();

                result = ParseAsFile(pathList, ref fullFilePathList);

                //construct event args
                var args = new PathResolverFinishedEventArgs(_Owner)
                {
                    Result = result,
                    FullFilePathList = fullFilePathList,
                    ResolvingPath = ResolvingPath,
                    PathListForHistory = PathListForHistory
                };

                OnResolverFinished(args);
            });
        }

        // Resolve 0..1 directory PIDL
        public Task ParseAsDirectoryAsync(bool fromAddressBox, string inputtedText)
        {
            // A non-zero ResolvedPIDL was allocated by the shell during parsing; this method does
            // not free it but passes it to the event handlers with the args.
            return Task.Run(() =>
            {
                var result = EPathNameResult.OK;
                IntPtr resolvedPIDL = IntPtr.Zero;
                var resolvedFullPath = string.Empty;
                var resolvedFilterSpec = string.Empty;

                result = ParseAsDirectory(fromAddressBox, inputtedText, out resolvedPIDL, out resolvedFullPath, out resolvedFilterSpec);

                //construct event args
                var args = new PathResolverFinishedEventArgs(_Owner)
                {
                    Result = result,
                    ResolvedPIDL = resolvedPIDL,
                    ResolvedFullPath = resolvedFullPath,
                    ResolvedFilterSpec = resolvedFilterSpec,
                    ResolvingPath = ResolvingPath,
                    PathListForHistory = PathListForHistory
                };

                OnResolverFinished(args);
            });
        }

        // Resolve 0..1 directory PIDL && 0..N full file path name
        public Task ParseAsDirectoryFileAsync(bool fromAddressBox, List<string> pathList)
        {
            return Task.Run(() =>
            {
                var result = EPathNameResult.OK;
                IntPtr resolvedPIDL = IntPtr.Zero;
                var resolvedFullPath = string.Empty;
                var resolvedFilterSpec = string.Empty;
                var fullFilePathList = new List<string>();

                // Resolve as directory first if pathList only has one path
                if (pathList.Count == 1)
                {
                    // With two or more entries this is skipped and resolvedPIDL stays zero, so the
                    // file branch below always runs.
                    result = ParseAsDirectory(fromAddressBox, pathList[0], out resolvedPIDL, out resolvedFullPath, out resolvedFilterSpec);
                }

                // resolve failed as directory, try to resolve as file
                if (resolvedPIDL == IntPtr.Zero)
                {
                    // Overwrites any directory error, so when directory resolution fails the
                    // reported result is the file parse's outcome; ParseAsFile also clears
                    // PathListForHistory again.
                    result = ParseAsFile(pathList, ref fullFilePathList);
                }

                //construct event args
                var args = new PathResolverFinishedEventArgs(_Owner)
                {
                    Result = result,
                    ResolvedPIDL = resolvedPIDL,
                    ResolvedFullPath = resolvedFullPath,
                    ResolvedFilterSpec = resolvedFilterSpec,
                    FullFilePathList = fullFilePathList,
                    ResolvingPath = ResolvingPath,
                    PathListForHistory = PathListForHistory
                };

                OnResolverFinished(args);
            });
        }

        // Resolve as directory first if user doesn't input file extension
        private EPathNameResult ParseAsDirectory(bool fromAddressBox, string inputtedText, out IntPtr resolvedPIDL, out string resolvedFullPath, out string filterSpec)
        {
            // Clear shell link history
            PathListForHistory.Clear();
            // Set to the raw text before expansion, so the event reports what was typed unless a
            // shortcut target replaces it later.
            ResolvingPath = inputtedText;

            var currentDir = _CurrentDir;

            resolvedFullPath = string.Empty;
            resolvedPIDL = IntPtr.Zero;
            filterSpec = string.Empty;

            // Callers see OK with a zero PIDL and an empty path, meaning nothing was resolved.
            if (string.IsNullOrWhiteSpace(inputtedText))
            {
                // User pressed <Enter> with no name input, so do nothing.
                return EPathNameResult.OK;
            }

            // Expand environment variable if any, such as %TEMP%
            var pathName = Environment.ExpandEnvironmentVariables(inputtedText);

            // Wildcards are split off only for text not from the address box: "C:\Tmp\*.zip" gives
            // filterPos 6, filterSpec "*.zip" and pathName "C:\Tmp\" with its trailing separator;
            // "*.zip" alone gives filterPos -1 and an empty pathName, which Path.Combine later
            // turns into the current folder.
            if (!fromAddressBox && FileDialogUtil.HasWildChar(pathName))
            {
                // Filter path
                // Try resolving containing folder (parent of filter spec)
                // Ex) "%TEMP%\*.zip"
                var filterPos = pathName.LastIndexOf(Path.DirectorySeparatorChar);
                var filterSpecText = string.Empty;
                if (filterPos < pathName.Length - 1)
                {
                    filterSpecText = pathName.Substring(filterPos + 1);
                }
                var parentPath = string.Empty;
                if (filterPos > -1)
                {
                    parentPath = pathName.Substring(0, filterPos + 1);
                }

                pathName = parentPath;
                filterSpec = filterSpecText;
            }

            if (FileDialogUtil.HasInvalidChar(true, pathName))
            {
                if (inputtedText.Contains(Path.DirectorySeparatorChar))
                {
                    return EPathNameResult.DirectoryDoesNotExist;
                }
                else
                {
                    return EPathNameResult.CannotOpenLocation;
                }
            }

            // search-ms text is accepted only when both a path and a PIDL come back; otherwise
            // parsing falls through to ordinary path handling.
            ParseAsSearchProtocol(fromAddressBox, pathName, out resolvedPIDL, out resolvedFullPath);
            if (!string.IsNullOrEmpty(resolvedFullPath) && (resolvedPIDL != IntPtr.Zero))
            {
                return EPathNameResult.OK;
            }

            // combine with current dir if pathName is a relative path
            var fullPath = System.IO.Path.Combine(currentDir, pathName);

            // resovle as directory path, current support local/network path
            var pathExist = true;
            // For a network path Directory.Exists is skipped and pathExist stays true, so the
            // share is not probed here; the shell link and SHParseDisplayName steps decide
            // instead.
            var isNetworkPath = FileDialogUtil.IsNetworkPath(fullPath);

            if (isNetworkPath == false)
            {
                pathExist = Directory.Exists(fullPath);
            }

            // Missing local paths and all network paths are tried as a .lnk shortcut; the null
            // filter means only a folder target is accepted.
            if (!pathExist || isNetworkPath)
            {
                using (var shellLinkItem = new ShellLinkItem())
                {
                    var shellLinkResult = ParseAsShellLink(fullPath, null, shellLinkItem);
                    if (shellLinkResult != EPathNameResult.OK)
                    {
                        return shellLinkResult;
                    }
                    else if (!string.IsNullOrEmpty(shellLinkItem.TargetFullPath) && shellLinkItem.TargetPIDL != IntPtr.Zero)
                    {
                        resolvedFullPath = shellLinkItem.TargetFullPath;
                        // ILClone makes a separate copy that the caller holds after shellLinkItem
                        // is disposed at the end of this block; history records the link path, not
                        // its target.
                        resolvedPIDL = NativeMethods.ILClone(shellLinkItem.TargetPIDL);
                        PathListForHistory.Add(shellLinkItem.LinkFullPath);
                        return EPathNameResult.OK;
                    }
                }
            }

            // A missing local path with no usable shortcut ends here, so the error depends only on
            // whether the typed text contained a separator.
            if (!pathExist)
            {
                if (inputtedText.Contains(Path.DirectorySeparatorChar))
                {
                    return EPathNameResult.DirectoryDoesNotExist;
                }
                else
                {
                    return EPathNameResult.CannotOpenLocation;
                }
            }

            //make sure the path is fully qualified
            fullPath = System.IO.Path.GetFullPath(fullPath);

            // resolve PIDL
            var attributes = NativeMethods.SFGAOF.SFGAO_NONE;
            var hresult = NativeMethods.SHParseDisplayName(fullPath, IntPtr.Zero, out resolvedPIDL, (NativeMethods.SFGAOF.SFGAO_FILESYSANCESTOR | NativeMethods.SFGAOF.SFGAO_FOLDER | NativeMethods.SFGAOF.SFGAO_STREAM), out attributes);
            var result = hresult == 0;

            // On failure or a non-folder item, any allocated PIDL is freed and zeroed so the
            // caller never receives it; network paths report NetworkNotAccessible because they
            // skipped the existence check above.
            if ((result == false) || (FileDialogUtil.IsFolder((int)attributes) == false))
            {
                if (resolvedPIDL != IntPtr.Zero)
                {
                    NativeMethods.ILFree(resolvedPIDL);
                    resolvedPIDL = IntPtr.Zero;
                }

                if (isNetworkPath)
                {
                    return EPathNameResult.NetworkNotAccessible;
                }
                return EPathNameResult.DirectoryDoesNotExist;
            }

            // The reported path is read back from the PIDL rather than from the typed text, so it
            // reflects the shell's form of the folder.
            resolvedFullPath = FileDialogUtil.GetFolderFullPath(resolvedPIDL);
            PathListForHistory.Add(resolvedFullPath);

            return EPathNameResult.OK;
        }

        /// <summary>
        /// Resolves one entry relative to _CurrentDir and applies the dialog mode: open dialogs
        /// require the file to exist, while save dialogs reject reserved names and return
        /// FileAlreadyExists with the path set. resolvedFullPath is empty on every failure except
        /// FileAlreadyExists, and ParseAsFile(list) relies on that to decide whether to try a
        /// shortcut.
        /// </summary>
        private EPathNameResult ParseAsFile(string pathName, string[] filterSpec, out string resolvedFullPath)
        {
            resolvedFullPath = string.Empty;

            // Splits at the last separator: "sub\a.txt" gives filePart "a.txt" and dirPart "sub\",
            // "a.txt" gives an empty dirPart, and "sub\" gives an empty filePart.
            var filePos = pathName.LastIndexOf(Path.DirectorySeparatorChar);
            var filePart = string.Empty;
            if (filePos < pathName.Length - 1)
            {
                filePart = pathName.Substring(filePos + 1);
            }
            var dirPart = string.Empty;
            if (filePos > -1)
            {
                dirPart = pathName.Substring(0, filePos + 1);
            }

            // Check invalid character in file name
            if (FileDialogUtil.HasInvalidChar(false, filePart))
            {
                return EPathNameResult.InvalidFileNameChar;
            }

            var currentDir = _CurrentDir;

            // Check directory path existence to avoid delayed time on checking file existence
            var fileParentDir = System.IO.Path.Combine(currentDir, dirPart);
            var dirExist = true;

            // Network parent folders are treated as existing without a check, as in
            // ParseAsDirectory.
            if (FileDialogUtil.IsNetworkPath(fileParentDir) == false)
            {
                dirExist = Directory.Exists(fileParentDir);
            }

            if (dirExist == false)
            {
                return EPathNameResult.FilePathDoesNotExist;
            }

            // Check the possible compositional file path based on current directory
            var compositionFilePath = System.IO.Path.Combine(currentDir, pathName);
            // On a save dialog this may replace the path through FileDialogTerm on the dispatcher
            // thread; on an open dialog it returns at once.
            ResolveFileExtension(ref compositionFilePath);
            var fileExist = File.Exists(compositionFilePath);
            // Filter extensions are tried only when the exact name is missing, so an existing "a"
            // wins over "a.txt".
            if (!fileExist)
            {
                //try with the filter spec
                fileExist = _TryResolveFileWithFilterSpec(ref compositionFilePath, filterSpec);
            }

            var resolvedFilePath = compositionFilePath;
            // Only existing files are normalized with GetFullPath; for a missing file on a save
            // dialog the combined path is returned as it is.
            if (fileExist)
            {
                // Get absolute file path
                resolvedFilePath = Path.GetFullPath(compositionFilePath);
            }

            if (_IsOpenFileDialog)
            {
                if (false == fileExist)
                {
                    return EPathNameResult.FileDoesNotExist;
                }
            }
            else
            {
                if (FileDialogUtil.IsReservedFileName(resolvedFilePath))
                {
                    return EPathNameResult.FileNameIsReserved;
                }
                if (fileExist)
                {
                    resolvedFullPath = resolvedFilePath;
                    return EPathNameResult.FileAlreadyExists;
                }
            }

            resolvedFullPath = resolvedFilePath;

            return EPathNameResult.OK;
        }

        /// <summary>
        /// Resolves each non-blank entry in order and appends resolved paths to fullFilePathList,
        /// stopping at the first entry whose result is not OK. On a save dialog only the first
        /// non-blank entry is processed. Paths added for earlier entries stay in the list when an
        /// error is returned.
        /// </summary>
        private EPathNameResult ParseAsFile(List<string> pathList, ref List<string> fullFilePathList)
        {
            // Clear shell link history
            PathListForHistory.Clear();
            foreach (string inputText in pathList)
            {
                if (string.IsNullOrWhiteSpace(inputText))
                {
                    continue;
                }

                // Expand environment variable if any, such as %TEMP%
                string pathName = System.Environment.ExpandEnvironmentVariables(inputText);

                // Update resolving path
                ResolvingPath = pathName;

                string fullFilePath;
                var result = ParseAsFile(pathName, _FilterSpec, out fullFilePath);

                // Resolved file doesn't exist in current folder, resolve as shortcut
                if (false == string.IsNullOrEmpty(fullFilePath) &&
                    false == fullFilePath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    // A non-empty, non-.lnk path includes the FileAlreadyExists case on a save
                    // dialog, so the path is recorded before the result is checked below.
                    fullFilePathList.Add(fullFilePath);
                    PathListForHistory.Add(fullFilePath);
                }
                else
                {
                    // The pathName is a shortcut.
                    using (var shellLinkItem = new ShellLinkItem())
                    {
                        // An empty or .lnk path is retried as a shortcut with the dialog's
                        // filters, so on an open dialog "report" can match "report.lnk", and only
                        // a file target that passes those filters is accepted.
                        var shellLinkResult = ParseAsShellLink(pathName, _FilterSpec, shellLinkItem);
                        if (shellLinkResult != EPathNameResult.OK)
                        {
                            // A shortcut error such as LinkTargetNotAccessible ends the whole list
                            // at once.
                            return shellLinkResult;
                        }
                        else if (!string.IsNullOrEmpty(shellLinkItem.TargetFullPath) && shellLinkItem.TargetPIDL != IntPtr.Zero)
                        {
                            fullFilePathList.Add(shellLinkItem.TargetFullPath);
                            // On an open dialog the shortcut's target stands in for the file that
                            // was not found.
                            if (_IsOpenFileDialog) result = EPathNameResult.OK;
                            PathListForHistory.Add(shellLinkItem.LinkFullPath);
                        }
                    }
                }
                // Returns the first error for an entry that no shortcut target resolved.
                if (result != EPathNameResult.OK)
                {
                    return result;
                }
                // Only one file should be processed for non-OpenFileDialog
                if (!_IsOpenFileDialog)
                {
                    break;
                }
            }
            // An empty or all-blank list also ends here, with OK and nothing resolved.
            return EPathNameResult.OK;
        }

        /// <summary>
        /// Treats pathName as a possible .lnk file and, if it is a valid link of the wanted kind,
        /// leaves its target in shellLinkItem. The only error returned is a link whose target has
        /// no PIDL; every other outcome is OK. Callers tell success from "not a usable link" by
        /// whether TargetFullPath and TargetPIDL are set.
        /// </summary>
        private EPathNameResult ParseAsShellLink(string pathName, string[] filterSpec, ShellLinkItem shellLinkItem)
        {
            if (string.IsNullOrEmpty(pathName))
            {
                return EPathNameResult.OK;
            }
            // The "*.lnk" filter lets ParseAsFile find "name.lnk" when only "name" was typed on an
            // open dialog.
            var filterLinkSpec = new string[] { "*.lnk" };
            string fullFilePath = string.Empty;
            var result = ParseAsFile(pathName, filterLinkSpec, out fullFilePath);
            if (string.IsNullOrEmpty(fullFilePath) || !fullFilePath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
            {
                return EPathNameResult.OK;
            }
            // Save full path of file to shellLinkItem
            shellLinkItem.ResetResult();
            shellLinkItem.LinkFullPath = fullFilePath;

            // Get info from shell IShellLink interface instance
            FileDialogUtil.GetShellLinkInfo(ref shellLinkItem);

            // Verify valid shell link
            if (!FileDialogUtil.IsFlagOn(shellLinkItem.Flag, (int)NativeMethods.SFGAOF.SFGAO_LINK))
            {
                // Resetting clears the target, so the caller sees no shortcut and keeps its own
                // result.
                shellLinkItem.ResetResult();
                return EPathNameResult.OK;
            }

            // From here a following error event reports the link target rather than the .lnk file.
            ResolvingPath = shellLinkItem.TargetFullPath;

            // Target Path or PIDL can be invalid
            if (shellLinkItem.TargetPIDL == IntPtr.Zero)
            {
                return EPathNameResult.LinkTargetNotAccessible;
            }
            // A null filterSpec is the directory mode used by ParseAsDirectory, where only folder
            // targets are kept. With a filter, only file targets that ParseAsFile resolves to a
            // non-empty path are kept; on an open dialog, for example, a target missing on disk
            // yields an empty path and is dropped.
            if (filterSpec == null)
            {
                // No filering for directory
                if (FileDialogUtil.IsFolder(shellLinkItem.Flag) && shellLinkItem.TargetPIDL != IntPtr.Zero)
                {
                    return EPathNameResult.OK;
                }
            }
            else
            {
                // Shortcut target should be file
                if (!FileDialogUtil.IsFolder(shellLinkItem.Flag) &&
                    !string.IsNullOrEmpty(shellLinkItem.TargetFullPath) &&
                    shellLinkItem.TargetPIDL != IntPtr.Zero)
                {
                    string resolvedTarget;
                    result = ParseAsFile(shellLinkItem.TargetFullPath, filterSpec, out resolvedTarget);
                    if (!string.IsNullOrEmpty(resolvedTarget))
                    {
                        return EPathNameResult.OK;
                    }
                }
            }

            // Targets of the wrong kind end here and are cleared, which callers treat as "not a
            // shortcut".
            shellLinkItem.ResetResult();
            return EPathNameResult.OK;
        }

        // Resolve path which includes search-ms protocol, eg: "search-ms:path=&crumb=" and search-ms://displayname=&crumb=
        private void ParseAsSearchProtocol(bool fromAddressBox, string pathName, out IntPtr resolvedPIDL, out string resolvedFullPath)
        {
            // Only text equal to the current directory, ignoring case, is parsed into a PIDL; any
            // other search-ms text leaves both outputs empty, and ParseAsDirectory falls back to
            // path handling.
            resolvedPIDL = IntPtr.Zero;
            resolvedFullPath = string.Empty;

            if (string.IsNullOrEmpty(pathName) || !pathName.StartsWith("search-ms:", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Dup to parse as search-ms protocol
            if (string.Compare(pathName, _CurrentDir, true) == 0)
            {
                resolvedFullPath = pathName;
                var attributes = NativeMethods.SFGAOF.SFGAO_NONE;
                NativeMethods.SHParseDisplayName(pathName, IntPtr.Zero, out resolvedPIDL, (NativeMethods.SFGAOF.SFGAO_NONE), out attributes);
            }
        }

        /// <summary>
        /// On a save dialog, asks FileDialogTerm on the dispatcher thread, synchronously and
        /// blocking this task, for the path with its extension resolved, and writes that result
        /// back; open dialogs keep the path unchanged.
        /// </summary>
        private void ResolveFileExtension(ref string fullFilePath)
        {
            if (_IsOpenFileDialog)
            {
                return;
            }

            string resolvedFullFilePath = string.Empty;
            string filePath = fullFilePath;
            //
            //Don't replace the file name extension, when the file is created in save-as dialog .
            //The suitable file extension will be added before the file save.
            //
            if (false == IsCanceled()) DispatcherMain?.Invoke(() =>
            {
                FileDialogTerm.Instance.ResolveFileExtension(_FileDialogInterface, filePath, out resolvedFullFilePath);
            });

            fullFilePath = resolvedFullFilePath;
        }

        /// <summary>
        /// Tries appending filter extensions to a path that does not exist as typed. On an open
        /// dialog every filter is tried in order, and the first that yields an existing,
        /// wildcard-free path wins; "C:\d\a" with "*.txt" becomes "C:\d\a.txt". On a save dialog
        /// only the first filter is used, and fullFilePath takes the extension even when that file
        /// does not exist.
        /// </summary>
        private bool _TryResolveFileWithFilterSpec(ref string fullFilePath, string[] filterSpec)
        {
            bool resolved = false;

            if (_IsOpenFileDialog)
            {
                foreach (string filter in filterSpec)
                {
                    string pathWithExtension = fullFilePath;

                    if (!FileDialogUtil.IsMatchFilterSpecItem(pathWithExtension, filter))
                    {
                        // Substring(1) drops the leading "*": "*.txt" appends ".txt", "*.*"
                        // appends ".*", which HasWildChar then rejects, and a one-character filter
                        // appends nothing.
                        if (filter.Length > 1)
                        {
                            pathWithExtension += filter.Substring(1);
                        }
                        //
                        // at least the seleted filter is enabled
                        //
                        if ((!FileDialogUtil.HasWildChar(pathWithExtension))
                            && File.Exists(pathWithExtension))
                        {
                            resolved = true;
                            fullFilePath = pathWithExtension;
                            return resolved;
                        }
                    }
                }
            }
            else
            {
                string pathWithExtension = fullFilePath;

                // Check filterSpec.Length to solve possible parameter issue
                if (!FileDialogUtil.IsMatchFilterSpecItems(pathWithExtension, filterSpec) &&
                    filterSpec.Length > 0)
                {
                    // Reached only when the array is non-empty, so an empty filter array leaves
                    // both the path and the result untouched.
                    if (filterSpec[0].Length > 1)
                    {
                        pathWithExtension += filterSpec[0].Substring(1);
                    }
                    //
                    // at least the seleted filter is enabled
                    //
                    if (false == FileDialogUtil.HasWildChar(pathWithExtension))
                    {
                        // resolved reports whether the file exists, but the extended path is kept
                        // either way.
                        resolved = File.Exists(pathWithExtension);
                        fullFilePath = pathWithExtension;
                    }
                }
            }

            return resolved;
        }

        /// <summary>
        /// Passed unchanged into every PathResolverFinishedEventArgs this resolver creates.
        /// </summary>
        private object _Owner = null;
        private readonly object _LockObj = new object();
        private bool _IsCanceled = false;

        /// <summary>
        /// Copied from FileDialogData at construction, so later changes to the dialog's folder or
        /// mode do not reach a resolver that already exists.
        /// </summary>
        private string _CurrentDir;
        private bool _IsOpenFileDialog;
        private string[] _FilterSpec;
        private long _FileDialogInterface;
    }
}
