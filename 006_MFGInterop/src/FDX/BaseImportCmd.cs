/*
 * Adds an Inventor command that lets the user pick an item in a web dialog and imports it into a
 * new assembly. On click, the handler checks login, then opens an OnlineForm whose page talks to
 * the add-in through an FdxHostObject registered as "MFGInterop", and waits in ShowDialog. Page
 * actions set the captured item and edit data and close the dialog. Once the dialog is disposed, a
 * non-null item goes to Import, which creates an assembly document and adds a data exchange
 * component built from the item and an option map keyed by the FDX_* constants.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using System.Windows;
using JalbeMex.WebBrowser;
using Inventor;
using MFGInterop.Properties;
using stdole;

namespace MFGInterop.FDX
{
    public class BaseImportCmd : Command
        , IWebBrowserLoadingEvents
    {
        /// <summary>
        /// Option names for the NameValueMap passed with data exchange definitions; Import sets
        /// FDX_PROGRESS always and FDX_EDIT_DATA only when edit data is present.
        /// </summary>
        public const string FDX_URN = "Urn";

        public const string FDX_PROGRESS = "Progress";

        /// <summary>
        /// Name of string parameter with JSON entity that represent data of accepted 
        /// connection/cloud data provider
        /// </summary>
        public const string FDX_EDIT_DATA = "EditData";

        /// <summary>
        /// Name of string parameter with COOKIE that represent save places of file
        /// </summary>
        public const string FDX_ITEM_COOKIE = "ItemCookie";

        public const string FDX_UPDATE_AVAILABLE = "UpdateAvailable";

        /// <summary>
        /// Passes the page address, together with the ErrorCantStartBrowser text, to
        /// IPC.StartProcess.
        /// </summary>
        public static void ShowInfoPage()
        {
            IPC.StartProcess("https://blogs.vendor.example/inventor/", Resources.ErrorCantStartBrowser);
        }

        /// <summary>
        /// The theme's icons are picked before the button is registered, because CreateButton takes
        /// them as arguments.
        /// </summary>
        public BaseImportCmd() : base()
        {
            GetIcons(out Icon largeIcon, out Icon smallIcon);
            CreateButton(FDX_Resources.ImportTitleCmdNL, "Autodesk:MFGInterop:BaseImportCmd", CommandTypesEnum.kFileOperationsCmdType,
                FDX_Resources.ImportTitleDescription, FDX_Resources.ImportTitleCmd, smallIcon, largeIcon);
        }

        /// <summary>
        /// Without a login the user is warned and no dialog is shown.
        /// </summary>
        protected override void ButtonDefinition_OnExecute(NameValueMap context)
        {
            if (!MFGInteropAddInServer.Instance.LoginData.Login())
            {
                System.Windows.MessageBox.Show(FDX_Resources.WarningNotLogged, FDX_Resources.ImportTitleCmd);
                return;
            }
            // Both locals are captured by the page callbacks below and read after the dialog
            // closes.
            string item = null;
            string editData = null;
            using (OnlineForm webDlg = new OnlineForm("FDXImport", 1200, 600, MFGInteropAddInServer.Instance))
            {
                // Stores the result and closes the form through DoOnUiThread, because page actions
                // arrive through the host object rather than from the form's own events.
                void CloseDialog(string importUrl)
                {
                    webDlg.DoOnUiThread(() =>
                    {
                        item = importUrl;
                        webDlg.Close();
                    });
                }

                // Load errors from the page reach OnLoadError of this command.
                webDlg.Browser.RegisterLoadingEventsHandler(this);
                webDlg.SetStartPage(ConfigUtils.FDXUIPageAddress(false), true);
                FdxHostObject ho = new FdxHostObject(Application, webDlg);
                // Only GenericAction requests are handled: "closeDialog" closes with no item, so
                // nothing is imported, and "loadFilterSnapshot" with data reads the chosen item
                // and then closes. Other names are ignored, and the null return reaches the page
                // as JSON null through HostObject.doAction.
                ho.DoActionHandler = (HostObject.ActionType at, string actionName, string data) =>
                {
                    if (HostObject.ActionType.GenericAction == at)
                    {
                        switch (actionName)
                        {
                            case "closeDialog":
                                CloseDialog(null);
                                break;
                            case "loadFilterSnapshot":
                                if (data != null)
                                {
                                    ReadFilterSnapshot(data, ref item, ref editData);
                                    CloseDialog(item);
                                }
                                break;
                        }
                    }
                    return null;
                };
                webDlg.Browser.RegisterDynamicHostObject("MFGInterop", ho);
                // ShowDialog blocks until CloseDialog runs or the user closes the window;
                // ParentWindowWrapper is the owner.
                webDlg.ShowDialog(new ParentWindowWrapper());
            }
            // A null item means the dialog was closed without a choice or the snapshot had no
            // fileUrn, so nothing is imported.
            if (null != item)
            {
                Import(item, editData);
            }
        }

        /// <summary>
        /// Reads the page's answer: the file urn of the chosen item and its edit data.
        /// </summary>
        internal static void ReadFilterSnapshot(string data, ref string item, ref string editData)
        {
            // Values arrive as JsonElement: ToString on fileUrn yields the string's contents, and
            // editData is serialized back to JSON text. Example:
            // {"fileUrn":"u1","editData":{"a":1}} gives item "u1" and editData {"a":1}. A missing
            // key leaves that ref argument unchanged.
            var json = JsonSerializer.Deserialize<Dictionary<string, object>>(data);
            if (json.TryGetValue("fileUrn", out var fileUrn)) { item = fileUrn.ToString(); }
            if (json.TryGetValue("editData", out var editJson)) { editData = JsonSerializer.Serialize(editJson); }
        }

        /// <summary>
        /// Imports the chosen item into a new assembly.
        /// </summary>
        internal void Import(string item, string editData)
        {
            // Silent mode is on for the whole import, and the previous value is restored in
            // finally even when the import fails.
            bool wasSilent = Application.SilentOperation;
            Application.SilentOperation = true;
            // Creating the document uses its own document-open transaction, which ends as soon as
            // the assembly exists; a second transaction on the new document then wraps the import.
            var t = Application.TransactionManager.StartTransactionForDocumentOpen("FDX Import");
            try
            {
                var assemblyDoc = Application.Documents.Add(Inventor.DocumentTypeEnum.kAssemblyDocumentObject, "", true) as Inventor.AssemblyDocument;
                t.End();
                t = Application.TransactionManager.StartTransaction(assemblyDoc as Inventor._Document, "FDX Import");
                if (null != assemblyDoc)
                {
                    var compDef = assemblyDoc.ComponentDefinition;
                    var opt = Application.TransientObjects.CreateNameValueMap();
                    // Edit data is passed only when the page sent it; the progress option is
                    // always "true".
                    if (editData != null)
                    {
                        opt.Add(FDX_EDIT_DATA, editData);
                    }
                    opt.Add(FDX_PROGRESS, "true");
                    var definition = compDef.ImportedComponents.CreateDataExchangeDefinition(item, opt);
                    compDef.ImportedComponents.Add(definition);
                }
                t.End();
            }
            catch
            {
                // Aborts whichever transaction t holds at that moment, either the document-open
                // one or the import one; the exception is not rethrown.
                t.Abort();
            }
            finally
            {
                Application.SilentOperation = wasSilent;
            }
        }

        /// <summary>
        /// All the work happens in ButtonDefinition_OnExecute, so the command calls StopCommand as
        /// soon as it runs.
        /// </summary>
        public override void ExecuteCommand()
        {
            StopCommand();
        }

        public override void ButtonDefinition_OnHelp(NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            MFGInteropAddInServer.ShowHelpTopic("TOOLTIP_APPMFGI_DEIMPORT");
            handlingCode = HandlingCodeEnum.kEventHandled;
        }

        /// <summary>
        /// Reloads both icons; the theme argument is not read, because GetIcons uses
        /// AddinServer.ActiveTheme instead.
        /// </summary>
        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
            GetIcons(out IPictureDisp largeIcon, out IPictureDisp standardIcon);
            ButtonDefinition.LargeIcon = largeIcon;
            ButtonDefinition.StandardIcon = standardIcon;
        }

        /// <summary>
        /// The light frame theme selects the light icons and any other theme selects the dark ones;
        /// the _32 and _16 resources fill the large and small icons.
        /// </summary>
        protected void GetIcons(out Icon dispIcon, out Icon dispSmallIcon)
        {
            dispIcon = AddinServer.ActiveTheme == Inventor.ApplicationFrameColorTypeEnum.kApplicationFrameColorLightType ? 
                FDX_Resources.fdx_imp_light_32 : FDX_Resources.fdx_imp_dark_32;
            dispSmallIcon = AddinServer.ActiveTheme == Inventor.ApplicationFrameColorTypeEnum.kApplicationFrameColorLightType ? 
                FDX_Resources.fdx_imp_light_16 : FDX_Resources.fdx_imp_dark_16;
        }

        /// <summary>
        /// Makes the same choice, converted to IPictureDisp, which is the type the button
        /// definition's icon properties take.
        /// </summary>
        protected void GetIcons(out IPictureDisp dispIcon, out IPictureDisp dispSmallIcon)
        {
            GetIcons(out Icon icon, out Icon smallIcon);
            dispIcon = PictureDispConverter.ToIPictureDisp(icon);
            dispSmallIcon = PictureDispConverter.ToIPictureDisp(smallIcon);
        }


        /// <summary>
        /// Shows errorText below CantLoadUI, separated by Service.DoubleNewLine; the other
        /// arguments are not used.
        /// </summary>
        public void OnLoadError(IWebBrowser browser, string errorCode, string errorText, string failedUrl)
        {
            System.Windows.MessageBox.Show(FDX_Resources.CantLoadUI + Service.DoubleNewLine + errorText);
        }

        /// <summary>
        /// Loading state changes need no handling.
        /// </summary>
        public void OnLoadingStateChanged(IWebBrowser browser, bool canGoBack, bool canGoForward, bool isLoading)
        {
        }
    }
}
