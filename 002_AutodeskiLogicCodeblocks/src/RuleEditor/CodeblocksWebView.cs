using System;
using System.IO;
using Autodesk.iLogic.Codeblocks.Client;
using Autodesk.iLogic.Codeblocks.Resources;
using Autodesk.iLogic.Common.Utility;
using Autodesk.iLogic.Core;
using Inventor;
using JalbeMex.WebBrowser;

namespace Autodesk.iLogic.Codeblocks.RuleEditor
{
    /// <summary>
    /// The dockable window of the Codeblocks editor, which shows the editor's web page in an
    /// embedded browser. It is made on first use and lives until it is closed. Its host object is
    /// exposed to the page and receives the page's calls.
    /// </summary>
    public class CodeblocksWebView
    {
        private const string ClientId = "{082641ED-055D-44C0-8D91-784A38D72963}";
        private const string InternalName = "iLogicCodeblocksEditor";
        private const string HostObjectName = "codeblocks";

        private static CodeblocksWebView _instance;

        private readonly DockableWindow _dockableWindow;
        private readonly CodeblocksHostObject _hostObject;
        private bool _pageLoaded;

        public static CodeblocksWebView Instance => _instance ?? (_instance = new CodeblocksWebView());

        public static bool HasInstance => _instance != null;

        public IWebBrowser WebBrowser { get; }

        private CodeblocksWebView()
        {
            _dockableWindow = iLogicAddInConnector.Application.UserInterfaceManager.DockableWindows.Add(ClientId, InternalName, ResourceStrings.DockableWindowTitleNoRule);
            WebBrowser = new RecordingWebBrowser();
            _hostObject = new CodeblocksHostObject(this);
        }

        public CodeblocksHostObject GetHostObject()
        {
            return _hostObject;
        }

        /// <summary>
        /// The page is loaded when the window is first shown, by which time the document whose
        /// rule it edits is known.
        /// </summary>
        internal void ShowCodeblocksWebView()
        {
            _dockableWindow.Visible = true;
            if (!_pageLoaded)
            {
                LoadCodeblocksUrl();
            }
        }

        internal void SetRuleNameInPanel(string ruleName)
        {
            _dockableWindow.Title = string.IsNullOrEmpty(ruleName)
                ? ResourceStrings.DockableWindowTitleNoRule
                : string.Format(ResourceStrings.DockableWindowTitleWithRule, ruleName);
        }

        /// <summary>
        /// Loads the page anew, with the host object and the handler of the page's calls in place.
        /// </summary>
        internal void LoadCodeblocksUrl()
        {
            WebBrowser.RegisterDynamicHostObject(HostObjectName, _hostObject);
            _hostObject.RegisterWebBrowserCallback();
            SimpleLoadUrl();
        }

        /// <summary>
        /// The page offers the blocks of one type of document, so its address names the type of the
        /// document being edited. The page is the web app in the Codeblocks folder beside this library.
        /// </summary>
        internal void SimpleLoadUrl()
        {
            Document document = _hostObject.CurrentDocument;
            int docType = document != null ? DocumentUtils.ExtendedDocumentType(document) : 0;
            string page = Path.Combine(Path.GetDirectoryName(typeof(CodeblocksWebView).Assembly.Location), "Codeblocks", "index.html");
            WebBrowser.Load(new Uri(page).AbsoluteUri + "?docType=" + docType);
            _pageLoaded = true;
        }

        internal void Refresh()
        {
            WebBrowser.Reload();
        }

        /// <summary>
        /// Closes the editor: offers to save the rule's changes, lets go of the rule and of the rules
        /// engine's events, and removes the window. The next use makes a new view.
        /// </summary>
        internal void CloseDockableWindow()
        {
            _hostObject.PromptToSaveAndClearRule();
            _hostObject.Detach();
            _dockableWindow.Delete();
            _instance = null;
        }
    }
}
