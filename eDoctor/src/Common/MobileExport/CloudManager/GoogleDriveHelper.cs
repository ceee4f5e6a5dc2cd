namespace eDoctor.Common.MobileExport.CloudManager
{
    using Google.Apis.Auth.OAuth2;
    using Google.Apis.Auth.OAuth2.Flows;
    using Google.Apis.Drive.v3;
    using Google.Apis.Drive.v3.Data;
    using Google.Apis.Services;
    using Google.Apis.Upload;
    using Google.Apis.Util.Store;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Configuration;
    using System.IO;
    using File = Google.Apis.Drive.v3.Data.File;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The caller-ID export's Google Drive account: signs the user in (Google's installed-app
    /// sign-in, the token kept in the folder AUTH_FOLDER under the user's application data), finds
    /// and creates the export folder and uploads the export file into it. The program's client id
    /// and secret are the settings GoogleDriveClientId and GoogleDriveClientSecret; the setting
    /// GoogleSignInUrl, when present, is the sign-in server (its auth, token and revoke
    /// addresses), else Google's.
    /// </summary>
    public static class GoogleDriveHelper
    {
        private const string AUTH_FOLDER = "AlvarelCallerIDGoogleDrive";
        private const string AUTH_USER = "user";
        private const string FOLDER_MIME_TYPE = "application/vnd.google-apps.folder";
        // Drive access to the files this program creates, and the account's e-mail address.
        private static readonly string[] Scopes = { "https://www.googleapis.com/auth/drive.file", "openid", "email" };

        private static FileDataStore AuthStore()
        {
            return new FileDataStore(AUTH_FOLDER);
        }

        /// <summary>
        /// Google's sign-in with the addresses of another sign-in server.
        /// </summary>
        private class SignInServer : GoogleAuthorizationCodeFlow.Initializer
        {
            public SignInServer(string url) : base(url + "auth", url + "token", url + "revoke")
            {
            }
        }

        private static async Task<UserCredential> Authorize()
        {
            string signIn = ConfigurationManager.AppSettings["GoogleSignInUrl"];
            GoogleAuthorizationCodeFlow.Initializer flow = string.IsNullOrEmpty(signIn)
                ? new GoogleAuthorizationCodeFlow.Initializer()
                : new SignInServer(signIn);
            flow.ClientSecrets = new ClientSecrets
            {
                ClientId = ConfigurationManager.AppSettings["GoogleDriveClientId"],
                ClientSecret = ConfigurationManager.AppSettings["GoogleDriveClientSecret"]
            };
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(flow, Scopes, AUTH_USER, CancellationToken.None, AuthStore());
        }

        private static async Task<DriveService> Service()
        {
            return new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = await Authorize(),
                ApplicationName = "Alvarel Caller ID"
            });
        }

        /// <summary>
        /// Whether a signed-in account is stored.
        /// </summary>
        public static bool GoogleDriveAuthExists()
        {
            string folder = AuthStore().FolderPath;
            return Directory.Exists(folder) && Directory.GetFiles(folder).Length > 0;
        }

        /// <summary>
        /// Forgets the signed-in account; the next Drive call signs in again.
        /// </summary>
        public static void DeleteCurrentAuthData()
        {
            AuthStore().ClearAsync().Wait();
        }

        /// <summary>
        /// The signed-in account's e-mail address, read from the identity token of the sign-in.
        /// </summary>
        public static async Task<string> GoogleDrive_GetUserEmail()
        {
            UserCredential credential = await Authorize();
            string idToken = credential.Token.IdToken;
            if (string.IsNullOrEmpty(idToken))
                return "";
            // The token is header.payload.signature; the payload is base64url JSON.
            string payload = idToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["email"] ?? "";
        }

        /// <summary>
        /// The folders, not in the bin, with exactly this name.
        /// </summary>
        public static async Task<FileList> GetDirectoriesNamed(string name)
        {
            FilesResource.ListRequest request = (await Service()).Files.List();
            request.Q = "mimeType = '" + FOLDER_MIME_TYPE + "' and name = '" + name.Replace(@"\", @"\\").Replace("'", @"\'") + "' and trashed = false";
            request.Fields = "files(id, name)";
            return await request.ExecuteAsync();
        }

        /// <summary>
        /// Creates a folder with this name at the top of the Drive.
        /// </summary>
        public static async Task<DirectoryItem> CreateFolder(string name)
        {
            FilesResource.CreateRequest request = (await Service()).Files.Create(new File { Name = name, MimeType = FOLDER_MIME_TYPE });
            request.Fields = "id, name";
            File folder = await request.ExecuteAsync();
            return new DirectoryItem { ID = folder.Id, Name = folder.Name, FullPath = "/" + folder.Name };
        }

        /// <summary>
        /// Uploads the local file into the folder under its own name; throws when the upload
        /// fails.
        /// </summary>
        public static async Task GoogleDrive_UploadFile(string localPath, string parentFolderId, string description)
        {
            DriveService service = await Service();
            File body = new File { Name = Path.GetFileName(localPath), Description = description, Parents = new[] { parentFolderId }.ToList() };
            using (FileStream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                FilesResource.CreateMediaUpload upload = service.Files.Create(body, stream, "application/zip");
                upload.Fields = "id";
                IUploadProgress progress = await upload.UploadAsync();
                if (progress.Status != UploadStatus.Completed)
                    throw new ApplicationException("Πρόβλημα στο upload στο Google Drive.", progress.Exception);
            }
        }
    }
}
