/*
 * Gives a tool method's transaction name. It passes the method's [McpServerTool] Name and the
 * TxnNames resource dictionary to ToolsUtil.GetToolTxnName.
 */
using System.Reflection;
using System.Text.Json;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using ModelContextProtocol.Server;

namespace JalbeMex.Mcp
{
   internal static class InvMcpToolsUtil
   {
      public static string GetToolTxnName(this MethodBase method)
      {
         // A null method yields the dictionary's fallback entry, while a method without the
         // attribute passes a null name on to ToolsUtil.
         if (method == null)
         {
            return (string)Module.TxnNames["missing_txn_name"];
         }

         McpServerToolAttribute attribute = method.GetCustomAttribute<McpServerToolAttribute>();
         return ToolsUtil.GetToolTxnName(attribute?.Name, Module.TxnNames);
      }
   }
}
