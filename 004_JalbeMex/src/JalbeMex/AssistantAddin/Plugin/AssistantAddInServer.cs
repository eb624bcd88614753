/*
 * Runs the assistant's tool server inside the host and connects it to the assistant panel.
 * Activate initializes the shared module, starts MCPServer, subscribes to environment changes and
 * panel messages, then initializes the SDK, and Deactivate undoes these steps. A panel message of
 * type mcpmessage goes to MCPServer.HandleMessage, and its answer becomes the reply. Each
 * environment the user activates has its tools registered with the server.
 */
using System;
using Autodesk.ADPDesktopSDK;
using Inventor;
using JalbeMex.AssistantAddin.Adaptors;
using JalbeMex.AssistantAddin.MCP;
using JalbeMex.Mcp.Utilities;

namespace JalbeMex.AssistantAddin.Plugin
{
    /// <summary>
    /// The assistant add-in: it starts the in-process tool server, connects the assistant panel
    /// to it, and offers the tools of each environment the user enters.
    /// </summary>
    public class AssistantAddInServer : ApplicationAddInServer
    {
        /// <summary>
        /// Set in Activate and cleared in Deactivate; the environment-change subscription is added
        /// and removed through it.
        /// </summary>
        private Inventor.Application _InvApp;

        public void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime)
        {
            _InvApp = AddInSiteObject.Application;
            try
            {
                Mcp.Module.Initialize(_InvApp, _NotifyAssistant);
            }
            catch (Exception ex)
            {
                // The framework's own server reads its title from resources that may not load;
                // the panel's server below does not depend on it.
                LoggerService.Error(nameof(AssistantAddInServer), $"Module.Initialize failed: {ex.Message}");
            }
            MCPServer.Start();
            _InvApp.UserInterfaceManager.UserInterfaceEvents.OnEnvironmentChange += _OnEnvironmentChange;
            AssistantSDK.MessageFromUI += _OnMessageFromUI;
            AssistantSDK.Initialize(Consts.CLIENT_ID);
            AssistantUtil.NotifyMcpServerAvailability();
        }

        public void Deactivate()
        {
            // Teardown runs in the reverse order of Activate: the SDK and its message handler go
            // first, the server and module last.
            AssistantSDK.Uninitialize();
            AssistantSDK.MessageFromUI -= _OnMessageFromUI;
            _InvApp.UserInterfaceManager.UserInterfaceEvents.OnEnvironmentChange -= _OnEnvironmentChange;
            MCPServer.Stop();
            Mcp.Module.Uninitialize();
            _InvApp = null;
        }

        public void ExecuteCommand(int CommandID)
        {
        }

        public object Automation => null;

        /// <summary>
        /// Ignores the message text and announces the tool server's availability again; null is its
        /// whole answer.
        /// </summary>
        private static string _NotifyAssistant(string message)
        {
            AssistantUtil.NotifyMcpServerAvailability();
            return null;
        }

        private static void _OnMessageFromUI(string panelId, string messageType, JsonValue message, out JsonValue reply)
        {
            AssistantContext.PanelId = panelId;
            // Any other message type gets a null reply.
            reply = messageType == "mcpmessage" ? MCPServer.HandleMessage(message) : null;
        }

        private static void _OnEnvironmentChange(Inventor.Environment Environment, EnvironmentStateEnum EnvironmentState,
            EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            // Only the event that follows an activation registers tools; before-events and
            // deactivations fall through with the not-handled code set above.
            if (BeforeOrAfter == EventTimingEnum.kAfter && EnvironmentState == EnvironmentStateEnum.kActivateEnvironmentState)
            {
                MCPServer.RegisterEnvironmentTools(Environment.InternalName, null);
            }
        }
    }
}
