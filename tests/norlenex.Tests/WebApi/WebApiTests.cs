/*
 * Starts one in-process web API server for the test run and drives the program's API client
 * against it. StandInServer's static constructor, forced at assembly load by a module initializer,
 * builds the server on a free port with a temporary data folder. Middleware counts requests in
 * flight and records their query strings. It then points the ServerUrl setting at the server and
 * deletes the folder at process exit. The tests share this server and the client's process-wide
 * session, sign up with the code the server writes to codes.log, and also run the TLS client
 * against a throwaway certificate authority and a raw socket server.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using Org.BouncyCastle.Tls.Crypto.Impl.BC;
using Xunit;

namespace norlenex.Tests.WebApi
{
    /// <summary>
    /// The stand-in web API server (stubs/WebApiServer) on a free loopback port with its own data
    /// folder, one for the test run: it starts when the tests load and points the program's
    /// ServerUrl setting at it, before anything reads WebConfig (which keeps the first address it
    /// reads, and which the editor's start-up sync reads too).
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// Static, so every fixture instance and test class share one server and one folder; an
        /// instance only exposes them.
        /// </summary>
        private static readonly WebApplication _app;
        private static readonly string _dataDir;

        static StandInServer()
        {
            // A new GUID-named folder under the temp directory keeps this run's data apart; it is
            // deleted recursively at process exit.
            _dataDir = Path.Combine(Path.GetTempPath(), "webapi-tests-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the system pick a free port; the address actually chosen is read back
            // through ServerUrl once the app has started.
            _app = WebApiServer.StandIn.Build(new[] { "--Port=0", "--DataDir=" + _dataDir });
            // Wraps every request: _inFlight rises on entry and falls in finally, and
            // _lastAnswered is stamped even when the handler throws, so Quiet sees every request
            // end.
            _app.Use(async (context, next) =>
            {
                System.Threading.Interlocked.Increment(ref _inFlight);
                // Enqueued on arrival, before the handler runs, so Queries includes requests still
                // being answered.
                _queries.Enqueue(context.Request.QueryString.Value);
                try { await next(); }
                finally
                {
                    System.Threading.Interlocked.Exchange(ref _lastAnswered, DateTime.UtcNow.Ticks);
                    System.Threading.Interlocked.Decrement(ref _inFlight);
                }
            });
            // Blocks until the server listens, so the port exists when ServerUrl reads it on the
            // next line.
            _app.StartAsync().GetAwaiter().GetResult();
            // This must happen before any code reads WebConfig, which is why the constructor is
            // forced at module load and not at first use.
            Utils.ConfigUtil.SetConfigValue("ServerUrl", WebApiServer.StandIn.ServerUrl(_app));
            // Cleanup waits for process exit because the server outlives every test class; Dispose
            // deliberately does nothing.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                _app.StopAsync().GetAwaiter().GetResult();
                Directory.Delete(_dataDir, true);
            };
        }

        /// <summary>
        /// Runs when the test assembly loads; RunClassConstructor makes the static constructor run
        /// then, not at the first use of StandInServer.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(StandInServer).TypeHandle);

        public string DataDir => _dataDir;

        /// <summary>
        /// Requests run on several threads, so this count is only touched through Interlocked and
        /// Volatile.
        /// </summary>
        private static int _inFlight;
        private static readonly System.Collections.Concurrent.ConcurrentQueue<string> _queries = new();

        /// <summary>The query strings of the requests answered so far.</summary>
        public static System.Collections.Generic.IEnumerable<string> Queries => _queries;
        /// <summary>
        /// UTC ticks of the last finished request. It starts at 0, so before any request Quiet
        /// holds as soon as _inFlight is 0. A request that finished 300 ms ago keeps Quiet false
        /// for about 200 ms more.
        /// </summary>
        private static long _lastAnswered;

        /// <summary>No request in hand and none for half a second: the requests a sign-in starts
        /// in the background have been answered (one sent without a session after a sign-out would
        /// answer "need login", which signs the client's next session out).</summary>
        public static bool Quiet => System.Threading.Volatile.Read(ref _inFlight) == 0
            && DateTime.UtcNow.Ticks - System.Threading.Interlocked.Read(ref _lastAnswered) > TimeSpan.FromMilliseconds(500).Ticks;

        /// <summary>The verification code last handed out for the number (the server's codes.log).</summary>
        public string LastCode(string mobile) =>
            File.ReadAllLines(Path.Combine(DataDir, "codes.log")).Last(l => l.StartsWith(mobile + " ")).Split(' ')[1];

        /// <summary>The server stops when the test run ends.</summary>
        public void Dispose()
        {
        }
    }

    // The API client's session is shared by the process: not beside the editor's account tests.
    [Collection("Editor app")]
    public class WebApiTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        /// <summary>
        /// xUnit hands every test of this class the one StandInServer fixture; only its DataDir and
        /// LastCode are used.
        /// </summary>
        public WebApiTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Each step needs the one before: registration needs the code sent for the number, and
        /// login needs the registered account.
        /// </summary>
        private void SignUpAndLogIn(string mobile, string password)
        {
            Assert.True(UserApi.SendVerifyCode(mobile, VerifyCodeType.Registration, 86).IsSuccess);
            // LastCode takes the last codes.log line that starts with the number and a space, and
            // returns its second space-separated field.
            Assert.True(UserApi.Regist(mobile, password, _server.LastCode(mobile), 86, ClientType.Desktop).IsSuccess);
            Assert.True(UserApi.Login(mobile, password, 86, ClientType.LeaDesignerDesktop).IsSuccess);
        }

        [Fact]
        public void RegisteredUser_LogsIn_UploadsListsAndDeletesTemplate()
        {
            // Each test uses its own number, so accounts on the shared server never collide
            // between tests.
            SignUpAndLogIn("13900000001", "secret1");
            Assert.True(ApiBase.IsLogined);

            var added = TemplateApi.AddTemplate(new Template { template_name = "Shelf label", content = "[]", width = 50, height = 30 });
            Assert.True(added.IsSuccess);
            // Single holds because the account is new: its private list holds only the template
            // just added.
            var listed = Assert.Single(TemplateApi.GetPrivateTemplateList(1, 10).Data);
            Assert.Equal(added.Data.template_id, listed.template_id);
            Assert.Equal("Shelf label", listed.template_name);

            Assert.True(TemplateApi.DeleteTemplate(added.Data.template_id).IsSuccess);
            Assert.Empty(TemplateApi.GetPrivateTemplateList(1, 10).Data);
        }

        [Fact]
        public void FailedLogin_LeavesClientSignedOut()
        {
            SignUpAndLogIn("13900000002", "secret2");
            // Signing out first means a signed-in state after the wrong password could only come
            // from that failed login.
            UserApi.Logout();

            var response = UserApi.Login("13900000002", "not-it", 86, ClientType.Desktop);

            Assert.Equal((int)ErrorCode.WrongPassword, response.Code);
            Assert.False(ApiBase.IsLogined);
        }

        [Fact]
        public void RequestWithoutSession_ClearsLoginAndRaisesLoginError()
        {
            SignUpAndLogIn("13900000003", "secret3");
            var raised = 0;
            EventHandler onLoginError = (s, e) => raised++;
            // LoginError is static and shared across the process, so the handler is attached only
            // for this test and removed in finally.
            ApiBase.LoginError += onLoginError;
            try
            {
                UserApi.Logout();
                // Sent with no session after the logout: the server answers NeedLogin, and the
                // client must clear IsLogined and raise LoginError exactly once.
                var response = TemplateApi.GetPrivateTemplateList(1, 10);

                Assert.Equal((int)ResultCodes.NeedLogin, response.Code);
                Assert.False(ApiBase.IsLogined);
                Assert.Equal(1, raised);
            }
            finally
            {
                ApiBase.LoginError -= onLoginError;
            }
        }

        [Fact]
        public void SignUpAndPasswordChange_SendNoPasswordInTheAddress()
        {
            SignUpAndLogIn("13900000004", "secret4");
            Assert.True(UserApi.ResetPassword("secret4", "secret5").IsSuccess);

            // Queries holds every query string the server received during the run, so neither
            // password may appear in any request's address, this test's or another's.
            Assert.DoesNotContain(StandInServer.Queries, q => q.Contains("secret4") || q.Contains("secret5"));
        }

        [Fact]
        public void UploadedFile_DownloadsFromItsUrl()
        {
            var local = Path.Combine(_server.DataDir, "preview.png");
            // Written inside the server's data folder, so it is removed with that folder at
            // process exit.
            File.WriteAllBytes(local, new byte[] { 137, 80, 78, 71, 1, 2, 3 });

            var uploaded = CommonApi.UploadFile(local);
            Assert.True(uploaded.IsSuccess);
            var copy = Path.Combine(_server.DataDir, "copy", "preview.png");
            // A byte-for-byte comparison of the download with the original proves the round trip
            // through file_url.
            CommonApi.DownloadFile(uploaded.Data.file_url, copy);

            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(copy));
        }

        /// <summary>
        /// Hands a BouncyCastle certificate chain to NotifyServerCertificate with no certificate
        /// status attached.
        /// </summary>
        private sealed class ServerCertificate(Org.BouncyCastle.Tls.Certificate certificate) : Org.BouncyCastle.Tls.TlsServerCertificate
        {
            public Org.BouncyCastle.Tls.Certificate Certificate => certificate;
            public Org.BouncyCastle.Tls.CertificateStatus CertificateStatus => null;
        }

        /// <summary>
        /// The TLS client (SimpleHttp) takes a trusted certificate only for the host it connects
        /// to: one for localhost is refused at 127.0.0.1 (only its chain was checked).
        /// </summary>
        [Fact]
        public void TlsClient_TakesTrustedCertificateOnlyForItsHost()
        {
            // Builds a test root: basic constraints mark it as a certificate authority, with no
            // path length limit, as a critical extension.
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Test root", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The leaf names only the DNS name localhost, is signed by the root, and is valid for
            // one hour either side of now.
            var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var server = request.Create(ca, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), new byte[] { 1 });
            var sent = new ServerCertificate(new Org.BouncyCastle.Tls.Certificate(new Org.BouncyCastle.Tls.Crypto.TlsCertificate[] { new BcTlsCertificate(new BcTlsCrypto(), server.RawData) }));
            // The root goes into the current user's Root store so the chain check passes; finally
            // removes it whatever the outcome.
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            using var trusted = X509CertificateLoader.LoadCertificate(ca.RawData);
            roots.Add(trusted);
            try
            {
                new Norlenex.WebApi.SimpleHttp.MyTlsAuthentication("localhost").NotifyServerCertificate(sent);
                Assert.Throws<Org.BouncyCastle.Tls.TlsFatalAlert>(() => new Norlenex.WebApi.SimpleHttp.MyTlsAuthentication("127.0.0.1").NotifyServerCertificate(sent));
            }
            finally
            {
                roots.Remove(trusted);
            }
        }

        /// <summary>
        /// A download through the TLS client (SimpleHttp) that gets an error status, or a body of
        /// no known length, fails (it returned as if done, with no file written).
        /// </summary>
        [Fact]
        public void TlsClientDownload_FailsOnAnErrorStatusOrABodyOfNoKnownLength()
        {
            // Same root as the test above, but this leaf keeps its private key
            // (CopyWithPrivateKey), because SslStream needs it to authenticate as the server.
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Test root", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var issued = request.Create(ca, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), new byte[] { 2 });
            using var certificate = issued.CopyWithPrivateKey(key);
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            using var trusted = X509CertificateLoader.LoadCertificate(ca.RawData);
            roots.Add(trusted);
            // Port 0 picks a free loopback port, which is read back from LocalEndpoint to build
            // the URL.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            // Served in order, one per connection: a chunked body with no Content-Length, then a
            // 404 with an empty body. The client loop below downloads once per answer, so the two
            // loops stay in step.
            var answers = new[] { "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n6\r\n\u0089PNG\r\n\r\n2\r\n\u001A\n\r\n0\r\n\r\n", "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n" };
            var server = System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var answer in answers)
                {
                    using var client = listener.AcceptTcpClient();
                    using var tls = new System.Net.Security.SslStream(client.GetStream());
                    tls.AuthenticateAsServer(certificate);
                    // Reads one buffer as the whole request and answers without looking at its
                    // content.
                    tls.Read(new byte[4096]); // the request, one record
                    // Latin1 maps each character to a single byte, so the escaped characters go
                    // out as one byte each.
                    tls.Write(System.Text.Encoding.Latin1.GetBytes(answer));
                    // Sends the TLS close before the socket is disposed, so the client sees the
                    // end of the response.
                    tls.ShutdownAsync().Wait();
                }
            });
            try
            {
                // The host localhost matches the certificate, so the failures come from the
                // responses and not from the certificate check.
                string url = $"https://localhost:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/statics/a.png";
                string file = Path.Combine(_server.DataDir, "chunked.png");
                foreach (var answer in answers)
                {
                    Assert.ThrowsAny<Exception>(() => new Norlenex.WebApi.SimpleHttp.CustomeWebClient().DownloadFile(url, file));
                }
                // Neither failed download may leave a file at the target path.
                Assert.False(File.Exists(file));
                // Waiting here raises any exception from the server side and confirms that both
                // connections were served.
                server.Wait();
            }
            finally
            {
                // Runs even when an assertion fails, so the listener stops and the test root
                // leaves the trust store.
                listener.Stop();
                roots.Remove(trusted);
            }
        }
    }
}
