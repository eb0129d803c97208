using Carving;

namespace Print.Carving
{
    /// <summary>
    /// printItem defaults to null, so callers may pass only the carving data.
    /// </summary>
    public interface ICarvingDevice
    {
        /// <summary>
        /// 尝试进行取字操作
        /// </summary>
        /// <param name="carvingInfo"> </param>
        /// <param name="printItem"> </param>
        void Carve(global::Carving.CarvingInfo carvingInfo,PrintItem printItem=null);
    }
}
