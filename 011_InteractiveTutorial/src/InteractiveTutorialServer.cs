using System.IO;
using System.IO.Abstractions;
using AddinNETFramework;
using Inventor;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.DocumentStore;

namespace InteractiveTutorial
{
    /// <summary>
    /// The add-in's entry class, which the CAD host creates and activates. Activate builds the
    /// doc store on the root that the tutorial writers use, the events handler, and the bridge
    /// manager with the message handler, and starts the bridge to the tutorial web app.
    /// </summary>
    public class InteractiveTutorialServer : ApplicationAddInServer
    {
        internal static InteractiveTutorialServer Instance { get; private set; }

        internal Application InventorApplication { get; private set; }
        internal AutodeskUser AutodeskUser { get; private set; }
        internal TutorialEventsHandler TEEventsHandler { get; private set; }
        internal DocStore DocStore { get; private set; }
        internal AppBridgeMgr AppBridgeManager { get; private set; }
        internal WebDialog WebDialog { get; private set; }

        /// <summary>The gallery's search and page; the page starts at 1.</summary>
        internal UserParams UserParams { get; set; }

        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            Instance = this;
            InventorApplication = addInSiteObject.Application;
            TEUtil.UpdateCulture();

            var loginManager = new A360LoginManager();
            AutodeskUser = new AutodeskUser
            {
                UserName = System.Environment.UserName,
                LoginMgr = loginManager,
                IsLoggedIn = loginManager.IsLoginValid()
            };
            UserParams = new UserParams { SearchText = "", Page = 1 };
            TEEventsHandler = new TutorialEventsHandler(this);
            WebDialog = new WebDialog(this);

            TutorialsApiHelper api = TEEventsHandler.TutorialsApiHelper;
            string docStoreRoot = api.GetPlugInDocStorePath();
            DocStore = new DocStore(new FileSystem(), docStoreRoot, Path.Combine(docStoreRoot, api.GetProduct(), api.GetVersion(), api.GetLanguage(true)));

            AppBridgeManager = new AppBridgeMgr(TEEventsHandler, new MessageHandler(TEEventsHandler));
            AppBridgeManager.Start();
        }

        /// <summary>The bridge has no stop; it ends with the host.</summary>
        public void Deactivate()
        {
        }

        public void ExecuteCommand(int CommandID)
        {
        }

        public object Automation => null;
    }

    /// <summary>
    /// The tutorial web app's dialog, a page of the web app that NavigateDialog opens. Closing it
    /// tells the pages.
    /// </summary>
    internal class WebDialog
    {
        private readonly InteractiveTutorialServer server;

        internal WebDialog(InteractiveTutorialServer server)
        {
            this.server = server;
        }

        internal void CloseWebDialog()
        {
            server.AppBridgeManager.SendMessage(new EventPayloads.OnWebDialogClosedPayload());
        }
    }

    /// <summary>
    /// The sign-in environments that AutodeskUser.Environment holds; any other value is the
    /// production environment.
    /// </summary>
    internal static class A360Environment
    {
        internal const int DevAPI = 1;
        internal const int StagingAPI = 2;
    }
}
