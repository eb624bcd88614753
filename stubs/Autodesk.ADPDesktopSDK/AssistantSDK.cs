// Stand-in for the assistant panel SDK: its panel is this process's standard input and output.
// Once an add-in initializes the SDK, each line read from standard input is one message of the
// panel (JSON), handed to the add-in's MessageFromUI handler; the reply, the messages that the
// add-in sends to the panel and the server list it publishes are written to standard output, one
// JSON text a line. The panel closes when its input ends: Uninitialize waits for that.
using System;
using System.IO;
using System.Threading;

namespace Autodesk.ADPDesktopSDK
{
    public delegate void MessageFromUIHandler(string panelId, string messageType, JsonValue message, out JsonValue reply);

    public static class AssistantSDK
    {
        /// <summary>The one panel of the stand-in.</summary>
        public const string PanelId = "standard-input";

        private static readonly object output = new object();
        private static Thread panel;

        /// <summary>Messages from the panel to the add-in.</summary>
        public static event MessageFromUIHandler MessageFromUI;

        /// <summary>Opens the panel: its messages are read from standard input from now on.</summary>
        public static void Initialize(string clientId)
        {
            var input = Console.In;
            panel = new Thread(() => ReadPanel(input)) { IsBackground = true, Name = "assistant panel" };
            panel.Start();
        }

        /// <summary>Waits until the panel has closed (its input has ended).</summary>
        public static void Uninitialize()
        {
            panel?.Join();
            panel = null;
        }

        public static void UpdateMCPServer(JsonValue servers) => Write(servers);

        public static bool SendMessageToUI(string panelId, string messageType, JsonValue message, out JsonValue reply)
        {
            Write(message);
            reply = null;
            return true;
        }

        private static void ReadPanel(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                JsonValue reply = null;
                try
                {
                    MessageFromUI?.Invoke(PanelId, "mcpmessage", JsonValue.FromJsonString(line), out reply);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[panel] message not handled: {e.Message}");
                }
                if (reply != null)
                    Write(reply);
            }
        }

        private static void Write(JsonValue message)
        {
            lock (output)
                Console.Out.WriteLine(message);
        }
    }
}
