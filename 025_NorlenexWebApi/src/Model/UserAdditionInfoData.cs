/*
 * Profile returned by UserApi.GetUserAdditionInfo, holding contact, company, nickname, industry
 * and account identifiers, all as strings.
 */
namespace Norlenex.WebApi.Model
{
    public class UserAdditionInfoData
    {
        public string address { get; set; }
        public string headImgUrl { get; set; }
        public string phone { get; set; }
        public string company_name { get; set; }
        public string nickname { get; set; }
        public string industry { get; set; }
        public string userId { get; set; }
        public string wx_open_id { get; set; }
        public string username { get; set; }
    }
}
