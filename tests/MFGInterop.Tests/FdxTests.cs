/*
 * Tests the data exchange side: the update check that runs when an assembly with an imported
 * exchange component opens, and the import command that turns a page's JSON answer into a new
 * assembly. The update check asks the host named by MFGIFDXHOST over HTTP; here an ExchangeServer
 * over a temporary folder answers on a free loopback port. That test runs inside UiThread and
 * pumps messages until the import's flag is set. The import tests split the answer with
 * ReadFilterSnapshot, call Import, then check the new assembly and its undo.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using ExchangeService;
using Inventor.InMemory;
using MFGInterop.FDX;
using Xunit;

namespace MFGInterop.Tests;

/// <summary>The data exchange jobs: the update check of an opened assembly's imports, and the import of the page's answer.</summary>
public sealed class FdxTests
{
    /// <summary>
    /// The import's URN, whose path matches the file the test writes for the server under
    /// exchange/v1/exchanges.
    /// </summary>
    private const string ExchangeUrn = "https://exchange.example/exchange/v1/exchanges/E1?filters=attribute.fileUrn%3Durn%3Afile%3AE1";

    /// <summary>
    /// The service's versionUrn is compared with the import's recorded urn:version:1, so a
    /// different one means an update and the same one doesn't. With no server the flag still
    /// becomes false instead of staying null.
    /// </summary>
    [Theory]
    [InlineData("urn:version:2", true)]
    [InlineData("urn:version:1", false)]
    [InlineData(null, false)] // the service is down
    public void OpeningAnAssemblyMarksEachImportWhoseExchangeHasANewerVersion(string? serviceVersion, bool updateAvailable)
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        var port = FreePort();
        Directory.CreateDirectory(Path.Combine(folder, "exchange/v1/exchanges"));
        // The version sits under results, components, data, insert, host1, host, String; a null
        // version interpolates as an empty string.
        File.WriteAllText(Path.Combine(folder, "exchange/v1/exchanges/E1.json"),
            $$"""{ "results": [ { "components": { "data": { "insert": { "host1": { "host": { "String": { "versionUrn": "{{serviceVersion}}" } } } } } } } ] }""");
        System.Environment.SetEnvironmentVariable("MFGIFDXHOST", $"http://127.0.0.1:{port}");
        // In the null case nothing listens on the freed port, so the request fails; a using
        // declaration accepts null.
        using var service = serviceVersion == null ? null : new ExchangeServer(folder, port);
        try
        {
            UiThread.Run(() =>
            {
                using var addIn = new AddIn();
                File.WriteAllText(Path.Combine(addIn.Folder, "Exchange.iam"), "{}");
                var assembly = (AssemblyDocument)addIn.Open("frame.iam", $$"""
                    { "ComponentDefinition": {
                        "Occurrences": [ { "Name": "Exchange:1", "File": "Exchange.iam" } ],
                        "ImportedComponents": [ { "Urn": "{{ExchangeUrn}}", "VersionData": "urn:version:1", "Occurrence": "Exchange:1" } ] } }
                    """);
                var import = assembly.ComponentDefinition.ImportedComponents.Cast<ImportedDataExchangeComponent>().Single();

                // The check runs after open without blocking, and pumping lets its answer arrive
                // on this thread.
                UiThread.PumpUntil(() => import.UpdateAvailable != null);

                Assert.Equal(updateAvailable, import.UpdateAvailable);
            });
        }
        finally
        {
            // The variable and folder are cleared even when the assertion fails, as later tests
            // share the process.
            System.Environment.SetEnvironmentVariable("MFGIFDXHOST", null);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ThePagesAnswerIsImportedIntoANewAssemblyInATransactionOfItsOwn()
    {
        using var addIn = new AddIn();
        // The command is found by its id, and its button must be the definition registered under
        // this internal name.
        var command = (BaseImportCmd)addIn.Server.Commands[CMD_IDS.FDXImport];
        Assert.Same(addIn.Button("Autodesk:MFGInterop:BaseImportCmd"), command.ButtonDefinition);
        string? item = null, editData = null;

        // The fileUrn becomes the item, and editData is handed on as JSON text that the import
        // stores in compact form.
        BaseImportCmd.ReadFilterSnapshot($$"""{ "fileUrn": "{{ExchangeUrn}}", "editData": { "filter": "Bracket" } }""", ref item, ref editData);
        command.Import(item!, editData!);

        var assembly = (AssemblyDocument)addIn.App.ActiveDocument;
        var import = assembly.ComponentDefinition.ImportedComponents.Cast<ImportedDataExchangeComponent>().Single();
        Assert.Equal(ExchangeUrn, import.Urn);
        Assert.Equal("{\"filter\":\"Bracket\"}", import.EditData);
        Assert.True(assembly.ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().Single().IsAssociativelyImported);
        // The import leaves the application out of silent operation when it ends.
        Assert.False(addIn.App.SilentOperation);

        ((TransactionManager)addIn.App.TransactionManager).UndoTransaction();
        Assert.Equal(0, assembly.ComponentDefinition.ImportedComponents.Count);
        Assert.Same(assembly, addIn.App.ActiveDocument);

        command.Import(item!, editData!); // a new transaction after the undo ends
        Assert.Equal(1, ((AssemblyDocument)addIn.App.ActiveDocument).ComponentDefinition.ImportedComponents.Count);
    }

    [Fact]
    public void AnAnswerThatNamesNoExchangeLeavesTheNewAssemblyEmpty()
    {
        using var addIn = new AddIn();
        var command = (BaseImportCmd)addIn.Server.Commands[CMD_IDS.FDXImport];
        string? item = null, editData = null;

        // An answer with no editData leaves editData null, and a fileUrn naming no exchange still
        // yields a new active assembly with nothing imported.
        BaseImportCmd.ReadFilterSnapshot("""{ "fileUrn": "no exchange" }""", ref item, ref editData);
        command.Import(item!, editData!);

        Assert.Null(editData);
        var assembly = (AssemblyDocument)addIn.App.ActiveDocument;
        Assert.Equal(0, assembly.ComponentDefinition.ImportedComponents.Count);
        Assert.False(addIn.App.SilentOperation);
    }

    private static int FreePort()
    {
        // Binding port 0 on loopback lets the OS choose a free port, which is read and then
        // released for the server to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The host's user-interface thread, one for all tests as the host has one: the add-in hands the
    /// answers of the exchange service back to the thread on which it first asked.
    /// </summary>
    private static class UiThread
    {
        /// <summary>
        /// The single thread takes queued actions in order; GetConsumingEnumerable blocks while the
        /// queue is empty.
        /// </summary>
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in Work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            // WinForms message pumping, used by PumpUntil, needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Queues the action and blocks the caller until it has run, then rethrows any exception on
        /// the caller with its original stack trace, so a failure on the UI thread fails the test.
        /// </summary>
        public static void Run(Action action)
        {
            Exception? error = null;
            using var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                // Set after the catch, so the caller is released even when the action throws.
                done.Set();
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs the thread's messages until the condition holds, for 20 seconds at most.</summary>
        public static void PumpUntil(Func<bool> condition)
        {
            // Past the deadline the loop ends with the condition still false, and the caller's
            // assertion then fails.
            var end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                // DoEvents handles the thread's pending messages, where queued answers run; the
                // short sleep keeps the loop from spinning.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
