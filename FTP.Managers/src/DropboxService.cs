/*
 * Keeps one bookmarks file in Dropbox through its HTTP API. ServiceTokenUrl starts the OAuth 2
 * code flow, RequestAccessToken trades the returned code for a bearer token, and UpdateToken
 * converts older OAuth 1 credentials. Every file call goes through CreateClient, which first
 * redeems any pending AccessCode and then sends the token. Endpoints come from application
 * settings when present.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace FTP.Managers
{
    public class DropboxService : Service
    {
        //Endpoints, the real ones unless the application settings name others
        public static string AuthBaseUrl = ConfigurationManager.AppSettings["Dropbox.AuthBaseUrl"] ?? @"https://www.dropbox.com";
        public static string ApiBaseUrl = ConfigurationManager.AppSettings["Dropbox.ApiBaseUrl"] ?? @"https://api.dropboxapi.com";
        public static string ContentBaseUrl = ConfigurationManager.AppSettings["Dropbox.ContentBaseUrl"] ?? @"https://content.dropboxapi.com";
        private const string AuthRedirectUrl = @"https://oauth-return.example/dropbox";
        /// <summary>
        /// Sent as the Dropbox-API-Arg header on every file request, so upload and download target
        /// this one path and an upload replaces the stored file.
        /// </summary>
        private const string FileArgument = "{\"path\":\"/bookmarks.txt\",\"mode\":\"overwrite\"}";

        private string clientId = "YOUR_CLIENT_ID";
        private string clientSecret = "YOUR_CLIENT_SECRET";

        public override string DisplayName
        {
            get { return "Dropbox"; }
        }

        public override string Identifier
        {
            get { return "dropbox"; }
        }

        public override string ServiceTokenUrl
        {
            // The user opens this address; the code they receive must be stored in AccessCode
            // before the next file call.
            get { return string.Format("{0}/oauth2/authorize?client_id={1}&response_type=code&redirect_uri={2}", AuthBaseUrl, clientId, AuthRedirectUrl); }
        }

        public override string AccessToken { get; set; }

        public override string AccessSecret { get; set; }

        /// <summary>
        /// The authorization code given back by the browser, exchanged by RequestAccessToken.
        /// </summary>
        public string AccessCode { get; set; }

        /// <summary>
        /// Only stores the tokens; no request is made, so bad tokens show up only on first use.
        /// </summary>
        public override void Connect(string token, string secret)
        {
            AccessToken = token;
            AccessSecret = secret;
        }

        /// <summary>
        /// OAuth 2 has no request-token step, so there is nothing to do.
        /// </summary>
        public override void RequestToken()
        {
        }

        public override void RequestAccessToken()
        {
            if (string.IsNullOrEmpty(AccessCode))
                throw new InvalidOperationException("No authorization code");
            // Only the code is escaped; the client values and redirect address are inserted
            // unchanged and must stay safe for a form body.
            string body = string.Format("code={0}&grant_type=authorization_code&client_id={1}&client_secret={2}&redirect_uri={3}", Uri.EscapeDataString(AccessCode), clientId, clientSecret, AuthRedirectUrl);
            var webClient = new WebClient();
            webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            // A failed request throws WebException to the caller here, unlike in UpdateToken.
            JObject jres = JObject.Parse(webClient.UploadString(ApiBaseUrl + "/oauth2/token", body));
            AccessToken = (string)jres["access_token"];
            // OAuth 2 has no separate secret, so the token fills both fields, and the code is
            // cleared because it can be redeemed only once.
            AccessSecret = AccessToken;
            AccessCode = null;
        }

        /// <summary>
        /// Turns OAuth 1 credentials into an OAuth 2 token; false when the service refuses them.
        /// </summary>
        public bool UpdateToken(string token, string secret)
        {
            try
            {
                var webClient = new WebClient();
                webClient.Headers.Add("Content-Type", "application/json");
                string body = new JObject(new JProperty("oauth1_token", token), new JProperty("oauth1_token_secret", secret)).ToString();
                JObject jres = JObject.Parse(webClient.UploadString(ApiBaseUrl + "/2/auth/token/from_oauth1", body));
                AccessToken = (string)jres["oauth2_token"];
                AccessSecret = AccessToken;
                // Also false when the reply holds no token, though AccessToken has already been
                // overwritten; errors other than WebException propagate.
                return !string.IsNullOrEmpty(AccessToken);
            }
            catch (WebException)
            {
                return false;
            }
        }

        public override void SetFile(byte[] fileData)
        {
            WebClient webClient = CreateClient();
            webClient.Headers.Add("Content-Type", "application/octet-stream");
            // The raw bytes are the body; the target path and overwrite mode travel in the header.
            webClient.UploadData(ContentBaseUrl + "/2/files/upload", "POST", fileData);
        }

        public override byte[] GetFile()
        {
            WebClient webClient = CreateClient();
            try
            {
                // The download request carries an empty body; the path is in the header.
                return webClient.UploadData(ContentBaseUrl + "/2/files/download", "POST", new byte[0]);
            }
            catch (WebException ex)
            {
                // 409: nothing stored yet
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Conflict)
                    return null;
                // Any other status, or a failure with no response, is rethrown with its original
                // stack.
                throw;
            }
        }

        private WebClient CreateClient()
        {
            // A pending code is redeemed first, so a caller can set AccessCode and go straight to
            // SetFile or GetFile.
            if (!string.IsNullOrEmpty(AccessCode))
                RequestAccessToken();
            // The UTF-8 encoding affects only string calls; the byte uploads here go out
            // unchanged.
            var webClient = new WebClient { Encoding = Encoding.UTF8 };
            webClient.Headers.Add("Authorization", "Bearer " + AccessToken);
            webClient.Headers.Add("Dropbox-API-Arg", FileArgument);
            return webClient;
        }
    }
}
