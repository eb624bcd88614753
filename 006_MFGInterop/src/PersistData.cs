/*
 * Keeps per-node IFI data as a string-to-string dictionary, serialized to JSON and stored in the
 * attribute "ifi_node_value" of the attribute set found by the node's internal name. PersistData
 * owns the dictionary, its JSON form and the "ifi_version" number. IFINodePersistData maps typed
 * properties onto keys and upgrades older layouts. Load reads the attribute only while the
 * dictionary is empty, then the subclass copies keys into properties. Save and ToString copy the
 * properties back into the dictionary before the base class writes it out. InitFromString fills
 * the dictionary from JSON and then runs Load, so script data takes the place of the attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Inventor;
using System.Text.Json;

// ReSharper disable once CheckNamespace
namespace MFGInterop
{
    public class PersistData
    {
        // ReSharper disable once UnusedMember.Global
        protected readonly Document Document;

        /// <summary>
        /// After Load, a value of -1 means no version was stored; IsValid treats any negative value
        /// as invalid.
        /// </summary>
        protected int DataVersion { get; set; }


        public string IFINodeInternalName { get; }
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Single store for all persisted values. Typed properties are copied in and out of it only
        /// by Load, Save and ToString.
        /// </summary>
        protected Dictionary<string, string> KeyValues = [];

        //This data is bound to the node in the document model browser via the internal name

        protected PersistData(Document doc, string nodeId)
        {
            Document = doc;
            IFINodeInternalName = nodeId;
        }

        public bool IsValid()
        {
            return DataVersion >= 0;
        }

        public virtual void Load()
        {
            // Because of this guard, once values are present (from an earlier Load or from
            // InitFromString), the attribute is not read again by this instance.
            if (KeyValues.Count == 0) //Load the KeyValues from the attributes at the first time
            {
                var set = DocumentUtils.FindAttributeSet(Document, IFINodeInternalName, false);
                if (set is not null && set.get_NameIsUsed("ifi_node_value"))
                {
                    var attrib = set.get_Item("ifi_node_value");
                    if (attrib is not null)
                    {
                        if (attrib.Value is string jsonString)
                        {
                            KeyValues = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonString);
                        }
                    }
                }
            }

            // Reset before reading, so a dictionary without "ifi_version" leaves the data invalid,
            // because Get returns an empty string for it.
            DataVersion = -1;
            var tempString = Get("ifi_version");
            if (!string.IsNullOrEmpty(tempString))
            {
                DataVersion = Convert.ToInt32(tempString);
            }
        }

        public virtual void Save()
        {
            // The version is put into the dictionary first so that it is part of the stored JSON.
            Add("ifi_version", Convert.ToString(DataVersion));
            var set = DocumentUtils.FindAttributeSet(Document, IFINodeInternalName, true);
            // An existing "ifi_node_value" attribute is overwritten; otherwise a new string
            // attribute is added. A null set means nothing is written.
            if (set is not null && set.get_NameIsUsed("ifi_node_value"))
            {
                set.get_Item("ifi_node_value").Value = PersistString();
            }
            else if (set is not null)
            {
                set.Add("ifi_node_value", ValueTypeEnum.kStringType, PersistString());
            }
        }

        public override string ToString()
        {
            // This adds the version as a side effect, so calling ToString changes KeyValues; for
            // example, DataVersion 7 yields the entry "ifi_version":"7".
            Add("ifi_version", Convert.ToString(DataVersion));
            return PersistString();
        }

        public void InitFromString(string values)
        {
            // Replaces all values. Load then skips the attribute read, because the dictionary is
            // no longer empty, and takes DataVersion from the string.
            KeyValues = JsonSerializer.Deserialize<Dictionary<string, string>>(values);
            Load();
        }

        #region Helper functions

        /// <summary>
        /// Helper function to add a key value pair to be persisted
        /// </summary>
        protected void Add(string key, string value)
        {
            // Inserts a new key or overwrites an existing one, so repeated Save or ToString calls
            // keep one entry per key.
            if (KeyValues.ContainsKey(key))
            {
                KeyValues[key] = value;
            }
            else
            {
                KeyValues.Add(key, value);
            }
        }

        /// <summary>
        /// Helper function to get a specific key out of the persisted values
        /// </summary>
        protected string Get(string key)
        {
            // A missing key gives an empty string, never null; Load depends on this for its
            // version check and for blank fields.
            return KeyValues.TryGetValue(key, out string value)
                ? value
                : string.Empty;
        }

        /// <summary>
        /// Helper function that returns a string version of the key value pair list to alleviate the PersistString() funcs
        /// making their way into every persisted data class
        /// </summary>
        protected string PersistString()
        {
            return JsonSerializer.Serialize(KeyValues);
        }

        #endregion
    }

    public sealed class IFINodePersistData : PersistData
    {
        /// <summary>
        /// Layout number written to "ifi_version". Load upgrades the older layouts 0 to 6 to this
        /// number.
        /// </summary>
        private const int THIS_VERSION = 7;

        public int TargetWorkspace { get; set; } = (int)FusionWorkspace.eDesignModeling;


        public IFINodePersistData(Document doc, string nodeId) : base(doc, nodeId)
        {
            // A new instance counts as valid and current before any Load; Load can lower the
            // version to -1 or to an older stored number.
            DataVersion = THIS_VERSION;
        }


        public string LineageUrn { get; set; }
        public string VersionUrn { get; set; }
        public string ParentFolderUrn { get; set; }
        public string DerivedF3dGuid { get; set; }
        public string SelectedOccsKeys { get; set; }
        public string HubId { get; set; }
        public string ModelStateKey { get; set; }
        public string DesignViewKey { get; set; }
        public string DesignViewName { get; set; }
        public string PositionalRepKey { get; set; }
        public string FileName { get; set; }
        public string ProjectId { get; set; }


        #region Loading and Saving

        /// <summary>
        /// Parses out the Data attribute on this class so base class attributes can be loaded first
        /// </summary>
        public override void Load()
        {
            base.Load();
            // An invalid load, with no stored version, leaves every typed property at its previous
            // value.
            if (IsValid())
            {
                // These four keys are read for every valid version.
                VersionUrn = Get("ifi_version_urn");
                LineageUrn = Get("ifi_lineage_urn");
                DerivedF3dGuid = Get("ifi_f3d_guid");
                SelectedOccsKeys = Get("ifi_selectionset");

                // For the current layout every key is read. A date that fails to parse leaves
                // DateTime.MinValue, which Save writes back as an empty string.
                if (DataVersion == THIS_VERSION)
                {
                    TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                    HubId = Get("ifi_hub_id");
                    ParentFolderUrn = Get("ifi_parent_folder_urn");

                    ModelStateKey = Get("ifi_MS_id");
                    DesignViewKey = Get("ifi_DV_id");
                    DesignViewName = Get("ifi_DV_name");
                    PositionalRepKey = Get("ifi_PR_id");
                    FileName = Get("ifi_file_name");
                    ProjectId = Get("ifi_project_id");
                    DateTime.TryParse(Get("ifi_last_modify_time"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime);
                    // SpecifyKind labels the parsed value as UTC without shifting the time.
                    LastModifiedTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

                }
                else
                {
                    // Older layouts read only the keys that layout contained and blank the rest.
                    // For example, a stored version 3 loads the workspace, hub id and parent
                    // folder, empties the model state, view, file name and project fields, and
                    // then counts as version 7, so the next Save writes "7".
                    switch (DataVersion)
                    {
                        case 0:
                            TargetWorkspace = (int)FusionWorkspace.eDesignModeling;
                            HubId = string.Empty;
                            ParentFolderUrn = string.Empty;
                            ModelStateKey = string.Empty;
                            DesignViewKey = string.Empty;
                            DesignViewName = string.Empty;
                            PositionalRepKey = string.Empty;
                            FileName = string.Empty;
                            ProjectId = string.Empty;
                            break;
                        case 1:
                            TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                            HubId = string.Empty;
                            ParentFolderUrn = string.Empty;
                            ModelStateKey = string.Empty;
                            DesignViewKey = string.Empty;
                            DesignViewName = string.Empty;
                            PositionalRepKey = string.Empty;
                            FileName = string.Empty;
                            ProjectId = string.Empty;
                            break;
                        case 2:
                            TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                            HubId = Get("ifi_hub_id");
                            ParentFolderUrn = string.Empty;
                            ModelStateKey = string.Empty;
                            DesignViewKey = string.Empty;
                            DesignViewName = string.Empty;
                            PositionalRepKey = string.Empty;
                            FileName = string.Empty;
                            ProjectId = string.Empty;
                            break;
                        case 3:
                            TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                            HubId = Get("ifi_hub_id");
                            ParentFolderUrn = Get("ifi_parent_folder_urn");
                            ModelStateKey = string.Empty;
                            DesignViewKey = string.Empty;
                            DesignViewName = string.Empty;
                            PositionalRepKey = string.Empty;
                            FileName = string.Empty;
                            ProjectId = string.Empty;
                            break;
                        case 4:
                            TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                            HubId = Get("ifi_hub_id");
                            ParentFolderUrn = Get("ifi_parent_folder_urn");
                            FileName = Get("ifi_file_name");
                            ModelStateKey = string.Empty;
                            DesignViewKey = string.Empty;
                            DesignViewName = string.Empty;
                            PositionalRepKey = string.Empty;
                            ProjectId = string.Empty;
                            break;
                        case 5:
                            TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                            HubId = Get("ifi_hub_id");
                            ParentFolderUrn = Get("ifi_parent_folder_urn");
                            FileName = Get("ifi_file_name");
                            ModelStateKey = Get("ifi_MS_id");
                            DesignViewKey = Get("ifi_DV_id");
                            DesignViewName = Get("ifi_DV_name");
                            PositionalRepKey = Get("ifi_PR_id");
                            ProjectId = string.Empty;
                            break;
                        case 6:
                            TargetWorkspace = Convert.ToInt32(Get("ifi_target_workspace"));
                            HubId = Get("ifi_hub_id");
                            ParentFolderUrn = Get("ifi_parent_folder_urn");
                            FileName = Get("ifi_file_name");
                            ModelStateKey = Get("ifi_MS_id");
                            DesignViewKey = Get("ifi_DV_id");
                            DesignViewName = Get("ifi_DV_name");
                            PositionalRepKey = Get("ifi_PR_id");
                            ProjectId = string.Empty;
                            break;
                    }

                    // Update nodes to the current version
                    DataVersion = THIS_VERSION;
                }
            }
        }

        /// <summary>
        /// Stores the current file states and view information in the specific element's attributes
        /// </summary>
        public override void Save()
        {
            // Null properties are stored as empty strings, which Get returns unchanged on the next
            // Load.
            Add("ifi_version_urn", VersionUrn is not null ? VersionUrn : "");
            Add("ifi_lineage_urn", LineageUrn is not null ? LineageUrn : "");
            Add("ifi_f3d_guid", DerivedF3dGuid is not null ? DerivedF3dGuid : "");
            Add("ifi_selectionset", SelectedOccsKeys is not null ? SelectedOccsKeys : "");
            Add("ifi_target_workspace", Convert.ToString(TargetWorkspace));
            Add("ifi_hub_id", HubId is not null ? HubId : "");
            Add("ifi_parent_folder_urn", ParentFolderUrn is not null ? ParentFolderUrn : "");

            Add("ifi_MS_id", ModelStateKey is not null ? ModelStateKey : "");
            Add("ifi_DV_id", DesignViewKey is not null ? DesignViewKey : "");
            Add("ifi_DV_name", DesignViewName is not null ? DesignViewName : "");
            Add("ifi_PR_id", PositionalRepKey is not null ? PositionalRepKey : "");
            Add("ifi_file_name", FileName is not null ? FileName : "");
            Add("ifi_project_id", ProjectId is not null ? ProjectId : "");
            // DateTime.MinValue stands for an unset time and is written as an empty string; any
            // other time uses the invariant culture, matching the parse in Load.
            Add("ifi_last_modify_time", LastModifiedTime != DateTime.MinValue ? LastModifiedTime.ToString(CultureInfo.InvariantCulture) : "");

            // The base Save adds the version and writes the whole dictionary to the attribute, so
            // it must run after the keys above are added.
            base.Save();
        }

        /// <summary>
        /// Returns the data for this node as a string
        /// </summary>
        public override string ToString()
        {
            // Copies the same keys as Save, but the resulting JSON is only returned, as
            // OpenInFusionRequest does when recording, and nothing is written to the document.
            Add("ifi_version_urn", VersionUrn is not null ? VersionUrn : "");
            Add("ifi_lineage_urn", LineageUrn is not null ? LineageUrn : "");
            Add("ifi_f3d_guid", DerivedF3dGuid is not null ? DerivedF3dGuid : "");
            Add("ifi_selectionset", SelectedOccsKeys is not null ? SelectedOccsKeys : "");
            Add("ifi_target_workspace", Convert.ToString(TargetWorkspace));
            Add("ifi_hub_id", HubId is not null ? HubId : "");
            Add("ifi_parent_folder_urn", ParentFolderUrn is not null ? ParentFolderUrn : "");

            Add("ifi_MS_id", ModelStateKey is not null ? ModelStateKey : "");
            Add("ifi_DV_id", DesignViewKey is not null ? DesignViewKey : "");
            Add("ifi_DV_name", DesignViewName is not null ? DesignViewName : "");
            Add("ifi_PR_id", PositionalRepKey is not null ? PositionalRepKey : "");
            Add("ifi_file_name", FileName is not null ? FileName : "");
            Add("ifi_project_id", ProjectId is not null ? ProjectId : "");
            Add("ifi_last_modify_time", LastModifiedTime != DateTime.MinValue ? LastModifiedTime.ToString(CultureInfo.InvariantCulture) : "");
            return base.ToString();
        }

        #endregion
    }
}
