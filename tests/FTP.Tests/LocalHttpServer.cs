/*
 * Serves HTTP on a free loopback port and passes each request to the given handler, one request at
 * a time on a background thread. The port is taken from a TCP listener bound to port 0 and
 * released again. Disposing closes the listener, which ends the thread's loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FTP.Tests
{
    /// <summary>A small HTTP server on 127.0.0.1 that answers every request through a handler.</summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalHttpServer(Action<HttpListenerContext> handler)
        {
            // Binding to port 0 lets the system pick a free port, which the HTTP listener then
            // reuses.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes have to end in "/", which Url does.
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose has closed the listener, and that exception
                    // ends the thread.
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    handler(context);
                    // The response is closed after the handler returns, so handlers never need to
                    // close it.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
