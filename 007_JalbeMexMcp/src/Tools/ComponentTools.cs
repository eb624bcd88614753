using ModelContextProtocol.Server;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Tool class of the default set (Consts.InventorToolsCollection); it holds no tools yet.
/// </summary>
[McpServerToolType]
internal sealed class ComponentTools
{
}
