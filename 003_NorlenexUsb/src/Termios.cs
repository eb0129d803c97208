using System.Runtime.InteropServices;

namespace norlenex.USB
{
    /// <summary>
    /// The C library's struct termios (glibc on Linux: 32 control characters and the two speeds,
    /// 60 bytes), as tcgetattr and tcsetattr take it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Termios
    {
        public uint c_iflag;
        public uint c_oflag;
        public uint c_cflag;
        public uint c_lflag;
        public byte c_line;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] c_cc;
        public uint c_ispeed;
        public uint c_ospeed;
    }

    /// <summary>
    /// The kernel's struct termios2 for TCGETS2/TCSETS2: 19 control characters and free input
    /// and output speeds, 44 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Termios2
    {
        public uint c_iflag;
        public uint c_oflag;
        public uint c_cflag;
        public uint c_lflag;
        public byte c_line;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
        public byte[] c_cc;
        public uint c_ispeed;
        public uint c_ospeed;
    }
}
