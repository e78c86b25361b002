// Stand-in for the update server that the updater (006 UpdateCom, TSCommon.AutoUpdateManager) talks to;
// not the real service. Loopback only (http://127.0.0.1:<port>/), over real HTTP:
//   GET /update?pid=<id>&lang=<flag>  the update info held for that product id as JSON ("Version",
//                                     "Release Date" in RFC 1123 form, "What's News", "Url"), else 404;
//   GET /installer/<id>/<file>        the installer file, sent in small timed chunks so that progress
//                                     and cancel can be seen; a product's first FailDownloads transfers
//                                     break off halfway, so that a failed download and Retry can be seen.
// The tests start it in-process; Program.cs starts it from the command line.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class UpdateProduct
    {
        public string Version;
        public DateTime ReleaseDate = DateTime.UtcNow;
        public string WhatsNew = "Bug fixes.";
        public string FileName = "setup.exe";
        public byte[] Installer;
        public int FailDownloads;
    }

    public class UpdateServerStub : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public UpdateServerStub(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; }
        public Dictionary<string, UpdateProduct> Products { get; } = new Dictionary<string, UpdateProduct>();
        public int ChunkSize { get; set; } = 16 * 1024;
        public int ChunkDelayMs { get; set; } = 10;

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        private async Task Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                UpdateProduct product;
                if (parts[0] == "update" && Products.TryGetValue(context.Request.QueryString["pid"] ?? "", out product))
                {
                    string json = JsonSerializer.Serialize(new Dictionary<string, string>
                    {
                        ["Version"] = product.Version,
                        ["Release Date"] = product.ReleaseDate.ToString("R"),
                        ["What's News"] = product.WhatsNew,
                        ["Url"] = BaseUrl + "installer/" + context.Request.QueryString["pid"] + "/" + product.FileName,
                    });
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    response.ContentType = "application/json";
                    response.ContentLength64 = body.Length;
                    await response.OutputStream.WriteAsync(body);
                }
                else if (parts[0] == "installer" && parts.Length > 1 && Products.TryGetValue(parts[1], out product))
                {
                    bool fail = Interlocked.Decrement(ref product.FailDownloads) >= 0;
                    int end = fail ? product.Installer.Length / 2 : product.Installer.Length;
                    response.ContentLength64 = product.Installer.Length;
                    for (int sent = 0; sent < end; sent += ChunkSize)
                    {
                        await response.OutputStream.WriteAsync(product.Installer.AsMemory(sent, Math.Min(ChunkSize, end - sent)));
                        await Task.Delay(ChunkDelayMs);
                    }
                    if (fail)
                    {
                        response.Abort();
                        return;
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
            catch (Exception)
            {
                // The client went away (a cancelled download).
                response.Abort();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
