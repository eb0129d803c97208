/*
 * Ties one image to a server-relative URL and a local file, and keeps the two in step through the
 * upload and download APIs. The constructor decides which side is known. Upload fills RelativeUrl
 * and copies the file under the local data folder, Download fetches a missing local copy, and Sync
 * picks between the two. GetLocalPath maps a relative URL onto the data folder and refuses any
 * result that lands outside it.
 */
namespace Norlenex.Templates
{
    using Utils;
    using Norlenex.Templates.Cloud;
    using norlenex.Util;
    using norlenex.util;
    using Norlenex.WebApi;
    using System.IO;

    public class CloudImage
    {
        public CloudImage(string uri, string ownerID)
        {
            Uri = uri;
            OwnerID = ownerID;
            // Anything without a leading "/", or a local file that has one (a rooted path on
            // Linux), is taken as a local path, so RelativeUrl stays null until an upload succeeds.
            if (uri.StartsWith("/") && !File.Exists(uri))
            {
                RelativeUrl = uri;
                LocalPath = GetLocalPath();
            }
            else
            {
                LocalPath = uri;
            }
        }

        public string OwnerID { get; protected set; }

        protected string Uri { get; set; }
        public string RelativeUrl { get; protected set; }
        public string LocalPath { get; protected set; }

        /// <summary>
        /// A zero-length file counts as missing, so Download and Sync fetch it again and Upload
        /// refuses to send it.
        /// </summary>
        public bool IsFileExists(string filePath)
        {
            if (!File.Exists(filePath))
                return false;
            var fileInfo = new FileInfo(filePath);
            return fileInfo.Length > 0;
        }

        protected string GetLocalPath()
        {
            try
            {
                // For example, "/img/a.png" becomes "img\a.png" and is joined onto the base
                // folder. Public images go under the Public owner folder, and all others go
                // straight under Files with no owner folder.
                var localRelatvieUrl = RelativeUrl.Trim().TrimStart('/').Replace("/", "\\");
                var filePath = string.Empty;
                var baseDir = string.Empty;
                if (OwnerID == DataOwner.Public)
                    baseDir = Path.Combine(EnvironmentUtil.GetDocDataDir(), OwnerID, "Files");
                else
                    baseDir = Path.Combine(EnvironmentUtil.GetDocDataDir(), "Files");
                filePath = Path.Combine(baseDir, localRelatvieUrl);
                // A URL with ".." segments could resolve outside baseDir, so such paths yield an
                // empty string instead of a file path.
                if (!IsInsideDirectory(baseDir, filePath))
                    return string.Empty;
                var parentDir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(parentDir))
                {
                    // Creating the parent folder here lets callers write or download the file at
                    // once.
                    Directory.CreateDirectory(parentDir);
                }
                return filePath;
            }
            catch (System.Exception)
            {
                // Any failure, such as a null RelativeUrl or an invalid path, gives an empty
                // string, which Upload and Download treat as having no local target.
                return string.Empty;
            }
        }

        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // The trailing separator stops a sibling folder such as "Files2" from passing as
            // inside "Files". The prefix match ignores case.
            var fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, System.StringComparison.OrdinalIgnoreCase);
        }

        public bool Upload(int maxRetryCount = 3)
        {
            if (string.IsNullOrWhiteSpace(LocalPath))
                return false;
            if (!IsFileExists(LocalPath))
                return false;
            int times = 0;
            Response<WebApi.Model.FileInfo> result = null;
            // The do-while makes at least one attempt even when maxRetryCount is 0 or less. With 3
            // and steady failure, UploadFile is called 3 times.
            do
            {
                result = CommonApi.UploadFile(LocalPath);
                if (result.IsSuccess)
                {
                    RelativeUrl = result.Data.file_url;
                    var oldLocalPath = LocalPath;
                    // After success, the file is copied to the path derived from the new URL so
                    // later Sync calls find it locally. If that path comes back empty, the copy is
                    // skipped and LocalPath stays empty.
                    LocalPath = GetLocalPath();
                    if (!string.IsNullOrWhiteSpace(LocalPath))
                        FileUtil.CopyFile(oldLocalPath, LocalPath, true, true);
                }
                times++;
            } while (!result.IsSuccess && times < maxRetryCount);

            return result.IsSuccess;
        }

        public void Download()
        {
            if (string.IsNullOrWhiteSpace(RelativeUrl))
                return;
            if (string.IsNullOrWhiteSpace(LocalPath))
                return;
            if (!IsFileExists(LocalPath))
            {
                 CommonApi.DownloadFile(RelativeUrl, LocalPath);
            }
        }

        public System.Threading.Tasks.Task DownloadAsync()
        {
            return System.Threading.Tasks.Task.Run(Download);
        }

        public void Sync()
        {
            if (string.IsNullOrWhiteSpace(RelativeUrl))
            {
                this.Upload();
                return;
            }
            if (!IsFileExists(LocalPath))
                this.Download();
        }

  
    }
}
