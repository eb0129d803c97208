/*
 * Contract for a device that carves from carving information, with an optional print item.
 */
using norlenex.Util;

namespace norlenex.Print
{
    public interface ICarvingDevice
    {
        void Carve(CarvingInfo carvingInfo, PrintItem printItem = null);
    }
}
