/*
 * Static file helpers: validate a file name, find an existing folder to start a dialog in, reveal
 * a file in the system file manager, and delete, rename or copy files. Every method catches its
 * own exceptions. Most report them through Log.Error and return false or do nothing, while
 * GetExistingStartFolder returns null without logging.
 */
using norlenex.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace norlenex.util
{
    /// <summary>
    /// 文件操作工具类
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// 验证文件名是否有效
        /// </summary>
        public static bool IsValidFileName(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                    return false;
                foreach (var c in fileName)
                {
                    // A name fails if any character is in the platform's invalid file-name set,
                    // which differs between Windows and Unix-like systems.
                    if (Path.GetInvalidFileNameChars().Contains(c))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 获取可作为打开对话框默认目录的路径，若文件不存在则取上一级目录
        /// </summary>
        public static string GetExistingStartFolder(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return null;

                // 如果路径本身是文件夹，直接返回
                if (Directory.Exists(path))
                    return Path.GetFullPath(path);
                // An existing file yields its folder. A missing path yields the folder part of its
                // text, which is used only if that folder exists. Example: "C:\data\gone.txt"
                // returns "C:\data" when that folder is present. Relative results are resolved
                // against the current directory.
                string parentDir = File.Exists(path)
                    ? Path.GetDirectoryName(Path.GetFullPath(path))
                    : Path.GetDirectoryName(path);

                if (!string.IsNullOrEmpty(parentDir) && Directory.Exists(parentDir))
                    return Path.GetFullPath(parentDir);
                return null;
            }
            catch
            {
                // Paths that make the Path or Directory calls throw also give null.
                return null;
            }
        }

        /// <summary>
        /// 定位到指定文件
        /// </summary>
        public static void LocationFile(string filePath)
        {
            try
            {
                if (filePath == null)
                    return;
                if (!File.Exists(filePath))
                    return;
                // On Windows, Explorer opens with the file selected. On Linux and macOS the
                // containing folder is opened with nothing selected, and on other systems nothing
                // happens.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    Process.Start("explorer.exe", $"/select, \"{filePath}\"");
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    Process.Start("xdg-open", new[] { Path.GetDirectoryName(filePath) });
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    Process.Start("open", new[] { Path.GetDirectoryName(filePath) });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 删除指定文件
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            try
            {
                if (filePath == null)
                    return;
                if (!File.Exists(filePath))
                    return;
                // Attributes are reset first because File.Delete throws for a read-only file on
                // Windows.
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="newFileName">新文件名</param>
        public static bool RenameFile(string filePath, string newFileName)
        {
            try
            {
                if (filePath == null || newFileName == null)
                    return false;
                // The new name is joined to the source file's folder, so the file stays in place
                // unless newFileName is rooted, in which case Path.Combine uses it alone.
                var newFilePath = Path.Combine(Path.GetDirectoryName(filePath), newFileName);
                if (!File.Exists(filePath))
                    return false;
                // An existing target makes the rename return false instead of overwriting.
                if (File.Exists(newFilePath))
                    return false;
                var fileInfo = new FileInfo(filePath);
                fileInfo.MoveTo(newFilePath);
                // Success is confirmed by checking that the new path exists after the move.
                return File.Exists(newFilePath);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 复制文件到指定目录
        /// </summary>
        /// <param name="filePath">源文件路径</param>
        /// <param name="newFileName">目标文件路径</param>
        /// <param name="overwrite">是否覆盖目标文件</param>
        /// <param name="autoCreateNewDir">是否自动创建目标目录</param>
        public static bool CopyFile(string filePath, string newFileName, bool overwrite = false, bool autoCreateNewDir = true)
        {
            try
            {
                // Failures in creating the directory are swallowed here, so File.Copy is the one
                // that reports the problem.
                try
                {
                    if (autoCreateNewDir)
                    {
                        string newDir = Path.GetDirectoryName(newFileName);
                        if (!Directory.Exists(newDir))
                            Directory.CreateDirectory(newDir);
                    }
                }
                catch { }
                // With overwrite false, an existing destination makes File.Copy throw, which is
                // logged and returns false.
                File.Copy(filePath, newFileName, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }
    }
}
