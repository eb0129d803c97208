/*
 * Parses the VID, PID and serial number out of a device path whose '#'-separated parts carry them.
 */
using System;

namespace norlenex.USB
{
    /// <summary>
    /// 设备ID
    /// </summary>
    public class DeviceID
    {
        /// <summary>
        /// 
        /// </summary>
        public ushort PID { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public ushort VID { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DeviceID GetDeviceID(string path)
        {
            string[] rows = path.Split('#');
            DeviceID deviceID = new DeviceID();
            string s = rows[1];
            string[] vidpid = s.Split('&');
            string svid = vidpid[0].ToUpperInvariant().Replace("VID_", "");
            string spid = vidpid[1].ToUpperInvariant().Replace("PID_", "");
            deviceID.VID = Convert.ToUInt16(svid, 16);
            deviceID.PID = Convert.ToUInt16(spid, 16);
            deviceID.SerialNumber = rows[2];
            return deviceID;
        }
    }
}
