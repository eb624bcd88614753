/*
 * Deletes IFI browser nodes from a document as a recorded request. DeleteIFINodeData gathers the
 * candidate objects once and keeps only those that DocModelBrowser recognizes as IFI nodes.
 * DeleteIFINodeRequest.OnExecute removes each node's attribute set and its browser folder, then
 * deletes the IFI root folder when no folders remain under it. For scripting, OnWriteToScript
 * stores the folder names as a JSON list under "CmdArgs". OnReadFromScript looks those names up
 * again and rebuilds the data through the IEnumerable constructor, which filters them once more.
 */
using System.Collections.Generic;
using System.Collections;

using Inventor;
using Autodesk.InventorAddins.Common;
using MFGInterop.Properties;
using System.Text.Json;

// ReSharper disable once CheckNamespace
namespace MFGInterop
{
    internal sealed class DeleteIFINodeData : RequestData
    {
        public List<object> Collection { get; } = [];

        /// <summary>
        /// A null collection leaves Collection empty, and items that are not IFI nodes are dropped,
        /// so OnExecute can receive an empty list.
        /// </summary>
        public DeleteIFINodeData(Document doc, IEnumerable coll) : base(doc)
        {
            if (coll is not null)
            {
                foreach (var o in coll)
                {
                    if (DocModelBrowser.IsIFINode(doc, o))
                    {
                        Collection.Add(o);
                    }
                }
            }
        }

        public DeleteIFINodeData(Document doc, SelectSet selectSet) : base(doc)
        {
            if (selectSet is not null)
            {
                foreach (var o in selectSet)
                {
                    // Unlike the IEnumerable constructor, this one also requires each selected
                    // item to be a browser folder, because only folders are deleted later.
                    if (o is BrowserFolder && DocModelBrowser.IsIFINode(doc, o))
                    {
                        Collection.Add(o);
                    }
                }
            }
        }
    }

    [FwRequestId("IFI_DeleteNodeRequest")]
    internal class DeleteIFINodeRequest : FwRequest
    {
        // ReSharper disable once InconsistentNaming
        public const string DELETE_IFI_NODE_REQUEST_ID = "IFI_DeleteNodeRequest";

        public DeleteIFINodeRequest() : base()
        {
            ChangeType = CommandTypesEnum.kReferencesChangeCmdType;
        }

        public override string DisplayName => Resources.DeleteIFIBrowserNode;

        public override void OnExecute(_Document document, NameValueMap context)
        {
            if (document is null || CmdArgs is null)
            {
                return;
            }

            var doc = (Document)document;
            // Only the parent of the first IFI folder met in the loop is kept, and only that
            // parent is checked after the loop.
            BrowserNode parent = null;

            // Each item is checked with IsIFINode again at execution time, and items that no
            // longer match are skipped.
            foreach (var o in ((DeleteIFINodeData)CmdArgs).Collection)
            {
                if (DocModelBrowser.IsIFINode(doc, o))
                {
                    if (o is BrowserFolder folder && parent is null && folder.Parent is not null)
                    {
                        parent = folder.Parent as BrowserNode;
                    }

                    if (o is BrowserFolder folderOfSet)
                    {
                        // The attribute set keyed by the folder's InternalName is removed while
                        // the folder still exists to supply that name, before the folder itself is
                        // deleted.
                        var set = DocumentUtils.FindAttributeSet(doc, folderOfSet.InternalName, false);
                        set?.Delete();
                    }

                    if (o is BrowserFolder folderToDelete)
                    {
                        folderToDelete.Delete(true);
                    }
                }
            }

            if (parent is not null)
            {
                // When the recorded parent has no folders left, for example because its last IFI
                // node was just deleted, the IFI root folder is deleted too. A null BrowserFolders
                // makes the comparison false and keeps the root.
                if (parent.BrowserFolders?.Count == 0)
                {
                    DocModelBrowser.FindIFIRootFolder(doc)?.Delete(true);
                }
            }
        }

        public override void OnReadFromScript(_Document doc, string inputs, NameValueMap context)
        {
            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(inputs);
            if (dict is null)
            {
                return;
            }

            var objCollection = FwTransientDataUtils.CreateObjectCollection();
            if (dict.TryGetValue("CmdArgs", out var str) && !string.IsNullOrEmpty(str))
            {
                var idArray = JsonSerializer.Deserialize<List<string>>(str);
                foreach (var id in idArray)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Names that do not resolve to a node in doc are skipped without error.
                        var node = DocModelBrowser.FindIFINodeByName(doc, id);
                        if (node is not null)
                        {
                            objCollection.Add(node);
                        }
                    }
                }
            }

            CmdArgs = new DeleteIFINodeData((Document)doc, objCollection);
        }

        public override void OnWriteToScript(_Document doc, NameValueMap context, out string resultInputs)
        {
            var inputs = new Dictionary<string, string>();
            var data = (DeleteIFINodeData)CmdArgs;
            var collection = data.Collection;

            if (collection is not null)
            {
                var idArray = new List<string>();
                foreach (var o in collection)
                {
                    if (DocModelBrowser.IsIFINode(doc, o) && o is BrowserFolder folder)
                    {
                        idArray.Add(folder.Name);
                    }
                }

                // An empty list is written as an empty string, which OnReadFromScript skips, so
                // the replay gets empty data.
                inputs.Add("CmdArgs", idArray.Count > 0 ? JsonSerializer.Serialize(idArray) : string.Empty);
            }

            resultInputs = JsonSerializer.Serialize(inputs);
        }
    };
}
