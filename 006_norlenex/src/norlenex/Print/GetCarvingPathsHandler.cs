/*
 * Callback signature that returns the carving information for a given page number.
 */
namespace norlenex.Print
{
    public delegate CarvingInfo GetCarvingPathsHandler(int pageNumber);
}
