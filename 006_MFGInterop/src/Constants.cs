/*
 * Collects the shared string keys, command names, ribbon key tips, browser ids and component
 * limits in one internal static class of compile-time constants. Other code refers to these values
 * by name, so the literal text lives in one place. Because they are const, their values are
 * compiled into every place that uses them.
 */
namespace MFGInterop
{
    internal static class Constants
    {                             
        /// <summary>
        /// Keys that all share the ifi_ prefix. If a key's text changes, any value already written
        /// under the old text can no longer be found under the new one.
        /// </summary>
        internal const string DATA_MODEL_VERSION_URN        = "ifi_version_urn";
        internal const string DATA_MODEL_LINEAGE_URN        = "ifi_lineage_urn";
        internal const string DATA_MODEL_PARENTFOLDER_URN   = "ifi_parent_folder_urn";
        internal const string DATA_MODEL_F3D_GUID           = "ifi_f3d_guid";
        internal const string DATA_MODEL_LAST_MODIFY_TIME   = "ifi_last_modify_time";
        internal const string DATA_MODEL_SELECTION_SET      = "ifi_selectionset";
        internal const string DATA_MODEL_NODE_ID            = "ifi_node_id";
        internal const string DATA_MODEL_NODE_VALUE         = "ifi_node_value";
        internal const string DATA_MODEL_VERSION            = "ifi_version";
        internal const string DATA_MODEL_TARGET_WS          = "ifi_target_workspace";
        internal const string DATA_MODEL_HUB_ID             = "ifi_hub_id";
        internal const string DATA_MODEL_MS_KEY             = "ifi_MS_id";
        internal const string DATA_MODEL_DV_KEY             = "ifi_DV_id";
        internal const string DATA_MODEL_DV_NAME            = "ifi_DV_name";
        internal const string DATA_MODEL_PR_KEY             = "ifi_PR_id";
        internal const string DATA_MODEL_FILE_NAME          = "ifi_file_name";
        internal const string DATA_MODEL_PROJECT_ID         = "ifi_project_id";

        /// <summary>
        /// Each command name below repeats this prefix as literal text rather than concatenating
        /// this constant, so a change to the prefix has to be made on every line.
        /// </summary>
        internal const string INTERNAL_CMD_PREFIX                       = "Autodesk:MFGInterop:";
        /// <summary>
        /// Unlike the other command names, this one ends with a colon after the command part.
        /// </summary>
        internal const string INTERNAL_SEND_TO_FUSION_WORKSPACE_COMMAND = "Autodesk:MFGInterop:SendToFusionWorkspaceCmd:";
        internal const string INTERNAL_DELETE_FUSION_BROWSER_NODE       = "Autodesk:MFGInterop:DeleteIFIBrowserNode";
        internal const string INTERNAL_UPDATE_FUSION_BROWSER_NODE       = "Autodesk:MFGInterop:UpdateIFIBrowserNode";
        internal const string INTERNAL_UPDATE_OPEN_IN_FUSION_BROWSER_NODE = "Autodesk:MFGInterop:UpdateOpenInFusionCmd";
        internal const string INTERNAL_OPEN_IN_WEB_BROWSER_COMMAND      = "Autodesk:MFGInterop:OpenInWebBrowserCmd";
        internal const string INTERNAL_OPEN_IN_FUSION_COMMAND           = "Autodesk:MFGInterop:OpenInFusionCmd";
        internal const string INTERNAL_EDIT_FUSION_BROWSER_NODE         = "Autodesk:MFGInterop:EditFusionBrowserNode";
        internal const string INTERNAL_HOWTO_COMMAND                    = "Autodesk:MFGInterop:HowToCmd";

        /// <summary>
        /// Key tips of one or two characters. The workspace tips in this class are all distinct
        /// from one another, and that keeps each key sequence unambiguous.
        /// </summary>
        internal const string KEYTIP_FUSION_RIBBON_TAB                                  = "O3";
        internal const string KEYTIP_GENERATIVE_STRUCTURAL_COMPONENT                    = "GS";
        internal const string KEYTIP_GENERATIVE_FLUID_PATH                              = "GF";
        internal const string KEYTIP_SIMULATION_STATIC_STRESS                           = "SS";
        internal const string KEYTIP_SIMULATION_DYNAMIC_EVENT_SIMULATION                = "DS";
        internal const string KEYTIP_SIMULATION_QUASI_STATIC_EVENT_SIMULATION           = "QS";
        internal const string KEYTIP_SIMULATION_PLASTIC_INJECTION_MOLDING               = "PI";
        internal const string KEYTIP_SIMULATION_ELECTRONICS_COOLING                     = "EC";
    
    

        /// <summary>
        /// A single letter, unlike the two-letter workspace tips around it.
        /// </summary>
        internal const string KEYTIP_SIMULATION_PANEL_SLIDEOUT                          = "I";
        internal const string KEYTIP_SIMULATION_SHAPE_OPTIMIZATION                      = "SO";
        internal const string KEYTIP_SIMULATION_STRUCTURAL_BUCKLING                     = "SB";
        internal const string KEYTIP_SIMULATION_NONLINEAR_STATIC_STRESS                 = "NS";
        internal const string KEYTIP_SIMULATION_THERMAL_STRESS                          = "TS";
        internal const string KEYTIP_SIMULATION_THERMAL                                 = "ST";
        internal const string KEYTIP_SIMULATION_MODAL_FREQUENCIES                       = "MF";

        /// <summary>
        /// The manufacture tips all begin with M and differ in their second letter: A, S and M.
        /// </summary>
        internal const string KEYTIP_MANUFACTURE_ADDITIVE                               = "MA";
        internal const string KEYTIP_MANUFACTURE_SUBTRACTIVE                            = "MS";
        internal const string KEYTIP_MANUFACTURE_MANUAL_INSPECTION                      = "MM";
        
        internal const string KEYTIP_DESIGN_MODELING                                    = "DM";
        
        /// <summary>
        /// Three distinct small integer ids, 0, 1 and 2, so a folder, an expanded folder and a node
        /// can be told apart by comparing values.
        /// </summary>
        internal const int BROWSER_FOLDER_ID                                            = 0;
        internal const int BROWSER_FOLDER_EXPAND_ID                                     = 1;
        internal const int BROWSER_NODE_ID                                              = 2;

        /// <summary>
        /// Two limits, with the recommended one lower: 100 is one fifth of the 500 maximum.
        /// </summary>
        internal const int MAX_COMPONENTS                                               = 500;
        internal const int MAX_RECOMMENDED_COMPONENTS                                   = 100;      
    }
}
