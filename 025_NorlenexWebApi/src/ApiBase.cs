/*
 * Builds request URLs for the main router endpoint and the WeChat endpoint, sends them through
 * WebUtil, and turns the JSON reply into Response or Response<T>. All state is static. Once a
 * session is stored, it is added to every router request and to WeChat GET requests. Any reply
 * carrying the NeedLogin code clears the session and user ID before LoginError is raised. Every
 * public Get and Post variant catches exceptions and logs them. Each then returns an ApiError
 * response instead of throwing, so callers check Code or IsSuccess rather than catching.
 */
using System;
using System.Collections.Generic;
using System.Web;
using norlenex.Util;
using Utils;

namespace Norlenex.WebApi
{
    /// <summary>
    /// 服务接口的基础类
    /// </summary>
    public abstract class ApiBase
    {
        /// <summary>
        /// Shared by both URL builders to add a random parameter between 0 and 99999, so repeated
        /// identical calls produce different URLs.
        /// </summary>
        private static Random _random = new Random();

        #region 属性
        /// <summary>
        /// Session (登录后的唯一标识)
        /// </summary>
        protected static string Session { get; set; }

        /// <summary>
        /// 是否已经登录
        /// </summary>
        public static bool IsLogined
        {
            get
            {
                // True once a session string has been stored; GetResponse clears it on a NeedLogin
                // reply, which makes this false again.
                return !string.IsNullOrWhiteSpace(Session);
            }
        }
        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        public static string CurrentUserID { get; protected set; }

        #endregion

        #region 事件
        /// <summary>
        /// 登录失败事件（通常为登录后更换了用户）
        /// </summary>
        public static event EventHandler LoginError;

        #endregion

        #region 方法

        /// <summary>
        /// 生成请求的URL
        /// </summary>
        /// <param name="action"></param>
        ///<param name="args"></param>
        /// <returns></returns>
        protected static string GetRequestUrl(string action, Dictionary<string, string> args)
        {
            // The action name goes in unencoded. Parameters follow in the dictionary's enumeration
            // order, each as &key=value with only the value URL-encoded. Example: action logo.get
            // with page_no 1 and a session gives
            // base?method=logo.get&page_no=1&session=S&random=N, where S is the encoded session.
            var url = WebConfig.ApiBaseUrl + "?method=" + action;

            if (!String.IsNullOrEmpty(Session))
            {
                // The caller's dictionary is changed in place, because session and random are
                // written into it, so a reused dictionary keeps them. With no session and null
                // args, the URL ends after the action and has no random value.
                if (args == null)
                {
                    args = new Dictionary<string, string>();
                }
                args["session"] = Session;
            }

            if (args != null)
            {
                args["random"] = _random.Next(100000).ToString();
                foreach (var rpara in args)
                {
                    url += "&" + rpara.Key + "=";
                    url += HttpUtility.UrlEncode(rpara.Value);
                }
            }

            return url;
        }

        /// <summary>
        ///  生成微信请求的URL
        /// </summary>
        /// <param name="action"></param>
        ///<param name="args"></param>
        /// <returns></returns>
        protected static string GetWeChatApiRequestUrl(string action, Dictionary<string, string> args)
        {
            // The action is appended as a path after WeChatApiUrl rather than as a method
            // parameter. With no session and null args, the URL ends in a bare question mark.
            var url = WebConfig.WeChatApiUrl + action + "?";

            if (!String.IsNullOrEmpty(Session))
            {
                if (args == null)
                {
                    args = new Dictionary<string, string>();
                }
                args["session"] = Session;
            }

            if (args != null)
            {
                args["random"] = _random.Next(100000).ToString();
                // Tracks whether an ampersand is needed, because the first pair follows the
                // question mark directly.
                var isFirst = true;
                foreach (var rpara in args)
                {
                    if (!isFirst)
                    {
                        url += "&";
                    }
                    url += rpara.Key + "=";
                    url += HttpUtility.UrlEncode(rpara.Value);
                    isFirst = false;
                }
            }

            return url;
        }

        /// <summary>
        /// 处理接口返回的数据
        /// </summary>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected static Response GetResponse(string responseString)
        {
            // Unlike GetResponse<T>, this deserializes the raw text without the null-string
            // preprocessing.
            var response = JsonUtil.Deserialize<Response>(responseString);
            // Clearing the session before HandlerResponse runs means LoginError handlers already
            // see IsLogined as false, and later requests are sent without a session.
            if (response.Code == (int)ResultCodes.NeedLogin)
            {
                Session = String.Empty;
                CurrentUserID = String.Empty;
            }

            HandlerResponse(response);
            return response;
        }

        /// <summary>
        /// 处理接口返回的数据，并辨认为<T>类型
        /// </summary>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected static Response<T> GetResponse<T>(string responseString)
        {
            // HandlerJsonString runs first, so quoted null string values become empty strings
            // before they are bound to T.
            var response = JsonUtil.Deserialize<Response<T>>(HandlerJsonString(responseString));
            if (response.Code == (int)ResultCodes.NeedLogin)
            {
                Session = String.Empty;
                CurrentUserID = String.Empty;
            }

            HandlerResponse(response);

            return response;
        }

        #region 请求接口的方法

        /// <summary>
        /// 方法API
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static Response Get(string action)
        {
            return Get(action, null);
        }

        /// <summary>
        /// 方法API
        /// </summary>
        /// <param name="action"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Response<T> Get<T>(string action)
        {
            return Get<T>(action, null);
        }

