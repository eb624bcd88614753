/*
 * Exposes add-in services to a web page: the class is COM-visible with a dual class interface, so
 * its public lower-case methods can be called as a script object. Each query first calls its own
 * handler field and, when that field is null, falls back to DoActionHandler with the matching
 * ActionType. An owner can therefore set a few typed handlers, one generic dispatcher, or both.
 * Per-page initial data is stored with AddPageData and returned as JSON by getInitData, while
 * doAction handles "resize" itself and passes every other name on as a GenericAction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;
using JalbeMex.WebBrowser;

namespace MFGInterop.FDX
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class HostObject
    {
        /// <summary>
        /// Tells DoActionHandler which request it is serving; only GenericAction carries an action
        /// name.
        /// </summary>
        public enum ActionType
        {
            LanguageName, LanguageCode, ServerType, OAuth2Token, UserId, LaunchBrowser, LaunchHelp, GenericAction
        }

        public delegate object DoActionHandlerType(ActionType at, string actionName, string jsonString);

        public delegate void ResizeType(int w, int h);

        public delegate bool LaunchHelpHandlerType(string helpId);

        /// <summary>
        /// Generic dispatcher used for fallbacks and for page actions; when it is null, every
        /// fallback yields null.
        /// </summary>
        public DoActionHandlerType DoActionHandler = null;

        /// <summary>
        /// Called by doAction("resize"); when it is null, resize requests are ignored.
        /// </summary>
        public ResizeType ResizeHandler = null;

        /// <summary>
        /// Typed handlers; a null handler makes its getter fall back to DoAction.
        /// </summary>
        public StringHandler GetLanguageNameHandler = null;

        public StringHandler GetLanguageCodeHandler = null;

        public IntHandler GetServerTypeHandler = null;

        public StringHandler GetOAuth2TokenHandler = null;

        public StringHandler GetUserIDHandler = null;

        public LaunchHelpHandlerType LaunchHelpHandler = null;

        protected readonly Dictionary<string, InitDataType> mData = new Dictionary<string, InitDataType>();

        /// <summary>
        /// Remove followed by Add replaces any earlier data for the same page id instead of
        /// throwing on a duplicate key.
        /// </summary>
        internal virtual void AddPageData(string pageId, InitDataType data)
        {
            mData.Remove(pageId);
            mData.Add(pageId, data);
        }

        /// <summary>
        /// Returns null for an unknown page id; otherwise returns the stored dictionary serialized
        /// as a JSON object.
        /// </summary>
        public string getInitData(string pageId)
        {
            if (!mData.TryGetValue(pageId, out var dict))
            {
                return null;
            }
            return JsonSerializer.Serialize(dict);
        }

        public virtual string getLanguageName()
        {
            if (GetLanguageNameHandler != null)
            {
                return GetLanguageNameHandler();
            }
            return DoAction(ActionType.LanguageName, null) as string;
        }

        public virtual string getLanguageCode()
        {
            if (GetLanguageCodeHandler != null)
            {
                return GetLanguageCodeHandler();
            }
            return DoAction(ActionType.LanguageCode, null) as string;
        }

        public virtual int getServerType()
        {
            if (GetServerTypeHandler != null)
            {
                return GetServerTypeHandler();
            }
            // The fallback result must be a boxed int; null or any other type fails the cast and
            // yields -1.
            object result = DoAction(ActionType.ServerType, null);
            try
            {
                return (int)result;
            }
            catch
            {
            }
            return -1;
        }

        public virtual string getOAuth2Token()
        {
            if (GetOAuth2TokenHandler != null)
            {
                return GetOAuth2TokenHandler();
            }
            return DoAction(ActionType.OAuth2Token, null) as string;
        }

        public virtual string getUserID()
        {
            if (GetUserIDHandler != null)
            {
                return GetUserIDHandler();
            }
            return DoAction(ActionType.UserId, null) as string;
        }

        public virtual void launchBrowser(string url, bool sign)
        {
            // The URL and the sign flag are sent to DoActionHandler as a JSON object with the keys
            // url and sign, with a null action name.
            Dictionary<string, object> jsonAction = new Dictionary<string, object>
            {
                { "url", url },
                { "sign", sign }
            };
            object result = DoAction(ActionType.LaunchBrowser, null, JsonSerializer.Serialize(jsonAction));
            // A boxed true means the handler took care of the request; false, null or a non-bool
            // value falls through.
            if (null != result)
            {
                try
                {
                    if ((bool)result)
                    {
                        return;
                    }
                }
                catch
                {
                }
            }
            // Only unsigned http or https addresses are opened here through the shell; a signed
            // address is opened only if a handler reported success.
            if (!sign && IsWebUrl(url))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        private static bool IsWebUrl(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute)
                && Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public virtual void launchHelp()
        {
            LaunchHelp(null);
        }

        /// <summary>
        /// The typed handler goes first; if it returns false, the request goes to DoActionHandler
        /// as {"helpId": helpId}, and nothing further happens whatever that returns.
        /// </summary>
        public virtual void LaunchHelp(string helpId)
        {
            if (null != LaunchHelpHandler)
            {
                if (LaunchHelpHandler(helpId))
                {
                    return;
                }
            }
            Dictionary<string, object> jsonParameters = new Dictionary<string, object>
            {
                { "helpId", helpId }
            };
            object result = DoAction(ActionType.LaunchHelp, null, JsonSerializer.Serialize(jsonParameters));
            if (null != result)
            {
                try
                {
                    if ((bool)result)
                    {
                        return;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The return value is always JSON text: "true" for a resize, otherwise the serialized
        /// handler result, so a null result or a missing handler gives "null".
        /// </summary>
        public virtual string doAction(string actionName, string jsonString = null)
        {
            object result;
            if (string.Compare("resize", actionName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                HandleResize(jsonString);
                result = true;
            }
            else
            {
                result = DoAction(ActionType.GenericAction, actionName, jsonString);
            }
            return JsonSerializer.Serialize(result);
        }

        private void HandleResize(string jsonString)
        {
            // Example: {"width":900} calls ResizeHandler(900, -1); a missing key leaves -1, and a
            // value that is not a 32-bit integer throws from GetInt32.
            var args = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(jsonString);
            if (null == ResizeHandler)
            {
                return;
            }
            int width = -1, height = -1;
            if (args.ContainsKey("width"))
            {
                width = args["width"].GetInt32();
            }
            if (args.ContainsKey("height"))
            {
                height = args["height"].GetInt32();
            }
            ResizeHandler(width, height);
        }

        protected virtual object DoAction(ActionType at, string actionName, string jsonString = null)
        {
            // Returns null when no DoActionHandler is set.
            return DoActionHandler?.Invoke(at, actionName, jsonString);
        }
    }
}
