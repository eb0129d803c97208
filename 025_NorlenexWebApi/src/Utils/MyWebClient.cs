using System.Net;

namespace Utils
{
    /// <summary>
    /// The WebClient that WebUtil uses for plain HTTP(S) requests (get, post, download, upload).
    /// </summary>
    public class MyWebClient : WebClient
    {
    }
}
