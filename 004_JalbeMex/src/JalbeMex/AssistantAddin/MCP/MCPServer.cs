using Autodesk.ADPDesktopSDK;
using JalbeMex.AssistantAddin.Adaptors;
using JalbeMex.McpDefinition;

namespace JalbeMex.AssistantAddin.MCP
{
    /// <summary>
    /// The in-process tool server that the assistant panel talks to, over an AssistantTransport.
    /// </summary>
    internal static class MCPServer
    {
        private static ICustomMcpAbstraction _Server;

        public static bool IsAvailable { get; private set; }

        public static void Start()
        {
            _Server = Mcp.Module.CreateMcpServerUsing(new AssistantTransport());
            IsAvailable = _Server.Start();
        }

        public static void Stop()
        {
            IsAvailable = false;
            _Server?.Stop();
            _Server = null;
        }

        /// <summary>
        /// Hands a panel's JSON-RPC message to the server; a request gets its reply, a
        /// notification null.
        /// </summary>
        public static JsonValue HandleMessage(JsonValue message)
        {
            _Server.HandleMessageAsync(message.ExtractId(), message.ToString(), out string reply);
            return reply == null ? null : JsonValue.FromJsonString(reply);
        }

        public static void RegisterEnvironmentTools(string activeEnvironmentInternalName, string[] parallelEnvInternalNames)
        {
            _Server?.RegisterEnvironmentTools(activeEnvironmentInternalName, parallelEnvInternalNames);
        }
    }
}
