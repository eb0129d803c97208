/*
 * Decides whether a newer build is available and hands control to the external updater.
 * IsNeedUpdate downloads AppInfo.json from the configured remote directory, reads the local copy
 * in the updater folder, and compares their file lists by name and MD5. It stores the remote info
 * and the changed files on the instance, so GetLatestAppInfo and GetNewFiles return null until
 * IsNeedUpdate has run on that same instance. StartUpdater then launches Updater.exe with the
 * ForceUpdate argument and shuts the desktop app down. Failures while reading either info file are
 * logged and become null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using norlenex.Util;
using Utils;

namespace Norlenex.Update
{
    /// <summary>
    /// 应用管理类
    /// </summary>
    public class AppManager
    {
        #region Variables

        /// <summary>
        /// 远程目录配置key
        /// </summary>
        static readonly string RemoteDirectoryConfigKey = "RemoteAppInfoDirectory";

        /// <summary>
        /// 升级程序的目录名
        /// </summary>
        static readonly string UpdaterDirectoryName = "UpdaterV8";

        /// <summary>
        /// 服务器应用信息文件的路径
        /// 该文件描述了服务器端最新的应用的信息
        /// 从配置文件(Updater.exe.config)中读取获得
        /// </summary>
        public readonly static string RemoteDirectory = "";

        /// <summary>
        /// 临时目录
        /// </summary>
        static readonly string TempDirectoryPath = "";

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before the class is first used; the remote directory comes from the app
        /// settings of Updater.exe inside the updater folder, not from this application's own
        /// configuration.
        /// </summary>
        static AppManager()
        {
            RemoteDirectory = ConfigUtil.GetAppSettingValue(Path.Combine(EnvironmentUtil.GetAppBaseDir(), UpdaterDirectoryName, "Updater.exe"), RemoteDirectoryConfigKey);
            TempDirectoryPath = EnvironmentUtil.GetAppTempDir(false);
        }

        #endregion

        #region Private Variables
        /// <summary>
        /// Set by IsNeedUpdate; it stays null when the remote file could not be downloaded or
        /// parsed.
        /// </summary>
        private AppInfo _latestAppInfo;
        /// <summary>
        /// Changed files from the last IsNeedUpdate call: an empty list when the remote info is
        /// missing, or the remote list itself when no local info exists.
        /// </summary>
        private List<AppFile> _newFiles;
        #endregion

        #region Public Methods

        /// <summary>
        /// 获取最新版本的应用
        /// </summary>
        /// <returns></returns>
        public AppInfo GetLatestAppInfo()
        {
            return _latestAppInfo;
        }

        /// <summary>
        /// 获取新文件
        /// </summary>
        /// <returns></returns>
        public List<AppFile> GetNewFiles()
        {
            return _newFiles;
        }

        /// <summary>
        /// 检查是否需要更新
        /// </summary>
        /// <returns></returns>
        public bool IsNeedUpdate()
        {
            //1. 下载远程版本信息文件
            _latestAppInfo = GetRemoteAppInfo();

            //2. 判断本地版本信息文件是否存在
            //存档在(应用程序)/UpdaterV8/AppInfo.json文件
            AppInfo localAppInfo = GetLocalAppInfo();

            //3. 比较远程和本地文件的MD5
            _newFiles = GetDifferentFiles(_latestAppInfo, localAppInfo);

            //有更新的文件，有新版本需要升级
            if (_newFiles != null && _newFiles.Count > 0)
            {
                // An update is reported only when files differ and the local version is absent or
                // lower; with remote VersionNumber 5 and local 5, a changed MD5 still gives false.
                // _latestAppInfo cannot be null here, because a null remote info yields an empty
                // list.
                if (localAppInfo == null)
                    return true;

                if (localAppInfo.VersionNumber < _latestAppInfo.VersionNumber)
                    return true;
            }

            return false;
        }

        #region 远程应用信息

        /// <summary>
        /// 获取最新应用程序信息
        /// </summary>
        /// <returns></returns>
        public static AppInfo GetRemoteAppInfo()
        {
            try
            {
                // Built by plain concatenation, so the configured directory must end with a
                // separator such as "/" for the URL to name the file.
                string url = RemoteDirectory + "AppInfo.json";
                var json = WebClientUtil.Download(url);
                if (!string.IsNullOrWhiteSpace(json))
                    return JsonUtil.Deserialize<AppInfo>(json);
            }
            catch (Exception ex)
            {
                // Any download or parse failure is logged and the caller gets null, which
                // IsNeedUpdate turns into no update.
                LogUtil.Log(ex);
            }

            return null;
        }

        #endregion

        #region 本地应用信息

        /// <summary>
        /// 获取本地应用程序信息
        /// </summary>
        /// <returns></returns>
        public static AppInfo GetLocalAppInfo()
        {
            try
            {
                var path = GetLocalAppInfoFilePath();
                // A missing or blank file gives null, and GetDifferentFiles then treats every
                // remote file as new.
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path, Encoding.UTF8);
                    if (!string.IsNullOrWhiteSpace(json))
                        return JsonUtil.Deserialize<AppInfo>(json);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }

            return null;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// 应用信息文件路径
        /// </summary>
        /// <returns></returns>
        static string GetLocalAppInfoFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetAppBaseDir(), UpdaterDirectoryName, "AppInfo.json");
        }

        #endregion

        #region 差异文件

        static List<AppFile> GetDifferentFiles(AppInfo newAppInfo, AppInfo oldAppInfo)
        {
            var list = new List<AppFile>();
            if (newAppInfo == null || newAppInfo.Files == null)
                return list;

            if (oldAppInfo == null || oldAppInfo.Files == null)
                return newAppInfo.Files;

            // Keyed by file name; a duplicate or null name in the local list makes ToDictionary
            // throw, and nothing here catches it, so the exception reaches the caller of
            // IsNeedUpdate.
            var localAppFiles = oldAppInfo.Files.ToDictionary(f => f.Name, f => f);
            // Only names in the remote list are checked, so files that exist locally but not
            // remotely are never reported.
            foreach (var f in newAppInfo.Files)
            {
                if (localAppFiles.ContainsKey(f.Name) == false)
                {
                    list.Add(f);
                }
                else
                {
                    var localFile = localAppFiles[f.Name];

                    // Ordinal, case-sensitive comparison: the same hash written in a different
                    // letter case counts as a change.
                    if (f.MD5 != localFile.MD5)
                        list.Add(f);
                }
            }

            return list;
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// 启动升级程序并关闭软件
        /// </summary>
        public static void StartUpdater()
        {
            try
            {
                //判断系统版本，Vista以上有提示权限
                var version = Environment.OSVersion.Version;

                //启动更新程序
                ProcessStartInfo info = new ProcessStartInfo();
                // The same path the static constructor reads its configuration from.
                info.FileName = Path.Combine(EnvironmentUtil.GetAppBaseDir(), UpdaterDirectoryName, "Updater.exe");
                info.WorkingDirectory = Path.GetDirectoryName(info.FileName);

                //Vista以上的系统，需要权限
                if (version.Major >= 6)
                {
                    info.Verb = "runas";
                }

                info.Arguments = "ForceUpdate";

                // If the start throws, for example when elevation is refused, the shutdown that
                // follows is skipped and the error is only logged, so the app keeps running; after
                // a successful start the app closes only when an Avalonia classic desktop lifetime
                // is current.
                Process.Start(info);

                (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Shutdown();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        #endregion
    }
}
