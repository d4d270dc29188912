/*
 * Hosts the test server in process on a loopback address, with its data under a fresh temporary
 * root that Dispose deletes. The constructor picks a free port once and starts the server; Stop
 * and Start can then cycle it on the same address, so a client sees it go offline and come back.
 * EditState rewrites state.json under the root in between.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using ObleTor.StubServer;

namespace ObleTor.Tests
{
    /// <summary>
    /// The stand-in server, hosted by the test on 127.0.0.1 and a free port over a temporary
    /// folder.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private WebApplication app;

        public TestServer(params string[] options)
        {
            Root = Path.Combine(Path.GetTempPath(), "obletor-server-" + Guid.NewGuid().ToString("N"));
            Options = options;
            Start();
        }

        public string Root { get; private set; }
        public string[] Options { get; private set; }
        public Uri Address { get; private set; }
        public string Documents { get { return Path.Combine(Root, "documents"); } }

        public void Start()
        {
            // The address is chosen only on the first start, so restarts keep the same URL.
            if (Address == null)
            {
                // Binding port 0 lets the system pick a free port, which is read and then released
                // for the server.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // The --https option switches the scheme; the address ends with a slash, which
                // callers rely on when appending paths such as api/login.
                Address = new Uri((Array.IndexOf(Options, "--https") >= 0 ? "https" : "http") + "://127.0.0.1:" + port + "/");
            }
            // GetLeftPart with Authority drops the trailing slash for --urls; caller options
            // follow the fixed arguments.
            var args = new[] { "--urls", Address.GetLeftPart(UriPartial.Authority), "--root", Root };
            app = ServerHost.Build(Concat(args, Options));
            app.StartAsync().GetAwaiter().GetResult();
        }

        public void Stop()
        {
            // Blocks until shutdown, then disposes and clears app so Dispose can tell whether the
            // server is still running.
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
            app = null;
        }

        /// <summary>
        /// Changes the server's state file as an administrator would.
        /// </summary>
        public void EditState(Action<JsonNode> edit)
        {
            // The whole file is parsed, handed to edit as its root node and written back.
            var file = Path.Combine(Root, "state.json");
            var state = JsonNode.Parse(File.ReadAllText(file));
            edit(state);
            File.WriteAllText(file, state.ToJsonString());
        }

        public void Dispose()
        {
            if (app != null)
                Stop();
            // Deletes the root with everything under it, including the documents tests wrote.
            Directory.Delete(Root, true);
        }

        private static string[] Concat(string[] a, string[] b)
        {
            var result = new string[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);
            return result;
        }
    }
}
