/*
 * Maps the cloud's JSON reply: a numeric code where 0 means success, a description, and the total
 * item count that ends paging. The generic form adds the payload under data.
 */
using System.Runtime;

namespace Norlenex.Cloud
{
    using Newtonsoft.Json;
    using Utils;

    public class Response
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("desc")]
        public string Desc { get; set; }

        /// <summary>
        ///  数据列表总数量
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        public bool IsSuccess
        {
            get { return Code == 0; }
        }
    }

    public class Response<T> : Response
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }

}
