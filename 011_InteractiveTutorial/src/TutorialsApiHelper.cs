using System.Globalization;
using System.IO;
using AddinNETFramework;
using InteractiveTutorial.DataContracts;
using WebAppBridge.Messaging;

namespace InteractiveTutorial
{
    /// <summary>
    /// What the add-in asks of the running host: its language, product line and release, the
    /// port of the bridge to the web app, and the doc store's root.
    /// </summary>
    internal class TutorialsApiHelper
    {
        private const string Product = "INVNTOR";
        private const string PortsConfigFile = "LwsPortsConfig.json";

        private readonly InteractiveTutorialServer server;

        internal TutorialsApiHelper(InteractiveTutorialServer server)
        {
            this.server = server;
        }

        /// <summary>The host's language: its three-letter code ("ENU") or its culture name ("en-US").</summary>
        internal string GetLanguage(bool threeLetterCode)
        {
            var culture = new CultureInfo(server.InventorApplication.Locale);
            return threeLetterCode ? culture.ThreeLetterWindowsLanguageName : culture.Name;
        }

        internal string GetProduct() => Product;

        /// <summary>The release year, the first word of the host's version ("2025").</summary>
        internal string GetVersion() => server.InventorApplication.SoftwareVersion.DisplayVersion.Split(' ')[0];

        /// <summary>The http port of the web app's ports file (LwsPortsConfig.json) in its folder.</summary>
        internal string GetHttpPortNumber()
        {
            string json = File.ReadAllText(Path.Combine(TEUtil.GetWebAppDirectoryPath(), PortsConfigFile));
            return ((LwsPortsConfig)Json.Deserialize(typeof(LwsPortsConfig), json)).HttpPort;
        }

        /// <summary>The doc store's root: "Guided Tutorials" in the host's roaming folder.</summary>
        internal string GetPlugInDocStorePath() =>
            Path.Combine(FrameworkUtils.InventorRoamingFolder(server.InventorApplication), "Guided Tutorials");
    }
}
