/*
 * Subclasses HttpWebResponse with only a protected serialization constructor that passes its
 * arguments unchanged to the base.
 */
using System.Net;

namespace Norlenex.WebApi.SimpleHttp
{
    public class MyHttpWebResponse : HttpWebResponse
    {
        protected MyHttpWebResponse(
         System.Runtime.Serialization.SerializationInfo serializationInfo,
         System.Runtime.Serialization.StreamingContext streamingContext)
         : base(serializationInfo, streamingContext)
        {
        }
    }
}
