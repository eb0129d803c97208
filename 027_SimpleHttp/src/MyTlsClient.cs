using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Asn1;

namespace SimpleHttp
{
    /// <summary>
    /// Uses BouncyCastle's default TLS settings and changes only how the server certificate is
    /// checked.
    /// </summary>
    class MyTlsClient : DefaultTlsClient
    {
        public override TlsAuthentication GetAuthentication()
        {
            return new MyTlsAuthentication();
        }
    }
}
