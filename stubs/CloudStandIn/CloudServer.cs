// Stand-in for the OneDrive, SkyDrive (Live) and Dropbox servers, which can't be reached from here: it
// answers the sign-in and token calls and keeps the files it is sent, for the endpoints FTP.Managers
// calls. Each service lives under its own path: /live and /onedrive, /oauth and /skydrive, /dropbox.
// It also stands in for the licence server at /License, which refuses every key.
// Start: CloudStandIn.exe [port], then point the client's *.BaseUrl settings at http://127.0.0.1:port/...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CloudStandIn
{
    public class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _codes = new HashSet<string>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();
        private readonly HashSet<string> _accessTokens = new HashSet<string>();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _folders = new Dictionary<string, string>();
        private readonly object _lock = new object();

        public CloudServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; private set; }

        public static void Main(string[] args)
        {
            using (var server = new CloudServer(args.Length > 0 ? int.Parse(args[0]) : 8765))
            {
                server.Start();
                Console.WriteLine("Cloud stand-in on " + server.BaseUrl);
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

        private void Answer(HttpListenerContext context)
        {
            try
            {
                lock (_lock)
                {
                    Route(context.Request, context.Response);
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                Write(context.Response, e.Message);
            }
            context.Response.Close();
        }

        private void Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string method = request.HttpMethod;
            byte[] body = ReadBody(request);

            // The licence service (SOAP, LicenseInterface): every key is refused as not found
            // ("404:") and generateLicense answers nothing, so no key is ever granted.
            if (path == "/License")
            {
                string action = (request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
                response.ContentType = "text/xml; charset=utf-8";
                Write(response, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Result>" +
                                (action.EndsWith("#generateLicense") ? string.Empty : "404:") + "</Result></s:Body></s:Envelope>");
                return;
            }

            // Sign-in pages: the browser is sent back with a new code.
            if (path == "/live/oauth20_authorize.srf" || path == "/oauth/authorize" || path == "/dropbox/oauth2/authorize")
            {
                string code = NewToken(_codes);
                // This stub sends the browser back at once, with no sign-in page and without the
                // state parameter, which an OAuth 2.0 authorization server returns whenever the
                // request carries one.
                response.Redirect(request.QueryString["redirect_uri"] + "?code=" + code);
                return;
            }

            // Token calls: a code issued here buys new tokens once, a refresh token issued here as
            // often as it is sent.
            if (path == "/live/oauth20_token.srf" || path == "/oauth/token" || path == "/dropbox/oauth2/token")
            {
                // For the Live and /oauth paths the grant fields are read from the query string,
                // where OAuth 2.0 token requests send them in a form-encoded body. On no path is a
                // client id or secret checked.
                var form = path.StartsWith("/dropbox") ? ParseForm(Encoding.UTF8.GetString(body)) : request.QueryString;
                bool valid = form["grant_type"] == "authorization_code" ? _codes.Remove(form["code"] ?? "") : _refreshTokens.Contains(form["refresh_token"] ?? "");
                if (!valid)
                {
                    Refuse(response, 400);
                    return;
                }
                // Tokens issued here never expire, and the answer has no expires_in, unlike the
                // real services, whose access tokens lapse.
                WriteJson(response, "{\"access_token\":\"" + NewToken(_accessTokens) + "\",\"refresh_token\":\"" + NewToken(_refreshTokens) + "\",\"token_type\":\"bearer\"}");
                return;
            }

            if (path == "/dropbox/2/auth/token/from_oauth1")
            {
                string json = Encoding.UTF8.GetString(body);
                if (string.IsNullOrEmpty(JsonValue(json, "oauth1_token")) || string.IsNullOrEmpty(JsonValue(json, "oauth1_token_secret")))
                {
                    Refuse(response, 400);
                    return;
                }
                WriteJson(response, "{\"oauth2_token\":\"" + NewToken(_accessTokens) + "\"}");
                return;
            }

            if (path.StartsWith("/download/"))
            {
                Send(response, path.Substring(10));
                return;
            }

            // Every other call needs an access token issued here, in the query or as a Bearer header.
            string token = request.QueryString["access_token"] ?? (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            if (!_accessTokens.Contains(token))
            {
                Refuse(response, 401);
                return;
            }

            // OneDrive: the app folder's file, then a download address for it.
            Match oneDrive = Regex.Match(path, @"^/onedrive/v1\.0/drive/special/approot:/([^:]+)(:/content)?$");
            if (oneDrive.Success)
            {
                string key = "onedrive/" + oneDrive.Groups[1].Value;
                // A PUT stores the body and answers with an empty body, where OneDrive answers an
                // upload with the new item's metadata.
                if (method == "PUT")
                    _files[key] = body;
                else if (!_files.ContainsKey(key))
                    Refuse(response, 404);
                else
                    WriteJson(response, "{\"name\":\"" + oneDrive.Groups[1].Value + "\",\"@content.downloadUrl\":\"" + BaseUrl + "/download/" + key + "\"}");
                return;
            }

            // SkyDrive: folders of the root, files of a folder, and a file's content.
            Match skyDrive = Regex.Match(path, @"^/skydrive/v5\.0/(.+?)(/files(/[^/]+)?|/content)?$");
            if (skyDrive.Success)
            {
                string id = skyDrive.Groups[1].Value;
                if (id == "me/skydrive" && method == "POST")
                {
                    string name = Regex.Match(Encoding.UTF8.GetString(body), @"name\s*:\s*""([^""]*)""").Groups[1].Value;
                    string folderId = "folder." + NewToken(null);
                    _folders[folderId] = name;
                    WriteJson(response, "{\"id\":\"" + folderId + "\",\"name\":\"" + name + "\"}");
                }
                else if (skyDrive.Groups[2].Value == "/content")
                    Send(response, id);
                else if (skyDrive.Groups[3].Success && method == "PUT")
                {
                    string fileId = "file." + id + "." + skyDrive.Groups[3].Value.Substring(1);
                    _files[fileId] = body;
                    WriteJson(response, "{\"id\":\"" + fileId + "\"}");
                }
                else if (id == "me/skydrive")
                    WriteJson(response, List(_folders.Select(f => Tuple.Create(f.Key, f.Value))));
                else
                    WriteJson(response, List(_files.Keys.Where(k => k.StartsWith("file." + id + ".")).Select(k => Tuple.Create(k, k.Substring(("file." + id + ".").Length)))));
                return;
            }

            // Dropbox: upload and download of the path named in the Dropbox-API-Arg header.
            string filePath = "dropbox" + JsonValue(request.Headers["Dropbox-API-Arg"] ?? "", "path");
            if (path == "/dropbox/2/files/upload")
            {
                // The mode and every other field of Dropbox-API-Arg are ignored, so an existing
                // file is always replaced. Dropbox's default add mode answers a conflict instead.
                _files[filePath] = body;
                WriteJson(response, "{\"path_display\":\"" + filePath.Substring(7) + "\",\"size\":" + body.Length + "}");
                return;
            }
            if (path == "/dropbox/2/files/download")
            {
                if (_files.ContainsKey(filePath))
                    Send(response, filePath);
                else
                    Refuse(response, 409);
                return;
            }

            Refuse(response, 404);
        }

        private string NewToken(HashSet<string> issued)
        {
            string token = Guid.NewGuid().ToString("N");
            if (issued != null)
                issued.Add(token);
            return token;
        }

        private void Send(HttpListenerResponse response, string key)
        {
            byte[] data;
            if (!_files.TryGetValue(key, out data))
            {
                Refuse(response, 404);
                return;
            }
            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(data, 0, data.Length);
        }

        private static string List(IEnumerable<Tuple<string, string>> items)
        {
            return "{\"data\":[" + string.Join(",", items.Select(i => "{\"id\":\"" + i.Item1 + "\",\"name\":\"" + i.Item2 + "\"}")) + "]}";
        }

        private static string JsonValue(string json, string name)
        {
            return Regex.Match(json, "\"" + name + "\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;
        }

        private static System.Collections.Specialized.NameValueCollection ParseForm(string form)
        {
            var values = new System.Collections.Specialized.NameValueCollection();
            foreach (string pair in form.Split('&').Where(p => p.Contains("=")))
                values[Uri.UnescapeDataString(pair.Substring(0, pair.IndexOf('=')))] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));
            return values;
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static void Refuse(HttpListenerResponse response, int status)
        {
            response.StatusCode = status;
            WriteJson(response, "{\"error\":\"" + (HttpStatusCode)status + "\"}");
        }

        private static void WriteJson(HttpListenerResponse response, string json)
        {
            response.ContentType = "application/json";
            Write(response, json);
        }

        private static void Write(HttpListenerResponse response, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
