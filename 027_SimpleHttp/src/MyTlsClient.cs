/*
 * Plugs host-checking server authentication into BouncyCastle's default TLS client, passing along
 * the host each connection targets.
 */
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Asn1;

namespace SimpleHttp
{
    class MyTlsClient : DefaultTlsClient
    {
        private readonly string _host;

        public MyTlsClient(string host)
        {
            _host = host;
        }

        public override TlsAuthentication GetAuthentication()
        {
            return new MyTlsAuthentication(_host);
        }
    }
}
