/*
 * Drives the MCP server by hand: each request is a JSON-RPC string given to HandleMessageAsync,
 * and the reply is read from its out parameter and parsed. The first two tests follow a server
 * through registration and environment changes. The last two check PaginationUtil's page
 * arithmetic and FileTools.GetFiles on a temporary folder. Belonging to the InventorContext
 * collection keeps these tests from running in parallel with other tests that share the static
 * context.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using JalbeMex.Mcp;
using JalbeMex.Mcp.Tools;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Xunit;

namespace InvMcp.Tests;

/// <summary>
/// The server as the framework registers it (on its own transport), and the rules that the
/// tools' paging and get_files rest on.
/// </summary>
[Collection("InventorContext")]
public class InvMcpTests
{
    /// <summary>
    /// The initialize request that each server test sends first, before any tools are listed.
    /// </summary>
    private const string Initialize = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}}";

    private static JsonNode Request(InvMcpServer server, int id, string method)
    {
        // The message id and the JSON-RPC id are the same number. Whatever the call returns is
        // ignored, and the answer is taken from the out reply.
        server.HandleMessageAsync(id.ToString(), $"{{\"jsonrpc\":\"2.0\",\"id\":{id},\"method\":\"{method}\"}}", out string reply);
        return JsonNode.Parse(reply)!["result"]!;
    }

    private static string[] ToolNames(InvMcpServer server, int id) =>
        Request(server, id, "tools/list")["tools"]!.AsArray().Select(tool => (string)tool!["name"]!).ToArray();

    [Fact]
    public void TheFrameworkStartsARegisteredServerAnswersThroughItsTransportAndStopsIt()
    {
        string? announced = null;
        // The callback keeps only the latest announcement, so each assert sees the state after the
        // most recent registration change.
        InvMcpFramework.Initialize(new Inventor.InMemory.Application(), message => announced = message);
        var server = new InvMcpServer(Consts.InventorToolsCollection);

        InvMcpFramework.RegisterMcpServer("server", "Title", server);

        Assert.Equal("{\"mcpServers\":{\"server\":{\"title\":\"Title\"}}}", announced);
        server.HandleMessageAsync("1", Initialize, out string reply);
        Assert.NotNull(JsonNode.Parse(reply)!["result"]!["serverInfo"]);
        Assert.Contains("get_files", ToolNames(server, 2));

        // Uninitialize announces an empty server list and clears the static application, as the
        // next two asserts check.
        InvMcpFramework.Uninitialize();

        Assert.Equal("{\"mcpServers\":{}}", announced);
        Assert.Null(InventorContext.InventorApplication);
    }

    [Fact]
    public void ToolsOfAParallelEnvironmentAreOfferedToo()
    {
        var server = new InvMcpServer(Consts.InventorToolsCollection);
        server.Start();
        server.HandleMessageAsync("1", Initialize, out _);

        // With no parallel environments, only the assembly environment's own tools are offered.
        // Naming the part sketch environment, here in lower case, adds its sketch tools.
        server.RegisterEnvironmentTools("AMxAssemblyEnvironment", null);
        Assert.DoesNotContain("create_sketch_line", ToolNames(server, 2));
        server.RegisterEnvironmentTools("AMxAssemblyEnvironment", new[] { "pmxpartsketchenvironment" });
        Assert.Contains("create_sketch_line", ToolNames(server, 3));
        server.Stop();
    }

    [Fact]
    public void PagesCountTheWholeListAndClampThePageNumber()
    {
        var items = Enumerable.Range(1, 120).ToList();

        // 120 items at 50 per page make 3 pages. Page 2 holds items 51 to 100 and leaves 20. Page
        // 3 holds those 20 and has no next page. Page 0 is clamped to page 1.
        var second = PaginationUtil.Paginate(items, new PaginationRequest(2, 50));
        var last = PaginationUtil.Paginate(items, new PaginationRequest(3, 50));
        var first = PaginationUtil.Paginate(items, new PaginationRequest(0, 50));

        Assert.Equal((51, 50, 3, true, 3, 20), (second.Items[0], second.Items.Count, second.Pagination.TotalPages,
            second.Pagination.HasNextPage, second.Pagination.NextPageNumber, second.Pagination.RemainingCount));
        Assert.Equal((20, false, (int?)null, 0), (last.Items.Count, last.Pagination.HasNextPage, last.Pagination.NextPageNumber, last.Pagination.RemainingCount));
        Assert.Equal((1, 1), (first.Pagination.PageNumber, first.Items[0]));
    }

    [Fact]
    public void GetFilesListsAFileOnceForOverlappingPatternsAndReportsAMissingFolder()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(folder, "a.ipt"), "");
        File.WriteAllText(Path.Combine(folder, "b.iam"), "");

        // "*" and "*.ipt" both match a.ipt, yet each file is listed once. Blank patterns still
        // list both files. A folder that does not exist gives a failed result with no data.
        var overlapping = FileTools.GetFiles(folder, false, new[] { "*", "*.ipt" });
        var blank = FileTools.GetFiles(folder, false, new[] { " ", "" });
        var missing = FileTools.GetFiles(Path.Combine(folder, "missing"));

        Assert.Equal(new[] { "a.ipt", "b.iam" }, overlapping.Data!.Files.Select(file => file.FileName).OrderBy(name => name));
        Assert.Equal(2, blank.Pagination!.TotalCount);
        Assert.False(missing.Success);
        Assert.Null(missing.Data);
    }
}
