/*
 * Contract for a device that carves the given CarvingInfo, optionally alongside a PrintItem.
 */
namespace Print.Carving
{
    public interface ICarvingDevice
    {
        void Carve(global::Carving.CarvingInfo carvingInfo, PrintItem printItem = null);
    }
}
