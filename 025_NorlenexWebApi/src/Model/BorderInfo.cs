/*
 * Border item holding a path, an original title and an id.
 */
namespace Norlenex.WebApi.Model
{
    public class BorderInfo
    {
        public string path { get; set; }

        public string titleOrig { get; set; }

        public string id { get; set; }
    }
}
