/*
 * Drives the assistant add-in the way its host and panel would. The constructor swaps the
 * console's input and output for blocking queues, then activates the add-in, whose server reads
 * JSON-RPC lines from standard input and writes replies to standard output. Request queues one
 * line and waits in NextMessage for the reply with the same id, skipping notifications and other
 * messages on the way. Dispose completes the input before deactivating, then puts the real console
 * streams back.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Inventor.InMemory;
using JalbeMex.AssistantAddin.Adaptors;
using JalbeMex.AssistantAddin.MCP;
using JalbeMex.AssistantAddin.Plugin;
using ModelContextProtocol.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalbeMex.AssistantAddin.Tests;

/// <summary>
/// The host activates the assistant add-in; the panel (standard input and output) talks JSON-RPC
/// to the server it starts.
/// </summary>
public sealed class AssistantAddInServerTests : IDisposable
{
    private readonly Application application = new Application();
    private readonly AssistantAddInServer addIn = new AssistantAddInServer();
    private readonly PanelInput input = new PanelInput();
    private readonly PanelOutput output = new PanelOutput();
    /// <summary>
    /// The real console streams are captured before the constructor replaces them, so Dispose can
    /// restore them.
    /// </summary>
    private readonly TextReader consoleIn = Console.In;
    private readonly TextWriter consoleOut = Console.Out;

    public AssistantAddInServerTests()
    {
        // The console is redirected before Activate, because the server that activation starts
        // reads and writes through it.
        Console.SetIn(input);
        Console.SetOut(output);
        addIn.Activate(new ApplicationAddInSite(application), true);
    }

    public void Dispose()
    {
        // A completed queue makes ReadLine return null, the end of input, so the server's read
        // loop can finish before deactivation.
        input.Lines.CompleteAdding();
        addIn.Deactivate();
        Console.SetIn(consoleIn);
        Console.SetOut(consoleOut);
    }

    /// <summary>Sends a request and returns its reply; the notifications on the way are skipped.</summary>
    private JObject Request(string id, string method, string parameters = "{}")
    {
        // The id is sent as a JSON string, and the reply is matched on it.
        input.Lines.Add($"{{\"jsonrpc\":\"2.0\",\"id\":\"{id}\",\"method\":\"{method}\",\"params\":{parameters}}}");
        return NextMessage(message => (string)message["id"] == id);
    }

    private JObject NextMessage(Func<JObject, bool> wanted)
    {
        while (true)
        {
            // Each wait is limited to 30 seconds, so a missing message fails the test instead of
            // hanging it.
            Assert.True(output.Lines.TryTake(out var line, TimeSpan.FromSeconds(30)), "the panel got no message");
            var message = JObject.Parse(line);
            if (wanted(message))
                return message;
        }
    }

    private void Initialize()
    {
        var reply = Request("init", "initialize", "{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"panel\",\"version\":\"1\"}}");
        // The initialize reply must advertise tools among its capabilities.
        Assert.NotNull(reply["result"]["capabilities"]["tools"]);
        // The initialized notification has no id and gets no reply, and it completes the MCP
        // handshake.
        input.Lines.Add("{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}");
    }

    private string[] ToolNames() =>
        Request(Guid.NewGuid().ToString(), "tools/list")["result"]["tools"].Select(tool => (string)tool["name"]).OrderBy(name => name).ToArray();

    /// <summary>
    /// The expected list comes from reflection: the name from every McpServerTool attribute on the
    /// classes' static methods, sorted to compare with tools/list.
    /// </summary>
    private static string[] NamesOfTools(params Type[] toolClasses) =>
        toolClasses.SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Select(method => method.GetCustomAttribute<McpServerToolAttribute>()?.Name).Where(name => name != null)
            .OrderBy(name => name).ToArray();

    [Fact]
    public void TheServerStartsAnnouncesItselfAndAnswersInitializeToolsListAndGetFiles()
    {
        // Before any request, the add-in writes the list of MCP servers it offers.
        Assert.Equal("{\"mcpServers\":{\"inv-mcp-in-process-server\":{\"title\":\"In-process MCP server\"}}}",
            NextMessage(message => message["mcpServers"] != null).ToString(Newtonsoft.Json.Formatting.None));
        Initialize();

        Assert.Equal(NamesOfTools(Mcp.Consts.InventorToolsCollection), ToolNames());

        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(folder, "Bracket.ipt"), "{}");
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
        // Only *.ipt is asked for, so notes.txt must not be listed.
        var reply = Request("files", "tools/call", new JObject
        {
            ["name"] = "get_files",
            ["arguments"] = new JObject { ["folderPath"] = folder, ["extensions"] = new JArray("*.ipt") },
        }.ToString());
        var result = JObject.Parse((string)reply["result"]["content"][0]["text"]);
        Assert.True((bool)result["success"]);
        Assert.Equal(new[] { "Bracket.ipt" }, result["data"]["files"].Select(file => (string)file["fileName"]));
        Assert.Equal("Part", (string)result["data"]["files"][0]["fileType"]);
    }

    [Fact]
    public void TheSketchEnvironmentAddsTheSketchToolsAndTellsThePanelThatTheListChanged()
    {
        Initialize();
        var userInterface = (UserInterfaceManager)application.UserInterfaceManager;

        // Entering the part sketch environment adds the sketch tools, and list_changed is awaited
        // before listing again.
        userInterface.ActivateEnvironment("PMxPartSketchEnvironment");

        NextMessage(message => (string)message["method"] == "notifications/tools/list_changed");
        var sketchTools = NamesOfTools(typeof(Mcp.Tools.SketchTools));
        Assert.Equal(NamesOfTools(Mcp.Consts.InventorToolsCollection).Concat(sketchTools).OrderBy(name => name), ToolNames());

        // Returning to the part environment takes the sketch tools away.
        userInterface.ActivateEnvironment("PMxPartEnvironment");

        Assert.Empty(ToolNames().Intersect(sketchTools));
    }

    [Fact]
    public void DeactivateStopsTheServerAndTheServerListIsEmptyAgain()
    {
        // Input is completed before Deactivate, the same order Dispose uses.
        input.Lines.CompleteAdding();
        addIn.Deactivate();

        Assert.False(MCPServer.IsAvailable);
        Assert.Equal("{\"mcpServers\":{}}", AssistantUtil.BuildAvailableMcpServers().ToString());
        // Activated again so that Dispose, which deactivates, has a running add-in to stop.
        addIn.Activate(new ApplicationAddInSite(application), true);
    }

    /// <summary>The panel's messages, one a line, until it closes.</summary>
    private sealed class PanelInput : TextReader
    {
        public BlockingCollection<string> Lines { get; } = new BlockingCollection<string>();

        /// <summary>
        /// A timeout of -1 waits without limit. Once the queue is completed and empty, TryTake
        /// fails and null signals end of input.
        /// </summary>
        public override string ReadLine() => Lines.TryTake(out var line, -1) ? line : null;
    }

    private sealed class PanelOutput : TextWriter
    {
        public BlockingCollection<string> Lines { get; } = new BlockingCollection<string>();
        public override Encoding Encoding => Encoding.UTF8;
        /// <summary>
        /// Each line the server writes becomes one queued message for NextMessage.
        /// </summary>
        public override void WriteLine(string value) => Lines.Add(value);
    }
}
