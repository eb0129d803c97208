/*
 * Groups assorted server calls: turning stored file paths into full URLs, downloading and
 * uploading files, banner and printer-model lists, agreement texts, feedback, the industry list
 * and consumable specs. Most calls build a string dictionary and pass it to ApiBase Get or Post,
 * taking on its session handling and its conversion of errors to ApiError. The upload and
 * agreement methods call WebUtil directly, so they bypass GetResponse, add no session and skip
 * NeedLogin handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using norlenex.Util;

using Utils;
using Norlenex.WebApi.Model;
using FileInfo = Norlenex.WebApi.Model.FileInfo;

namespace Norlenex.WebApi
{
    /// <summary>
    /// 公用接口
    /// </summary>
    public class CommonApi : ApiBase
    {
        /// <summary>
        /// Separate from ApiBase's generator and used only for the random parameter in the
        /// agreement URLs, with values from 0 to 999999.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// 根据后缀名获得完整的请求路径
        /// </summary>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static string SuffixToFileUrl(string suffix)
        {
            var fileUrl = "";
            try
            {
                fileUrl = suffix;
                // A null suffix comes back as null. Anything starting with http in any letter
                // case, including https, is treated as already complete.
                if (suffix != null && !suffix.ToLower().StartsWith("http"))
                {
                    // Appended with no separator, and FilesBaseUrl is ServerUrl plus statics, so a
                    // suffix of /a.png gives ServerUrl followed by statics/a.png.
                    fileUrl = WebConfig.FilesBaseUrl + suffix;
                }
                return fileUrl;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, fileUrl);
                return null;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localFilePath"></param>
        /// <returns></returns>
        public static void DownloadFile(string url, string localFilePath)
        {
            var fileUrl = "";
            try
            {
                // Failures are logged and swallowed. The caller gets no result and has to check
                // the local file to know whether the download happened.
                fileUrl = SuffixToFileUrl(url);
                WebUtil.Download(fileUrl, localFilePath);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, fileUrl);
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localFilePath"> 本地文件路径 </param>
        /// <returns></returns>
        public static Response<FileInfo> UploadFile(string localFilePath)
        {
            try
            {
                // The endpoint is ServerUrl followed by router/fileuploadnew. The reply is
                // deserialized directly, so no session is added and a NeedLogin reply does not
                // clear the login.
                return JsonUtil.Deserialize<Response<FileInfo>>(WebUtil.Upload(WebConfig.ApiBaseUrl + @"/fileuploadnew", localFilePath));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                // Unlike the ApiBase error responses, this one carries no Desc text.
                return new Response<FileInfo>
                {
                    Code = (int)ResultCodes.ApiError
                };
            }
        }


        /// <summary>
        /// 上传文件 设计稿连接 不修改
        /// </summary>
        /// <param name="localFilePath"> 本地文件路径 </param>
        /// <returns></returns>
        public static Response<FileInfo> UploadFileNochange(string localFilePath)
        {
            try
            {
                // Same flow as UploadFile; only the endpoint differs.
                return JsonUtil.Deserialize<Response<FileInfo>>(WebUtil.Upload(WebConfig.ApiBaseUrl + @"/fileuploadnochange", localFilePath));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return new Response<FileInfo>
                {
                    Code = (int)ResultCodes.ApiError
                };
            }
        }

        /// <summary>
        /// 获取首页轮播广告图
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public static Response<List<Banner>> GetBannerList(int pageNumber, int pageSize)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["page_no"] = pageNumber.ToString();
            dic["page_size"] = pageSize.ToString();
            // Page number comes first in the signature; both values go in the query.
            return Get<List<Banner>>(Actions.GetBannerList, dic);
        }

        /// <summary>
        /// 获取PC首页轮播广告图
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public static Response<List<Banner>> GetPCBannerList(int pageNumber, int pageSize)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["page_no"] = pageNumber.ToString();
            dic["page_size"] = pageSize.ToString();

            return Get<List<Banner>>(Actions.GetPCBannerList, dic);
        }

        /// <summary>
        /// 获取打印机型号列表
        /// </summary>
        /// <returns></returns>
        public static Response<List<PrinterSeriesInfo>> GetPrinterSeriesList()
        {
            var args = new Dictionary<string, string>();
            args["clientType"] = "3"; // C1的型号列表
            args["isShow"] = "1"; // 获取可连接云端的型号列表
            args["t_client_type"] = "2";//t_client_type（模板类型） 可选值：2平台模板，1工具模板
            // All three values are fixed, so every call asks for the same list.
            return Get<List<PrinterSeriesInfo>>(Actions.GetPrinterInfos, args);
        }

        /// <summary>
        /// 获取用户协议
        /// </summary>
        /// <returns></returns>
        public static ArrgementInfo GetUserAgreement(string languaage)
        {
            try
            {
                // Replacing router in ApiBaseUrl yields ServerUrl plus reg/getPro?, and the rest
                // of the query is built by hand. The language is inserted without URL encoding,
                // and the title literal picks the registration text. The method returns null on
                // any failure.
                return JsonUtil.Deserialize<ArrgementInfo>(WebUtil.Get(WebConfig.ApiBaseUrl.Replace("router", "reg/getPro?") + "title=注册&language=" + languaage + "&tenant=norlenex&random=" + _random.Next(1000000)));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }

        /// <summary>
        /// 获取隐私声明
        /// </summary>
        /// <returns></returns>
        public static ArrgementInfo GetPrivacyAgreement(string languaage)
        {
            try
            {
                // Same request as GetUserAgreement, but with the privacy title.
                return JsonUtil.Deserialize<ArrgementInfo>(WebUtil.Get(WebConfig.ApiBaseUrl.Replace("router", "reg/getPro?") + "title=隐私&language=" + languaage + "&tenant=norlenex&random=" + _random.Next(1000000)));
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }


        /// <summary>
        /// 反馈提交
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="imgs"></param>
        /// <param name="contact"></param>
        /// <returns></returns>
        public static Response FeedBackUpload(string title, string content, List<string> imgs, string contact)
        {
            // A null image list becomes empty, so Join yields an empty string. Image paths are
            // sent as one comma-separated value.
            if (imgs == null)
            {
                imgs = new List<string>();
            }

            Dictionary<string, string> args = new Dictionary<string, string>();
            args["feedback_title"] = title;
            args["feedback_content"] = content;
            args["feedback_img"] = string.Join(",", imgs);
            args["feedback_contact"] = contact;

            // Sent as a POST body rather than as query parameters.
            return Post(Actions.FeedbackUpload, args);
        }

        /// <summary>
        /// 获取用户完善信息行业列表
        /// </summary>
        /// <returns></returns>
        public static Response<List<UserAdditionIndustryDataItem>> GetUserAdditionIndustryList(string languageId)
        {
            var args = new Dictionary<string, string>();
            args["language"] = languageId;

            // The language ID travels in the POST body, not in the query.
            return Post<List<UserAdditionIndustryDataItem>>(Actions.GetUserAdditionIndustry, args);
        }

        /// <summary>
        /// 获取耗材型号规格信息列表 
        /// PC客户端RFID模块 
        /// v3.2.0
        /// </summary>
        /// <returns></returns>
        public static Response<List<TubeConsumablesType>> GetTubeTemplateTubeConsumablesSpec(string machineId)
        {
            var args = new Dictionary<string, string>();
            args["machineId"] = machineId;  //  打印机设备编码

            return Post<List<TubeConsumablesType>>(Actions.GetTubeTemplateTubeConsumablesSpec, args);
        }
    }
}
