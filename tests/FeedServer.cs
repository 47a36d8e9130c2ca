/*
 * Serves a temporary folder over HTTP on a loopback port so Updater can be driven end to end.
 * Tests place files and a manifest under Root, point an Updater at Url, and then inspect Requests
 * to see which paths were fetched and in what order. A background loop answers each request with
 * the file's bytes or a 404 until Dispose closes the listener.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DravaVia.Launcher.Core;

namespace DravaVia.Launcher.Tests
{
    /// <summary>
    /// A temporary update feed served from a folder by an HttpListener on 127.0.0.1; it records
    /// each path asked for.
    /// </summary>
    internal sealed class FeedServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Root = TempDir.Create();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        /// <summary>
        /// Chosen when the object is built; the trailing slash makes relative paths resolve beneath
        /// it.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public FeedServer()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // Not awaited; Serve keeps running until the listener is closed.
            Task.Run(Serve);
        }

        /// <summary>
        /// A base on a loopback port that nothing listens on.
        /// </summary>
        public static string ClosedUrl()
        {
            // The probe releases its port at once, so a connection to it is refused and surfaces
            // as HttpRequestException.
            return "http://127.0.0.1:" + FreePort() + "/";
        }

        /// <summary>
        /// Writes a served file and returns its manifest entry, with the path under files/ and the
        /// file's own size and hash.
        /// </summary>
        public FileEntry Add(string path, string content)
        {
            var file = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            // The "files/" prefix is dropped because Updater adds it back when downloading, so
            // "files/Data/Local/items.bmd" yields Data/Local/items.bmd. The hash is lowercase,
            // which HashMatches accepts case-insensitively.
            return new FileEntry { Path = path.Replace("files/", ""), Size = content.Length, Hash = Sha256(content) };
        }

        public void WriteManifest(Manifest manifest)
        {
            using (var stream = File.Create(Path.Combine(Root, "manifest.json")))
                new DataContractJsonSerializer(typeof(Manifest)).WriteObject(stream, manifest);
        }

        public static string Sha256(string content)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(content))).Replace("-", "").ToLowerInvariant();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Closing the listener makes GetContextAsync throw, which ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                // Logged before the existence check, so requests that end in 404 are recorded too.
                Requests.Enqueue(path);
                var file = Path.Combine(Root, path);
                using (var response = context.Response)
                {
                    if (!File.Exists(file))
                    {
                        response.StatusCode = 404;
                        // continue leaves the using block, so the response is still disposed and
                        // the 404 is sent.
                        continue;
                    }
                    var bytes = File.ReadAllBytes(file);
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
