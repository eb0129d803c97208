/*
 * Fetches border categories together with their borders for one language and page, as a GET
 * through ApiBase with t_client_type set to 1.
 */
using System.Collections.Generic;
using norlenex.Util;
using Norlenex.WebApi.Model;

namespace Norlenex.WebApi
{
    /// <summary>
    /// 边框分类及边框列表
    /// </summary>
    public class BorderApi : ApiBase
    {
        /// <summary>
        /// 获取边框分类列表
        /// </summary>
        /// <returns></returns>
        public static Response<List<BorderClassification>> GetBorderClassificationList(string language, int pageSize, int pageNumber)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["language"] = language;
            args["t_client_type"] = "1";//新增标志 ：t_client_type 可选值：2平台模板，1工具模板
            args["page_size"] = pageSize.ToString();
            // Page values are sent as decimal strings; GetRequestUrl appends the session and
            // random value afterwards.
            args["page_no"] = pageNumber.ToString();
            return Get<List<BorderClassification>>(Actions.GetBorderList, args);
        }
    }
}
