using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MFGInterop;

internal class IPC
{
    /// <summary>
    /// Serialized to JSON by OpenAnyCad. inventorLineage and isDesktopConnector carry JsonIgnore,
    /// so they never appear in that JSON; the lineage travels separately as the link's id
    /// parameter.
    /// </summary>
    internal sealed class Properties
    {
        [JsonPropertyName("openAction")] public string openAction { get; set; } = string.Empty;
        /// <summary>
        /// The C# property hub is written to JSON under the name "switchToHUB".
        /// </summary>
        [JsonPropertyName("switchToHUB")] public string hub { get; set; } = string.Empty;
        [JsonIgnore]
        public string inventorLineage { get; set; } = string.Empty;
        [JsonPropertyName("f3ddisplayname")] public string f3ddisplayname { get; set; } = string.Empty;
        [JsonPropertyName("f3dfolder")] public string f3dfolder { get; set; } = string.Empty;
        [JsonPropertyName("fusion.NonFusionCAD.Key")] public string f3dguid { get; set; } = string.Empty;
        [JsonIgnore] public bool isDesktopConnector { get; set; } = false;

        /// <summary>
        /// Resets every field to its default, including the two that are not serialized.
        /// </summary>
        public void Clear()
        {
            isDesktopConnector = false;
            inventorLineage = string.Empty;
            hub = string.Empty;
            openAction = string.Empty;
            f3ddisplayname = string.Empty;
            f3dfolder = string.Empty;
            f3dguid = string.Empty;
        }

        /// <summary>
        /// Only the display name, lineage, folder and key are checked, so openAction and hub may be
        /// empty and the result is still true.
        /// </summary>
        public bool IsValidForAnyCAD()
        {
            return (!string.IsNullOrEmpty(f3ddisplayname) &&
                    !string.IsNullOrEmpty(inventorLineage) &&
                    !string.IsNullOrEmpty(f3dfolder) &&
                    !string.IsNullOrEmpty(f3dguid));
        }

        public void SetFusionWorkspace(FusionWorkspace env)
        {
            openAction = FusionWorkspaceToOpenAction(env);
        }

        /// <summary>
        /// Maps each listed workspace to its fixed action string. Any workspace not listed yields
        /// an empty string, which is still serialized as an empty openAction because only nulls are
        /// dropped.
        /// </summary>
        public static string FusionWorkspaceToOpenAction(FusionWorkspace env)
        {
            switch (env)
            {
                case FusionWorkspace.eGenerativeStructuralComponent: return "generative.structural";
                case FusionWorkspace.eGenerativeFluidPath: return "generative.fluids";
                case FusionWorkspace.eManufactureAdditive: return "mfg.additive";
                case FusionWorkspace.eManufactureSubtractive: return "mfg.subtractive";
                case FusionWorkspace.eManufactureManualInspection: return "mfg.inspection";
                case FusionWorkspace.eSimulationThermal: return "simulation.thermal";
                case FusionWorkspace.eSimulationThermalStress: return "simulation.thermalStress";
                case FusionWorkspace.eSimulationDynamicEventSimulation: return "simulation.dynamicEventSim";
                case FusionWorkspace.eSimulationQuasiStaticEventSimulation: return "simulation.quasiStatic";
                case FusionWorkspace.eSimulationShapeOptimization: return "simulation.shapeOptimization";
                case FusionWorkspace.eSimulationNonlinearStaticStress: return "simulation.nonLinear";
                case FusionWorkspace.eSimulationPlasticInjectionMolding: return "simulation.injectionMolding";
                case FusionWorkspace.eSimulationStaticStress: return "simulation.linearStress";
                case FusionWorkspace.eSimulationStructuralBuckling: return "simulation.buckling";
                case FusionWorkspace.eSimulationModalFrequencies: return "simulation.modalFrequencies";
                case FusionWorkspace.eSimulationElectronicsCooling: return "simulation.eCooling";
            }
            return string.Empty;
        }
    }

    internal class Fusion
    {
        /// <summary>
        /// Properties are serialized with null-valued members dropped. Every string defaults to
        /// string.Empty, so empty members are still written.
        /// </summary>
        public static void OpenAnyCad(Properties properties)
        {
            var options = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
            string propertyString = JsonSerializer.Serialize(properties, options);

            // escape the data for calling AnyCAD
            string rootLineage = System.Uri.EscapeDataString(properties.inventorLineage);
            // Both parts are percent-escaped so characters such as '&', '=' or spaces in the
            // lineage or the JSON cannot break the query string; for example, a space becomes %20.
            string appendProperties = System.Uri.EscapeDataString(propertyString);

            StartProcess("fusion360://command=openAnyCAD&flag=--showLogo&id=" + rootLineage +
                         "&properties=" + appendProperties, MFGInterop.Properties.Resources.CantStartFusion);
        }

