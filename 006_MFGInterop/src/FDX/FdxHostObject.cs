/*
 * Supplies the host object behind the import page. Its constructor fills HostObject's handler
 * fields, so language, server type, token and user ID queries are answered directly from Inventor
 * and the add-in login data instead of going through DoActionHandler. Help and resize requests are
 * sent to the owning form's UI thread. launchBrowser is replaced: it signs the address on request
 * and opens only http and https URLs.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;
using JalbeMex.WebBrowser;
using MFGInterop.Properties;
namespace MFGInterop.FDX
{
    /// <summary>
    /// Description of HostObject.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class FdxHostObject : HostObject
    {
        public delegate void DoImportType(string data);

        public FdxHostObject(Inventor.Application invApp, BaseForm form)
        {
            GetLanguageNameHandler = () =>
            {
                string languageName = invApp.LanguageName;    // can return empty string!
                // An empty language name from Inventor falls back to "English", and an empty
                // language code below falls back to "en-US".
                if (string.IsNullOrEmpty(languageName))
                {
                    languageName = "English";
                }
                return languageName;
            };
            GetLanguageCodeHandler = () =>
            {
                string languageCode = invApp.LanguageCode;    // Can return en-US but empty string is possible
                if (string.IsNullOrEmpty(languageCode))
                {
                    languageCode = "en-US";
                }
                return languageCode;
            };
            GetServerTypeHandler = () => { return (int)MFGInteropAddInServer.Instance.LoginData.ServerType; };
            GetOAuth2TokenHandler = () => { return MFGInteropAddInServer.Instance.LoginData.OAuth2Token; };
            GetUserIDHandler = () => { return MFGInteropAddInServer.Instance.LoginData.Id; };
            LaunchHelpHandler = (string helpId) =>
            {
                form.DoOnUiThread(() => { MFGInteropAddInServer.ShowHelpTopic(helpId); });
                return true;
            };
            // Width or height arrives as -1 when the page left it out, and ResizeFromPage treats
            // -1 as unchanged.
            ResizeHandler = (int w, int h) => { form.DoOnUiThread(() => { form.ResizeFromPage(w, h); }); };
        }

        public void DoImport(string data)
        {
        }

        /// <summary>
        /// Unlike the base version, this does not forward the request to DoActionHandler and does
        /// open signed addresses; any error, including one from signing, is shown in a message box
        /// together with the address.
        /// </summary>
        public override void launchBrowser(string url, bool sign)
        {
            try
            {
                if (sign)
                {
                    url = MFGInteropAddInServer.Instance.LoginData.SignUrlForBrowser(url);
                }
                if (IsWebUrl(url))
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Can't start webPage '" + url + "'\n\n" + exc.Message);
            }
        }

        /// <summary>
        /// Accepts only absolute, well-formed URIs with an http or https scheme; a relative path or
        /// a file: URI returns false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute)
                && Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
