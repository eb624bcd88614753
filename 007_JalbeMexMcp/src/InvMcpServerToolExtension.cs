/*
 * Turns tool classes into MCP tools by reflection. Each static method, public or not, that carries
 * [McpServerTool] becomes one McpServerTool in the collection. Instance methods with the attribute
 * are skipped.
 */
using System;
using System.Reflection;
using ModelContextProtocol.Server;

namespace JalbeMex.Mcp
{
   public static class InvMcpServerToolExtension
   {
      public static void RegisterInvMcpServerToolsFrom(this McpServerPrimitiveCollection<McpServerTool> collection, Type toolClassType)
      {
         // Without BindingFlags.FlattenHierarchy, inherited static methods are not returned, so
         // only static tools declared on the class itself are found.
         foreach (MethodInfo methodInfo in toolClassType.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public))
         {
            if (methodInfo.GetCustomAttribute<McpServerToolAttribute>() != null)
            {
               if (methodInfo.IsStatic)
               {
                  collection.Add(McpServerTool.Create(methodInfo));
               }
            }
         }
      }

      public static void RegisterInvMcpServerToolsFrom(this McpServerPrimitiveCollection<McpServerTool> collection, Type[] toolClassTypes)
      {
         foreach (Type type in toolClassTypes)
         {
            RegisterInvMcpServerToolsFrom(collection, type);
         }
      }
   }
}
