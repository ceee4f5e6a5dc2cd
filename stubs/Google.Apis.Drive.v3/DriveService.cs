// Stand-in for Google.Apis.Drive.v3 (not served by any registry), a plain one: Google Drive is a
// cloud service, and this keeps the files of the signed-in user's Drive in a local folder instead.
// The folder is the program's setting "GoogleDriveFolder" (appSettings); without it, a folder
// "GoogleDrive" under the user's local application data. Each file is kept as <id>.json (its
// metadata) and <id> (its content). Only what the export to the phone needs: listing files by a
// query, creating a folder, and uploading a file into a folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Google.Apis.Services;
using Google.Apis.Upload;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v3
{
    public class DriveService
    {
        public DriveService(BaseClientService.Initializer initializer)
        {
            string folder = ConfigurationManager.AppSettings["GoogleDriveFolder"];
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GoogleDrive");
            Directory.CreateDirectory(folder);
            Files = new FilesResource(folder);
        }

        public FilesResource Files { get; private set; }
    }

    public class FilesResource
    {
        private readonly string folder;

        internal FilesResource(string folder)
        {
            this.folder = folder;
        }

        public ListRequest List()
        {
            return new ListRequest(this);
        }

        /// <summary>Creates a file with no content, such as a folder.</summary>
        public CreateRequest Create(Data.File body)
        {
            return new CreateRequest(this, body);
        }

        /// <summary>Creates a file whose content is read from the stream.</summary>
        public CreateMediaUpload Create(Data.File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(this, body, stream, contentType);
        }

        private Data.File Store(Data.File body, Stream content, string contentType)
        {
            Data.File file = new Data.File
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = body.Name,
                MimeType = string.IsNullOrEmpty(body.MimeType) ? contentType : body.MimeType,
                Parents = body.Parents ?? new List<string>(),
                Description = body.Description
            };
            if (content != null)
            {
                using (FileStream target = System.IO.File.Create(Path.Combine(folder, file.Id)))
                    content.CopyTo(target);
            }
            System.IO.File.WriteAllText(Path.Combine(folder, file.Id + ".json"), JsonConvert.SerializeObject(file));
            return file;
        }

        private IEnumerable<Data.File> All()
        {
            return Directory.GetFiles(folder, "*.json").Select(p => JsonConvert.DeserializeObject<Data.File>(System.IO.File.ReadAllText(p)));
        }

        // A query is terms joined by "and": name = '...', mimeType = '...', mimeType != '...',
        // '<id>' in parents, trashed = false. Nothing here is ever trashed.
        private static readonly Regex Term = new Regex(@"^\s*(?:(name|mimeType)\s*(=|!=)\s*'((?:[^'\\]|\\.)*)'|'((?:[^'\\]|\\.)*)'\s+in\s+parents|trashed\s*=\s*(true|false))\s*$");

        private static Func<Data.File, bool> Matcher(string q)
        {
            Func<Data.File, bool> all = f => true;
            if (string.IsNullOrWhiteSpace(q)) return all;
            foreach (string text in Regex.Split(q, @"\s+and\s+"))
            {
                Match m = Term.Match(text);
                if (!m.Success) throw new NotSupportedException("The Drive query term \"" + text + "\" is not supported here.");
                Func<Data.File, bool> before = all, term;
                if (m.Groups[1].Success)
                {
                    string value = Regex.Unescape(m.Groups[3].Value);
                    bool equal = m.Groups[2].Value == "=";
                    if (m.Groups[1].Value == "name") term = f => (f.Name == value) == equal;
                    else term = f => (f.MimeType == value) == equal;
                }
                else if (m.Groups[4].Success)
                {
                    string parent = Regex.Unescape(m.Groups[4].Value);
                    term = f => f.Parents != null && f.Parents.Contains(parent);
                }
                else
                {
                    bool trashed = m.Groups[5].Value == "true";
                    term = f => !trashed;
                }
                all = f => before(f) && term(f);
            }
            return all;
        }

        public class ListRequest
        {
            private readonly FilesResource resource;

            internal ListRequest(FilesResource resource)
            {
                this.resource = resource;
            }

            /// <summary>The query that the listed files match.</summary>
            public string Q { get; set; }

            /// <summary>Accepted and ignored: every field of a file is returned.</summary>
            public string Fields { get; set; }

            /// <summary>Accepted and ignored: there is only the one folder.</summary>
            public string Spaces { get; set; }

            public Data.FileList Execute()
            {
                return new Data.FileList { Files = resource.All().Where(Matcher(Q)).ToList() };
            }

            public Task<Data.FileList> ExecuteAsync()
            {
                return Task.Run(() => Execute());
            }
        }

        public class CreateRequest
        {
            private readonly FilesResource resource;
            private readonly Data.File body;

            internal CreateRequest(FilesResource resource, Data.File body)
            {
                this.resource = resource;
                this.body = body;
            }

            /// <summary>Accepted and ignored: every field of the file is returned.</summary>
            public string Fields { get; set; }

            public Data.File Execute()
            {
                return resource.Store(body, null, null);
            }

            public Task<Data.File> ExecuteAsync()
            {
                return Task.Run(() => Execute());
            }
        }

        public class CreateMediaUpload
        {
            private readonly FilesResource resource;
            private readonly Data.File body;
            private readonly Stream stream;
            private readonly string contentType;

            internal CreateMediaUpload(FilesResource resource, Data.File body, Stream stream, string contentType)
            {
                this.resource = resource;
                this.body = body;
                this.stream = stream;
                this.contentType = contentType;
            }

            /// <summary>Accepted and ignored: every field of the file is returned.</summary>
            public string Fields { get; set; }

            /// <summary>The created file, once the upload has completed.</summary>
            public Data.File ResponseBody { get; private set; }

            public IUploadProgress Upload()
            {
                long start = stream.CanSeek ? stream.Position : 0;
                try
                {
                    ResponseBody = resource.Store(body, stream, contentType);
                    return new Progress(UploadStatus.Completed, stream.CanSeek ? stream.Position - start : 0, null);
                }
                catch (Exception ex)
                {
                    return new Progress(UploadStatus.Failed, 0, ex);
                }
            }

            public Task<IUploadProgress> UploadAsync()
            {
                return Task.Run(() => Upload());
            }

            private class Progress : IUploadProgress
            {
                public Progress(UploadStatus status, long bytesSent, Exception exception)
                {
                    Status = status;
                    BytesSent = bytesSent;
                    Exception = exception;
                }

                public UploadStatus Status { get; private set; }
                public long BytesSent { get; private set; }
                public Exception Exception { get; private set; }
            }
        }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    /// <summary>A Drive file or folder (a folder has the mime type application/vnd.google-apps.folder).</summary>
    public class File
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public IList<string> Parents { get; set; }
        public string Description { get; set; }
    }

    public class FileList
    {
        public IList<File> Files { get; set; }
    }
}
