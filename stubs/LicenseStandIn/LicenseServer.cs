// Stand-in for the licence server, which can't be reached from here: a SOAP endpoint for the
// LicenseInterface contract that refuses every key. validateLicense and isValidLicense answer
// "404:" (key not found); generateLicense answers nothing. No key is ever granted.
// Start: LicenseStandIn.exe [port], then point the client's LicenseService endpoint at
// http://127.0.0.1:port/License.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseStandIn
{
    public class LicenseServer : IDisposable
    {
        private const string Refused = "404:";

        private readonly HttpListener _listener = new HttpListener();

        public LicenseServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/License";
            _listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; private set; }

        public static void Main(string[] args)
        {
            using (var server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 8732))
            {
                server.Start();
                Console.WriteLine("Licence stand-in on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static void Answer(HttpListenerContext context)
        {
            string action = context.Request.Headers["SOAPAction"] ?? string.Empty;
            using (var reader = new StreamReader(context.Request.InputStream))
                reader.ReadToEnd();

            string operation = action.Trim('"');
            operation = operation.Substring(operation.LastIndexOf('#') + 1);
            string result = operation == "generateLicense" ? string.Empty : Refused;

            string body = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                          "<Result>" + result + "</Result></s:Body></s:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
