/*
 * Mirrors a native record field by field, so the sequential layout of 16-bit fields must keep this
 * exact order and size for the marshaller to fill it correctly.
 */
using System.Runtime.InteropServices;

namespace norlenex.USB
{
    /// <summary>
    /// Windows' HIDP_CAPS, which Kernel32.HidP_GetCaps fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HidCaps
    {
        public ushort Usage;
        public ushort UsagePage;
        public ushort InputReportByteLength;
        public ushort OutputReportByteLength;
        public ushort FeatureReportByteLength;
        /// <summary>
        /// The 17 reserved values are marshalled inline as a fixed-size array; changing the count
        /// shifts every field after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public ushort[] Reserved;
        public ushort NumberLinkCollectionNodes;
        public ushort NumberInputButtonCaps;
        public ushort NumberInputValueCaps;
        public ushort NumberInputDataIndices;
        public ushort NumberOutputButtonCaps;
        public ushort NumberOutputValueCaps;
        public ushort NumberOutputDataIndices;
        public ushort NumberFeatureButtonCaps;
        public ushort NumberFeatureValueCaps;
        public ushort NumberFeatureDataIndices;
    }
}
