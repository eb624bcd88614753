// Stand-in for the host's embedded web browser control (JalbeMex.WebBrowser), the members part 006
// calls. It is a browser, so plain: it keeps the page it is asked to load, the handlers and the
// host objects it is given, and tells the handlers of each load; it renders nothing and runs no
// script.
using System.Collections.Generic;
using System.Windows.Controls;

namespace JalbeMex.WebBrowser
{
    public partial interface IWebBrowserTextEvents
    {
        void OnBrowserTitleChanged(string newTitle);
        void OnBrowserAddressChanged(string newAddress);
        void OnWindowStatusChanged(string newStatus);
    }

    public partial interface IWebBrowserLoadingEvents
    {
        void OnLoadError(IWebBrowser browser, string errorCode, string errorText, string failedUrl);
        void OnLoadingStateChanged(IWebBrowser browser, bool canGoBack, bool canGoForward, bool isLoading);
    }

    public enum ECustomScheme
    {
        ecsXinv,
    }

    public partial class InvWebBrowserUserControl : UserControl, IWebBrowser
    {
        private readonly List<IWebBrowserTextEvents> textHandlers = new List<IWebBrowserTextEvents>();
        private readonly List<IWebBrowserLoadingEvents> loadingHandlers = new List<IWebBrowserLoadingEvents>();

        public bool EnableContextMenu { get; set; } = true;
        public bool IsBrowserInitialized { get; private set; }
        public string Address { get; private set; }
        public Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();

        public void RegisterTextEventsHandler(IWebBrowserTextEvents handler) => textHandlers.Add(handler);

        public void RegisterLoadingEventsHandler(IWebBrowserLoadingEvents handler) => loadingHandlers.Add(handler);

        public void Initialize() => IsBrowserInitialized = true;

        public void Load(string url)
        {
            Address = url;
            textHandlers.ForEach(handler => handler.OnBrowserAddressChanged(url));
            loadingHandlers.ForEach(handler => handler.OnLoadingStateChanged(this, false, false, false));
        }

        /// <summary>Loads a page of the host's own scheme, made from the named file.</summary>
        public void LoadCustomSchemeFile(string url, ECustomScheme scheme, string fileName) => Load(url);

        public void ShowDevTools()
        {
        }

        public void RegisterDynamicHostObject(string name, object hostObject) => HostObjects[name] = hostObject;

        public void Reload() => Load(Address);

        /// <summary>Runs no script; false, as when no page can take it.</summary>
        public bool ExecuteJavaScriptAsync(string script) => false;

        public bool ExecuteJavaScriptAsync(string functionName, object[] args) => false;

        /// <summary>No page runs here, so none registers a callback or calls the host.</summary>
        public void InvokeJavascriptCallback(string callbackId, bool keepCallback)
        {
        }

        public void RegisterCallHandler(IWebBrowserJavaScriptCallEvents handler)
        {
        }

        public void ReleaseDlgs(string dlgsName)
        {
        }
    }
}
