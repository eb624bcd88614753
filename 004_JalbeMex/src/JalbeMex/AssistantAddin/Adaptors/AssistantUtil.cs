/*
 * Builds the JSON list of MCP servers that is reported to the assistant SDK, and supplies the id
 * lookup the transport uses to tell replies from notifications. The list is an object under
 * "mcpServers" that holds an entry for the in-process server only when MCPServer.IsAvailable is
 * true; otherwise it is empty.
 */
using Autodesk.ADPDesktopSDK;
using JalbeMex.AssistantAddin;
using JalbeMex.AssistantAddin.MCP;
using JalbeMex.AssistantAddin.Plugin;

namespace JalbeMex.AssistantAddin.Adaptors
{
    internal static class AssistantUtil
    {
        public static JsonValue BuildAvailableMcpServers()
        {
            var availableMcpServers = new JsonValue();
            var mcpServers = new JsonValue();
            availableMcpServers["mcpServers"] = mcpServers;

            if (MCPServer.IsAvailable)
            {
                _AddInProcessMcpServer(mcpServers,
                    Consts.INV_MCP_SERVER_NAME,
                    (string)Module.Resources["InvMcpTitleText"],
                    "Local MCP server running inside Inventor process",
                    "local",
                    "",
                    "available");
            }

            return availableMcpServers;
        }
        
        static void _AddInProcessMcpServer(JsonValue servers, string name, string title, string description, string type, string endpoint, string status)
        {
            var serverDef = new JsonValue();
            serverDef["title"] = title;
            servers[name] = serverDef;
        }

        /// <summary>
        /// Rebuilds the list from the current IsAvailable state on every call before sending it.
        /// </summary>
        public static void NotifyMcpServerAvailability()
        {
            AssistantSDK.UpdateMCPServer(BuildAvailableMcpServers());
        }

        /// <summary>
        /// Returns the id as text, or null when the key is missing; SendMessageAsync relies on that
        /// null to recognise a notification.
        /// </summary>
        public static string ExtractId(this JsonValue message)
        {
            if (message.ContainsKey("id"))
            {
                return message["id"].ToString();
            }
            return null;
        }
    }
}
