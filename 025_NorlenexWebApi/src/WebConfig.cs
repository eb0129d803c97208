/*
 * Reads ServerUrl from app settings once, in the static constructor. The other bases are derived
 * by appending router or statics directly, with no separator added, and the WeChat base is
 * ServerUrl itself.
 */
using Utils;
namespace Norlenex.WebApi
{
    public class WebConfig
    {
        public static readonly string ServerUrl = "";

        public static readonly string ApiBaseUrl = "";

        public static readonly string FilesBaseUrl = "";

        public static readonly string WeChatApiUrl = "";

        static WebConfig()
        {
            ServerUrl = ConfigUtil.GetAppSettingValue("ServerUrl");
            ApiBaseUrl = ServerUrl + "router";
            FilesBaseUrl = ServerUrl + "statics";
            WeChatApiUrl = ServerUrl;
        }
    }
}
