/*
 * Opens a terminal or USB serial device node by path and exposes it as a byte stream. Open runs
 * chmod on the path, opens it with libc open and, when isatty confirms a terminal, switches it to
 * raw 8-bit mode at 115200 through ConfigureTerminal and SetBaudRate. It then clears O_NONBLOCK
 * and hands the descriptor to a SafeFileHandle and FileStream. Read, Write and their async forms
 * use that stream and return 0 or do nothing until Open has built it, while BytesToRead asks the
 * kernel through FIONREAD. Dispose releases the stream and handle, and the finalizer calls it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using norlenex.Util;

namespace norlenex.USB;
/// <summary>
/// Linux 终端设备类，包装底层文件描述符和 .NET Stream
/// </summary>
public class LinuxUsbDevice
    {
        /// <summary>
        /// -1 means no raw descriptor is held; after a successful Open it goes back to -1 because
        /// _handle then owns the descriptor.
        /// </summary>
        private int _fileDescriptor = -1;
        private FileStream? _stream;
        private SafeFileHandle? _handle;
        
        /// <summary>
        /// 获取是否已打开
        /// </summary>
        public bool IsOpen => _stream != null && _stream.CanRead;
        
        /// <summary>
        /// 打开指定的终端设备
        /// </summary>
        public void Open(string devicePath, int bufferSize = 1024)
        {
            // Runs before open; a failure to start chmod is only logged and Open carries on.
            SetDevicePermissions(devicePath, "0660");
            // mode 0 is ignored because O_CREAT is not set.
            _fileDescriptor = LinuxNative.open(devicePath, (int)(LinuxNative.OpenFlags.O_RDWR | LinuxNative.OpenFlags.O_NOCTTY | LinuxNative.OpenFlags.O_NONBLOCK), 0);
            
            if (_fileDescriptor < 0)
            {
                // Failure is silent: nothing throws and IsOpen stays false, so callers must check
                // it.
                return;
            }
                
            try
            {
                // 检查是否是终端设备
                if (LinuxNative.isatty(_fileDescriptor) == 1)
                {
                    // 配置终端为原始模式
                    ConfigureTerminal(_fileDescriptor);
                }
                
                // 设置阻塞模式
                int flags = LinuxNative.fcntl(_fileDescriptor, 3, 0); // F_GETFL
                // F_GETFL returns -1 on failure, in which case the descriptor stays non-blocking.
                if (flags >= 0)
                {
                    // Clears only O_NONBLOCK and keeps every other status flag read above.
                    LinuxNative.fcntl(_fileDescriptor, 4, flags & ~(int)LinuxNative.OpenFlags.O_NONBLOCK); // F_SETFL
                }
                
                // 创建 SafeFileHandle 和 FileStream
                _handle = new SafeFileHandle(_fileDescriptor, true);
                // The true passed to SafeFileHandle makes the handle own the descriptor, so
                // disposing it closes the descriptor.
                _stream = new FileStream(_handle, FileAccess.ReadWrite, bufferSize, isAsync: false);
                
                // Keeps Dispose and the catch below from closing the descriptor a second time.
                _fileDescriptor = -1; // 已经转移给 FileStream 管理
            }
            catch
            {
                // An exception before ownership moves closes the raw descriptor and is swallowed,
                // leaving IsOpen false.
                if (_fileDescriptor >= 0)
                {
                    LinuxNative.close(_fileDescriptor);
                    _fileDescriptor = -1;
                }
            }
        }

        private void ConfigureTerminal(int fd)
        {
            try
            {
                // 获取当前终端设置
                if (LinuxNative.tcgetattr(fd, out Termios termios) < 0)
                {
                    // If the settings cannot be read, the terminal is left exactly as it was.
                    return;
                }

                // 设置为原始模式（无回显，无规范输入）
                termios.c_iflag = 0; // 关闭输入处理
                termios.c_oflag = 0; // 关闭输出处理
                termios.c_lflag = 0; // 关闭本地处理（无规范模式，无回显）

                // 设置控制模式 - 8位数据，无奇偶校验，1位停止位
                termios.c_cflag &= ~(uint)LinuxNative.ControlFlags.CSIZE; // 清除数据位掩码
                // CS8 is 0x30, both CSIZE bits, so clearing CSIZE first keeps an earlier size from
                // mixing in.
                termios.c_cflag |= (uint)LinuxNative.ControlFlags.CS8;    // 8位数据位
                termios.c_cflag |= (uint)LinuxNative.ControlFlags.CREAD;  // 启用接收器
                termios.c_cflag |= (uint)LinuxNative.ControlFlags.CLOCAL; // 忽略调制解调器控制线
                termios.c_cflag &= ~(uint)LinuxNative.ControlFlags.CRTSCTS; // 关闭硬件流控

                // 设置波特率
                SetBaudRate(fd, ref termios, 115200);

                // 设置控制字符
                termios.c_cc[(int)LinuxNative.ControlChar.VMIN] = 0;  // 最小读取字符数
                // With both at 0 a read returns at once with whatever bytes are queued, possibly
                // none.
                termios.c_cc[(int)LinuxNative.ControlChar.VTIME] = 0; // 读取超时（非阻塞）

                // 应用设置
                LinuxNative.tcsetattr(fd, 0, ref termios);
                
                // 刷新输入输出缓冲区
                LinuxNative.tcflush(fd, 2); // TCIOFLUSH
            }
            catch (Exception ex)
            {
                // 终端配置失败，但继续运行
                Console.WriteLine($"终端配置警告: {ex.Message}");
            }
        }

        /// <summary>
        /// Linux speed code meaning the speed is taken from c_ispeed and c_ospeed.
        /// </summary>
        private const uint BOTHER = 0x1000;

        /// <summary>
        /// Tries TCSETS2 first, and on success sets the CBAUD bits in termios to BOTHER so that the
        /// later tcsetattr keeps the custom speed. Only if either ioctl fails is a standard Bxxx
        /// code written into c_cflag.
        /// </summary>
        private void SetBaudRate(int fd, ref Termios termios, int baudRate)
        {
            // 优先使用 Termios2 设置自定义波特率
            if (LinuxNative.GetTermios2(fd, out Termios2 termios2))
            {
                // BOTHER 0x1000 has zero low bits, so the CBAUD field must be cleared first; for
                // 115200 both speed fields become 115200.
                termios2.c_cflag &= ~(uint)LinuxNative.ControlFlags.CBAUD;
                termios2.c_cflag |= BOTHER;
                termios2.c_ispeed = (uint)baudRate;
                termios2.c_ospeed = (uint)baudRate;
                
                // The flags written here are the ones just read from the device, so the raw-mode
                // changes made in ConfigureTerminal only take effect at the later tcsetattr.
                if (LinuxNative.SetTermios2(fd, ref termios2))
                {
                    termios.c_cflag &= ~(uint)LinuxNative.ControlFlags.CBAUD;
                    termios.c_cflag |= BOTHER;
                    return; // 成功设置自定义波特率
                }
            }

            // 回退到标准波特率
            uint speedFlag = LinuxNative.GetStandardBaudRate(baudRate);
            // Example: 115200 writes 0x1002; an unlisted rate also ends up at 0x1002.
            termios.c_cflag &= ~(uint)LinuxNative.ControlFlags.CBAUD; // 清除波特率标志
            termios.c_cflag |= speedFlag;
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // Returns 0 before Open, the same value as reading no bytes.
            if (_stream == null) return 0;
            return _stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// 异步读取数据
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
        {
            if (_stream == null) return 0;
            // AsMemory throws ArgumentOutOfRangeException when offset and count fall outside the
            // buffer.
            return await _stream.ReadAsync(buffer.AsMemory(offset, count), cancellationToken);
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        public int Write(byte[] buffer, int offset, int count)
        {
            if (_stream == null) return 0;
            _stream.Write(buffer, offset, count);
            // Returns count because Stream.Write either writes everything or throws.
            return count;
        }

        /// <summary>
        /// 异步写入数据
        /// </summary>
        public async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
        {
            if (_stream == null) return;
            await _stream.WriteAsync(buffer.AsMemory(offset, count), cancellationToken);
        }

        /// <summary>
        /// 获取可读数据量
        /// </summary>
        public int BytesToRead
        {
            get
            {
                // After Open only _handle matters, since _fileDescriptor has been reset to -1.
                if (_fileDescriptor < 0 && _handle == null) return 0;
                
                // DangerousGetHandle yields the descriptor number, narrowed to int for the ioctl.
                int fd = (_handle?.DangerousGetHandle().ToInt32() ?? _fileDescriptor);
                if (fd < 0) return 0;
                
                // Four bytes hold the int count that FIONREAD writes.
                IntPtr ptr = Marshal.AllocHGlobal(4);
                try
                {
                    // Counts bytes waiting in the kernel input queue, not bytes already pulled
                    // into FileStream's own buffer.
                    if (LinuxNative.ioctl(fd, LinuxNative.IoctlCommand.FIONREAD, ptr) >= 0)
                    {
                        return Marshal.ReadInt32(ptr);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
                // A failed ioctl reports 0, like an empty queue.
                return 0;
            }
        }
        /// <summary>
        /// 设置设备文件权限（Linux）
        /// </summary>
        public void SetDevicePermissions(string devicePath, string mode = "0660")
        {
            try
            {
                // 使用修改权限
                using var process = new System.Diagnostics.Process();
                // chmod is looked up on the PATH and its exit code is not checked, so only a
                // failure to start it reaches the catch.
                process.StartInfo.FileName = "chmod";
                // A null mode or path becomes an empty argument rather than an exception.
                process.StartInfo.ArgumentList.Add(mode ?? string.Empty);
                process.StartInfo.ArgumentList.Add(devicePath ?? string.Empty);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                
                process.Start();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                Log.Error($"设置设备权限失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        public void Dispose()
        {
            // Disposing the stream first and then the handle closes the descriptor once, because
            // the handle owns it.
            _stream?.Dispose();
            _handle?.Dispose();
            
            if (_fileDescriptor >= 0)
            {
                LinuxNative.close(_fileDescriptor);
                _fileDescriptor = -1;
            }
            
            GC.SuppressFinalize(this);
        }

        ~LinuxUsbDevice()
        {
            // Releases the descriptor when the object is collected without an explicit Dispose.
            Dispose();
        }
    }
