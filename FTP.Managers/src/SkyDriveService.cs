/*
 * Stores a cloud-drive OAuth token pair and uses it to save and load one bookmarks file inside a
 * folder named "Steed" at the root of the user's drive. Sign-in is code based: ServiceTokenUrl
 * gives the page the user visits, the code they get back is set through AccessCode, and
 * RequestAccessToken exchanges it for an access token and a refresh token; Connect can instead
 * restore a stored pair. SetFile and GetFile each begin with Refresh, which trades the held
 * refresh token for a new pair, so a refresh token must already be held. Both then list the root
 * to find the folder by name; SetFile creates the folder when it is absent and uploads with PUT,
 * while GetFile returns null when the folder or the file is missing.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;

using Newtonsoft.Json.Linq;


namespace FTP.Managers
{
    /// <summary>
    /// Class SkyDriveService.
    /// </summary>
    public class SkyDriveService : Service
    {
        #region Constants
        /// <summary>
        /// These are read once, when the type is initialized, from app settings, and the built-in
        /// host is used only when the key is absent. As public static non-readonly fields they are
        /// shared by every instance and can be reassigned, which changes every URL built
        /// afterwards.
        /// </summary>
        public static string ApiBaseUrl = ConfigurationManager.AppSettings["SkyDrive.ApiBaseUrl"] ?? "https://apis.live.net";
        public static string AuthBaseUrl = ConfigurationManager.AppSettings["SkyDrive.AuthBaseUrl"] ?? "https://oauth.live.com";
        /// <summary>
        /// Inserted between ApiBaseUrl and the resource path in every API URL, so listing the root
        /// becomes ApiBaseUrl + "/v5.0/me/skydrive/files".
        /// </summary>
        const string Version = "v5.0";
        #endregion

        #region Fields
        /// <summary>
        /// The client identifier
        /// </summary>
        private String clientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// The client secret
        /// </summary>
        private String clientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// The access token
        /// </summary>
        private string accessToken;
        /// <summary>
        /// The refresh token
        /// </summary>
        private string refreshToken;
        /// <summary>
        /// The access code
        /// </summary>
        string accessCode;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SkyDriveService"/> class.
        /// </summary>
        public SkyDriveService()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public override string DisplayName
        {
            get
            {
                return "SkyDrive";
            }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public override string Identifier
        {
            get
            {
                return "skydrive";
            }
        }

        /// <summary>
        /// Gets the service token URL.
        /// </summary>
        /// <value>The service token URL.</value>
        public override string ServiceTokenUrl
        {
            get
            {
                // The redirect_uri built here from the auth host is sent again unchanged in
                // RequestAccessToken and Refresh. {0} takes the client id and {1} takes the two
                // scopes, separated by a space.
                var tokenUrlFormat = AuthBaseUrl + "/authorize?client_id={0}&response_type=code&scope={1}&redirect_uri=" + AuthBaseUrl + "/desktop";
                return String.Format(tokenUrlFormat, this.clientId, "wl.offline_access wl.skydrive_update");
            }
        }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>The access token.</value>
        public override string AccessToken
        {
            get
            {
                return this.accessToken;
            }
            set
            {
                this.accessToken = value;
            }
        }

        /// <summary>
        /// Gets or sets the access secret.
        /// </summary>
        /// <value>The access secret.</value>
        public override string AccessSecret
        {
            get
            {
                // AccessSecret is backed by the refresh token, so a caller that persists
                // AccessSecret is storing the token that Refresh later sends.
                return this.refreshToken;
            }
            set
            {
                this.refreshToken = value;
            }
        }

        /// <summary>
        /// Gets or sets the access code.
        /// </summary>
        /// <value>The access code.</value>
        public string AccessCode
        {
            get
            {
                return this.accessCode;
            }
            // RequestAccessToken sends this value as its code parameter, so it must be set before
            // that call.
            set { accessCode = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connects the specified token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="secret">The secret.</param>
        public override void Connect(string token, string secret)
        {
            // Only stores the values and sends no request, so a bad pair first shows up when
            // SetFile or GetFile calls Refresh.
            this.AccessToken = token;
            this.AccessSecret = secret;
        }

        /// <summary>
        /// Requests the token.
        /// </summary>
        public override void RequestToken()
        {
        }

        /// <summary>
        /// Requests the access token.
        /// </summary>
        public override void RequestAccessToken()
        {
            var webClient = new WebClient();
            var emailTokenUrlFormat = AuthBaseUrl + "/token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code";
            var emailTokenUrl = new Uri(String.Format(emailTokenUrlFormat, clientId, AuthBaseUrl + "/desktop", this.clientSecret, this.accessCode));
            // Uses a GET to the token endpoint with the authorization_code grant, and the JSON
            // reply is parsed in full.
            var downloadedString = webClient.DownloadString(emailTokenUrl);
            var returnValue = JObject.Parse(downloadedString);

            // Both tokens are overwritten; a key missing from the reply casts to null.
            this.AccessSecret = (string)returnValue["refresh_token"];
            this.AccessToken = (string)returnValue["access_token"];
        }

        /// <summary>
        /// Sets the file.
        /// </summary>
        /// <param name="fileData">The file data.</param>
        public override void SetFile(byte[] fileData)
        {
            // Refreshing first means every request below uses a fresh access token; it also
            // replaces the refresh token, so AccessSecret read after this call may differ from the
            // value passed to Connect.
            this.Refresh();
            string available = this.ListDirectory("me/skydrive");
            JObject obj = JObject.Parse(available);
            string steedId = null;
            // Matches root entries by exact, case-sensitive name, and FirstOrDefault takes the
            // first one when several share the name.
            JToken item = obj["data"].Children().Where(n => ((string)n["name"]).Equals("Steed")).FirstOrDefault();

            if (item == null)
            {
                // "skydrive" becomes "me/skydrive" inside CreateFolder, so the folder is made at
                // the drive root; the reply bytes are decoded with Encoding.Default to read the
                // new folder's id.
                byte[] createFolder = this.CreateFolder("Steed", "skydrive");
                JObject result = JObject.Parse(Encoding.Default.GetString(createFolder));
                steedId = (string)result["id"];
            }
            else
            {
                steedId = (string)item["id"];
            }

            if (steedId != null)
            {
                WebClient webClient = new WebClient();
                // The file name is fixed, so each upload targets the same name that GetFile looks
                // for in this folder.
                Uri uri = new Uri(string.Format("{0}/{1}/{2}/files/bookmarks.txt?access_token={3}", ApiBaseUrl, Version, steedId, this.accessToken));
                webClient.UploadData(uri, "PUT", fileData);
            }
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public override byte[] GetFile()
        {
            this.Refresh();
            string list = this.ListDirectory("me/skydrive");
            JObject obj = JObject.Parse(list);

            // Same name lookup as SetFile, but a missing folder is not created here.
            JToken steed = obj["data"].Children().Where(n => ((string)n["name"]).Equals("Steed")).FirstOrDefault();

            if (steed != null)
            {
                string steedId = (string)steed["id"];
                // The folder id is passed as the path itself, because ListDirectory places
                // whatever it is given right after the version segment.
                list = this.ListDirectory(steedId);
                obj = JObject.Parse(list);

                JToken bookmarks = obj["data"].Children().Where(n => ((string)n["name"]).Equals("bookmarks.txt")).FirstOrDefault();

                if (bookmarks != null)
                {
                    WebClient client = new WebClient();
                    var bookmarkId = (string)bookmarks["id"];
                    var downloadUrlFormat = "{0}/{1}/{2}/content?access_token={3}";
                    var url = new Uri(String.Format(downloadUrlFormat, ApiBaseUrl, Version, bookmarkId, this.accessToken));

                    // The content path returns the file's raw bytes, which are handed back without
                    // decoding.
                    return client.DownloadData(url);
                }
            }

            // Null covers both a missing folder and a missing file, so the caller cannot tell them
            // apart.
            return null;
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        private void Refresh()
        {
            var webClient = new WebClient();
            var emailTokenUrlFormat = AuthBaseUrl + "/token?client_id={0}&client_secret={1}&refresh_token={2}&grant_type=refresh_token&redirect_uri={3}";
            // Uses the refresh_token grant and sends the same desktop redirect_uri as the code
            // exchange.
            var emailTokenUrl = new Uri(String.Format(emailTokenUrlFormat, clientId, this.clientSecret, this.refreshToken, AuthBaseUrl + "/desktop"));
            var downloadedString = webClient.DownloadString(emailTokenUrl);
            var returnValue = JObject.Parse(downloadedString);

            // Both stored tokens are replaced from the reply, just as in RequestAccessToken.
            this.AccessSecret = (string)returnValue["refresh_token"];
            this.AccessToken = (string)returnValue["access_token"];
        }

        /// <summary>
        /// Lists the directory.
        /// </summary>
        /// <param name="directoryId">The directory identifier.</param>
        /// <returns>System.String.</returns>
        private string ListDirectory(string directoryId)
        {
            var webClient = new WebClient();
            var emailTokenUrlFormat = "{0}/{1}/{2}/files?access_token={3}";
            // For example, "me/skydrive" gives ApiBaseUrl/v5.0/me/skydrive/files with the token as
            // a query parameter; the JSON text is returned unparsed, and callers read its "data"
            // array.
            var emailTokenUrl = new Uri(String.Format(emailTokenUrlFormat, ApiBaseUrl, Version, directoryId, this.accessToken));

            return webClient.DownloadString(emailTokenUrl);
        }

        /// <summary>
        /// Creates the folder.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="parentFolderId">The parent folder identifier.</param>
        /// <returns>System.Byte[].</returns>
        private byte[] CreateFolder(string folderName, string parentFolderId)
        {
            WebClient webClient = new WebClient();
            // Unlike the other requests, this one sends the token in an Authorization bearer
            // header instead of the query string.
            webClient.Headers.Add("Authorization", string.Format("Bearer {0}", this.accessToken));
            webClient.Headers.Add("Content-Type", "application/json");
            string payload = "{ name: \"" + folderName + "\" }";

            byte[] payloadBytes = Encoding.Default.GetBytes(payload);

            var uriFormat = "{0}/{1}/me/{2}";
            // For example, "skydrive" yields ApiBaseUrl/v5.0/me/skydrive; the POST reply is
            // returned as raw bytes for the caller to decode.
            string url = String.Format(uriFormat, ApiBaseUrl, Version, parentFolderId);

            return webClient.UploadData(url, "POST", payloadBytes);
        }
        #endregion
    }
}
