/*
 * Lazily builds and starts the web bridge that serves the tutorial web app under one app id, and
 * gives callers its URLs and a way to push messages to it. Every public entry point first calls
 * EnsureStarted. If no bridge was injected, EnsureStarted creates one from the host's HTTP port
 * and doc store path. Whenever the bridge is not running, it then registers the message receiver
 * and starts it. SendMessage sends only through the dispatcher returned by that registration, so
 * the dispatcher exists only after a start attempt has registered it.
 */
using System;
using AddinNETFramework;
using InteractiveTutorial.Diagnostic;
using WebAppBridge;
using WebAppBridge.Data;
using WebAppBridge.Messaging;

namespace InteractiveTutorial
{
    internal class AppBridgeMgr
    {
        static readonly string APP_ID = "GuidedTutorials";
        static readonly string WEB_APP_DIRECTORY_PATH = TEUtil.GetWebAppDirectoryPath();

        readonly TutorialEventsHandler tutorialEventsHandler;

        AppBridge appBridge;
        private readonly IMessageHandler messageReceiver;
        private IMessageDispatcher messageDispatcher;

        /// <summary>
        /// A bridge passed in here is kept and never rebuilt; with null, the first EnsureStarted
        /// call builds one.
        /// </summary>
        internal AppBridgeMgr(TutorialEventsHandler tutorialEventsHandler, IMessageHandler messageReceiver, AppBridge? appBridge = null)
        {
            this.messageReceiver = messageReceiver;
            this.tutorialEventsHandler = tutorialEventsHandler;
            if (appBridge != null)
                this.appBridge = appBridge;
        }

        internal bool Start()
        {
            return EnsureStarted();
        }

        internal virtual string GetAppUrl()
        {
            EnsureStarted();
            return appBridge?.GetAppUrl(APP_ID);
        }

        internal virtual string GetAppUrl(string endpoint)
        {
            EnsureStarted();
            return appBridge.GetAppUrl(APP_ID, endpoint);
        }


        internal void SendMessage(IMessage message)
        {
            EnsureStarted();
            messageDispatcher.Send(message);
        }

        /// <summary>
        /// Returns false after showing the connection-failed message; the parameterless GetAppUrl
        /// returns null when no bridge could be built, the other callers ignore that result and go
        /// on to use the bridge.
        /// </summary>
        private bool EnsureStarted()
        {
            if (appBridge == null)
            {
                try
                {
                    // The port arrives as text; a non-numeric value makes int.Parse throw, which
                    // reaches the catch below and reports a failed connection instead of
                    // propagating.
                    int port = int.Parse(tutorialEventsHandler.TutorialsApiHelper.GetHttpPortNumber());
                    appBridge = new AppBridge(WEB_APP_DIRECTORY_PATH, tutorialEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath(), port);
                }
                catch (Exception e)
                {
                    tutorialEventsHandler.ShowConnectionFailed();
                    return false;
                }
            }

            if (!appBridge.IsRunning())
            {
                // Registration runs before every start attempt, so the dispatcher is replaced each
                // time the bridge is found stopped.
                this.messageDispatcher = appBridge.RegisterWebService(APP_ID, messageReceiver);
                try
                {
                    appBridge.Start();
                }
                catch (Exception e)
                {
                    tutorialEventsHandler.ShowConnectionFailed();
                    return false;
                }
            }
            return true;
        }
    }
}
