/*
 * Holds one process-wide Language value that any code may read or set.
 */
namespace Norlenex.Documents.Common
{
    public class APPSettings
    {
        public static string Language { get; set; }


    }
}
