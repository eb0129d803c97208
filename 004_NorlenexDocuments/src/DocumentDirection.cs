/*
 * The two layout directions; Horizontal is the enum's default value.
 */
namespace Norlenex.Documents
{
    public enum DocumentDirection
    {
        Horizontal,
        Vertical,
    }

}
