/*
 * Plain data holder with an id, name, contents, creators and language; the timestamps are also
 * kept as strings.
 */
namespace Norlenex.WebApi.Model
{
    public class ArrgementInfo
    {
        public string id { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
        public string name { get; set; }
        public string contents { get; set; }
        public string creators { get; set; }
        public string language { get; set; }
    }
}
