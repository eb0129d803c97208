/*
 * Copies the shared fields between the classic Termios layout and Termios2, which adds separate
 * input and output speeds.
 */
namespace norlenex.USB
{
    /// <summary>
    /// Termios 转换辅助类
    /// </summary>
    public static class TermiosHelper
    {
        /// <summary>
        /// 将标准 Termios 转换为 Termios2（用于高速波特率）
        /// </summary>
        public static Termios2 ToTermios2(ref Termios termios, uint ispeed = 0, uint ospeed = 0)
        {
            // Speeds default to 0; a null c_cc becomes a zeroed 19-byte array, otherwise the same
            // array is assigned, not cloned.
            return new Termios2
            {
                c_iflag = termios.c_iflag,
                c_oflag = termios.c_oflag,
                c_cflag = termios.c_cflag,
                c_lflag = termios.c_lflag,
                c_line = termios.c_line,
                c_cc = termios.c_cc ?? new byte[19],
                c_ispeed = ispeed,
                c_ospeed = ospeed
            };
        }

        /// <summary>
        /// 将 Termios2 转换为标准 Termios
        /// </summary>
        public static Termios FromTermios2(ref Termios2 termios2)
        {
            // The speed fields are dropped, and c_cc is the same array object, so later changes
            // show in both structs.
            return new Termios
            {
                c_iflag = termios2.c_iflag,
                c_oflag = termios2.c_oflag,
                c_cflag = termios2.c_cflag,
                c_lflag = termios2.c_lflag,
                c_line = termios2.c_line,
                c_cc = termios2.c_cc
            };
        }
    }
}
