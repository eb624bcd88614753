using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Inventor.InMemory;
using InteractiveTutorial;
using Xunit;

namespace InteractiveTutorial.Tests;

/// <summary>
/// The in-memory host with the add-in activated, as the host does: its doc store and web-app
/// folder in a temporary folder, its bridge on a free port of 127.0.0.1.
/// </summary>
public sealed class TutorialHost
{
    public TutorialHost()
    {
        var root = Path.Combine(Path.GetTempPath(), "InteractiveTutorial.Tests", Guid.NewGuid().ToString("N"));
        var webApp = Path.Combine(root, "app");
        Directory.CreateDirectory(webApp);
        File.WriteAllText(Path.Combine(webApp, "index.html"), "<html>tutorials</html>");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        File.WriteAllText(Path.Combine(webApp, "LwsPortsConfig.json"), $"{{\"http\":\"{Port}\"}}");
        // the web app's folder (the code's own setting) and the user's application data, which
        // holds the host's roaming folder and so the doc store
        System.Environment.SetEnvironmentVariable("_GUIDEDTUTORIALS_DEV_BUILD", webApp);
        System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        ServicePointManager.DefaultConnectionLimit = 16;

        Server.Activate(new ApplicationAddInSite(Application), true);
        DocStore = Path.Combine(root, "config", "CAD host", "2025 (stand-in)", "Guided Tutorials");
        Documents = Path.Combine(root, "documents");
        Directory.CreateDirectory(Documents);
    }

    public Application Application { get; } = new Application();
    public InteractiveTutorialServer Server { get; } = new InteractiveTutorialServer();
    public int Port { get; }
    public string DocStore { get; }
    public string Tutorials => Path.Combine(DocStore, "INVNTOR", "2025", "ENU");
    public string Documents { get; }

    public Page Connect() => new Page($"http://127.0.0.1:{Port}/");

    /// <summary>Writes a document file of the in-memory host and opens it.</summary>
    public Document Open(string name, string json)
    {
        var path = Path.Combine(Documents, name);
        File.WriteAllText(path, json);
        return (Document)Application.Documents.Open(path);
    }

    public static string Json(object value) => JsonSerializer.Serialize(value);
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<TutorialHost>
{
}

/// <summary>A page of the web app: it sends commands to the bridge and reads the events it sends.</summary>
public sealed class Page : IDisposable
{
    private readonly string baseUrl;
    private readonly WebResponse events;
    private readonly StreamReader reader;

    public Page(string baseUrl)
    {
        this.baseUrl = baseUrl;
        events = WebRequest.CreateHttp(baseUrl + "bridge/GuidedTutorials/events").GetResponse();
        reader = new StreamReader(events.GetResponseStream(), Encoding.UTF8);
    }

    public void Command(string commandId, string args = "")
    {
        var request = WebRequest.CreateHttp(baseUrl + "bridge/GuidedTutorials/command/" + commandId);
        request.Method = "POST";
        var body = Encoding.UTF8.GetBytes(args);
        using (var stream = request.GetRequestStream())
            stream.Write(body, 0, body.Length);
        using (var response = (HttpWebResponse)request.GetResponse())
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
    }

    /// <summary>The data of the next event of that name; events before it are passed over.</summary>
    public JsonElement Next(string eventName)
    {
        while (true)
        {
            Task<string> line = reader.ReadLineAsync();
            Assert.True(line.Wait(TimeSpan.FromSeconds(10)), $"no {eventName} event came");
            Assert.NotNull(line.Result);
            if (!line.Result.StartsWith("data: "))
                continue;
            var message = JsonDocument.Parse(line.Result.Substring(6)).RootElement;
            if (message.GetProperty("event").GetString() == eventName)
                return message.GetProperty("data");
        }
    }

    /// <summary>Creates a tutorial as the gallery does and returns its id.</summary>
    public string CreateTutorial()
    {
        Command("CreateTutorial", "\"ENU\"");
        var editor = Next("NavigateSidePane").GetProperty("data").GetProperty("dest").GetString();
        return editor.Substring(editor.IndexOf("&id=") + 4);
    }

    public void Dispose()
    {
        events.Dispose();
    }
}
