// This program's own MCP transport that carries JSON-RPC messages as strings between the MCP
// server and an InvTransport (the side of the host add-in).
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using JalbeMex.Mcp.Interfaces;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;

namespace JalbeMex.Mcp.Protocol
{
   internal sealed class StringTransport : TransportBase
   {
      private readonly InvTransport _Port;

      public StringTransport(string name, InvTransport port, ILoggerFactory? loggerFactory)
         : base(name, loggerFactory)
      {
         _Port = port;
         SetConnected();
      }

      /// <summary>A message from the client: read by the server as it arrives.</summary>
      public Task WriteMessageAsync(string json, CancellationToken cancellationToken)
      {
         JsonRpcMessage message = JsonSerializer.Deserialize<JsonRpcMessage>(json, McpJsonUtilities.DefaultOptions);
         return WriteMessageAsync(message, cancellationToken);
      }

      /// <summary>A message from the server: handed to the add-in's side as text.</summary>
      public override Task SendMessageAsync(JsonRpcMessage message, CancellationToken cancellationToken = default)
      {
         return _Port.SendMessageAsync(JsonSerializer.Serialize(message, McpJsonUtilities.DefaultOptions), cancellationToken);
      }

      public override ValueTask DisposeAsync()
      {
         SetDisconnected();
         return default;
      }
   }
}
