using System.IO;
using System.Linq;

namespace norlenex.Util;

/// <summary>
/// 单实例相关路径与命名规范（使用临时目录，避免在 AppContext.BaseDirectory 下产生文件）
/// </summary>
public static class SingleInstancePaths
{
    private const string AppName = "norlenex.Editor";

    /// <summary>
    /// /tmp/norlenex.Editor-&lt;用户名&gt;
    /// </summary>
    public static string Directory
    {
        get
        {
            var user = Sanitize(System.Environment.UserName);
            // One directory per user name, so different accounts do not share a lock or socket.
            // The base is fixed at "/tmp".
            return Path.Combine("/tmp", AppName + "-" + user);
        }
    }

    /// <summary>
    /// 文件锁路径（不参与程序正常退出的资源分配；进程退出后由 OS 释放句柄）
    /// </summary>
    public static string LockFilePath => Path.Combine(Directory, "singleinstance.lock");

    /// <summary>
    /// Unix Domain Socket 路径
    /// </summary>
    public static string SocketFilePath => Path.Combine(Directory, "singleinstance.sock");

    /// <summary>
    /// Linux 抽象 Socket 名称（非文件系统路径，不产生任何文件）
    /// </summary>
    public static string AbstractSocketName => "\0" + AppName + "." + Sanitize(System.Environment.UserName);

    private static string Sanitize(string name)
    {
        // A blank user name becomes "user". Each character invalid in a file name becomes '_', so
        // "a/b" becomes "a_b".
        if (string.IsNullOrWhiteSpace(name))
            return "user";

        var invalid = Path.GetInvalidFileNameChars();
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }
}
