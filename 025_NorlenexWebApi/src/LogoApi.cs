/*
 * Wraps the logo endpoints for categories, public and private logo pages, adding and deleting.
 * Each method fills a string dictionary and sends it through ApiBase Get, so even add and delete
 * carry their values in the URL query.
 */
using System.Collections.Generic;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Norlenex.Update;

namespace Norlenex.WebApi
{
    /// <summary>
    /// Logo接口
    /// </summary>
    public class LogoApi : ApiBase
    {
        /// <summary>
        /// 获取我的logo分类列表
        /// </summary>
        /// <returns></returns>
        public static Response<List<Classification>> GetLogoClassificationList(string language)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["language"] = language;
            args["t_client_type"] = "2";//新增标志 ：t_client_type 可选值：2平台模板，1工具模板
            return Get<List<Classification>>(Actions.GetLogoClassificationList, args);
        }

        /// <summary>
        /// 获取共有Logo列表
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static Response<List<Logo>> GetPublicLogoList(int pageNumber, int pageSize)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // Takes everything after the first 11 characters of the local version name. A name of
            // exactly 11 characters leaves an empty string, which makes the request send 3.1.5
            // instead.
            var v = AppManager.GetLocalAppInfo().VersionName.Substring(11);
            args["is_public"] = "1";
            args["page_no"] = pageNumber.ToString();
            args["page_size"] = pageSize.ToString();
            args["v"] = string.IsNullOrEmpty(v)?"3.1.5":v;
            args["t_client_type"] = "2";//新增标志 ：t_client_type 可选值：2平台模板，1工具模板
            return Get<List<Logo>>(Actions.GetLogoList, args);
        }

        /// <summary>
        /// 获取某有Logo列表
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static Response<List<Logo>> GetPrivateLogoList(int pageNumber, int pageSize)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // The private list differs from the public one in is_public being 0 and in sending no
            // version value.
            args["is_public"] = "0";
            args["page_no"] = pageNumber.ToString();
            args["page_size"] = pageSize.ToString();
            args["t_client_type"] = "2";//新增标志 ：t_client_type 可选值：2平台模板，1工具模板
            return Get<List<Logo>>(Actions.GetLogoList, args);
        }

        /// <summary>
        /// 添加Logo
        /// </summary>
        /// <param name="logoInfo"> logo对象 </param>
        public static Response<Logo> AddLogo(Logo logoInfo)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["logo_name"] = logoInfo.logo_name;
            args["logo_image"] = logoInfo.logo_image;
            args["client_type"] = logoInfo.client_type.ToString();
            // The name and image path are URL-encoded into the query by GetRequestUrl, and the
            // reply is parsed as a Response of Logo.
            return Get<Logo>(Actions.AddLogo, args);
        }

        /// <summary>
        /// 删除Logo
        /// </summary>
        /// <param name="logoInfo"> logo对象 </param>
        public static Response DeleteLogo(Logo logoInfo)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["logo_id"] = logoInfo.logo_id.ToString();
            // Only logo_id is sent. The typed reply is returned as a plain Response.
            return Get<Logo>(Actions.DeleteLogo, args);
        }
    }
}
