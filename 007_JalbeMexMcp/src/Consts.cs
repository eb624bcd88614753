/*
 * Holds the name under which Module registers the in-process MCP server. It also holds the lists
 * of tool classes whose static [McpServerTool] methods get registered as tools.
 */
using System;
using JalbeMex.Mcp.Tools;

namespace JalbeMex.Mcp
{
   internal static class Consts
   {
      public const string INV_MCP_SERVER_NAME = "inv-mcp-in-process-server";

      public static Type[] InventorToolsCollection = [
         typeof(FileTools),
         typeof(ProjectTools),
         typeof(DocumentTools),
         typeof(PropertyTools),
         typeof(ViewTools),
         typeof(ParameterTools),
         typeof(ComponentTools),
         typeof(RepresentationTools),
         typeof(MaterialTools),
      ];

      public static Type[] SketchToolsCollection = [
         typeof(SketchTools),
      ];
   }
}
