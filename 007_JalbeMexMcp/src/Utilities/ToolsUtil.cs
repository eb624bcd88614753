/*
 * Maps a method marked with McpServerToolAttribute to its tool name, then to a transaction name
 * from a ResourceDictionary, with the "missing_txn_name" entry as the fallback.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

using JalbeMex;

using ModelContextProtocol.Server;

namespace JalbeMex.Mcp.Utilities
{
    public static class ToolsUtil
    {
        public static string? GetToolName(MethodBase? method)
        {
            if (method == null)
                return null;

            var attr = method.GetCustomAttribute<McpServerToolAttribute>();
            return attr?.Name;
        }

        public static string GetToolTxnName(this MethodBase? method) => GetToolTxnName(GetToolName(method), Module.TxnNames);

        public static string GetToolTxnName(string? toolName, ResourceDictionary txnNames)
        {
            if (string.IsNullOrEmpty(toolName))
                return (string)txnNames["missing_txn_name"];

            try
            {
                // A null or empty entry falls back here, while a value that is not a string throws
                // on the cast and the catch falls back instead.
                var result = (string)txnNames[toolName];
                return string.IsNullOrEmpty(result) ? (string)txnNames["missing_txn_name"] : result;
            }
            catch
            {
                return (string)txnNames["missing_txn_name"];
            }
        }
    }
}
