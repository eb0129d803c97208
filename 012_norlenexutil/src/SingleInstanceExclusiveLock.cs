/*
 * Cross-process lock held by keeping a file open with FileShare.None. TryAcquire returns an
 * instance when the open succeeds. It returns null when another process holds the file, access is
 * denied or the path is blank. The lock lasts until Dispose closes the stream.
 */
using System;
using System.IO;

namespace norlenex.Util;

/// <summary>
/// 基于文件句柄的进程间排他锁。进程退出时由 OS 自动释放，无残留副作用。
/// </summary>
public sealed class SingleInstanceExclusiveLock : IDisposable
{
    private FileStream? _stream;
    private bool _disposed;

    private SingleInstanceExclusiveLock(FileStream stream)
    {
        _stream = stream;
    }

    /// <summary>
    /// 尝试获取排他锁。成功返回锁实例，失败返回 null。
    /// </summary>
    public static SingleInstanceExclusiveLock? TryAcquire(string lockFilePath)
    {
        if (string.IsNullOrWhiteSpace(lockFilePath))
            return null;

        try
        {
            var dir = Path.GetDirectoryName(lockFilePath);
            // GetDirectoryName gives an empty string for a bare file name, so no directory is
            // created in that case.
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            // OpenOrCreate reuses a lock file left on disk, so an existing file does not by itself
            // cause a failure.
            var stream = new FileStream(
                lockFilePath,
                FileMode.OpenOrCreate,
                FileAccess.ReadWrite,
                FileShare.None);

            return new SingleInstanceExclusiveLock(stream);
        }
        catch (IOException)
        {
            // 文件被其他进程独占
            return null;
        }
        catch (UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Dispose()
    {
        // Repeated Dispose calls do nothing after the first.
        if (_disposed)
            return;

        _disposed = true;
        try
        {
            _stream?.Dispose();
        }
        catch
        {
            // ignore
        }

        _stream = null;
    }
}
