// Stand-in for the embedded web browser library (namespace JalbeMex.WebBrowser): the browser as part
// 002's editor view drives it, and the handler that receives the page's calls to the host.
namespace JalbeMex.WebBrowser
{
    /// <summary>Receives the page's calls: commands, queries (whose result goes back to the page) and callbacks it registers.</summary>
    public interface IWebBrowserJavaScriptCallEvents
    {
        void OnCommandCall(string name, string jsonParameters);
        object OnQueryCall(string name, string jsonParameters);
        void OnNotifyCallback(string callbackName, string callbackId);
    }

    public partial interface IWebBrowser
    {
        void Load(string url);
        void Reload();
        bool ExecuteJavaScriptAsync(string script);

        /// <summary>Calls the page's function with the arguments, each passed as JSON.</summary>
        bool ExecuteJavaScriptAsync(string functionName, object[] args);

        /// <summary>Calls back the page's function registered under the id; keepCallback leaves it registered.</summary>
        void InvokeJavascriptCallback(string callbackId, bool keepCallback);

        void RegisterCallHandler(IWebBrowserJavaScriptCallEvents handler);

        /// <summary>Makes the object's public methods callable from the page under the name.</summary>
        void RegisterDynamicHostObject(string name, object hostObject);
    }
}
