// This program's own framework for in-process MCP servers: the registry of servers that the
// host add-ins start, the context that runs tool calls against the CAD host, and the attribute
// that ties a tool class to the host environments it is offered in.
using System.Linq;
using System.Text.Json.Nodes;
using JalbeMex.Mcp;
using JalbeMex.McpDefinition;

namespace JalbeMex.McpFramework
{
   /// <summary>
   /// Registry of the in-process servers: a registered server is started, an unregistered one
   /// stopped, and the assistant is told the servers now available.
   /// </summary>
   public static class InvMcpFramework
   {
      private static readonly Dictionary<string, (string Title, ICustomMcpAbstraction Server)> _Servers = new();
      private static Func<string, string> _NotifyAssistant;

      public static void Initialize(Inventor.Application invApp, Func<string, string> func_NotifyAA)
      {
         InventorContext.InventorApplication = invApp;
         _NotifyAssistant = func_NotifyAA;
      }

      public static void Uninitialize()
      {
         foreach (string name in _Servers.Keys.ToList())
         {
            UnregisterMcpServer(name);
         }
         _NotifyAssistant = null;
         InventorContext.InventorApplication = null;
      }

      public static void RegisterMcpServer(string name, string title, ICustomMcpAbstraction server)
      {
         if (server.Start())
         {
            _Servers[name] = (title, server);
            _NotifyAvailableServers();
         }
      }

      public static void UnregisterMcpServer(string name)
      {
         if (_Servers.TryGetValue(name, out var entry))
         {
            _Servers.Remove(name);
            entry.Server.Stop();
            _NotifyAvailableServers();
         }
      }

      /// <summary>Sends {"mcpServers": {name: {"title": ...}}} for every running server.</summary>
      private static void _NotifyAvailableServers()
      {
         JsonObject servers = new();
         foreach (var entry in _Servers)
         {
            servers[entry.Key] = new JsonObject { ["title"] = entry.Value.Title };
         }
         _NotifyAssistant?.Invoke(new JsonObject { ["mcpServers"] = servers }.ToJsonString());
      }
   }

   /// <summary>
   /// Runs tool code against the host application, one call at a time, as the host's objects
   /// are not to be used from several threads at once.
   /// </summary>
   public static class InventorContext
   {
      private static readonly object _Lock = new();

      public static Inventor.Application InventorApplication { get; internal set; }

      public static T Invoke<T>(Func<Inventor.Application, T> func)
      {
         lock (_Lock)
         {
            return func(InventorApplication);
         }
      }

      /// <summary>
      /// Runs the edit in one host transaction named txnName: a status of zero or more commits
      /// it, a negative one (or an exception) undoes all that the edit did.
      /// </summary>
      public static T InvokeTransaction<T>(Func<Inventor.Application, (ETxnStatus, T)> func, string txnName)
      {
         lock (_Lock)
         {
            Inventor.Application invApp = InventorApplication;
            Inventor.Transaction txn = invApp.TransactionManager.StartTransaction(invApp.ActiveDocument, txnName);
            (ETxnStatus, T) result;
            try
            {
               result = func(invApp);
            }
            catch
            {
               txn.Abort();
               throw;
            }
            if (result.Item1 >= 0)
            {
               txn.End();
            }
            else
            {
               txn.Abort();
            }
            return result.Item2;
         }
      }
   }

   /// <summary>
   /// Offers a tool class only in the named host environments (their internal names).
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   public sealed class InvMcpToolQualifierAttribute(params string[] environmentInternalNames) : Attribute
   {
      public bool IsEnabledIn(string envInternalName)
      {
         return environmentInternalNames.Contains(envInternalName, StringComparer.OrdinalIgnoreCase);
      }
   }
}
