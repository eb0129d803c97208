/*
 * Subclasses HttpWebResponse, adding only a protected constructor that rebuilds a response from
 * serialized state.
 */
namespace SimpleHttp
{
    public class MyHttpWebResponse : System.Net.HttpWebResponse
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor; the class adds no fields.
        /// </summary>
        protected MyHttpWebResponse(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }


    }
}
