using System.IO;
using Inventor.InMemory;

namespace RalleVan.Tests;

/// <summary>Opens a document file of the host stand-in (its JSON) as the active document.</summary>
internal static class Documents
{
    public static Application OpenActive(string json, string extension = ".ipt")
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        File.WriteAllText(path, json);
        var application = new Application();
        application.Documents.Open(path);
        return application;
    }
}
