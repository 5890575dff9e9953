/*
 * Implements Service for OneDrive by signing in, trading a code for tokens and reading or writing
 * a single bookmarks.txt file in the app's special folder. ServiceTokenUrl gives the browser
 * sign-in address. RequestAccessToken then exchanges whatever AccessCode holds for an access and
 * refresh token pair, which every later call shares through fields. SetFile and GetFile each start
 * by refreshing with the stored refresh token, so tokens must come first from RequestAccessToken
 * or Connect.
 */
using System;
using System.Configuration;
using FTP.Managers;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;

namespace FTP.Managers
{
    public class OneDriveService:Service 
    {
        //Endpoints, the real ones unless the application settings name others
        public static string ApiBaseUrl = ConfigurationManager.AppSettings["OneDrive.ApiBaseUrl"] ?? @"https://api.onedrive.com";
        public static string AuthBaseUrl = ConfigurationManager.AppSettings["OneDrive.AuthBaseUrl"] ?? @"https://login.live.com";
        /// <summary>
        /// The API path segment placed between the base address and the drive path.
        /// </summary>
        private const string Version = @"v1.0";

        //Info
        private static string AuthUrl { get { return AuthBaseUrl + @"/oauth20_authorize.srf"; } }
        private static string AuthTokenUrl { get { return AuthBaseUrl + @"/oauth20_token.srf"; } }
        /// <summary>
        /// The same redirect address goes into the sign-in, code exchange and refresh requests.
        /// </summary>
        private static string AuthRedirectUrl { get { return AuthBaseUrl + @"/oauth20_desktop.srf"; } }
        /// <summary>
        /// The offline_access scope is what makes the token response carry a refresh token, and
        /// Refresh depends on that.
        /// </summary>
        private const string AuthScope = @"wl.signin wl.offline_access onedrive.readwrite";
        private string accessToken;
        private string refreshToken;
        private string accessCode;

        private string clientId = "YOUR_CLIENT_ID";
        private string clientSecret = "YOUR_CLIENT_SECRET" ;
        public OneDriveService()
        { }

        public override string DisplayName
        {
            get
            {
                return "OneDrive";
            }
        }

        public override string Identifier
        {
            get
            {
                return "onedrive";
            }
        }

        public override string ServiceTokenUrl
        {
            get
            {
                // When there is no UI culture, the locale parameter is sent empty.
                string cultureName = string.Empty;
                var culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                if(culture != null)
                {
                    cultureName = culture.Name;
                }
                // response_type=code asks for an authorization code, and RequestAccessToken later
                // sends whatever AccessCode holds.
                string requestParams = string.Format("?client_id={0}&scope={1}&response_type=code&locale={2}&redirect_uri={3}",clientId,AuthScope,cultureName,AuthRedirectUrl);
                return AuthUrl + requestParams;
            }
        }

        public override string AccessToken
        {
            get
            {
                return accessToken;
            }
            set
            {
                accessToken = value;
            }
        }

        /// <summary>
        /// AccessSecret holds the refresh token, so saving AccessToken and AccessSecret is enough
        /// to reconnect through Connect.
        /// </summary>
        public override string AccessSecret
        {
            get
            {
                return refreshToken;
            }
            set
            {
                refreshToken = value;
            }
        }

        public string AccessCode
        {
            get
            {
                return accessCode;
            }
            set
            {
                accessCode = value;
            }
        }

        /// <summary>
        /// Only stores the pair and makes no request. Whether the tokens are valid shows only at
        /// the next refresh.
        /// </summary>
        public override void Connect(string token, string secret)
        {
            AccessToken = token;
            AccessSecret = secret;          
        }

        /// <summary>
        /// Does nothing for this service, because the code exchange happens in RequestAccessToken.
        /// </summary>
        public override void RequestToken()
        {
        }

        public override void RequestAccessToken()
        {
            WebClient webClient = new WebClient();
            // Exchanges accessCode with a GET to the token endpoint. An HTTP error surfaces as a
            // WebException from DownloadString.
            string requestParams = string.Format("?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code", clientId, AuthRedirectUrl, clientSecret, accessCode);
            Uri url = new Uri(AuthTokenUrl + requestParams);
            string response = webClient.DownloadString(url);

            JObject jres = JObject.Parse(response);
            // Both stored values are replaced, and a field missing from the JSON leaves null.
            AccessSecret = (string)jres["refresh_token"];
            AccessToken = (string)jres["access_token"];

        }


        /// <summary>
        /// upload repository data
        /// </summary>
        public override void SetFile(byte[] fileData)
        {
            // Refreshes first so that the access token in the URL is current. This also replaces
            // the stored refresh token with the returned one.
            Refresh();
            WebClient webClient = new WebClient();
            // A PUT to the item's content path uploads fileData as bookmarks.txt in the app
            // folder.
            Uri url = new Uri(String.Format("{0}/{1}/{2}?access_token={3}" ,ApiBaseUrl,Version,"drive/special/approot:/bookmarks.txt:/content",accessToken));
            webClient.UploadData(url, "PUT", fileData);
        }

        public override byte[] GetFile()
        {
            Refresh();
            WebClient webClient = new WebClient();
            // This request returns the item's JSON metadata, not its bytes. The bytes come from
            // the download address inside it.
            Uri url = new Uri(String.Format("{0}/{1}/{2}?access_token={3}", ApiBaseUrl, Version, "drive/special/approot:/bookmarks.txt", accessToken));
            //check if file exist
            try
            {
                JToken downloadUrl = (JObject.Parse(webClient.DownloadString(url))["@content.downloadUrl"]);
                if (downloadUrl != null)
                {
                    string urlString = downloadUrl.ToString();
                    // The download address is fetched as it stands, without the access token
                    // appended.
                    return webClient.DownloadData(urlString);
                }
            }
            catch (WebException ex)
            {
                // Only a 404 is swallowed, so a missing file yields null. A failure with no HTTP
                // response, or any other status, is rethrown.
                HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse == null)
                    throw;
                HttpStatusCode statusCode = httpResponse.StatusCode;
                if (statusCode != HttpStatusCode.NotFound)
                    throw;
            }
            // Reached on a 404 or when the metadata has no download address, so callers must treat
            // null as no saved file.
            return null;
        }

        /// <summary>
        /// Trades refreshToken for a new pair. If it is null or rejected, DownloadString throws and
        /// the file call never proceeds.
        /// </summary>
        private void Refresh()
        {
            WebClient webClient = new WebClient();
            string requestParams = string.Format("?client_id={0}&client_secret={1}&refresh_token={2}&grant_type=refresh_token&redirect_uri={3}", clientId, clientSecret, refreshToken, AuthRedirectUrl);
            Uri url = new Uri(AuthTokenUrl + requestParams);
            string response = webClient.DownloadString(url);

            JObject jres = JObject.Parse(response);
            AccessSecret = (string)jres["refresh_token"];
            AccessToken = (string)jres["access_token"];
        }


    }
}
