// Stand-in for the tutorial service (see TutorialService.cs): starts it and serves until it is
// ended.
//   GuidedTutorialsService.exe [--port 8791] [--store FOLDER]
// The add-in is pointed at it with _GUIDEDTUTORIALS_SERVICE=http://127.0.0.1:8791.
using System;
using System.IO;
using System.Threading;

namespace GuidedTutorialsService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = 8791;
            var store = Path.Combine(Environment.CurrentDirectory, "tutorial-service");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--store")
                    store = Path.GetFullPath(args[i + 1]);
            }
            var service = new TutorialService(store, port);
            service.Start();
            Console.Error.WriteLine($"Tutorial service stand-in on {service.Address}, keeping what is published in {store}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
