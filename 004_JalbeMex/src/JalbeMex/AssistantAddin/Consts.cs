/*
 * Collects fixed names and numbers used across the add-in: identifiers for the client, the
 * dockable panel and the in-process MCP server, a default panel width, and Win32 wait and event
 * access codes.
 */
namespace JalbeMex.AssistantAddin
{
    internal static class Consts
    {
        public const string CLIENT_ID = "YOUR_CLIENT_ID";
        public const string DOCKABLEWINDOW_INTERNAL_NAME = "AutodeskAssistantPanel";

        /// <summary>
        /// This name is the key under which the in-process server's entry appears in the server
        /// list.
        /// </summary>
        public const string INV_MCP_SERVER_NAME = "inv-mcp-in-process-server";
        public const int DEFAULT_PANEL_WIDTH = 350;
    }

    internal static class Win32Consts
    {
        /// <summary>
        /// WAIT_FAILED and INFINITE have the same value, but one is a wait result and the other a
        /// timeout argument, so they are not interchangeable.
        /// </summary>
        public const uint WAIT_ABANDONED = 0x80;
        public const uint WAIT_OBJECT_0 = 0;
        public const uint WAIT_TIMEOUT = 0x102;
        public const uint WAIT_FAILED = 0xFFFFFFFF;
        public const uint INFINITE = 0xFFFFFFFF;

        public const uint SYNCHRONIZE = 0x00100000;
        public const uint EVENT_ALL_ACCESS = 0x1F0003;
        public const uint EVENT_MODIFY_STATE = 0x0002;
    }
}
