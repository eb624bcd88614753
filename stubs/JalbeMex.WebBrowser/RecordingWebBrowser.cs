// Stand-in for the embedded web browser (namespace JalbeMex.WebBrowser). No page engine runs here:
// the browser records the addresses it loads, the scripts and callbacks it is asked to run on the
// page, and the host objects it exposes; whoever plays the page sends its calls through
// CallCommand, CallQuery and NotifyCallback to the registered handler, as the page's calls arrive.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace JalbeMex.WebBrowser
{
    public class RecordingWebBrowser : IWebBrowser
    {
        private IWebBrowserJavaScriptCallEvents _handler;

        public List<string> LoadedUrls { get; } = new List<string>();
        public List<string> ExecutedScripts { get; } = new List<string>();
        public List<string> InvokedCallbacks { get; } = new List<string>();
        public Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();

        public void Load(string url)
        {
            LoadedUrls.Add(url);
        }

        public void Reload()
        {
            LoadedUrls.Add(LoadedUrls.LastOrDefault());
        }

        public bool ExecuteJavaScriptAsync(string script)
        {
            ExecutedScripts.Add(script);
            return true;
        }

        public bool ExecuteJavaScriptAsync(string functionName, object[] args)
        {
            return ExecuteJavaScriptAsync($"{functionName}({string.Join(",", args.Select(a => JsonConvert.SerializeObject(a)))});");
        }

        public void InvokeJavascriptCallback(string callbackId, bool keepCallback)
        {
            InvokedCallbacks.Add(callbackId);
        }

        public void RegisterCallHandler(IWebBrowserJavaScriptCallEvents handler)
        {
            _handler = handler;
        }

        public void RegisterDynamicHostObject(string name, object hostObject)
        {
            HostObjects[name] = hostObject;
        }

        public void CallCommand(string name, string jsonParameters)
        {
            _handler?.OnCommandCall(name, jsonParameters);
        }

        public object CallQuery(string name, string jsonParameters)
        {
            return _handler?.OnQueryCall(name, jsonParameters);
        }

        public void NotifyCallback(string callbackName, string callbackId)
        {
            _handler?.OnNotifyCallback(callbackName, callbackId);
        }
    }
}
