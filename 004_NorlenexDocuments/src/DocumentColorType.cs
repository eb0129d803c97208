/*
 * The two colour modes for a document: white-black or multi-colour.
 */
namespace Norlenex.Documents
{
    public enum DocumentColorType
    {
        WhiteBlack,
        MutilColor
    }
}
