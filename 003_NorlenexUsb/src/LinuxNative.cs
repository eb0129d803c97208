/*
 * Declares the libc calls used to open, read, write and configure terminal devices, plus the
 * constant tables they take: ioctl request codes, termios flag bits, control-character indices and
 * open flags. A caller opens a path with open, reads settings with tcgetattr, changes flags with
 * these enums and writes them back with tcsetattr. Speeds beyond the classic codes go through
 * GetTermios2 and SetTermios2, which pass a Termios2 block to ioctl through unmanaged memory.
 * CheckError turns a negative result, plus the errno that SetLastError captures, into an
 * IOException. GetStandardBaudRate and CreateRawTermios only build values and never touch a
 * device.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace norlenex.USB
{
    /// <summary>
    /// Linux 终端 API 的 P/Invoke 声明
    /// </summary>
    public static class LinuxNative
    {
        #region File/Device I/O API (libc)

        /// <summary>
        /// Returns a new descriptor or -1; the path is marshalled as a null-terminated ANSI string,
        /// and mode only matters when O_CREAT is among the flags.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int open([MarshalAs(UnmanagedType.LPStr)] string pathname, int flags, int mode);

        /// <summary>
        /// Releases a descriptor obtained from open; once a SafeFileHandle that owns the descriptor
        /// exists, disposing that handle closes it instead.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int close(int fd);
        
        /// <summary>
        /// count and the result are size_t and ssize_t in C, which are pointer-sized, so IntPtr
        /// keeps the right width in 32- and 64-bit processes; a result of -1 means failure and 0
        /// means end of file.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern IntPtr read(int fd, IntPtr buf, IntPtr count);

        /// <summary>
        /// Same widths as read; the result can be smaller than count, so sending a whole buffer
        /// takes a loop.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern IntPtr write(int fd, IntPtr buf, IntPtr count);

        /// <summary>
        /// Overload for requests named in IoctlCommand; arg points to the buffer the request reads
        /// or fills, such as a Termios2 block or a 4-byte int.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, IoctlCommand request, IntPtr arg);
        /// <summary>
        /// Raw-number overload for request codes that IoctlCommand does not list.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, uint request, IntPtr arg);
        /// <summary>
        /// Fills a Termios with the device's current settings; returns 0 on success and -1 on
        /// failure.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int tcgetattr(int fd, out Termios termios);
        /// <summary>
        /// optional_actions 0 applies the change at once (TCSANOW in C), which is how
        /// LinuxUsbDevice calls it.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int tcsetattr(int fd, int optional_actions, ref Termios termios);

        /// <summary>
        /// A queue_selector of 0, 1 or 2 discards pending input, pending output or both.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int tcflush(int fd, int queue_selector);

        /// <summary>
        /// Blocks until all queued output has been transmitted.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int tcdrain(int fd);

        /// <summary>
        /// A duration of 0 sends a break lasting between 0.25 and 0.5 seconds.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int tcsendbreak(int fd, int duration);

        /// <summary>
        /// cmd 3 reads the status flags (F_GETFL) and cmd 4 sets them (F_SETFL), which
        /// LinuxUsbDevice.Open uses to clear O_NONBLOCK; arg is ignored for F_GETFL.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int fcntl(int fd, int cmd, int arg);

        /// <summary>
        /// Returns 1 for a terminal and 0 otherwise, setting errno on 0, so this result does not
        /// fit CheckError's negative test.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int isatty(int fd);

        /// <summary>
        /// whence 0, 1 and 2 count the offset from the start, the current position and the end.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern long lseek(int fd, long offset, int whence);

        /// <summary>
        /// mode is a mask of 4 (read), 2 (write) and 1 (execute), or 0 to test existence; returns 0
        /// when access is allowed.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int access([MarshalAs(UnmanagedType.LPStr)] string pathname, int mode);

        /// <summary>
        /// pipefd needs two elements; on success element 0 is the read end and element 1 the write
        /// end.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int pipe([Out] int[] pipefd);

        /// <summary>
        /// The caller builds fd_set and timeval in unmanaged memory; nfds is the highest descriptor
        /// plus one, and a null timeout waits without limit.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int select(int nfds, IntPtr readfds, IntPtr writefds, IntPtr exceptfds, IntPtr timeout);

        /// <summary>
        /// fds points to nfds pollfd entries; timeout is in milliseconds, where -1 waits without
        /// limit and 0 returns at once.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int poll(IntPtr fds, int nfds, int timeout);

        #endregion
        #region 辅助方法
        /// <summary>
        /// 检查系统调用是否成功
        /// </summary>
        public static void CheckError(int result, string operation)
        {
            // Only a negative result counts as failure; zero or a positive value returns without
            // checking errno.
            if (result < 0)
            {
                // Must run straight after the failing call, because a later P/Invoke marked
                // SetLastError replaces the saved errno.
                int errno = Marshal.GetLastWin32Error();
                throw new IOException($"{operation} failed, errno={errno}");
            }
        }

        /// <summary>
        /// 更多对标准termios缺失的波特率，要使用 termios2 结构
        /// public struct termios2 {
        ///      tcflag_t c_iflag;
        ///      tcflag_t c_oflag;
        ///      tcflag_t c_cflag;
        ///      tcflag_t c_lflag;
        ///      cc_t c_line;
        ///      cc_t c_cc[19];
        ///      speed_t c_ispeed;
        ///      speed_t c_ospeed;
        ///  };
        /// </summary>
        public static bool GetTermios2(int fd, out Termios2 termios2)
        {
            // The 19-byte c_cc matches the 19-entry array in the layout above; if the ioctl fails,
            // the out parameter keeps this zeroed value.
            termios2 = new Termios2 
            { 
                c_cc = new byte[19] // NCCS = 19
            };
            
            // The layout above adds up to 44 bytes (four 4-byte flag words, 1 line byte, 19
            // control bytes and two 4-byte speeds), the same size encoded in TCGETS2 and TCSETS2.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<Termios2>());
            try
            {
                // false skips freeing any old contents of the buffer, which fits memory just
                // returned by AllocHGlobal.
                Marshal.StructureToPtr(termios2, ptr, false);
                int result = ioctl(fd, IoctlCommand.TCGETS2, ptr);
                
                if (result >= 0)
                {
                    // The buffer is copied back into the out parameter only when the kernel
                    // reports success.
                    termios2 = Marshal.PtrToStructure<Termios2>(ptr);
                    return true;
                }
            }
            finally
            {
                // Runs on the success return, the failure path and any exception from marshalling,
                // so the buffer is never leaked.
                Marshal.FreeHGlobal(ptr);
            }
            return false;
        }
        /// <summary>
        /// Applies a Termios2 block with TCSETS2, which takes effect at once; the result is not
        /// copied back, so termios2 is unchanged on return and false gives no errno.
        /// </summary>
        public static bool SetTermios2(int fd, ref Termios2 termios2)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<Termios2>());
            try
            {
                Marshal.StructureToPtr(termios2, ptr, false);
                int result = ioctl(fd, IoctlCommand.TCSETS2, ptr);
                return result >= 0;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// 获取标准波特率
        /// </summary>
        public static uint GetStandardBaudRate(int baudRate)
        {
            // Maps a numeric rate to the classic speed code for c_cflag; codes above 38400 carry
            // the CBAUDEX bit, for example 57600 gives 0x1001 = 0x1000 | 1, and any rate not
            // listed, such as 14400, falls back to the 115200 code 0x1002.
            return baudRate switch
            {
                50 => (uint)ControlFlags.B50,
                75 => (uint)ControlFlags.B75,
                110 => (uint)ControlFlags.B110,
                134 => (uint)ControlFlags.B134,
                150 => (uint)ControlFlags.B150,
                200 => (uint)ControlFlags.B200,
                300 => (uint)ControlFlags.B300,
                600 => (uint)ControlFlags.B600,
                1200 => (uint)ControlFlags.B1200,
                1800 => (uint)ControlFlags.B1800,
                2400 => (uint)ControlFlags.B2400,
                4800 => (uint)ControlFlags.B4800,
                9600 => (uint)ControlFlags.B9600,
                19200 => (uint)ControlFlags.B19200,
                38400 => (uint)ControlFlags.B38400,
                57600 => (uint)ControlFlags.B57600,
                115200 => (uint)ControlFlags.B115200,
                230400 => (uint)ControlFlags.B230400,
                460800 => (uint)ControlFlags.B460800,
                500000 => (uint)ControlFlags.B500000,
                576000 => (uint)ControlFlags.B576000,
                921600 => (uint)ControlFlags.B921600,
                1000000 => (uint)ControlFlags.B1000000,
                1152000 => (uint)ControlFlags.B1152000,
                1500000 => (uint)ControlFlags.B1500000,
                2000000 => (uint)ControlFlags.B2000000,
                2500000 => (uint)ControlFlags.B2500000,
                3000000 => (uint)ControlFlags.B3000000,
                3500000 => (uint)ControlFlags.B3500000,
                4000000 => (uint)ControlFlags.B4000000,
                _ => (uint)ControlFlags.B115200 // 默认115200
            };
        }

        /// <summary>
        /// 创建初始化的 Termios 结构
        /// </summary>
        public static Termios CreateRawTermios()
        {
            // Builds the struct without reading any device, so fields not set here, such as
            // c_line, stay 0.
            var termios = new Termios
            {
                c_cc = new byte[19]
            };
            // IGNBRK | IGNPAR = 0x5: breaks and bytes with parity errors are dropped instead of
            // being passed to the reader.
            termios.c_iflag = (uint)(InputFlags.IGNBRK | InputFlags.IGNPAR);
            termios.c_oflag = 0;
            // CS8 | CREAD | CLOCAL = 0x8B0 with no speed bits, so the speed field holds B0 until a
            // caller writes a rate.
            termios.c_cflag = (uint)(ControlFlags.CS8 | ControlFlags.CREAD | ControlFlags.CLOCAL);
            termios.c_lflag = 0;
            // With c_lflag 0 the terminal is non-canonical, so VMIN 1 and VTIME 0 make a blocking
            // read wait for at least one byte with no timer.
            termios.c_cc[(int)ControlChar.VMIN] = 1;  // 最小读取字符数
            termios.c_cc[(int)ControlChar.VTIME] = 0; // 无读取超时
            return termios;
        }
        #endregion
        #region ioctl 命令枚举

        /// <summary>
        /// These are the Linux request codes. The large ones carry the _IOC encoding: 0x802C542A
        /// means read direction (top bit), size 0x2C = 44 bytes, type 0x54 and number 0x2A.
        /// </summary>
        public enum IoctlCommand : uint
        {
            // 终端控制命令
            TCGETS = 0x5401,           // 获取终端参数
            TCSETS = 0x5402,           // 设置终端参数
            TCSETSW = 0x5403,          // 等待输出完成后设置
            TCSETSF = 0x5404,          // 丢弃输入并设置
            TCGETS2 = 0x802C542A,      // 获取终端参数2
            /// <summary>
            /// 0x40 in the top byte is the write direction of the same encoding, and 0x2C is again
            /// the 44-byte Termios2 size; TCSETS2, TCSETSW2 and TCSETSF2 differ only in the number
            /// byte.
            /// </summary>
            TCSETS2 = 0x402C542B,      // 设置终端参数2
            TCSETSW2 = 0x402C542C,     // 等待输出完成后设置2
            TCSETSF2 = 0x402C542D,     // 丢弃输入并设置2
            TCSBRK = 0x5405,           // 发送break
            TCXONC = 0x5406,           // 流控制
            TCFLSH = 0x5407,           // 刷新输入输出队列
            TIOCEXCL = 0x540C,         // 独占模式
            TIOCNXCL = 0x540D,         // 取消独占模式
            TIOCSCTTY = 0x540E,        // 设置控制终端
            TIOCGPGRP = 0x540F,        // 获取进程组
            TIOCSPGRP = 0x5410,        // 设置进程组
            TIOCOUTQ = 0x5411,         // 获取输出队列大小
            TIOCSTI = 0x5412,          // 向TTY插入字符
            TIOCGWINSZ = 0x5413,       // 获取窗口大小
            TIOCSWINSZ = 0x5414,       // 设置窗口大小
            TIOCMGET = 0x5415,         // 获取调制解调器状态
            TIOCMBIS = 0x5416,         // 设置调制解调器控制位
            TIOCMBIC = 0x5417,         // 清除调制解调器控制位
            TIOCMSET = 0x5418,         // 设置调制解调器控制位
            TIOCGSOFTCAR = 0x5419,     // 获取软件载波检测
            TIOCSSOFTCAR = 0x541A,     // 设置软件载波检测
            FIONREAD = 0x541B,         // 获取可读字节数
            /// <summary>
            /// FIONREAD and TIOCINQ share 0x541B, so they are aliases and turning that value back
            /// into a name may give either one.
            /// </summary>
            TIOCINQ = 0x541B,          // 获取输入队列大小
            TIOCLINUX = 0x541C,        // Linux特定控制
            TIOCCONS = 0x541D,         // 设置控制台
            TIOCGSERIAL = 0x541E,      // 获取串口信息
            TIOCSSERIAL = 0x541F,      // 设置串口信息
            TIOCPKT = 0x5420,          // 数据包模式
            FIONBIO = 0x5421,          // 非阻塞模式设置
            TIOCNOTTY = 0x5422,        // 放弃控制终端
            TIOCSETD = 0x5423,         // 设置线路规程
            TIOCGETD = 0x5424,         // 获取线路规程
            TCSBRKP = 0x5425,          // 发送break(带参数)
            TIOCSBRK = 0x5427,         // 开始break
            TIOCCBRK = 0x5428,         // 结束break
            TIOCGSID = 0x5429,         // 获取会话ID
            TIOCGRS485 = 0x542E,       // 获取RS485配置
            TIOCSRS485 = 0x542F,       // 设置RS485配置
            /// <summary>
            /// Same encoding with a size of 4: these requests pass a single 32-bit value through
            /// arg.
            /// </summary>
            TIOCGPTN = 0x80045430,     // 获取PTY编号
            TIOCSPTLCK = 0x40045431,   // 锁定/解锁PTY
            TIOCGDEV = 0x80045432,     // 获取PTY设备
            TCGETX = 0x5432,           // 获取扩展终端参数
            TCSETX = 0x5433,           // 设置扩展终端参数
            TCSETXF = 0x5434,          // 丢弃输入并设置扩展参数
            TCSETXW = 0x5435,          // 等待输出完成后设置扩展参数
            TIOCSIG = 0x40045436,      // 生成SIGWINCH信号
            TIOCVHANGUP = 0x5437,      // 挂断终端
            TIOCGPKT = 0x80045438,     // 获取数据包模式
            TIOCGPTLCK = 0x80045439,   // 获取PTY锁定状态
            TIOCGEXCL = 0x80045440,    // 获取独占模式
        }
        #endregion
        #region 终端模式标志
        
        /// <summary>
        /// 输入模式标志
        /// </summary>
        [Flags]
        public enum InputFlags : uint
        {
            /// <summary>
            /// Bits of c_iflag; CreateRawTermios sets IGNBRK | IGNPAR while ConfigureTerminal
            /// clears the whole field.
            /// </summary>
            IGNBRK = 0x00000001,  // 忽略BREAK状态
            BRKINT = 0x00000002,  // BREAK时生成SIGINT
            IGNPAR = 0x00000004,  // 忽略奇偶校验错误
            PARMRK = 0x00000008,  // 标记奇偶校验错误
            INPCK = 0x00000010,   // 启用奇偶校验检查
            ISTRIP = 0x00000020,  // 剥离第8位
            INLCR = 0x00000040,   // NL转CR
            IGNCR = 0x00000080,   // 忽略CR
            ICRNL = 0x00000100,   // CR转NL
            IUCLC = 0x00000200,   // 大写转小写
            IXON = 0x00000400,    // 启用XON/XOFF流控
            IXANY = 0x00000800,   // 任意字符重启输出
            IXOFF = 0x00001000,   // 启用XON/XOFF输入流控
            IMAXBEL = 0x00002000, // 缓冲区满时响铃
            IUTF8 = 0x00004000,   // UTF-8模式
        }

        /// <summary>
        /// 输出模式标志
        /// </summary>
        [Flags]
        public enum OutputFlags : uint
        {
            OPOST = 0x00000001,   // 输出后处理
            OLCUC = 0x00000002,   // 小写转大写
            ONLCR = 0x00000004,   // NL转CR-NL
            OCRNL = 0x00000008,   // CR转NL
            ONOCR = 0x00000010,   // 第0列不输出CR
            ONLRET = 0x00000020,  // NL执行CR功能
            OFILL = 0x00000040,   // 使用填充字符
            OFDEL = 0x00000080,   // 填充字符为DEL
            NLDLY = 0x00000100,   // NL延迟掩码
            NL0 = 0x00000000,     // NL延迟类型0
            /// <summary>
            /// NL1 has the same value as its mask NLDLY, so either name can appear when the value
            /// is printed.
            /// </summary>
            NL1 = 0x00000100,     // NL延迟类型1
            /// <summary>
            /// Each *DLY name is a mask and the values under it share its bits, with the first
            /// value 0, so test with (c_oflag &amp; CRDLY) == CR2; HasFlag is always true for CR0.
            /// </summary>
            CRDLY = 0x00000600,   // CR延迟掩码
            CR0 = 0x00000000,     // CR延迟类型0
            CR1 = 0x00000200,     // CR延迟类型1
            CR2 = 0x00000400,     // CR延迟类型2
            CR3 = 0x00000600,     // CR延迟类型3
            TABDLY = 0x00001800,  // TAB延迟掩码
            TAB0 = 0x00000000,    // TAB延迟类型0
            TAB1 = 0x00000800,    // TAB延迟类型1
            TAB2 = 0x00001000,    // TAB延迟类型2
            TAB3 = 0x00001800,    // TAB延迟类型3(展开TAB)
            BSDLY = 0x00002000,   // BS延迟掩码
            BS0 = 0x00000000,     // BS延迟类型0
            BS1 = 0x00002000,     // BS延迟类型1
            VTDLY = 0x00004000,   // VT延迟掩码
            VT0 = 0x00000000,     // VT延迟类型0
            VT1 = 0x00004000,     // VT延迟类型1
            FFDLY = 0x00008000,   // FF延迟掩码
            FF0 = 0x00000000,     // FF延迟类型0
            FF1 = 0x00008000,     // FF延迟类型1
        }

        /// <summary>
        /// 控制模式标志
        /// </summary>
        [Flags]
        public enum ControlFlags : uint
        {
            // 波特率标志
            CBAUD = 0x0000100F,     // 波特率掩码
            /// <summary>
            /// CBAUD 0x100F covers the four low bits plus CBAUDEX 0x1000; the codes below are whole
            /// values of that field, not single bits, so they are cleared with ~CBAUD and then ORed
            /// in, as SetBaudRate does.
            /// </summary>
            B0 = 0x00000000,        // 挂断
            B50 = 0x00000001,
            B75 = 0x00000002,
            B110 = 0x00000003,
            B134 = 0x00000004,
            B150 = 0x00000005,
            B200 = 0x00000006,
            B300 = 0x00000007,
            B600 = 0x00000008,
            B1200 = 0x00000009,
            B1800 = 0x0000000A,
            B2400 = 0x0000000B,
            B4800 = 0x0000000C,
            B9600 = 0x0000000D,
            B19200 = 0x0000000E,
            B38400 = 0x0000000F,
            B57600 = 0x00001001,
            B115200 = 0x00001002,
            B230400 = 0x00001003,
            B460800 = 0x00001004,
            B500000 = 0x00001005,
            B576000 = 0x00001006,
            B921600 = 0x00001007,
            B1000000 = 0x00001008,
            B1152000 = 0x00001009,
            B1500000 = 0x0000100A,
            B2000000 = 0x0000100B,
            B2500000 = 0x0000100C,
            B3000000 = 0x0000100D,
            B3500000 = 0x0000100E,
            /// <summary>
            /// B4000000 equals the whole CBAUD mask, 0x100F.
            /// </summary>
            B4000000 = 0x0000100F,

            // 数据位标志
            CSIZE = 0x00000030,     // 数据位掩码
            /// <summary>
            /// CS5 is 0, so data size is read as (c_cflag &amp; CSIZE) compared with a CSx value,
            /// never with HasFlag.
            /// </summary>
            CS5 = 0x00000000,       // 5位数据
            CS6 = 0x00000010,       // 6位数据
            CS7 = 0x00000020,       // 7位数据
            CS8 = 0x00000030,       // 8位数据

            // 停止位和奇偶校验
            CSTOPB = 0x00000040,    // 2位停止位
            CREAD = 0x00000080,     // 启用接收器
            /// <summary>
            /// PARENB without PARODD gives even parity.
            /// </summary>
            PARENB = 0x00000100,    // 启用奇偶校验
            PARODD = 0x00000200,    // 奇校验

            // 流控制
            HUPCL = 0x00000400,     // 关闭时挂断
            CLOCAL = 0x00000800,    // 忽略调制解调器控制线
            CBAUDEX = 0x00001000,   // 扩展波特率
            /// <summary>
            /// The top bit lies outside the CBAUD and CSIZE fields, so clearing speed or size bits
            /// leaves flow control as it was.
            /// </summary>
            CRTSCTS = 0x80000000,   // 硬件流控制
        }

        /// <summary>
        /// 本地模式标志
        /// </summary>
        [Flags]
        public enum LocalFlags : uint
        {
            ISIG = 0x00000001,    // 启用信号
            /// <summary>
            /// Clearing ICANON makes reads return bytes as they arrive instead of per line,
            /// governed by VMIN and VTIME; ConfigureTerminal and CreateRawTermios clear all of
            /// c_lflag.
            /// </summary>
            ICANON = 0x00000002,  // 规范模式
            XCASE = 0x00000004,   // 大写标志
            ECHO = 0x00000008,    // 回显
            ECHOE = 0x00000010,   // 擦除时回显
            ECHOK = 0x00000020,   // K时回显换行
            ECHONL = 0x00000040,  // 回显换行符
            NOFLSH = 0x00000080,  // 禁用刷新
            TOSTOP = 0x00000100,  // 后台写入后停止
            IEXTEN = 0x00008000,  // 启用扩展处理
            ECHOCTL = 0x00000200, // 回显控制字符
            ECHOPRT = 0x00000400, // 回显并打印擦除
            ECHOKE = 0x00000800,  // 回显擦除行
            FLUSHO = 0x00001000,  // 输出被刷新
            PENDIN = 0x00004000,  // 重输入挂起
        }
        #endregion
        #region 控制字符索引

        /// <summary>
        /// 控制字符索引
        /// </summary>
        public enum ControlChar
        {
            VINTR = 0,    // 中断字符
            VQUIT = 1,    // 退出字符
            VERASE = 2,   // 擦除字符
            VKILL = 3,    // 终止字符
            VEOF = 4,     // 文件结束字符
            /// <summary>
            /// VTIME counts tenths of a second; it and VMIN apply only while ICANON is off.
            /// </summary>
            VTIME = 5,    // 读取超时
            VMIN = 6,     // 读取最小字符数
            VSWTC = 7,    // 切换字符
            VSTART = 8,   // 开始输出字符
            VSTOP = 9,    // 停止输出字符
            VSUSP = 10,   // 挂起字符
            VEOL = 11,    // 行结束字符
            VREPRINT = 12,// 重输入字符
            VDISCARD = 13,// 丢弃字符
            VWERASE = 14, // 词擦除字符
            VLNEXT = 15,  // 下一字符字面化
            VEOL2 = 16,   // 备用行结束字符
        }
        #endregion
        #region 文件打开标志

        /// <summary>
        /// 文件打开标志
        /// </summary>
        [Flags]
        public enum OpenFlags : int
        {
            /// <summary>
            /// O_RDONLY is 0, so the access mode is read as flags &amp; 3 rather than by testing
            /// bits; Open combines O_RDWR | O_NOCTTY | O_NONBLOCK = 0x902.
            /// </summary>
            O_RDONLY = 0x0000,    // 只读
            O_WRONLY = 0x0001,    // 只写
            O_RDWR = 0x0002,      // 读写
            O_CREAT = 0x0040,     // 创建文件
            O_EXCL = 0x0080,      // 排他创建
            O_NOCTTY = 0x0100,    // 不作为控制终端
            O_TRUNC = 0x0200,     // 截断文件
            O_APPEND = 0x0400,    // 追加模式
            /// <summary>
            /// On a serial terminal this keeps open from waiting for carrier detect; F_SETFL can
            /// clear it afterwards.
            /// </summary>
            O_NONBLOCK = 0x0800,  // 非阻塞
            O_SYNC = 0x101000,    // 同步IO
            O_DIRECT = 0x4000,    // 直接IO
            O_LARGEFILE = 0x8000, // 大文件支持
            O_DIRECTORY = 0x10000,// 必须是目录
            O_NOFOLLOW = 0x20000, // 不跟随符号链接
            O_NOATIME = 0x40000,  // 不更新访问时间
            O_CLOEXEC = 0x80000,  // exec时关闭
            O_ASYNC = 0x2000,     // 异步IO
        }
        #endregion
    }
}
