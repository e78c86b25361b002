// Starts the stand-in update server (see UpdateServerStub.cs) from the command line:
//   dotnet run --project stubs/UpdateServer -- [--port 8090] [--pid 1] [--version 99.0.0]
//              [--installer path/to/setup.exe] [--fail 0]
// Without --installer it serves 5 MB of zeros as "setup.exe". Stop it with Ctrl+C.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            string Option(string name, string fallback) => options.TryGetValue(name, out string value) ? value : fallback;

            string installer = Option("installer", null);
            UpdateServerStub server = new UpdateServerStub(int.Parse(Option("port", "8090")));
            server.Products[Option("pid", "1")] = new UpdateProduct
            {
                Version = Option("version", "99.0.0"),
                FileName = installer == null ? "setup.exe" : Path.GetFileName(installer),
                Installer = installer == null ? new byte[5 * 1024 * 1024] : File.ReadAllBytes(installer),
                FailDownloads = int.Parse(Option("fail", "0")),
            };
            server.Start();
            Console.WriteLine("Update server stand-in at " + server.BaseUrl + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
