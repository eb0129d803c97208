/*
 * JSON envelope for service replies. It maps code, desc and total, and the generic form adds a
 * data payload.
 */
using Newtonsoft.Json;

namespace norlenex.Util
{
    public class Response
    {
        /// <summary>
        /// 响应码 0-调用成功
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        [JsonProperty("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// 查询结果总数
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// Only zero counts as success. Any other code, including a negative one, is a failure.
        /// </summary>
        public bool IsSuccess => Code == 0;
    }

    public class Response<T> : Response
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
    }


}