        /// <summary>
        /// 只带参数的API
        /// </summary>
        /// <param name="action"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Response Get(string action, Dictionary<string, string> args)
        {
            var url = "";
            try
            {
                // The url is assigned before the request, so the catch block can log the URL that
                // failed with the session masked.
                url = ApiBase.GetRequestUrl(action, args);
                return ApiBase.GetResponse(WebUtil.Get(url));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, HideSession(url));
                // Any failure, from the network or from parsing, comes back as the ApiError code
                // with the exception message in Desc.
                return new Response { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        /// 微信请求的Get
        /// </summary>
        /// <param name="action"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Response WeChatApiGet(string action, Dictionary<string, string> args)
        {
            try
            {
                // WeChat GET requests carry the session and random value in their query, but no
                // URL is logged on failure.
                return ApiBase.GetResponse(WebUtil.Get(ApiBase.GetWeChatApiRequestUrl(action, args)));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return new Response { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        /// 方法API
        /// </summary>
        /// <param name="action"></param>
        ///<param name="args"></param>
        /// <returns></returns>
        public static Response<T> Get<T>(string action, Dictionary<string, string> args)
        {
            var url = "";
            try
            {
                url = ApiBase.GetRequestUrl(action, args);
                return ApiBase.GetResponse<T>(WebUtil.Get(url));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, HideSession(url));
                return new Response<T> { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        /// 微信请求的Get
        /// </summary>
        /// <param name="action"></param>
        ///<param name="args"></param>
        /// <returns></returns>
        public static Response<T> WeChatApiGet<T>(string action, Dictionary<string, string> args)
        {
            try
            {
                return ApiBase.GetResponse<T>(WebUtil.Get(ApiBase.GetWeChatApiRequestUrl(action, args)));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return new Response<T> { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        /// 方法API
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Response Post(string action, object data)
        {
            var url = "";
            try
            {
                string objData;
                // With a session, the URL goes through GetRequestUrl and so carries session and
                // random. Without one, it is only the method URL with no random value. The payload
                // always travels in the body, never in the query.
                if (!String.IsNullOrEmpty(Session))
                {
                    var args = new Dictionary<string, string>();
                    args["session"] = Session;
                    url = ApiBase.GetRequestUrl(action, args);
                }
                else
                {

                    url = WebConfig.ApiBaseUrl + "?method=" + action;
                }

                // Properties whose value is null are left out of the JSON body.
                objData = JsonUtil.ToJsonString_IgnoreNull(data);

                return ApiBase.GetResponse(WebUtil.Post(url, objData));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, HideSession(url));
                return new Response { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        /// 微信请求的Post
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Response WeChatApiPost(string action, object data)
        {
            var url = "";
            try
            {
                string objData;

                // WeChat posts carry neither session nor random: the URL is the WeChat base plus
                // the action path, so it is logged as is.
                url = WebConfig.WeChatApiUrl + action;

                objData = JsonUtil.ToJsonString_IgnoreNull(data);

                return ApiBase.GetResponse(WebUtil.Post(url, objData));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, url);
                return new Response { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        /// 方法API
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Response<T> Post<T>(string action, object data)
        {
            var url = "";
            try
            {
                string objData;
                // Same URL rule as the non-generic Post: session and random are present only when
                // a session is stored.
                if (!String.IsNullOrEmpty(Session))
                {
                    var args = new Dictionary<string, string>();
                    args["session"] = Session;
                    url = ApiBase.GetRequestUrl(action, args);
                }
                else
                {

                    url = WebConfig.ApiBaseUrl + "?method=" + action;
                }

                objData = JsonUtil.ToJsonString_IgnoreNull(data);

                return ApiBase.GetResponse<T>(WebUtil.Post(url, objData));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, HideSession(url));
                return new Response<T> { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }

        /// <summary>
        ///微信请求的Post
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Response<T> WeChatApiPost<T>(string action, object data)
        {
            try
            {
                var url = WebConfig.WeChatApiUrl + action;
                var objData = JsonUtil.ToJsonString_IgnoreNull(data);
                return ApiBase.GetResponse<T>(WebUtil.Post(url, objData));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return new Response<T> { Code = (int)ResultCodes.ApiError, Desc = ex.Message };
            }
        }
        #endregion

        /// <summary>
        /// 去掉URL中的session值，避免写入日志
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string HideSession(string url)
        {
            // Reads the session at logging time and replaces its URL-encoded form, since that is
            // how GetRequestUrl wrote it. With no URL or no session, the input comes back
            // unchanged.
            var session = Session;
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(session))
            {
                return url;
            }
            return url.Replace(HttpUtility.UrlEncode(session), "***");
        }

        /// <summary>
        /// 预处理jsonString
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        private static string HandlerJsonString(string jsonString)
        {
            // Only the exact sequence :"null", is rewritten to :"",. A quoted null that is the
            // last value before a closing brace stays as it is, and a null input becomes an empty
            // string.
            return jsonString == null ? string.Empty : jsonString.Replace(":\"null\",", ":\"\",");
        }

        /// <summary>
        /// 统一处理返回值
        /// </summary>
        /// <param name="response"></param>
        protected static void HandlerResponse(Response response)
        {
            // LoginError fires only for a failed response whose code is NeedLogin, with a null
            // sender because the event is static.
            if (!response.IsSuccess)
            {
                if (response.Code == (int)ResultCodes.NeedLogin
                    && LoginError != null)
                {
                    LoginError(null, new EventArgs());
                }
            }
        }
        #endregion
    }
}
