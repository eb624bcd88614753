/*
 * Connects a browser-hosted block editor page with the iLogic add-in inside Inventor. The page
 * calls in through a nested handler that picks a command or query by name. The host answers by
 * running iLogic.* script functions in the page. The document and rule being edited are kept here,
 * and setting either one goes through CurrentRuleCache, so unsaved edits are prompted for before
 * they change. Subscriptions to browser-node, rule-data, transaction and application events keep
 * the editor in step with renames, deletes, undo/redo reloads, activation, closing and quitting.
 * The constructor adds these subscriptions and Detach removes them. Installed fonts are serialized
 * once on a background task and handed to the page when it asks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using WebAppBridge;
using Inventor;
using Autodesk.iLogic.Codeblocks.RuleEditor;
using Autodesk.iLogic.Common.Utility;
using JalbeMex.WebBrowser;
using iLogic;
using Autodesk.iLogic.Core;
using Newtonsoft.Json;
using System.Threading.Tasks;
using InventorEvents = Autodesk.iLogic.Core.InventorEvents;

namespace Autodesk.iLogic.Codeblocks.Client
{
    /// <summary>
    /// These methods are exposed under chrome.webview.hostObjects[options.name] in a web page
    /// </summary>
    public class CodeblocksHostObject
    {
        /// <summary>
        /// Every call into the page goes through this view's WebBrowser; the view also sets the
        /// panel's rule name and reloads the page.
        /// </summary>
        private CodeblocksWebView _webView;
        /// <summary>
        /// Null until the background font task finishes; the GetInstalledFonts query falls back to
        /// "{}" meanwhile.
        /// </summary>
        private string _cachedFontsJson;
        /// <summary>
        /// Zero until a document has been loaded, so the first load never counts as a change of
        /// document type.
        /// </summary>
        private int _previousDocType;
        private ILmiRule _currentRule;
        /// <summary>
        /// Holds the name as it was last set, so a rename event can be matched against its old
        /// name.
        /// </summary>
        private string _currentRuleName;
        private Document _currentDocument;
        /// <summary>
        /// Created once on first registration and reused on later registrations.
        /// </summary>
        private _JavascriptCallEvents _callHandler;
        /// <summary>
        /// Kept so Detach unsubscribes from the same events object it subscribed to.
        /// </summary>
        private ApplicationEvents _applicationEvents;

        internal CurrentRuleCache CurrentRuleCache { get; private set; }
        internal event EventHandler RuleLoadAcknowledged;

        /// <summary>
        /// Empty until the page registers "refreshPanelCallback"; while empty, RefreshPanel
        /// refreshes the whole view instead.
        /// </summary>
        private string _refreshPanelCallbackId = string.Empty;
        /// <summary>
        /// Transaction ids whose undo or redo should reload the edited rule; adding an id again
        /// overwrites its command, and ids leave when the host deletes the transaction.
        /// </summary>
        private Dictionary<int, InventorEvents.RuleCommand> _importantRuleTransactions = new Dictionary<int, InventorEvents.RuleCommand>();
        /// <summary>
        /// Ids of rule-delete transactions; a redo batch containing one may clear the editor.
        /// </summary>
        private HashSet<int> _deleteRuleTransactions = new HashSet<int>();

        /// <summary>
        /// Every subscription made here has a matching removal in Detach; a new handler needs both,
        /// or it keeps firing after detach.
        /// </summary>
        internal CodeblocksHostObject(CodeblocksWebView webView)
        {
            _webView = webView;

            CurrentRuleCache = new CurrentRuleCache(this);

            IlogicBrowserNodeOperations.BeforeDeleteRules += BeforeDeleteRules;
            IlogicBrowserNodeOperations.InternalRuleDeleted += OnInternalRuleDeleted;
            IlogicBrowserNodeOperations.RuleRenamed += OnRuleRenamed;
            IlogicBrowserRuleDataEvents.BrowserReload += BrowserRuleDataReload;
            IlogicBrowserRuleDataEvents.RuleInEditor += BrowserRuleInEditor;
            IlogicBrowserRuleDataEvents.DocumentActivated += BrowserDocumentActivated;
            InventorEvents.RuleTransactionEvents.GeneralRuleTransaction += OnGeneralRuleTransaction;
            iLogicCentral.Instance.TransactionEventsManager.OnDelete += OnDeleteTransaction;
            _applicationEvents = iLogicAddInConnector.Application.ApplicationEvents;
            _applicationEvents.OnCloseDocument += ApplicationEvents_OnCloseDocument;
            _applicationEvents.OnQuitApplication += ApplicationEvents_OnQuitApplication;

            // Pre-cache installed fonts off the UI thread
            Task.Run(() =>
            {
                try
                {
                    var fonts = WindowsAPIs.GetInstalledFonts();
                    // This is the value the GetInstalledFonts query returns once it is set.
                    _cachedFontsJson = JsonConvert.SerializeObject(fonts);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error loading installed fonts: " + ex.Message);
                    _cachedFontsJson = "{}"; // Set to empty to avoid future calls failing
                }
            });
        }

        internal void Detach()
        {
            IlogicBrowserNodeOperations.BeforeDeleteRules -= BeforeDeleteRules;
            IlogicBrowserNodeOperations.InternalRuleDeleted -= OnInternalRuleDeleted;
            IlogicBrowserNodeOperations.RuleRenamed -= OnRuleRenamed;
            IlogicBrowserRuleDataEvents.BrowserReload -= BrowserRuleDataReload;
            IlogicBrowserRuleDataEvents.RuleInEditor -= BrowserRuleInEditor;
            IlogicBrowserRuleDataEvents.DocumentActivated -= BrowserDocumentActivated;
            InventorEvents.RuleTransactionEvents.GeneralRuleTransaction -= OnGeneralRuleTransaction;
            iLogicCentral.Instance.TransactionEventsManager.OnDelete -= OnDeleteTransaction;
            _applicationEvents.OnCloseDocument -= ApplicationEvents_OnCloseDocument;
            _applicationEvents.OnQuitApplication -= ApplicationEvents_OnQuitApplication;
            // The cache is detached last, after this object's own handlers are removed.
            CurrentRuleCache.Detach();
        }

        /// <summary>
        /// Before the editor's document closes with unsaved edits, the user may cancel the close; OK
        /// drops the edits. After it closes, the editor lets go of it. Nothing is asked while the host
        /// quits.
        /// </summary>
        private void ApplicationEvents_OnCloseDocument(_Document documentObject, string fullDocumentName,
            EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            // Stays kEventNotHandled unless the user cancels in the before phase.
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            // In the after phase the closed document is released; OnCloseDocument ignores
            // documents other than the edited one.
            if (beforeOrAfter == EventTimingEnum.kAfter)
            {
                OnCloseDocument(documentObject);
            }
            else if (documentObject == CurrentDocument && CurrentRuleCache.HasUnsavedChanges && !CurrentRuleCache.ApplicationIsClosing)
            {
                // The prompt gets the rule name, or null with no rule; on OK the cache is cleared
                // so the dropped edits are not offered again.
                if (SavePrompts.AllowCloseDocument(CurrentRule?.Name))
                    CurrentRuleCache.ClearCache();
                else
                    handlingCode = HandlingCodeEnum.kEventCanceled;
            }
        }

        /// <summary>
        /// Only the before phase matters: the flag stops the close handler from prompting for each
        /// document closed during the quit.
        /// </summary>
        private void ApplicationEvents_OnQuitApplication(EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            if (beforeOrAfter == EventTimingEnum.kBefore)
                CurrentRuleCache.ApplicationIsClosing = true;
        }

        private void OnRuleRenamed(object sender, RuleRenamedEventArgs e)
        {
            // Renames of other rules, or of rules in other documents, are ignored.
            if (CurrentRule != null && e.Document == CurrentDocument && e.OldName == _currentRuleName)
            {
                _currentRuleName = e.NewName;
                _webView.SetRuleNameInPanel(e.NewName);
                // Passing true marks the page call as a rename only, unlike the false passed when
                // a rule is loaded.
                CallSetRuleName(e.NewName, true);
                // Update the tracker so the rename survives a rule editor reload
                ActiveRuleTracker.Instance.SetActiveRuleName(CurrentDocument, _currentRuleName);
            }
        }

        private void BeforeDeleteRules(object sender, BeforeDeleteRulesEventArgs e)
        {
            if (CurrentRule != null && e.Document == CurrentDocument)
            {
                // Only a RuleInDocument can be matched against the rules about to go; other rule
                // kinds are left alone.
                if (CurrentRule is RuleStorage.RuleInDocument ruleInDocument && e.Rules.Contains(ruleInDocument))
                {
                    // Pending edits are written to the rule while it still exists in the document.
                    CurrentRuleCache.EnsureSaved();
                }
            }
        }

        private void OnInternalRuleDeleted(object sender, InternalRuleDeletedEventArgs e)
        {
            // Compared by reference against the rule object held as current.
            if (e.Rule == CurrentRule)
            {
                ClearEditorRule();
            }
        }

        private bool IsCurrentRuleDeleted()
        {
            // False when no document or no rule is set; true only when the document's rule list no
            // longer uses the rule's name.
            return CurrentDocument != null && CurrentRule != null && !new RuleStorage.DocumentRuleList(CurrentDocument).NameIsUsed(CurrentRule.Name);
        }

        internal void AddImportantTransaction(int transactionId, InventorEvents.RuleCommand command)
        {
            _importantRuleTransactions[transactionId] = command;
        }

        private void OnGeneralRuleTransaction(object sender, InventorEvents.RuleTransactionEventArgs e)
        {
            if (e.Command == InventorEvents.RuleCommand.DeleteRule)
            {
                // Other commands are not recorded; OnDeleteTransaction removes the id when the
                // host drops the transaction.
                _deleteRuleTransactions.Add(e.TransactionId);
            }
        }

        private void OnDeleteTransaction(object sender, int id)
        {
            // Removing an id that is not present does nothing, so each set can be cleaned without
            // checking which one holds it.
            _importantRuleTransactions.Remove(id);
            _deleteRuleTransactions.Remove(id);
        }

        /// <summary>
        /// Set on redo when the cache holds edits for the rule. The LoadRule query hands it to the
        /// page once and then clears it. While it is non-empty, the CurrentRule setter skips its
        /// save prompt.
        /// </summary>
        internal string CodeblocksDataFromRedo { get; set; }

        private void BrowserRuleDataReload(object sender, BrowserReloadEventArgs e)
        {
            // Deletes are checked only on redo; an undo of a delete restores the rule instead.
            if (!e.IsUndo)
            {
                // The id range is inclusive: FirstId 10 and LastId 12 check ids 10, 11 and 12.
                for (int i = e.TransactionEventArgs.FirstId; i <= e.TransactionEventArgs.LastId; i++)
                {
                    if (_deleteRuleTransactions.Contains(i))
                    {
                        // A redone delete may have removed some other rule, so the edited rule's
                        // name is checked before clearing.
                        if (IsCurrentRuleDeleted())
                        {
                            ClearEditorRule();
                            return;
                        }
                    }
                }
            }

            bool shouldProcess = false;
            for (int i = e.TransactionEventArgs.FirstId; i <= e.TransactionEventArgs.LastId; i++)
            {
                if (_importantRuleTransactions.ContainsKey(i))
                {
                    shouldProcess = true;
                    break;
                }
            }

            // A batch with no important id leaves the editor as it is, e.g. ids 10..12 when only
            // id 7 is recorded.
            if (!shouldProcess) return;

            ILmiRule rule = CurrentRule;
            bool ruleFoundByCache = false;
            if (e.Document == CurrentDocument && !e.IsUndo)
            {
                // On redo the cache may return a rule recreated by a redone add, which replaces
                // the current rule.
                var ruleRecord = CurrentRuleCache.OnTransactionRedoCheckAddRule(e.TransactionEventArgs);
                if (ruleRecord != null)
                {
                    rule = ruleRecord.Rule;
                    ruleFoundByCache = true;
                }
            }

            if (e.Document == CurrentDocument && rule != null)
            {
                if (rule is RuleStorage.RuleInDocument ruleInDocument)
                {
                    // Reloaded from the document so the editor sees the rule as it is after the
                    // undo or redo.
                    var reloadedRule = new RuleStorage.DocumentRuleList(CurrentDocument).ReloadRule(ruleInDocument);

                    string redoData = null;
                    if (e.IsUndo)
                    {
                        CurrentRuleCache.OnTransactionUndo(e.TransactionEventArgs);
                    }
                    else
                    {
                        // On redo the cache may hold edits made after the transaction; non-empty
                        // edits are kept for the next LoadRule query and the page is told they are
                        // unsaved.
                        redoData = CurrentRuleCache.OnTransactionRedoGetCachedData(e.TransactionEventArgs);
                        if (!string.IsNullOrEmpty(redoData))
                        {
                            CodeblocksDataFromRedo = redoData;
                            CallSetRuleSavedStatusForNextLoad(false);
                        }
                    }

                    // Null covers undo and a redo with no cached data; an empty string is not
                    // null, so then the cache is not cleared.
                    if (redoData == null)
                    {
                        CurrentRuleCache.ClearCache();
                    }

                    if (ruleFoundByCache)
                    {
                        // A rule that came back through a redone add is shown by bringing the view
                        // up.
                        _webView.ShowCodeblocksWebView();
                    }

                    // With redo data set, the setter skips its save prompt; on the other paths the
                    // cache was cleared just above.
                    CurrentRule = reloadedRule;
                    LoadRuleInWebApp();
                }
            }
        }

        private void BrowserRuleInEditor(object sender, RuleInEditorEventArgs e)
        {
            // Answers a query by filling the event arguments with the editor's current document
            // and rule.
            e.Document = CurrentDocument;
            e.Rule = CurrentRule;
        }

        private void BrowserDocumentActivated(object sender, DocumentActivatedEventArgs e)
        {
            if (e.Document == null) return;

            // The tracker remembers the last rule edited in each document; with no name, or no
            // rule of that name, the editor is left unchanged.
            string activeRuleName = ActiveRuleTracker.Instance.GetActiveRuleName(e.Document);
            if (!string.IsNullOrEmpty(activeRuleName))
            {
                var rule = e.GetRule(activeRuleName);
                if (rule != null)
                {
                    // The document is set before the rule, so the setter's save prompt runs for
                    // the old document and the tracker write uses the new one.
                    CurrentDocument = e.Document;
                    CurrentRule = rule;
                    LoadRuleInWebApp();
                }
            }
        }

        /// <summary>
        /// Callback triggered when html code is loaded or re-loaded in the web browser.
        /// </summary>
        public void RefreshPanel()
        {
            if (!string.IsNullOrEmpty(_refreshPanelCallbackId) && _webView != null && _webView.WebBrowser != null)
            {
                // When the page has registered a callback, it is invoked with true and the view is
                // not refreshed.
                _webView.WebBrowser.InvokeJavascriptCallback(_refreshPanelCallbackId, true);
                return;
            }
            // Without a callback id, the shared Instance view is refreshed, not _webView.
            CodeblocksWebView.Instance.Refresh();
        }

        /// <summary>
        /// An error occurred with the CodeblocksWebView - refresh
        /// </summary>
        public void ErrorPageRefresh()
        {
            _webView.LoadCodeblocksUrl();
        }

        /// <summary>
        /// Returns the server type index
        /// </summary>
        /// <returns></returns>
        public int GetServerType()
        {
            // Fixed at 0 whatever the configuration.
            return 0;
        }

        /// <summary>
        /// Is the client software configured for staging?
        /// </summary>
        /// <returns></returns>
        public bool IsStaging()
        {
            // Fixed at false.
            return false;
        }

        /// <summary>
        /// Launch the system browser with provided url
        /// </summary>
        /// <param name="url"></param>
        public void LaunchBrowser(string url)
        {
            try
            {
                // Only absolute, well-formed http or https URLs are opened; any other string is
                // dropped without a message.
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute)
                    && Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // Errors from starting the browser are shown to the user and not rethrown.
                iLogicAddInConnector.ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Opens the help topic
        /// </summary>
        /// <param name="topic"></param>
        public void LaunchHelp(string topic)
        {
            Trace.WriteLine("LaunchHelp: " + topic);
            // The topic is only traced; the same fixed help page opens for every topic.
            HelpUtility.ShowHelpTopic(iLogicAddInConnector.Application.HelpManager, "Rule_Logger.htm", null);
        }

        /// <summary>
        /// Clear button clicked.
        /// </summary>
        public void Clear()
        {
        }

        public void RegisterWebBrowserCallback()
        {
            if (_callHandler == null)
            {
                _callHandler = new _JavascriptCallEvents(this);
            }
            // With no browser yet, the handler is still created, and a later call can register it.
            if (_webView != null && _webView.WebBrowser != null)
            {
                _webView.WebBrowser.RegisterCallHandler(_callHandler);
            }
        }

        internal void OnLoadRuleAcknowledged()
        {
            RuleLoadAcknowledged?.Invoke(this, EventArgs.Empty);
        }

        internal void CallSetRuleName(string ruleName, bool forRenameOnly = false)
        {
            // The function name and an argument array are passed separately; the call is not
            // awaited here.
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.setRuleName", new object[] { ruleName, forRenameOnly });
        }

        internal void CallClearRuleName()
        {
            // No-argument calls pass the whole script text, while calls with arguments pass just
            // the function name.
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.clearRuleName();");
        }

        internal void CallLoadRule()
        {
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.loadRule();");
        }

        internal void CallSetCompileResult(string result)
        {
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.setCompileResult", new object[] { result });
        }

        internal void CallSetRuntimeError(string errorInfo)
        {
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.setRuntimeError", new object[] { errorInfo });
        }

        internal void CallSetSelectedComponent(string component)
        {
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.setSelectedComponent", new object[] { component });
        }

        internal void CallEndSelectionByHost()
        {
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.endSelectionByHost();");
        }

        internal void CallSetRuleSavedStatus(bool saved)
        {
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.setRuleSavedStatus", new object[] { saved });
        }

        internal void CallSetRuleSavedStatusForNextLoad(bool saved)
        {
            // Used on redo so the page treats the next loaded contents as unsaved.
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.setRuleSavedStatusForNextLoad", new object[] { saved });
        }

        internal void CallGenerateCode(string blocksJson)
        {
            // The page answers through the ReturnGeneratedCode command, which only traces the
            // code.
            _webView.WebBrowser.ExecuteJavaScriptAsync("iLogic.generateCodeStandalone", new object[] { blocksJson });
        }

        internal void LoadRuleInWebApp()
        {
            if (CurrentDocument != null)
            {
                int docType = DocumentUtils.ExtendedDocumentType(CurrentDocument);
                // A type different from the last nonzero one reloads the page first; when the last
                // value was 0, the type is only recorded.
                if (_previousDocType != 0 && docType != _previousDocType)
                {
                    _webView.SimpleLoadUrl();
                }
                _previousDocType = docType;
            }

            // The rule name, or a cleared name, is pushed to the panel and page before loadRule is
            // called.
            if (CurrentRule != null)
            {
                _webView.SetRuleNameInPanel(CurrentRule.Name);
                CallSetRuleName(CurrentRule.Name, false);
            }
            else
            {
                _webView.SetRuleNameInPanel(string.Empty);
                CallClearRuleName();
            }
            CallLoadRule();
        }

        internal ILmiRule CurrentRule
        {
            get { return _currentRule; }
            set
            {
                // Skipped while redo data is pending, so the cached edits are not prompted for
                // against the redone state.
                if (string.IsNullOrEmpty(CodeblocksDataFromRedo))
                {
                    CurrentRuleCache.PromptToSaveIfModified();
                }
                _currentRule = value;
                _currentRuleName = _currentRule != null ? _currentRule.Name : string.Empty;
                // Clearing the rule leaves the tracker's last name in place, so activating that
                // document can restore it.
                if (!string.IsNullOrEmpty(_currentRuleName))
                {
                    // Uses the document current at this moment, so callers set CurrentDocument
                    // before CurrentRule.
                    ActiveRuleTracker.Instance.SetActiveRuleName(CurrentDocument, _currentRuleName);
                }
                // The cache always gets the new rule, null included.
                CurrentRuleCache.CurrentRule = value;
            }
        }

        internal void SetAddRuleTransactionId(int transactionId)
        {
            // Recorded as an AddRule transaction so a later undo or redo of it reloads the editor.
            AddImportantTransaction(transactionId, InventorEvents.RuleCommand.AddRule);
            // The cache gets the id too; on redo, OnTransactionRedoCheckAddRule can return a rule
            // from it.
            CurrentRuleCache.SetAddRuleTransactionId(transactionId);
        }

        internal Document CurrentDocument
        {
            get { return _currentDocument; }
            set
            {
                // Unsaved edits belong to the document being left: they are saved (or dropped)
                // before it changes, so that the save's transaction is that document's.
                if (value != _currentDocument) PromptToSaveRuleIfModified();
                _currentDocument = value;
                // The cache follows the same document as this object.
                CurrentRuleCache.CurrentDocument = value;
            }
        }

        internal void OnCloseDocument(Document doc)
        {
            if (doc == CurrentDocument)
            {
                // The rule is cleared first, so the document setter's prompt then finds no rule
                // and asks nothing.
                ClearEditorRule();
                CurrentDocument = null;
            }
        }

        internal void PromptToSaveRuleIfModified()
        {
            // Nothing is asked unless both a document and a rule are set.
            if (CurrentDocument != null && CurrentRule != null)
            {
                CurrentRuleCache.PromptToSaveIfModified();
            }
        }

        internal void ClearEditorRule()
        {
            // The panel and page names are cleared before the rule changes, and loadRule comes
            // last so the page reloads with no rule.
            _webView.SetRuleNameInPanel(string.Empty);
            CallClearRuleName();
            CurrentRule = null;
            CallLoadRule();
        }

        internal void PromptToSaveAndClearRule()
        {
            // The prompt runs first, while the document and rule are still set and their edits can
            // be saved.
            PromptToSaveRuleIfModified();
            ClearEditorRule();
            CurrentDocument = null;
            CurrentRule = null;
        }

        /// <summary>
        /// Picks the owner's action by name from the page's calls, comparing names
        /// case-insensitively; names it does not know are ignored. Using nameof ties the command
        /// names to the owner's method names.
        /// </summary>
        class _JavascriptCallEvents : IWebBrowserJavaScriptCallEvents
        {
            private CodeblocksHostObject _Owner;

            public _JavascriptCallEvents(CodeblocksHostObject owner)
            {
                _Owner = owner;
            }

            public void OnCommandCall(string name, string jsonParameters)
            {
                if (string.Equals(name, nameof(_Owner.RefreshPanel), StringComparison.CurrentCultureIgnoreCase))
                {
                    _Owner.RefreshPanel();
                }
                else if (string.Equals(name, nameof(_Owner.ErrorPageRefresh), StringComparison.CurrentCultureIgnoreCase))
                {
                    _Owner.ErrorPageRefresh();
                }
                else if (string.Equals(name, nameof(_Owner.LaunchBrowser), StringComparison.CurrentCultureIgnoreCase))
                {
                    // The raw parameter string is used as the URL without JSON decoding.
                    string url = jsonParameters;
                    _Owner.LaunchBrowser(url);
                }
                else if (string.Equals(name, nameof(_Owner.LaunchHelp), StringComparison.CurrentCultureIgnoreCase))
                {
                    _Owner.LaunchHelp(jsonParameters);
                }
                else if (string.Equals(name, nameof(_Owner.Clear), StringComparison.CurrentCultureIgnoreCase))
                {
                    _Owner.Clear();
                }
                else if (string.Equals(name, "UpdateRuleDataCache", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (_Owner.CurrentRule != null)
                    {
                        // The page pushes its current contents into the cache; with no rule loaded
                        // they are dropped.
                        _Owner.CurrentRuleCache.CombinedRuleContents = jsonParameters;
                    }
                }
                else if (string.Equals(name, "SaveRule", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (_Owner.CurrentRule != null)
                    {
                        _Owner.CurrentRuleCache.EnsureSaved();
                    }
                }
                else if (string.Equals(name, "RunRule", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (_Owner.CurrentDocument != null && _Owner.CurrentRule != null)
                    {
                        // Saved first, so the run uses the editor's latest contents.
                        _Owner.CurrentRuleCache.EnsureSaved();
                        // Capture before timer — CurrentRule may be null by the time it fires.
                        Document capturedDoc = _Owner.CurrentDocument;
                        ILmiRule capturedRule = _Owner.CurrentRule;
                        // The Forms timer ticks on the UI thread after 80 ms; it stops and
                        // disposes itself on its first tick, so the rule runs once.
                        var timer = new System.Windows.Forms.Timer { Interval = 80 };
                        timer.Tick += (sender, e) =>
                        {
                            timer.Stop();
                            timer.Dispose();
                            iLogicAddInConnector.RunRule(capturedDoc, capturedRule);
                        };
                        timer.Start();
                    }
                }
                else if (string.Equals(name, "CloseRule", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Only closes the window; any save prompt comes from the other handlers.
                    _Owner._webView.CloseDockableWindow();
                }
                else if (string.Equals(name, "LoadRuleAcknowledged", StringComparison.CurrentCultureIgnoreCase))
                {
                    _Owner.OnLoadRuleAcknowledged();
                }
                else if (string.Equals(name, "ReturnGeneratedCode", StringComparison.CurrentCultureIgnoreCase))
                {
                    string code = jsonParameters;
                    // The generated code is only traced, not stored.
                    Trace.WriteLine("Generated code:\n" + code);
                }
            }

            /// <summary>
            /// Answers the page's queries with strings; unknown names, and CompileRule with no
            /// document or rule, get an empty string.
            /// </summary>
            public object OnQueryCall(string name, string jsonParameters)
            {
                if (string.Equals(name, "LoadRule", StringComparison.CurrentCultureIgnoreCase))
                {
                    ILmiRule currentRule = _Owner.CurrentRule;
                    if (currentRule != null)
                    {
                        // Redo data is handed over once: the first LoadRule after a redo gets the
                        // cached edits, and the next gets the rule's stored data.
                        string redoData = _Owner.CodeblocksDataFromRedo;
                        if (!string.IsNullOrEmpty(redoData))
                        {
                            _Owner.CodeblocksDataFromRedo = null;
                            return redoData;
                        }
                        return currentRule.CodeblocksData;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else if (string.Equals(name, "CompileRule", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (_Owner.CurrentDocument != null && _Owner.CurrentRule != null)
                    {
                        // Saved before compiling so the compiled rule matches the editor; the
                        // compile result is returned as JSON.
                        _Owner.CurrentRuleCache.EnsureSaved();
                        return Newtonsoft.Json.JsonConvert.SerializeObject(iLogicAddInConnector.CompileRule(_Owner.CurrentDocument, _Owner.CurrentRule));
                    }
                }
                else if (string.Equals(name, "GetInstalledFonts", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Returns "{}" until the background font task has set the JSON.
                    return _Owner._cachedFontsJson ?? "{}";
                }

                return string.Empty;
            }

            public void OnNotifyCallback(string callbackName, string callbackId)
            {
                // Handle callbacks from JavaScript
                if (string.Equals(callbackName, "refreshPanelCallback", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A later registration replaces the earlier callback id.
                    _Owner._refreshPanelCallbackId = callbackId;
                }
            }
        }
    }
}
