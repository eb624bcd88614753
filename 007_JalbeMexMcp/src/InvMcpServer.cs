/*
 * Wraps a ModelContextProtocol server that runs in process over a string transport. Start builds
 * the server once from the tool classes given to the constructor, then starts its run loop without
 * awaiting it. Callers pass JSON messages through HandleMessageAsync, which forwards them to the
 * InvTransport wired to the server's StringTransport. RegisterEnvironmentTools later replaces the
 * live tool set with classes in this assembly whose qualifier matches the active or a parallel
 * environment. Stop disposes the server without awaiting it, and a later Start builds a fresh one
 * over the same transport.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using JalbeMex.Mcp.Interfaces;
using JalbeMex.Mcp.Protocol;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace JalbeMex.Mcp
{
   internal class InvMcpServer : McpDefinition.ICustomMcpAbstraction
   {
      /// <summary>
      /// Null until _CreateActualMcpServer succeeds, and null again after Stop;
      /// RegisterEnvironmentTools does nothing while it is null.
      /// </summary>
      private ModelContextProtocol.Server.McpServer _InvMcp = null;
      /// <summary>
      /// Either passed to the constructor or created on first Start, and it is kept through Stop.
      /// So HandleMessageAsync only throws before the first Start, and then only when no transport
      /// was passed in.
      /// </summary>
      private InvTransport _Transport = null;
      private Type[] _ToolsCollection = null;

      public InvMcpServer(Type[] toolsCollection)
      {
         _ToolsCollection = toolsCollection;
      }

      public InvMcpServer(InvTransport transport, Type[] toolsCollection)
      {
         _Transport = transport;
         _ToolsCollection = toolsCollection;
      }

      /// <summary>
      /// Returns at once while a server exists. ActualTransport is set only when McpServer.Create
      /// returned a server.
      /// </summary>
      private void _CreateActualMcpServer()
      {
         if (_InvMcp != null)
         {
            return;
         }

         if (_Transport == null)
         {
            _Transport = new InvTransport();
         }

         StringTransport stringTransport = new StringTransport("inv-in-process-transport", _Transport, null);
         _InvMcp = ModelContextProtocol.Server.McpServer.Create(stringTransport, _BuildServerOptions());
         if (_InvMcp != null)
         {
            _Transport.ActualTransport = stringTransport;
         }
      }

      public bool Start()
      {
         LoggerService.Trace("InvMcpServer", "Start()");
         _CreateActualMcpServer();
         if (_InvMcp != null)
         {
            // RunAsync is started but not awaited, so Start returns at once and does not see
            // failures inside the run loop.
            _ = _InvMcp.RunAsync();
            return true;
         }

         LoggerService.Trace("InvMcpServer", "Start() failed");
         return false;
      }

      public void Stop()
      {
         if (_InvMcp != null)
         {
            // DisposeAsync is not awaited; the field is cleared at once so the next Start creates
            // a new server.
            _ = _InvMcp.DisposeAsync();
            _InvMcp = null;
         }
      }

      /// <summary>
      /// Checks only that a transport exists, not that the server is running.
      /// </summary>
      public Task HandleMessageAsync(string messageId, string jsonPayload, out string outResult)
      {
         if (_Transport == null)
         {
            throw new InvalidOperationException("InvMcpServer has not been started. Call Start() first.");
         }

         return _Transport.WriteMessageAsync(messageId, jsonPayload, out outResult);
      }

      /// <summary>
      /// Unlike the instance methods, this works on the options held by the given service provider
      /// and replaces their tools with those of FileTools alone. A provider without
      /// McpServerOptions is left unchanged.
      /// </summary>
      public static void ActivateMcpServerUsing(IServiceProvider sp)
      {
         if (sp.GetService(typeof(McpServerOptions)) is McpServerOptions options)
         {
            options.ToolCollection.Clear();
            options.ToolCollection.RegisterInvMcpServerToolsFrom(typeof(Tools.FileTools));
         }
      }

      /// <summary>
      /// Re-registers the active MCP tool collection for the current Inventor environment.
      /// Clears all registered tools and re-registers from the relevant tool classes.
      /// </summary>
      /// <param name="activeEnvironmentInternalName">Active environment internal name.</param>
      /// <param name="parallelEnvInternalNames">Internal names of environments whose tools should also be included.</param>
      public void RegisterEnvironmentTools(string activeEnvironmentInternalName, string[] parallelEnvInternalNames)
      {
         if (_InvMcp == null)
         {
            return;
         }

         // Clearing first makes the collected classes fully replace the constructor's tools.
         _InvMcp.ServerOptions.ToolCollection.Clear();

         List<Type> toolClasses = _CollectEnvironmentToolClasses(activeEnvironmentInternalName, parallelEnvInternalNames);
         foreach (Type toolClass in toolClasses)
         {
            _InvMcp.ServerOptions.ToolCollection.RegisterInvMcpServerToolsFrom(toolClass);
         }
      }

      /// <summary>
      /// Collects classes from this assembly that have [McpServerToolType] and qualifying environment attributes.
      /// Classes with no qualifier are always included.
      /// </summary>
      /// <param name="activeEnvInternalName">Active environment internal name.</param>
      /// <param name="parallelEnvInternalNames">Internal names of parallel environments to additionally include.</param>
      /// <returns>List of qualifying tool class types.</returns>
      private List<Type> _CollectEnvironmentToolClasses(string activeEnvInternalName, string[] parallelEnvInternalNames)
      {
         List<Type> classes = [];
         Assembly assembly = Assembly.GetExecutingAssembly();
         _AppendToolClassesTo(classes, assembly, activeEnvInternalName, parallelEnvInternalNames);
         return classes;
      }

      /// <summary>
      /// Keeps non-abstract classes marked [McpServerToolType]. A class without InvMcpToolQualifier
      /// is kept regardless of environment. Any other class is kept only if its first qualifier
      /// enables the active environment or, failing that, any name in parallelEnvInternalNames; the
      /// inner loop stops at the first match, so each type is added at most once. Example: a class
      /// enabled only in one parallel environment passes whenever that name appears anywhere in the
      /// array. Returns the same list it was given.
      /// </summary>
      private List<Type> _AppendToolClassesTo(List<Type> classes, Assembly assembly, string activeEnvInternalName, string[] parallelEnvInternalNames)
      {
         foreach (Type type in _LoadableTypes(assembly))
         {
            if (!type.IsClass || type.IsAbstract)
            {
               continue;
            }

            if (type.GetCustomAttributes(typeof(McpServerToolTypeAttribute), false).Length == 0)
            {
               continue;
            }

            object[] qualifierArray = type.GetCustomAttributes(typeof(InvMcpToolQualifierAttribute), false);
            if (qualifierArray.Length == 0)
            {
               // No qualifier - always include.
               classes.Add(type);
               continue;
            }

            if (qualifierArray[0] is not InvMcpToolQualifierAttribute qualifier)
            {
               continue;
            }

            if (qualifier.IsEnabledIn(activeEnvInternalName))
            {
               classes.Add(type);
            }
            else if (parallelEnvInternalNames != null)
            {
               foreach (string parallelEnvName in parallelEnvInternalNames)
               {
                  if (qualifier.IsEnabledIn(parallelEnvName))
                  {
                     classes.Add(type);
                     break;
                  }
               }
            }
         }
         return classes;
      }

      /// <summary>
      /// The assembly's types; on a runtime without WPF, those holding WPF types are left out.
      /// </summary>
      private static IEnumerable<Type> _LoadableTypes(Assembly assembly)
      {
         try
         {
            return assembly.GetTypes();
         }
         catch (ReflectionTypeLoadException ex)
         {
            // ReflectionTypeLoadException.Types holds null for each type that failed to load, so
            // only the loadable ones are returned.
            return ex.Types.Where(type => type != null);
         }
      }

      /// <summary>
      /// Registers the static tool methods of every class in the constructor's array; a null array
      /// throws here.
      /// </summary>
      private McpServerOptions _BuildServerOptions()
      {
         McpServerPrimitiveCollection<McpServerTool> primitiveCollection = new McpServerPrimitiveCollection<McpServerTool>(null);
         foreach (Type tool in _ToolsCollection)
         {
            primitiveCollection.RegisterInvMcpServerToolsFrom(tool);
         }
         return new McpServerOptions { ToolCollection = primitiveCollection };
      }
   }
}
