namespace JalbeMex.Mcp.Schema.SketchTools;

/// <summary>
/// The sketch tools' schema namespace, which Tools.SketchTools.cs imports; the tools take plain
/// parameters, so it holds no types of its own.
/// </summary>
internal static class SketchToolsSchema
{
}
