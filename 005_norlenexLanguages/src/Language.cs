/*
 * Plain data record for one language: display name, ID and culture code.
 */
namespace norlenex.Languages
{
    public class Language
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string Code { get; set; }
    }
}
