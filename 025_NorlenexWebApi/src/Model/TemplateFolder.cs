/*
 * Template folder record tying a folder id and name to a user, a series and a tenant, all as
 * strings.
 */
namespace Norlenex.WebApi.Model
{
    public class TemplateFolder
    {
        public string template_folder_id { get; set; }
        public string template_folder_name { get; set; }
        public string user_id { get; set; }
        public string series_id { get; set; }
        public string create_time { get; set; }
        public string tenant { get; set; }
    }
}
