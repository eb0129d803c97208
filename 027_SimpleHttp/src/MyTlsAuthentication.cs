/*
 * Verifies a TLS server for one host during a BouncyCastle handshake: it sends no client
 * certificate, rebuilds the server's chain with the platform X509Chain, and aborts with a
 * bad_certificate alert when the chain fails to build or its leaf does not match the host.
 */
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Tls;

namespace SimpleHttp
{
    public class MyTlsAuthentication : TlsAuthentication
    {
        private readonly string _host;

        public MyTlsAuthentication(string host)
        {
            _host = host;
        }

        public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
        {
            return null;
        }

        public void NotifyServerCertificate(Certificate serverCertificate)
        {
            if (serverCertificate == null || serverCertificate.IsEmpty)
            {
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
            }
            var certificates = serverCertificate.GetCertificateList();
            X509Chain chain = new X509Chain();
            // Index 0 is the leaf; the remaining certificates are offered as intermediates for
            // chain building.
            for (int i = 1; i < certificates.Length; i++)
            {
                chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(certificates[i].GetEncoded()));
            }
            if (!chain.Build(new X509Certificate2(certificates[0].GetEncoded())) || !chain.ChainElements[0].Certificate.MatchesHostname(_host))
            {
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
            }
        }
    }
}
