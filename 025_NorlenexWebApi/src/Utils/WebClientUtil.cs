using System.Text;

namespace Utils
{
    public static class WebClientUtil
    {
        /// <summary>
        /// The text at the address, read as UTF-8.
        /// </summary>
        public static string Download(string url)
        {
            using (var wc = new MyWebClient())
            {
                wc.Encoding = Encoding.UTF8;
                return wc.DownloadString(url);
            }
        }
    }
}
