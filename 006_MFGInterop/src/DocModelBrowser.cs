/*
 * Builds and finds a folder tree in the model browser pane of part and assembly documents. A
 * single root folder sits at the top of the pane, and one node folder per item sits under it. The
 * code recognises the root only by its override icon: the resource must belong to this add-in's
 * client id and carry BROWSER_FOLDER_ID. Node folders are matched by internal name or display name
 * among the root's direct children. MakeBrowser first makes sure the light and dark icons are
 * registered. It then reuses or creates a node folder and moves it into the root, creating the
 * root the first time it is needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Inventor;
using DocumentTypeEnum = Inventor.DocumentTypeEnum;

namespace MFGInterop
{
    class DocModelBrowser
    {
        /// <summary>
        /// Browser icon resource details
        /// </summary>
        public sealed class BrowserIcon
        {
            /// <summary>
            /// The name under which both theme images are registered; node resources refer to the
            /// icon by this name.
            /// </summary>
            public string IconName { get; set; }
            /// <summary>
            /// Key of a bitmap in the add-in's resources, looked up in InitializeBrowserIconMap.
            /// </summary>
            public string LightIconRes { get; set; }
            public string DarkIconRes { get; set; }
        }

        /// <summary>
        /// The browser icon dictionary
        /// </summary>
        public static readonly Dictionary<int, BrowserIcon> BrowserIconMap = new Dictionary<int, BrowserIcon>()
        {
            // Regular item
            { Constants.BROWSER_FOLDER_ID,  new BrowserIcon(){IconName = "IFI_BROWSER_FOLDER_CLOSED", LightIconRes = "BROWSER_FOLDER_CLOSED_LIGHT", DarkIconRes = "BROWSER_FOLDER_CLOSED_DARK" } },
            
            // Root item / Expanded item
            { Constants.BROWSER_FOLDER_EXPAND_ID, new BrowserIcon(){IconName = "IFI_BROWSER_FOLDER_OPEN", LightIconRes = "BROWSER_FOLDER_OPEN_LIGHT", DarkIconRes = "BROWSER_FOLDER_OPEN_DARK" } },

            { Constants.BROWSER_NODE_ID, new BrowserIcon(){IconName = "IFI_BROWSER_NODE", LightIconRes = "BROWSER_NODE_LIGHT", DarkIconRes = "BROWSER_NODE_DARK" } }
        };

        /// <summary>
        /// Determines whether [all selected are ifi nodes] [the specified doc].
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="selectedEntities">The selected entities.</param>
        /// <returns>
        ///   <c>true</c> if [all selected are ifi nodes] [the specified doc]; otherwise, <c>false</c>.
        /// </returns>
        public static bool AllSelectedAreIFINodes(Document doc, ObjectsEnumerator selectedEntities)
        {
            // A null or empty selection returns false, so "all selected" never holds vacuously.
            if ((selectedEntities == null) || (selectedEntities.Count == 0))
            {
                return false;
            }

            foreach (object obj in selectedEntities)
            {
                // One item that is not a folder, or not found under the root, fails the whole
                // selection.
                if (!IsIFINode(doc, obj))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether [is root node selected] [the specified selected entities].
        /// </summary>
        /// <param name="selectedEntities">The selected entities.</param>
        /// <returns>
        ///   <c>true</c> if [is root node selected] [the specified selected entities]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRootNodeSelected(ObjectsEnumerator selectedEntities)
        {
            // Exactly one item must be selected; Inventor collections are 1-based, hence index 1.
            if ((selectedEntities == null) || (selectedEntities.Count != 1))
            {
                return false;
            }
            return (selectedEntities[1] is BrowserFolder) && IsIFIRootNode(selectedEntities[1] as BrowserFolder);
        }

        /// <summary>
        /// Registers the light and dark theme browser icons.
        /// </summary>
        /// <param name="app">The application.</param>
        public static bool InitializeBrowserIconMap(Inventor.Application app)
        {
            if (_sInitialized)
            {
                return true;
            }

            // The flag is set before any of the checks below, so every later call returns true
            // even if this first attempt returned false.
            _sInitialized = true;

            if (app == null)
            {
                return false;
            }

            string clientID = ClientId();

            ClientResourceMap resourceMap = app.ClientResourceMaps.Add(clientID, 0);
            if (resourceMap == null)
            {
                return false;
            }

            NameValueMap lightThemeIconMap = app.TransientObjects.CreateNameValueMap();
            if (lightThemeIconMap == null)
            {
                return false;
            }

            NameValueMap darkThemeIconMap = app.TransientObjects.CreateNameValueMap();
            if (darkThemeIconMap == null)
            {
                return false;
            }

            // Create Icon name valuemap from BrowserIconMap dictionary
            foreach (KeyValuePair<int, BrowserIcon> item in BrowserIconMap)
            {
                // If a bitmap is missing from the resources, its theme simply has no entry for
                // this icon.
                var lightImage = MFGInterop.Properties.Resources.ResourceManager.GetObject(item.Value.LightIconRes) as Bitmap;
                if (lightImage != null)
                {
                    var ipictureDispLight = PictureDispConverter.ToIPictureDisp(lightImage);
                    // The continue also skips the dark image of the same entry when the light
                    // conversion yields null.
                    if (ipictureDispLight == null)
                        continue;

                    lightThemeIconMap.Add(item.Value.IconName, ipictureDispLight);
                }

                var darkImage = MFGInterop.Properties.Resources.ResourceManager.GetObject(item.Value.DarkIconRes) as Bitmap;
                if (darkImage != null)
                {
                    var ipictureDispDark = PictureDispConverter.ToIPictureDisp(darkImage);
                    if (ipictureDispDark != null)
                    {
                        darkThemeIconMap.Add(item.Value.IconName, ipictureDispDark);
                    }
                }
            }

            // With no add-in instance, darkTheme is false and the light set is the active one.
            bool darkTheme = MFGInteropAddInServer.Instance?.ActiveTheme == Inventor.ApplicationFrameColorTypeEnum.kApplicationFrameColorDarkType;
            resourceMap.SetBrowserIconData(darkThemeIconMap, "DarkTheme", darkTheme);
            resourceMap.SetBrowserIconData(lightThemeIconMap, "LightTheme", !darkTheme);
            
            return true;
        }

        /// <summary>
        /// nodeInternalName is both input and output. If a node with that internal name already
        /// exists under the root, the method returns true and leaves the name as it is. Otherwise,
        /// including when the name is empty, it creates a new node, writes its internal name back,
        /// and moves it into the root folder.
        /// </summary>
        public static bool MakeBrowser(Document doc, string browserName, string toolTipText, ref string nodeInternalName)
        {
            InitializeBrowserIconMap(MFGInteropAddInServer.Instance.InventorApplication);
            BrowserFolder folder = FindIFINode(doc, nodeInternalName);
            if (folder != null)
            {
                return true;
            }
            folder = CreateIFINode(doc, browserName, toolTipText);
            if (folder == null)
            {
                return false;
            }
            nodeInternalName = folder.InternalName;
            return Add2BrowserFolder(doc, folder.BrowserNode);
        }
        
        public static BrowserPane GetModelBrowserPane(Document doc)
        {
            // A null document gives a null switch value and falls to default; only part and
            // assembly documents have a pane here.
            switch (doc?.DocumentType)
            {
                case DocumentTypeEnum.kPartDocumentObject: return doc.BrowserPanes["PmDefault"];
                case DocumentTypeEnum.kAssemblyDocumentObject: return doc.BrowserPanes["AmBrowserArrangement"];
                default: return null;
            }
        }

        private static string ClientId()
        {
            return "{1060954F-C50A-4CDD-8EDD-3D1C69915120}";
        }

        private static ClientNodeResource CreateNodeResource(Document doc, int id, string iconId)
        {
            try
            {
                // Looks up an existing resource for this client and id first, so that repeated
                // folder creation reuses it. Any exception from the lookup counts as "not found".
                return doc.BrowserPanes.ClientNodeResources.ItemById(ClientId(), id);
            }
            catch
            {
            }
            return doc.BrowserPanes.ClientNodeResources.AddNodeResource(ClientId(), id, iconId);
        }

        private static BrowserNode GetFusionBrowserNodeLocation(Document doc)
        {
            // The first child of the pane's top node; Inventor collections are 1-based.
            return GetModelBrowserPane(doc)?.TopNode?.BrowserNodes[1];
        }

        private static bool Add2BrowserFolder(Document doc, BrowserNode browserNode)
        {
            if ((GetModelBrowserPane(doc) == null) || (browserNode == null))
            {
                return false;
            }
            BrowserFolder folder = FindIFIRootFolder(doc);
            if (folder == null)
            {
                // The root is created on first use, with the label serving as both display name
                // and tooltip.
                folder = CreateBrowserFolder(doc, Properties.Resources.BR_FusionFolderLabel, Properties.Resources.BR_FusionFolderLabel, Constants.BROWSER_FOLDER_ID, Constants.BROWSER_FOLDER_EXPAND_ID);
                if (folder != null)
                {
                    folder.AllowRename = false;
                    folder.AllowDelete = false;
                    // CreateBrowserFolder turns AllowAddRemove off at its end, so it is turned on
                    // again here to let node folders be added.
                    folder.AllowAddRemove = true;
                }
            }
            folder?.Add(browserNode, System.Type.Missing, false);
            return (folder != null);
        }

        private static BrowserFolder CreateBrowserFolder(Document doc, string displayName, string toolTipText, int iconId, int expandIconId)
        {
            // The folder is added to the pane before its icons are resolved.
            BrowserFolder folder = GetModelBrowserPane(doc)?.AddBrowserFolder(displayName, System.Type.Missing);
            if (folder == null)
            {
                return null;
            }
            // Reordering is enabled here and switched off again only after the Reorder call below.
            folder.AllowReorder = true;

            if (!BrowserIconMap.TryGetValue(iconId, out var icon))
                return null;

            if (!BrowserIconMap.TryGetValue(expandIconId, out var expandIcon))
                return null;

            // Each icon id maps to its own client node resource, and the resource carries the icon
            // name registered in InitializeBrowserIconMap.
            ClientNodeResource nodeResource = CreateNodeResource(doc, iconId, icon.IconName);
            ClientNodeResource resourceExpand = CreateNodeResource(doc, expandIconId, expandIcon.IconName);
            BrowserNode browserNode = folder.BrowserNode;

            if ((nodeResource != null) && (resourceExpand != null) && (browserNode != null))
            {
                NativeBrowserNodeDefinition definition = browserNode.BrowserNodeDefinition as NativeBrowserNodeDefinition;
                
                if (definition != null)
                {
                    definition.ToolTipText = toolTipText;
                    // This override icon is what IsIFIRootNode checks later to recognise the root
                    // folder.
                    definition.OverrideIcon = nodeResource;
                    definition.OverrideExpandedIcon = resourceExpand;

                    BrowserNode node = folder.BrowserNode;
                    if (node == null)
                    {
                        return null;
                    }

                    BrowserNode sourceLocation = GetFusionBrowserNodeLocation(doc);
                    if (sourceLocation != null)
                    {
                        // Moves the new folder next to the first top-level node of the pane; this
                        // step is skipped when that node is missing.
                        GetModelBrowserPane(doc).Reorder(sourceLocation, false, node, System.Type.Missing);
                    }

                    folder.AllowAddRemove = false;
                    folder.AllowReorder = false;
                    // Add, remove and reorder are locked once the folder has its icons and
                    // position.
                    folder.DisplayType = BrowserFolderDisplayTypeEnum.kFlashingDisplayWhileExecuting;

                    return folder;
                }
            }
            return null;
        }

        public static bool IsIFIRootNode(object obj)
        {
            // An object overload so that selection items can be tested without a cast.
            return (obj is BrowserFolder folder) && IsIFIRootNode(folder);
        }
        
        public static bool IsIFIRootNode(BrowserFolder folder)
        {
            if (folder == null)
            {
                return false;
            }
            var icon = (folder.BrowserNode?.BrowserNodeDefinition as NativeBrowserNodeDefinition)?.OverrideIcon;
            // Node folders use BROWSER_NODE_ID, so they never pass this test; only the root does.
            return (icon != null) && (icon.ClientId == ClientId()) && (icon.Id == Constants.BROWSER_FOLDER_ID);
        }
        
        public static BrowserFolder FindIFIRootFolder(Document doc)
        {
            BrowserPane modelBrowserPane = GetModelBrowserPane(doc);
            if (modelBrowserPane == null)
            {
                return null;
            }
            // Only the top node's direct folders are searched, and the first match is returned.
            foreach (BrowserFolder folder in modelBrowserPane.TopNode.BrowserFolders)
            {
                if ((folder != null) && IsIFIRootNode(folder))
                {
                    return folder;
                }
            }
            return null;
        }

        public static bool IsIFINode(Document doc, object obj)
        {
            // True only for a folder whose internal name is found among the root's direct child
            // folders.
            return ((obj is BrowserFolder folder) && (FindIFINode(doc, folder.InternalName) != null));
        }
        
        public static BrowserFolder FindIFINode(Document doc, string nodeInternalName)
        {
            // A null or empty name returns null, so MakeBrowser treats it as "create a new node".
            if (string.IsNullOrEmpty(nodeInternalName))
            {
                return null;
            }
            // Without a root folder there are no nodes, and the method returns null.
            BrowserFoldersEnumerator browserFolders = FindIFIRootFolder(doc)?.BrowserNode?.BrowserFolders;
            if (browserFolders == null)
            {
                return null;
            }

            foreach (BrowserFolder folder in browserFolders)
            {
                if (folder.InternalName == nodeInternalName)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the visible name rather than the internal name; MakeNodeDisplayName uses it
        /// to keep names unique.
        /// </summary>
        public static BrowserFolder FindIFINodeByName(Document doc, string sDisplayName)
        {
            if (string.IsNullOrEmpty(sDisplayName))
            {
                return null;
            }
            BrowserFoldersEnumerator browserFolders = FindIFIRootFolder(doc)?.BrowserNode?.BrowserFolders;
            if (browserFolders == null)
            {
                return null;
            }
            foreach (BrowserFolder folder in browserFolders)
            {
                if ((folder != null) && (folder.Name == sDisplayName))
                {
                    return folder;
                }
            }
            return null;
        }


        private static BrowserFolder CreateIFINode(Document doc, string displayName, string toolTipText)
        {
            // The same id is passed for both icons, so a node looks the same whether collapsed or
            // expanded.
            return CreateBrowserFolder(doc, displayName, toolTipText, Constants.BROWSER_NODE_ID, Constants.BROWSER_NODE_ID);
        }

        /// Adds a suffix to the filename to make the model browsernode name, it also ensures unique naming
        public static string MakeNodeDisplayName(Document doc, string filename, int fusionWorkSpace)
        {
            // The int is cast straight to FusionWorkspace, and the coordinator supplies the label
            // suffix for that workspace.
            ResourceCoordinator resourceCoordinator = new ResourceCoordinator((FusionWorkspace)fusionWorkSpace);
            string basicName = Path.GetFileNameWithoutExtension(filename) + "_" + resourceCoordinator.BrowserNodeLabelSuffix;
            string proposedName = basicName;
            int i = 0;
            // With file Bracket.ipt and suffix X the first candidate is Bracket_X. If a node
            // already has that name, the loop tries Bracket_X_1, then Bracket_X_2, and so on until
            // a name is free.
            while (FindIFINodeByName(doc, proposedName) != null)
            {
                i++;
                proposedName = $"{basicName}_{i}";
            }
            return proposedName;
        }

        /// <summary>
        /// Static and never reset, so icon registration happens at most once per process.
        /// </summary>
        private static bool _sInitialized = false;
    }
}
