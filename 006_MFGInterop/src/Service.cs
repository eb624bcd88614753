/*
 * Checks whether linked exchange components in an opening assembly have a newer version in the
 * cloud, and marks each one with an update-available flag. OnAssemblyOpen filters the assembly
 * first. Then, for each linked component, PrepareAndStart records the assembly under the
 * component's URN and runs a background query for the first request per URN. FinishQuery runs on
 * the UI thread through a hidden form, updates matching occurrences in every recorded assembly and
 * drops the URN entry. The URN map and the hidden window are static state shared by all calls.
 */
using System;
using Inventor;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Autodesk.Http.Fluent;
using MFGInterop.FDX;

namespace MFGInterop.FDX
{
    internal static class Service
    {
        internal static readonly string DoubleNewLine = System.Environment.NewLine + System.Environment.NewLine;

        /// <summary>
        /// Keyed by component URN, ignoring case. An entry exists only while a query for that URN
        /// is pending, so later opens of the same URN join it instead of starting another.
        /// </summary>
        static Dictionary<string, Info> _map = null;
        static Dictionary<string, Info> MapOfAssemblies
        {
            get => _map ?? (_map = new Dictionary<string, Info>(StringComparer.InvariantCultureIgnoreCase));
        }

        static HiddenCommWindow _hiddenCommWnd = null;
        static HiddenCommWindow HiddenCommWnd {
            get
            {
                TouchCommWnd();
                return _hiddenCommWnd;
            }
        }

        /// <summary>
        /// PrepareAndStart calls this before starting the background task. The window is therefore
        /// created on the calling thread, not on the worker that later reads HiddenCommWnd.
        /// </summary>
        private static void TouchCommWnd() {
            if (null == _hiddenCommWnd) {
                // This will bring up the Hidden Comm Window, if it does not exist.
                // Needed for thread safe UI calls.
                _hiddenCommWnd = new HiddenCommWindow();
            }
        }

        internal static void OnAssemblyOpen(_AssemblyDocument asmDocObject, string fullDocumentName)
        {
            // Proceeds only if some referenced document is a non-embedded assembly that is neither
            // an iAssembly factory or member nor a model state factory or member; one such
            // reference is enough.
            bool hasDirectLink = false;
            foreach (Document doc in asmDocObject.ReferencedDocuments)
            {

                if (!(doc is AssemblyDocument subAsmDocObject))
                    continue;

                if (subAsmDocObject.IsEmbeddedDocument)
                    continue;

                var asmdef = subAsmDocObject.ComponentDefinition;
                if (asmdef == null)
                    continue;

                if (!asmdef.IsiAssemblyFactory &&
                    !asmdef.IsiAssemblyMember &&
                    !asmdef.IsModelStateFactory &&
                    !asmdef.IsModelStateMember)
                {
                    hasDirectLink = true;
                    break;
                }
            }

            if (!hasDirectLink) {
                return;
            }

            var objImportedComps = asmDocObject.ComponentDefinition.ImportedComponents;
            if (objImportedComps.Count == 0)
                return;

            foreach (var importedComponent in objImportedComps)
            {
                if (!(importedComponent is ImportedDataExchangeComponent comp))
                    continue;
                
                // Components whose link to file is suppressed are not checked.
                if (comp.SuppressLinkToFile)
                    continue;

                var originalUrn = comp.Urn;
                var itemCookieStr = comp.VersionData;

                // No login or query starts while a transcript is replaying. Login is called for
                // each qualifying component, ahead of the query that uses its token.
                if (!MFGInteropAddInServer.Instance.InventorApplication._IsReplayingTranscript)
                {
                    MFGInteropAddInServer.Instance.LoginData.Login();
                    PrepareAndStart(asmDocObject, fullDocumentName, originalUrn, itemCookieStr);
                }
            }
        }

        private class Info
        {
            /// <summary>
            /// A HashSet, so one assembly added twice under the same URN is recorded only once.
            /// </summary>
            internal HashSet<_AssemblyDocument> Assemblies;
            internal string FullDocumentName;
        }

        private static void PrepareAndStart(_AssemblyDocument asmDocObject, string fullDocumentName, string originalUrn, string itemCookieStr)
        {
            TouchCommWnd();

            if (MapOfAssemblies.ContainsKey(originalUrn))
            {
                var info = MapOfAssemblies[originalUrn];
                info.Assemblies.Add(asmDocObject);
            }
            else
            {
                var info = new Info()
                {
                    FullDocumentName = fullDocumentName,
                    Assemblies = new HashSet<_AssemblyDocument>() { asmDocObject }
                };
                MapOfAssemblies.Add(originalUrn, info);

                // Task.Run moves the network query off the calling thread. An exception from it is
                // swallowed and leaves changed false, so a failure reads as no update.
                Task.Run(async () =>
                {
                    bool changed = false;
                    try
                    {
                        var returnCookie = await StartQuery(originalUrn);
                        // True only when the service returns a non-empty version URN that differs
                        // from the stored VersionData, ignoring case. For example, a stored "v1"
                        // with a returned "V1" gives false, and a null result gives false.
                        changed = !string.IsNullOrEmpty(returnCookie) && !IsSameCookie(itemCookieStr, returnCookie);
                    }
                    catch {
                    }

                    // Runs even after a failed query, so the map entry is removed and the flag is
                    // written either way.
                    ExecuteOnMainThread(() => FinishQuery(changed, originalUrn));
                });
            }
        }

