using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using JalbeMex.Mcp.Protocol;

namespace JalbeMex.Mcp.Interfaces
{
    /// <summary>
    /// Shared transport interface for Inventor MCP Feature reusable
    /// </summary>
    public class InvTransport
    {
        private readonly ConcurrentDictionary<string, TaskCompletionSource<string>> _PendingReplies = new();

        /// <summary>
        /// This must be set before WriteMessageAsync is called, because nothing here guards against
        /// a null transport.
        /// </summary>
        internal StringTransport ActualTransport { get; set; }
        /// <summary>
        /// A message from the server; here a reply goes to the request waiting for its id, and
        /// a message that no one waits for is dropped.
        /// </summary>
        public virtual Task SendMessageAsync(string JsonMessage, CancellationToken cancellationToken = default)
        {
            string messageId = JsonNode.Parse(JsonMessage)?["id"]?.ToJsonString();
            if (messageId != null && _PendingReplies.TryRemove(messageId, out var reply))
            {
                reply.SetResult(JsonMessage);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A message for the server; a request (with an id, its JSON text) blocks until the reply.
        /// </summary>
        public virtual Task WriteMessageAsync(string messageId, string JsonMessage, out string? jsonReplyMessage, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                jsonReplyMessage = null;
                return WriteMessageAsync(JsonMessage, cancellationToken);
            }
            var reply = _PendingReplies[messageId] = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            WriteMessageAsync(JsonMessage, cancellationToken).GetAwaiter().GetResult();
            jsonReplyMessage = reply.Task.Result;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subclasses implement SendMessageAsync and hand the final text to this method, which
        /// writes it through ActualTransport.
        /// </summary>
        protected Task WriteMessageAsync(string JsonMessage, CancellationToken cancellationToken = default) // actual write
        {
            return ActualTransport.WriteMessageAsync(JsonMessage,cancellationToken);
        }
    }
}
