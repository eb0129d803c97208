/*
 * Industry entry with tenant, language and an integer orderNum and isShow; its timestamps are
 * strings.
 */
namespace Norlenex.WebApi.Model
{
    public class UserAdditionIndustryDataItem
    {
        public string id { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
        public string tenant { get; set; }
        public string industry { get; set; }
        public string language { get; set; }
        public int orderNum { get; set; }
        public int isShow { get; set; }
    }
}