        /// <summary>
        /// Invoke blocks the worker until the action has finished on the window's thread.
        /// </summary>
        private static void ExecuteOnMainThread(Action a) {
            if (HiddenCommWnd.InvokeRequired)
                HiddenCommWnd.Invoke(a);
            else
                a();
        }


        private static void FinishQuery(bool changed, string originalUrn)
        {
            // The entry is removed before the updates, so a later open of the same URN starts a
            // fresh query.
            if (MapOfAssemblies.ContainsKey(originalUrn))
            {
                var itemInfo = MapOfAssemblies[originalUrn];
                MapOfAssemblies.Remove(originalUrn);

                foreach (var assemblyDoc in itemInfo.Assemblies)
                {
                    try
                    {
                        // Only the top-level occurrences of each assembly are scanned. An
                        // exception in one assembly is swallowed, so the remaining assemblies
                        // still get updated.
                        foreach (ComponentOccurrence comp in assemblyDoc.ComponentDefinition.Occurrences)
                        {
                            if (comp.IsAssociativelyImported &&
                                comp.HasAssociativeImportedComponent)
                            {
                                if (comp.ImportedComponent is ImportedDataExchangeComponent importedComp)
                                {
                                    var compUrn = importedComp.Urn;
                                    if (!string.IsNullOrWhiteSpace(compUrn) &&
                                        string.Compare(compUrn, originalUrn, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        SetUpdateAvailable(changed, importedComp);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        private static void SetUpdateAvailable(bool updateAvailable, ImportedDataExchangeComponent comp)
        {
            // The flag is sent to the component as a name-value instruction: "1" when an update is
            // available and "0" otherwise. A false result therefore still calls Update.
            NameValueMap instructionMap = MFGInteropAddInServer.Instance.InventorApplication.TransientObjects.CreateNameValueMap();
            instructionMap.Add("UpdateAvailable", updateAvailable ? "1" : "0");
            comp.Update(instructionMap);
        }

        private static bool IsSameCookie(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }
        
        /// <summary>
        /// Returns null when the URN is not a valid absolute URI, when it has no filters parameter,
        /// or when the request throws. Both debug branches write the same message. A cancellation
        /// source is created when none is passed in.
        /// </summary>
        private static async Task<string> StartQuery(string url, CancellationTokenSource cts = null)
        {
            Uri uri;
            try
            {
                uri = new Uri(url);
            }
            catch
            {
                return null;
            }
            ConfigUtils.FDXServiceHost(uri, out var scheme, out var host);

            var query = ExtractParameter(uri.Query, "filters");
            if (query == null)
            {
               return null;
            }

            if (cts == null) {
                cts = new CancellationTokenSource();
            }

            var client = FdxApi.ClientFor(scheme, host);
            StringResponse response;
            try
            {
                response = await client.GetExchangeByFilters(uri.AbsolutePath, query, cts.Token);
            }
            catch (Exception ex)
            {
                if (ex.IsCanceled() || cts.IsCancellationRequested)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
                return null;
            }

            if (response != null)
                return ExtractCookie(response.Body);
            else
                return null;
        }

        /// <summary>
        /// For "?a=1&amp;filters=x%3Dy", the split gives "a=1" and "filters=x%3Dy". The name
        /// matches case-insensitively, and the text after the first "=" is unescaped to "x=y".
        /// Pairs without "=" are skipped, and the first match wins.
        /// </summary>
        private static string ExtractParameter(string query, string parName)
        {
            foreach (var kv in query.TrimStart('?').Split('&'))
            {
                var separator = kv.IndexOf('=');
                if (separator < 0)
                    continue;

                var name = kv.Substring(0, separator);
                if (string.Compare(parName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return Uri.UnescapeDataString(kv.Substring(separator + 1));
                }
            }
            return null;
        }

        private static string ExtractCookie(string body)
        {
            // Parsing happens outside the try, so malformed JSON throws out through StartQuery
            // into PrepareAndStart's task, where it is swallowed. Otherwise the method returns the
            // first non-blank versionUrn found under results[0].components.data.insert, read from
            // each item's first child token.
            var json = JObject.Parse(body);

            try
            {
                var insert = json["results"]?[0]?["components"]?["data"]?["insert"];
                if (insert != null)
                {
                    foreach (var item in insert)
                    {
                        var versionUrn = item.First?["host"]?["String"]?["versionUrn"]?.ToString() ;
                        if (!string.IsNullOrWhiteSpace(versionUrn))
                            return versionUrn;
                    }
                }
                return null;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// A form that is never shown. It has zero opacity, no border and zero size, and sits far
        /// off-screen; it exists only to own a window handle that Invoke can marshal calls onto.
        /// </summary>
        internal sealed class HiddenCommWindow : Form
        {
            internal HiddenCommWindow()
            {
                this.SuspendLayout();

                Opacity = 0;
                FormBorderStyle = FormBorderStyle.None;
                ControlBox = false;
                ShowIcon = false;
                ShowInTaskbar = false;
                MinimizeBox = false;
                MaximizeBox = false;
                ClientSize = new System.Drawing.Size(0, 0);
                Location = new System.Drawing.Point(-10000, -10000);

                this.ResumeLayout();
                
                if (!IsHandleCreated) {
                    // making sure the WindowHandle is created - this may not always be the case, since form is never shown
                    CreateHandle();
                    Hide();
                }
            }
        }
    }
}
