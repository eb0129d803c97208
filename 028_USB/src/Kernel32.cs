using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace norlenex.USB
{
    /// <summary>
    /// Kernel32的相关的方法
    /// </summary>
    public static class Kernel32
    {
        internal const int SW_HIDE = 0;
        internal const int SW_SHOWNORMAL = 1;
        internal const int SW_SHOWMINIMIZED = 2;
        internal const int SW_SHOWMAXIMIZED = 3;
        internal const int SW_SHOWNOACTIVATE = 4;
        internal const int SW_RESTORE = 9;
        internal const int SW_SHOWDEFAULT = 10;
        /*
         * 打开设备,USB设备实际上相当于文件系统的一个文件,通过系统的文件操作API来打开指定路径的文件
         * 
         * @param lpFileName 指向一个以零结尾字符的指针，指定打开或创建文件或设备的名称。
         * @param dwDesiredAccess 访问方式,类型：访问权限,读写可以组合
         * @param dwShareMode这个参数指定共享的方式，为0时不共享（其他人无法访问这个文件）。参数可以取共享标志的按位或组合
         * @param lpSecurityAttributes 指向安全属性结构，如果这个参数为0，则返回的句柄就不能被继承
         * @param dwCreationDisposition 方式:文件打开方式,类型
         * @param dwFlagsAndAttributes 属性，这个参数指定新创建的文件的属性，可以取下列值的组合 FILE_FLAG_WRITE_THROUGH: 设备完成对该文件的写入请求后不会缓存数据：
         *                                                          FileStream.WriteThrough = 0x80000000, Flag to request writing through to disk. 
         *                                         FILE_FLAG_OVERLAPPED :打开的句柄要求支持并发的异步读取和写入-windows重要概念是设备对象的交叠I/O.
         *                                                               有的项目必需进行２个以上的并发的I/O操作　即在发出一个I/O请求后．
         *                                                               在这个I/O操作完成前又发出一个I/O操作的请求，操作系统提供了设备交叠I/O的技术。
         *                                                               对未处理完的I/O操作设备对象为"可用状态"　未处理完的I/O操作数被称为"等待操作数"　
         *                                                               这也正好是交叠I/O需要描述的中心内容.如果该值不指定表示同步
         * @param hTemplateFile 这个参数是一个模板文件的句柄．这个文件必需具有GENERIC_READ访问权限．当新文件被创建时，
         *                      它将被赋予与模板文件相同的扩展属性．这个参数可以为NULL，此时系统不拷贝扩展属性给新的文件．
         *                      如果正在打开的是一个现有的文件，这个参数将被忽略
         *返回:如果函数执行成功，那么返回值是一个设备句柄，请注意：如果句柄在之后的操作中由于种种原因被关闭了，必须重新开启设备，否则所有对句柄的操作都是无效的
        */
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lpFileName"></param>
        /// <param name="dwDesiredAccess"></param>
        /// <param name="dwShareMode"></param>
        /// <param name="lpSecurityAttributes"></param>
        /// <param name="dwCreationDisposition"></param>
        /// <param name="dwFlagsAndAttributes"></param>
        /// <param name="hTemplateFile"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFile", ThrowOnUnmappableChar = true)]
        internal static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            uint lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            int hTemplateFile
);
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal extern static unsafe bool ReadFile(System.IntPtr hFile, void* pBuffer, int nNumberOfBytesToRead, int* lpNumberOfBytesRead, int lpOverlapped);
        /*
        *HANDLE:打开的设备的句柄,由CreateFile返回
        *lpBuffer:缓冲区，写入数据的那个缓冲区的地址
        *nNumberOfBytesToWrite:要写入字节数
        *lpNumberOfBytesWritten:处理要返回的，记录的已经写入了的字节数
        *lpOverLapped:判断是否异步，为空指针时是同步写入，填写一个结构体表示异步写入
        *返回值：布尔型，写入是否成功
       */
        /// <summary>
        /// 
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="nNumberOfBytesToWrite"></param>
        /// <param name="lpNumberOfBytesWritten"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "WriteFile")]
        public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, [In] ref NativeOverlapped lpOverlapped);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="nNumberOfBytesToWrite"></param>
        /// <param name="lpNumberOfBytesWritten"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "WriteFile")]
        public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "CloseHandle")]
        internal static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="hHandle"></param>
        /// <param name="dwMilliseconds"></param>
        /// <returns></returns>
        internal static bool WaitForSingleObject(IntPtr hHandle, int dwMilliseconds)
        {
            return WaitForSingleObjectNative(hHandle, dwMilliseconds) == 0;
        }
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "WaitForSingleObject")]
        private static extern uint WaitForSingleObjectNative(IntPtr hHandle, int dwMilliseconds);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="hHandle"></param>
        /// <param name="lpOverlapped"></param>
        /// <param name="lpNumberOfBytesTransferred"></param>
        /// <param name="bWait"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GetOverlappedResult")]
        internal static extern bool GetOverlappedResult(IntPtr hHandle, ref NativeOverlapped lpOverlapped, ref uint lpNumberOfBytesTransferred,
                                                      bool bWait);


        /*
        *hFile（设备对象的句柄，例如通过 CreateFile返回的句柄）；
        *IpData（返回一个 ﻿HIDP_PREPARSED_DATA type 的缓冲区指针）；
        *返回值:BOOLEAN 类型，函数执行是否成功。
        */
        /// <summary>
        /// 
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpData"></param>
        /// <returns></returns>
        [DllImport("hid.dll", SetLastError = true, EntryPoint = "HidD_GetPreparsedData")]
        internal static extern bool HidD_GetPreparsedData(IntPtr hFile, out IntPtr lpData);
        /*
        *Pdata(HidD_GetPreparsedData返回的PHIDP_PREPARSED_DATA)
        *oCaps (无类型,返回一个Hidcaps结构用户信息表)
        *返回结果:函数执行的结果(NTSTATUS类型)
        */
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lpData"></param>
        /// <param name="oCaps"></param>
        /// <returns></returns>
        [DllImport("hid.dll", SetLastError = true, EntryPoint = "HidP_GetCaps")]
        internal static extern int HidP_GetCaps(IntPtr lpData, out HidCaps oCaps);
        /* 函数功能:Frees the top-level collection pre-parsed data associated with a top-level collection(tlc) instance when it is no longer needed
        * lpData(HidD_GetPreparsedData返回的PHIDP_PREPARSED_DATA类型)
        */
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        [DllImport("hid.dll", SetLastError = true, EntryPoint = "HidD_FreePreparsedData")]
        internal static extern bool HidD_FreePreparsedData(ref IntPtr pData);


        /// <summary>
        /// 
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nCmdShow"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        internal static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        internal static string GetSysErrMsg(int errCode)
        {
            IntPtr lpMsgBuf = IntPtr.Zero;
            return @"errorCode:" + errCode.ToString();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal static string GetLastError()
        {
            var Error_Code = Marshal.GetLastWin32Error();
            return GetSysErrMsg(Error_Code);
        }
    }
}
