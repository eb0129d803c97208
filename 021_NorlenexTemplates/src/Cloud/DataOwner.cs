/*
 * Holds the fixed owner names Public and Default as shared strings.
 */
namespace Norlenex.Templates.Cloud;

public class DataOwner
{
    public static readonly string Public = "Public";

    public static readonly string Default = "Default";
}
