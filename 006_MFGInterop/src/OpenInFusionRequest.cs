using System;
using System.Collections.Generic;
using Autodesk.InventorAddins.Common;
using Inventor;
using MFGInterop.Properties;
using System.Text.Json;


// ReSharper disable once CheckNamespace
namespace MFGInterop
{
    /// <summary>
    /// persistData is required. The node internal name is copied from it once, at construction.
    /// </summary>
    public sealed class OpenInFusionData : RequestData
    {
        /// <summary>
        /// Persisted data for the IFI root node
        /// </summary>
        public IFINodePersistData PersistData { get; private set; }


        /// <summary>
        /// Internal name of the IFI root node to which this download data belongs
        /// </summary>
        public string IFINodeInternalName { get; private set; }


        /// <summary>
        /// Optional file item to override persisted data when opening Fusion
        /// </summary>
        public VersionedFileItem FileItem { get; }


        /// <summary>
        /// Returns if the optional override file item exists
        /// </summary>
        public bool HasFileItem
        {
            get { return (FileItem is not null); }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public OpenInFusionData(Document editingDocument, IFINodePersistData persistData, VersionedFileItem fileItem) : base(editingDocument)
        {
            PersistData = persistData ?? throw new ArgumentNullException(nameof(persistData));
            IFINodeInternalName = this.PersistData.IFINodeInternalName;
            FileItem = fileItem;
        }
    }


    /// <summary>
    /// This is the Fw (transaction) request that handles opening the model in Fusion.
    /// </summary>
    [FwRequestId("IFI_OpenInFusionRequest")]
    internal class OpenInFusionRequest : FwRequest
    {
        // ReSharper disable once InconsistentNaming
        public const string OPEN_IN_FUSION_REQUEST_ID = "IFI_OpenInFusionRequest";

        /// <summary>
        /// Constructor
        /// </summary>
        public OpenInFusionRequest() : base()
        {
            //This operation cannot make any changes to the document.
            ChangeType = CommandTypesEnum.kQueryOnlyCmdType;
            // Runs without a transaction, matching the query-only change type.
            Transact = false;
        }

        public override string DisplayName => Resources.OpenInFusion;

        /// <summary>
        /// Directly gets or sets the data that the request will use.
        /// </summary>
        public OpenInFusionData RequestData
        {
            get { return (OpenInFusionData)CmdArgs; }
            set { CmdArgs = value; }
        }


        /// <summary>
        /// Required override so we handle the open.
        /// This is called on the application owner thread.
        /// </summary>
        public override void OnExecute(_Document document, NameValueMap context)
        {
            if (CmdArgs is null)
                throw new ArgumentNullException(nameof(CmdArgs));

            // A null document falls back to the active document. It is only used below for the
            // model name.
            document ??= MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;

            //There won't be a file item if we're opening from the root IFI
            if (RequestData.HasFileItem)
            {
                //Open the specific file from the lineage urn
                IPC.Fusion.OpenFusion(RequestData.FileItem.LineageUrn, RequestData.PersistData.HubId);
            }
            else
            {
                // The persisted file name is used unless it is blank. Otherwise the document's
                // file name without extension is used. This is null when there is no document.
                var modelName = string.IsNullOrWhiteSpace(RequestData.PersistData.FileName)
                    ? System.IO.Path.GetFileNameWithoutExtension(document?.FullFileName)
                    : RequestData.PersistData.FileName;

                //Opening from the fusion hub root node, so we need the info from the IFI node.
                var properties = new IPC.Properties()
                {
                    f3ddisplayname = modelName,
                    openAction = IPC.Properties.FusionWorkspaceToOpenAction((FusionWorkspace)RequestData.PersistData.TargetWorkspace),
                    f3dfolder = RequestData.PersistData.ParentFolderUrn,
                    f3dguid = RequestData.PersistData.DerivedF3dGuid,
                    hub = RequestData.PersistData.HubId,
                    inventorLineage = RequestData.PersistData.LineageUrn, //persistData.LineageUrn is actually the top level cloudID store in ifi nodes
                    isDesktopConnector = false
                };
                IPC.Fusion.OpenAnyCad(properties);
            }
        }

        /// <summary>
        /// The script holds the node's browser Name, written by OnWriteToScript. It is mapped back
        /// to the InternalName when the node is found. Otherwise the value from the script is used
        /// as it stands, and it is null if the key is missing.
        /// </summary>
        public override void OnReadFromScript(_Document doc, string inputs, NameValueMap context)
        {
            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(inputs);
            if (dict is null)
            {
                return;
            }

            dict.TryGetValue("IFINodeInternalName", out string nodeInternalName);
            // Changes the InternalName of ifi node to a reliable and persistent name
            if (DocModelBrowser.FindIFINodeByName(doc, nodeInternalName) is { } node)
            {
                nodeInternalName = node.InternalName;
            }

            doc = doc ?? MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;

            // Starts at the current data version. Without a "PersistData" entry, Load is never run
            // and the string properties stay null.
            var persistData = new IFINodePersistData(doc, nodeInternalName);

            if (dict.TryGetValue("PersistData", out string persistDataString))
            {
                persistData.InitFromString(persistDataString);
            }

            VersionedFileItem fileItem = null;

            // "HasFileItem" must parse as a bool; $"{bool}" writes "True"/"False". A missing or
            // unparsable value means no file item, so OnExecute takes the root-node path.
            if (dict.TryGetValue("HasFileItem", out string hasFileItemString) && bool.TryParse(hasFileItemString, out bool hasFileItem))
            {
                if (hasFileItem)
                {
                    fileItem = new VersionedFileItem();

                    if (dict.TryGetValue("VersionUrn", out string tempVersion))
                    {
                        fileItem.VersionUrn = tempVersion;
                    }

                    if (dict.TryGetValue("LineageUrn", out string tempLineage))
                    {
                        fileItem.LineageUrn = tempLineage;
                    }

                    if (dict.TryGetValue("FileType", out string tempType))
                    {
                        fileItem.FileType = tempType;
                    }

                    if (dict.TryGetValue("Text", out string tempText))
                    {
                        fileItem.Text = tempText;
                    }
                }
            }

            RequestData = new OpenInFusionData(doc, persistData, fileItem);

        }

        public override void OnWriteToScript(_Document doc, NameValueMap context, out string resultInputs)
        {
            var inputs = new Dictionary<string, string>();

            // Changes the InternalName of ifi node to a reliable and persistent name

            if (DocModelBrowser.FindIFINode(doc, RequestData.IFINodeInternalName) is { } node)
            {
                inputs.Add("IFINodeInternalName", node.Name);
            }
            // PersistData.ToString also writes every current property into its key/value store.
            inputs.Add("PersistData", RequestData.PersistData.ToString());

            inputs.Add("HasFileItem", $"{RequestData.HasFileItem}");

            if (RequestData.HasFileItem)
            {
                var fileItem = RequestData.FileItem;
                inputs.Add("VersionUrn", fileItem.VersionUrn);
                inputs.Add("LineageUrn", fileItem.LineageUrn);
                inputs.Add("FileType", fileItem.FileType);
                inputs.Add("Text", fileItem.Text);
            }

            resultInputs = JsonSerializer.Serialize(inputs);
        }
    }
}
