/*
 * Wraps common file operations so that failures are logged and reported as false, or ignored,
 * instead of being thrown. It checks file names against the platform's invalid characters, opens
 * Explorer with a file selected, deletes files, renames them within their folder, and copies them
 * with optional creation of the destination folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
namespace Utils
{
    public static class FileUtil
    {
        /// <summary>
        /// 是否为合法的文件名
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsValidFileName(string fileName)
        {
            try
            {
                bool flag = true;
                if (string.IsNullOrEmpty(fileName))
                {
                    flag = false;
                    return flag;
                }
                // A name passes when none of its characters is in Path.GetInvalidFileNameChars().
                // Separators such as '\\' and '/' are in that set, so paths are rejected.
                foreach (char chIn in fileName)
                {
                    if (Path.GetInvalidFileNameChars().Contains(chIn))
                    {
                        flag = false;
                        break;
                    }
                }
                return flag;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 定位到文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void LocationFile(string filePath)
        {
            try
            {
                if (filePath == null)
                    return;
                // The /select switch with the quoted path opens the containing folder with the
                // file highlighted. The call does not wait for Explorer.
                Process.Start("explorer.exe", $"/select, \"{filePath}\"");
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFile(string filePath)
        {
            try
            {
                if (filePath == null)
                    return;
                if (!File.Exists(filePath))
                    return;
                // Resetting attributes clears read-only, which would otherwise make File.Delete
                // fail.
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        public static bool RenameFile(string filePath, string newFileName)
        {
            try
            {
                if (filePath == null || newFileName == null)
                    return false;
                // newFileName is joined to the original file's directory, so a plain name keeps
                // the file in the same folder.
                string newPath = Path.Combine(Path.GetDirectoryName(filePath), newFileName);
                if (!File.Exists(filePath))
                    return false;
                // An existing target makes the method return false instead of overwriting it.
                if (File.Exists(newPath))
                    return false;//文件名被占用
                FileInfo fi = new FileInfo(filePath);
                fi.MoveTo(newPath);
                // Success is confirmed by the target existing after the move.
                return File.Exists(newPath);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 拷贝文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        public static bool CopyFile(string filePath, string newFileName,bool overwrite=false,bool autoCreateNewDir=true)
        {
            try
            {
                #region 自动创建新目录
                try
                {
                    if (autoCreateNewDir)
                    {
                        // GetDirectoryName of a bare file name returns an empty string, and
                        // CreateDirectory then throws. The empty catch ignores that, as it does
                        // any failure here, and leaves File.Copy to report the problem.
                        var dir = Path.GetDirectoryName(newFileName);
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir); //不存在此目录-->创建
                    }
                }
                catch
                {
                }
                #endregion

                // With overwrite false, an existing destination makes File.Copy throw, which is
                // logged and returns false.
                File.Copy(filePath, newFileName, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                return false;
            }
        }
    }
}
