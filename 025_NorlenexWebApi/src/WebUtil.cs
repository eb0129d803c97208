/*
 * Performs blocking HTTP GET, POST, download and upload by URL, and opens URLs in the browser.
 * Each transfer first asks UseCustomWebClient which client to use: SimpleHttp.CustomeWebClient for
 * https on an OS whose major version is below 6, otherwise Utils.MyWebClient, which is disposed
 * after each call. Get, Post and Upload return the response body as a string, and Download writes
 * the bytes to a file.
 */
using System;
using System.Text;
using System.IO;
using Utils;

namespace Norlenex.WebApi
{
    public class WebUtil
    {
        /// <summary>
        /// Opens the address in the system's default browser (xdg-open on Linux).
        /// </summary>
        public static void OpenUrlInDefaultBrowser(string url)
        {
            // UseShellExecute true hands the URL to the shell's handler instead of treating it as
            // a program path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// new Uri throws on relative or malformed text, so every transfer needs an absolute URL.
        /// Version 5.1 with https picks the custom client, while 10.0 with https, or any http URL,
        /// picks MyWebClient.
        /// </summary>
        private static bool UseCustomWebClient(string url)
        {
            var uri = new Uri(url);

            var version = Environment.OSVersion.Version;

            return version.Major < 6 && uri.Scheme == "https";
        }

        public static string Get(string url)
        {
            if(UseCustomWebClient(url))
            {
                var wc = new SimpleHttp.CustomeWebClient();
                return wc.Get(url);
            }
            else
            {
                using (var wc = new Utils.MyWebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    return wc.DownloadString(url);
                }
            }
        }

        public static string Post(string url, string content)
        {
            if (UseCustomWebClient(url))
            {
                var wc = new SimpleHttp.CustomeWebClient();
                return wc.Post(url, content);
            }
            else
            {
                using (var wc = new Utils.MyWebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    // The content is posted as JSON text.
                    wc.Headers.Add("Content-Type", "application/json;charset=UTF-8");
                    return wc.UploadString(url, content);
                }
            }
            
        }

        public static void Download(string url ,string localFileName)
        {
            // A bare file name gives an empty directory, which CreateDirectory rejects, so
            // localFileName needs a directory part.
            string dir = System.IO.Path.GetDirectoryName(localFileName);
            if(!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            if(UseCustomWebClient(url))
            {
                var wc = new SimpleHttp.CustomeWebClient();
                wc.DownloadFile(url, localFileName);
            }
            else
            {
                using (var wc = new Utils.MyWebClient())
                {
                    //先下载文件到内存，再写到本地
                    if (File.Exists(localFileName))
                    {
                        // Deleting first lets OpenOrCreate below start from an empty file;
                        // otherwise a shorter download would keep the old file's trailing bytes.
                        File.Delete(localFileName);
                    }

                    byte[] fileBytes = wc.DownloadData(url);
                    FileStream file = new FileStream(localFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete);
                    file.Write(fileBytes, 0, fileBytes.Length);
                    file.Close();
                }
            }
        }

        public static string Upload(string url, string localFileName)
        {
            if (UseCustomWebClient(url))
            {
                var wc = new SimpleHttp.CustomeWebClient();
                return wc.UploadFile(url, localFileName);
                   
            }
            else
            {
                using (var wc = new Utils.MyWebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    // The response bytes are decoded as UTF-8; a null result falls through to the
                    // empty string below.
                    byte[] bytes = wc.UploadFile(url, localFileName);

                    if (bytes != null)
                    {
                        return System.Text.Encoding.UTF8.GetString(bytes);
                    }
                }
            }
                
            return string.Empty;
        }
    }
}
