/*
 * Wraps BouncyCastle's TLS client so that its handshake checks the server's certificate chain with
 * the platform's X509 trust and the host name it was given. MyTlsClient keeps the host and gives
 * it to a new MyTlsAuthentication whenever the handshake asks for authentication. That object
 * offers no client certificate. It rejects the server with a bad_certificate alert when the
 * certificate list is empty, the chain does not build, or the leaf does not match the host.
 */
using Org.BouncyCastle.Asn1.Mozilla;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Tls.Crypto.Impl.BC;
using Org.BouncyCastle.Tls;
using Org.BouncyCastle.Tls.Crypto;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Org.BouncyCastle.Utilities;
using System.Security.AccessControl;
using Org.BouncyCastle.Crypto;

namespace Norlenex.WebApi.SimpleHttp
{
    internal class MyTlsClient : DefaultTlsClient
    {
        private readonly string _host;
        public MyTlsClient(TlsCrypto crypto, string host) : base(crypto) { _host = host; }
        public override TlsAuthentication GetAuthentication() => new MyTlsAuthentication(_host);
    }

    public class MyTlsAuthentication : TlsAuthentication
    {
        private readonly string _host;
        public MyTlsAuthentication(string host) { _host = host; }

        /// <summary>
        /// Null means no client certificate is sent if the server asks for one.
        /// </summary>
        public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
        {
            // 实现合适的证书提供逻辑（如果不需要客户端认证，可以返回 null）
            return null;
        }

        public void NotifyServerCertificate(Certificate serverCertificate)
        {
        }

        public void NotifyServerCertificate(TlsServerCertificate serverCertificate)
        {
            var certificates = serverCertificate?.Certificate;
            if (certificates == null || certificates.IsEmpty)
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
            using var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
            // Index 0 is the server's own certificate. Entries from 1 on only help build the chain
            // and are not trusted as roots.
            for (int i = 1; i < certificates.Length; i++)
            {
                chain.ChainPolicy.ExtraStore.Add(System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(certificates.GetCertificateAt(i).GetEncoded()));
            }
            using var leaf = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(certificates.GetCertificateAt(0).GetEncoded());
            // Either failure ends the handshake; a chain that builds but belongs to another host
            // still fails MatchesHostname.
            if (!chain.Build(leaf) || !leaf.MatchesHostname(_host))
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
        }
    }
}
