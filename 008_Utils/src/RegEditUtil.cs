/*
 * Registers a file extension under HKEY_CLASSES_ROOT so the shell opens it with a given executable
 * and shows a given icon. SetClassesRoot first reads the existing entry and returns early if the
 * command and icon already match. Otherwise, without administrator rights, it relaunches the
 * current executable elevated with restartArgs and shuts this instance down. With rights, it
 * writes the keys and calls RefreshFileAssociation so the shell reloads associations. Errors are
 * logged, not thrown.
 */
using Utils.PInvoke;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;

namespace Utils
{
    public class RegEditUtil
    {


        /// <summary>
        /// 设置文件打开方式;Logo.ico在资源库Puty\Bin中,卸载时删除文件夹
        /// </summary>
        /// <param name="exePath">文件打开方式默认执行的exe</param>
        /// <param name="fileClass">文件打开方式的后缀</param>
        /// <param name="fileLogoPath">文件打开方式对应的logo</param>
        public static void SetClassesRoot(string exePath, string fileClass, string fileLogoPath, string restartArgs = "")
        {
            try
            {
                // Nothing is registered unless both an executable and an extension are given.
                if (string.IsNullOrEmpty(exePath) || string.IsNullOrEmpty(fileClass))
                {
                    return;
                }

                // The default icon is Logo.ico beside the executable, used when fileLogoPath is
                // blank. Example: exePath C:\App\app.exe and fileClass lbl give key .lbl, logo
                // C:\App\Logo.ico and command "C:\App\app.exe" "%1".
                string logoPath = Path.Combine(Path.GetDirectoryName(exePath), "Logo.ico");
                string keyValueFileType = "." + fileClass;
                // %1 stays literal here; the shell replaces it with the opened file's path.
                string cmdIconValuePath = string.Format(@"""{0}"" ""{1}""", exePath, "%1");

                Process currProcess = Process.GetCurrentProcess();

                RegistryKey parentKey = Registry.ClassesRoot.OpenSubKey(keyValueFileType);
                if (null != parentKey)
                {
                    try
                    {
                        RegistryKey iconSubKey = parentKey.OpenSubKey("DefaultIcon");
                        RegistryKey iconCmdKey = parentKey.OpenSubKey(@"shell\open\command");
                        object iconPathObj = null;
                        object iconCmdObj = null;

                        if (null != iconSubKey)
                        {
                            iconPathObj = iconSubKey.GetValue("");
                        }
                        if (null != iconCmdKey)
                        {
                            iconCmdObj = iconCmdKey.GetValue("");
                        }
                        // The method returns early only when the open command already matches and
                        // the icon equals the requested one, or equals the default logo when none
                        // is requested. Any difference falls through to rewriting the entry.
                        if (iconCmdObj != null && iconCmdObj.ToString() == cmdIconValuePath)
                        {
                            if (iconPathObj != null)
                            {

                                //如果设置的Logo包和默认logo重叠
                                if (iconPathObj.ToString() == fileLogoPath
                                    || (string.IsNullOrWhiteSpace(fileLogoPath) && iconPathObj.ToString() == logoPath))
                                {
                                    return;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The read-only handle is closed before parentKey is reused below for the
                        // writable key.
                        parentKey.Close();
                    }
                }

                //判断当前登录用户是否为管理员
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // Writing under HKEY_CLASSES_ROOT happens only from an elevated process; otherwise
                // the current executable is started again with elevation.
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    //创建启动信息
                    ProcessStartInfo pro = new ProcessStartInfo();
                    //设置运行文件
                    pro.FileName = currProcess.MainModule.FileName;
                    pro.Domain = AppDomain.CurrentDomain.BaseDirectory;
                    //指定应用程序的工作目录
                    pro.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    //设置启动动作,确保以管理员身份运行
                    pro.Verb = "runas";
                    // restartArgs becomes the command line of the elevated instance.
                    pro.Arguments = restartArgs;

                    pro.WindowStyle = ProcessWindowStyle.Hidden;

                    // With the runas verb, Process.Start asks for elevation through UAC. If the
                    // user declines, it throws, the outer catch logs the error, and this instance
                    // keeps running.
                    Process.Start(pro);
                    // Application.Current is null when no WPF application is running; in that case
                    // only the main window is asked to close.
                    if (Application.Current != null)
                    {
                        Application.Current.Shutdown();
                    }
                    currProcess.CloseMainWindow();

                    return;
                }

                // CreateSubKey opens the key for writing and creates it if it is absent.
                parentKey = Registry.ClassesRoot.CreateSubKey(keyValueFileType);
                parentKey.SetValue("", "Norlenex Label");
                parentKey.SetValue("Content Type", "text/plain");
                // The default value of DefaultIcon is the icon path the shell shows for files of
                // this type.
                RegistryKey subKey = parentKey.CreateSubKey("DefaultIcon");
                if (string.IsNullOrWhiteSpace(fileLogoPath))
                {
                    fileLogoPath = logoPath;
                }
                subKey.SetValue("", fileLogoPath);
                subKey = parentKey.CreateSubKey(@"shell\open\command");
                subKey.SetValue("", cmdIconValuePath);
                parentKey.Close();

                // Called only after a write, so the skip paths above send no notification.
                RefreshFileAssociation();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Raises SHCNE_ASSOCCHANGED through SHChangeNotify so the shell reloads file associations.
        /// The two item pointers are passed as zero. Failures are logged.
        /// </summary>
        public static void RefreshFileAssociation()
        {
            try
            {
                //刷新文件关联
                Shell32.SHChangeNotify(HChangeNotifyEventID.SHCNE_ASSOCCHANGED, HChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

    }
}