        public static void OpenFusion(string f3dLineage, string hubUrn)
        {
            string lineage = System.Uri.EscapeDataString(f3dLineage);
            string hubUrl;
            // hubUrl is left empty when the link can't be built, and that empty value is still
            // placed in the command.
            ConstructHubLink(hubUrn, out hubUrl);
            string hub = System.Uri.EscapeDataString(hubUrl);

            StartProcess("fusion360://lineageUrn="+lineage + "&hubUrl="+hub +  "&flag=--showLogo", MFGInterop.Properties.Resources.CantStartFusion);
        }

        public static void OpenBrowser(string address)
        {
            // If connected to Fusion account then Autologin will be added to URL
            StartProcess(MFGInteropAddInServer.Instance.LoginData.SignUrlForBrowser(address), MFGInterop.Properties.Resources.ErrorCantStartBrowser);
        }

        // can return true with a closed hubUrl -- hubUrn must be closed
        public static bool ConstructHubLink(string hubUrn, out string hubUrl)
        {
            hubUrl = string.Empty;

            // Split the hub property: [urn:]adsk.fusiondata:HashReplacedByKey
            char[] delim = { '.', ':' };
            // Splitting on both '.' and ':' means a URN with exactly one separator, such as
            // "urn:X", gives two parts and only "X" is kept. Any other part count leaves the whole
            // string in hub.
            string[] properties = hubUrn.Split(delim);

            string hub = hubUrn;
            if (properties.Length == 2)
            {
                // Ignore the urn: field
                hub = properties[1];
            }

            // Returns false while hubUrl is still empty.
            if (hub == string.Empty)
                return false;

            // Base 64 decoding requires 4 byte chunks.  ADSK.Object base64 encodes with '=' padding as needed.
            // The fields can get split and so the '=' is stripped.  At least one '=' needed to decode with Convert.
            try
            {
                // Pads the length to a multiple of four. For example, a 10-character value has mod
                // 2 and gets "==" appended to reach 12; a length already divisible by four is left
                // alone.
                int mod = hub.Length % 4;
                if (mod > 0)
                {
                    hub += new string('=', 4 - mod);
                }

                // Invalid base64 throws here and is caught below, which returns false with hubUrl
                // still empty.
                byte[] base64EncodedBytes = System.Convert.FromBase64String(hub);
                hub = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);

                // The decoded text is split the same way. With exactly two parts the second is
                // kept; otherwise the whole decoded text becomes the host label.
                string[] accProperties = hub.Split(delim);

                if (accProperties.Length == 2)
                {
                    // Ignore the adsk.fusiondata: field
                    hub = accProperties[1];
                }

                string hubDomain = ConfigUtils.TeamHubDomain();
                hubUrl = "https://" + hub + "." + hubDomain;
                return true; // hubUrl is returned as a closed URL
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false if the hub link can't be built. Otherwise it appends "/g/data/" and the
        /// base64 of the UTF-8 lineage, with no trailing slash.
        /// </summary>
        public static bool ConstructOpenLink(Properties props, out string openUrl)
        {
            openUrl = string.Empty;
            // openUrl is passed straight in as ConstructHubLink's output, so on success it already
            // holds the hub URL that the lineage is appended to.
            if (!ConstructHubLink(props.hub, out openUrl))
            {
                return false;
            }

            try
            {
                // Base64 encoding of the lineage
                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(props.inventorLineage);
                string encodedLineage = System.Convert.ToBase64String(utf8Bytes, System.Base64FormattingOptions.None);

                openUrl = openUrl + "/g/data/" + encodedLineage;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the Properties overload, null or empty inputs are rejected up front, and the
        /// result ends with a trailing slash.
        /// </summary>
        public static bool ConstructOpenLink(string hubId, string lineage, out string openUrl)
        {
            openUrl = string.Empty;

            if (string.IsNullOrEmpty(hubId) || string.IsNullOrEmpty(lineage))
            {
                return false;
            }

            if (!ConstructHubLink(hubId, out openUrl))
            {
                return false;
            }

            try
            {
                // Base64 encoding of the lineage
                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(lineage);
                string encodedLineage = System.Convert.ToBase64String(utf8Bytes, System.Base64FormattingOptions.None);

                openUrl = openUrl + "/g/data/" + encodedLineage + "/";
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Passes the configured team picker link through unchanged.
        /// </summary>
        public static string ConstructTeamHubSetupLink()
        {
            return ConfigUtils.TeamPickerLink();
        }
    }

    public static void StartProcess(string startCommand, string errorMessage)
    {
        try
        {
            ProcessStartInfo info = new ProcessStartInfo(
                startCommand)
            {
                UseShellExecute = true
            };

            Process.Start(info);
        }
        catch
        {
            CommandUtil.ShowIFIErrorMessageBox(errorMessage);
        }
    }
}
