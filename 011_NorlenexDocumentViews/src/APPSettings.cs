/*
 * Holds one process-wide language setting as a static, settable string.
 */
namespace Norlenex.Document.Views
{
    public class APPSettings
    {
        public static string Language { get; set; }
    }
}
