/*
 * Builds one process-wide HttpClient and its cookie store in the static constructor, so all
 * callers share one connection pool, cookies and a 60-second timeout.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Norlenex.WebApi.SimpleHttp
{
    public static class MyWebClient
    {
        static MyWebClient()
        {
            // Created first so the handler uses the same container that callers read through
            // DefaultCookieContainer.
            DefaultCookieContainer = new System.Net.CookieContainer();
            var handler = new HttpClientHandler
            {
                CookieContainer = DefaultCookieContainer,
                UseCookies = true,
                AutomaticDecompression = DecompressionMethods.All,  // 支持 gzip/deflate
                MaxConnectionsPerServer = 100  // 连接池大小
            };
            SharedClient = new HttpClient(handler);
            SharedClient.Timeout = TimeSpan.FromSeconds(60);  // 设置请求超时
        }
        public static CookieContainer DefaultCookieContainer { get; }
        public static HttpClient SharedClient { get; }
    }
}
