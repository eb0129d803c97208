/*
 * Fetches symbol categories together with their symbols for one language and page through ApiBase
 * Get, with t_client_type fixed at 1.
 */
using System.Collections.Generic;
using norlenex.Util;
using Norlenex.WebApi.Model;

namespace Norlenex.WebApi
{
    public class SymbolApi : ApiBase
    {
        /// <summary>
        /// 获取符号分类列表
        /// </summary>
        /// <returns></returns>
        public static Response<List<SymbolClassification>> GetSymbolClassificationList(string language, int pageNumber, int pageSize)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["language"] = language;
            args["page_no"] = pageNumber.ToString();
            args["page_size"] = pageSize.ToString();
            // BorderApi sends the same value 1, while the logo and template calls send 2.
            args["t_client_type"] = "1";
            return Get<List<SymbolClassification>>(Actions.GetSymbolList, args);
        }
    }
}
