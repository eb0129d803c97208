/*
 * Symbol item holding a path, an original title and an id.
 */
namespace Norlenex.WebApi.Model
{
    public class SymbolInfo
    {
        public string path { get; set; }

        public string titleOrig { get; set; }

        public string id { get; set; }
    }
}
