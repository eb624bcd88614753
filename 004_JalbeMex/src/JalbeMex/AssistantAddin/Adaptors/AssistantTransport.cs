/*
 * Carries messages between an in-process MCP server and the assistant panel, and turns replies
 * that arrive separately into a blocking request-and-reply call. WriteMessageAsync registers a
 * waiter under the message id, sends the message through the base transport, and blocks until
 * SendMessageAsync receives a message with the same id and hands it over through
 * MessageContext.SetReply. Outgoing messages without an id go to the panel as "mcpmessage"
 * notifications. Pending waiters live in one static dictionary shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.ADPDesktopSDK;

using JalbeMex.Mcp.Interfaces;
using JalbeMex.Mcp.Utilities;

namespace JalbeMex.AssistantAddin.Adaptors
{
    internal class AssistantTransport : InvTransport
    {
        /// <summary>
        /// Blocks the calling thread until the send is done and, for a request, until the reply
        /// arrives; the returned Task is always already completed. A cancelled wait yields null,
        /// which is then reported as a TimeoutException.
        /// </summary>
        public override Task WriteMessageAsync(string messageId, string JsonMessage, out string? jsonReplyMessage, CancellationToken cancellationToken = default)
        {
            LoggerService.Trace(nameof(AssistantTransport), $"WriteMessageAsync - MessageId: {messageId ?? "null"}");
            
            // The reply is awaited from before the message goes out, so a reply that comes at once
            // finds its waiter.
            using var reply = string.IsNullOrEmpty(messageId) ? null : MessageContext.Expect(messageId);

            // Sending the message to the assistant.
            base.WriteMessageAsync(JsonMessage, cancellationToken).GetAwaiter().GetResult();

            // If the message has an id (request message), wait for the reply message. If the message has no id (notification message), no reply message is expected.
            if (!string.IsNullOrEmpty(messageId))
            {
                LoggerService.Trace(nameof(AssistantTransport), $"Waiting for synchronous reply - MessageId: {messageId}");
                // WaitForReply returns null when the token is cancelled before SetReply signals
                // this context.
                jsonReplyMessage = reply.WaitForReply(cancellationToken);
                if (jsonReplyMessage == null)
                {
                    LoggerService.Error(nameof(AssistantTransport), $"Timeout waiting for reply message for Id {messageId}");
                    throw new TimeoutException($"Timeout waiting for reply message for Id {messageId}");
                }
                LoggerService.Trace(nameof(AssistantTransport), $"Received synchronous reply - MessageId: {messageId}");
            }
            else
            {
                LoggerService.Trace(nameof(AssistantTransport), "Asynchronous message, no reply expected");
                jsonReplyMessage = null;
            }
            return Task.CompletedTask;
        }

        public override Task SendMessageAsync(string JsonMessage, CancellationToken cancellationToken = default)
        {
            // Only the first 200 characters go to the trace, followed by "..."; a 150-character
            // message is logged whole.
            string loggedMessage = JsonMessage?.Length > 200 ? JsonMessage.Substring(0, 200) + "..." : JsonMessage;
            LoggerService.Trace(nameof(AssistantTransport), $"SendMessageAsync: {loggedMessage}");
            JsonValue parsedMessage = JsonValue.FromJsonString(JsonMessage);
            // A message with an "id" field is treated as the reply to a request waiting in
            // WriteMessageAsync; a message without one is sent to the panel.
            string messageId = parsedMessage.ExtractId();
            if (messageId == null)
            {
                // Notification message - send to UI frontend
                LoggerService.Trace(nameof(AssistantTransport), "Sending notification message to UI");
                _NotifyAssistant(parsedMessage);
            }
            else
            {
                // Reply message - set the reply for waiting request
                LoggerService.Trace(nameof(AssistantTransport), $"Setting reply for MessageId: {messageId}");
                // If no waiter is registered under this id, SetReply returns false and the message
                // goes nowhere else.
                MessageContext.SetReply(messageId, JsonMessage);
            }
            return Task.CompletedTask;

            static void _NotifyAssistant(JsonValue message)
            {
                JsonValue reply = null;
                // The panel's answer is received into a local variable that is not read
                // afterwards.
                AssistantSDK.SendMessageToUI(AssistantContext.PanelId, "mcpmessage", message, out reply);
            }
        }
        
        /// <summary>
        /// Represents one pending request: a reply slot and an event that WaitForReply blocks on
        /// until SetReply fills the slot.
        /// </summary>
        internal class MessageContext : IDisposable
        {
            ManualResetEventSlim _MessageEvent = new ManualResetEventSlim(false);
            string _MessageReply;

            void _SetReply(string reply)
            {
                // The reply is stored before the event is set, so a waiter woken by Set reads the
                // new value.
                _MessageReply = reply;
                _MessageEvent.Set();
            }
            string _WaitForReply(CancellationToken token)
            {
                try
                {
                    _MessageEvent.Wait(token);
                    return _MessageReply;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }
            public void Dispose()
            {
                _MessageEvent.Dispose();
                _MessageReply = null;
            }

            /// <summary>
            /// Keyed by message id; calling Expect with an id that is already present replaces the
            /// earlier context, and that context's waiter then receives no reply.
            /// </summary>
            static ConcurrentDictionary<string, MessageContext> _PendingMessages = new ConcurrentDictionary<string, MessageContext>();
            public static MessageContext Expect(string messageId)
            {
                var context = new MessageContext();
                _PendingMessages[messageId] = context;
                return context;
            }
            public string WaitForReply(CancellationToken token) => _WaitForReply(token);
            public static bool SetReply(string messageId, string reply)
            {
                // Removing the entry before signalling means each context is signalled at most
                // once, even if two replies carry the same id.
                if (_PendingMessages.TryRemove(messageId, out var context))
                {
                    context._SetReply(reply);
                    return true;
                }
                return false;
            }
        }
    }
}
