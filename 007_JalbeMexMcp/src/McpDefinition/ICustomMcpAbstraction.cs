// This program's own contract between the host add-ins and an in-process MCP server.
using System.Threading.Tasks;

namespace JalbeMex.McpDefinition
{
   public interface ICustomMcpAbstraction
   {
      bool Start();
      void Stop();

      /// <summary>Hands one JSON-RPC message to the server; a request blocks for its reply.</summary>
      Task HandleMessageAsync(string messageId, string jsonPayload, out string outResult);

      /// <summary>Offers the tools of the active host environment and of the parallel ones.</summary>
      void RegisterEnvironmentTools(string activeEnvironmentInternalName, string[] parallelEnvInternalNames);
   }
}
