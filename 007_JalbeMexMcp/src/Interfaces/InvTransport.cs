using System.Threading;
using System.Threading.Tasks;
using JalbeMex.Mcp.Protocol;

namespace JalbeMex.Mcp.Interfaces
{
    /// <summary>
    /// Shared transport interface for Inventor MCP Feature reusable
    /// </summary>
    public abstract class InvTransport
    {
        /// <summary>
        /// This must be set before WriteMessageAsync is called, because nothing here guards against
        /// a null transport.
        /// </summary>
        internal StringTransport ActualTransport { get; set; }
        public abstract Task SendMessageAsync(string JsonMessage, CancellationToken cancellationToken = default);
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
