using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Acquisition.Tests.Rules
{
    /// <summary>
    /// Answers every request with one JSON body and keeps the raw addresses clients asked for (a
    /// document list's refresh timer left by another test may ask too).
    /// </summary>
    public sealed class CaptureServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public string BaseUrl { get; }
        public readonly ConcurrentQueue<string> Urls = new ConcurrentQueue<string>();
        public string Body { get; set; } = "{}";
        /// <summary>When set, gives the body for each address instead of Body, and may hold the answer.</summary>
        public Func<string, Task<string>> Answer { get; set; }

        public CaptureServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch { return; }
                _ = Reply(context);
            }
        }

        async Task Reply(HttpListenerContext context)
        {
            var url = WebUtility.UrlDecode(context.Request.RawUrl);
            Urls.Enqueue(url);
            var bytes = Encoding.UTF8.GetBytes(Answer != null ? await Answer(url) : Body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
