using System;
using System.Runtime.InteropServices;

namespace Utils.PInvoke
{
    /// <summary>
    /// shell32.dll calls (Windows). RegEditUtil tells the shell that file associations changed;
    /// where there is no shell32 the call throws and the caller logs it.
    /// </summary>
    public static class Shell32
    {
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);
    }

    /// <summary>
    /// Events for SHChangeNotify.
    /// </summary>
    [Flags]
    public enum HChangeNotifyEventID
    {
        SHCNE_ASSOCCHANGED = 0x08000000,
    }

    /// <summary>
    /// How SHChangeNotify reads its items.
    /// </summary>
    [Flags]
    public enum HChangeNotifyFlags
    {
        SHCNF_IDLIST = 0x0000,
    }
}
