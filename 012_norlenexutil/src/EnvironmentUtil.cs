/*
 * Answers environment questions and builds the application's directory layout. Paths grow from two
 * roots: the program's base directory, and a per-user data home taken from XDG_DATA_HOME or the
 * user profile. Under the data home sit Norlenex/NorlenexPrint and the older
 * Norlenex/NorlenexEditor. The directory methods build on each other and pass autoCreate down; the
 * current per-user ones default to creating folders, while the program-side and old ones do not.
 * The class also checks a process name once, reads the Environment setting and reports private
 * memory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Utils;

namespace norlenex.Util
{
    public static class EnvironmentUtil
    {
        private static bool? _isLDRunning = null;

        /// <summary>
        /// 判断雷鸟是否在运行
        /// </summary>
        /// <returns></returns>
        public static bool IsLDRunning()
        {
            // The result is cached after the first call, so a process that starts or stops later
            // is not reflected.
            if (_isLDRunning == null)
            {
                // Matches processes by the exact name LdTerm; any count above zero counts as
                // running.
                var processes = Process.GetProcessesByName("LdTerm");
                _isLDRunning = processes != null && processes.Length > 0;
            }
            return (bool)_isLDRunning;
        }

        /// <summary>
        /// 解析是不是测试环境
        /// </summary>
        /// <returns></returns>
        public static bool IsTest()
        {
            try
            {
                // A null value compares as false, and a failure while reading configuration is
                // logged and also gives false.
                string env = ConfigUtil.GetAppSettingValue("Environment");
                return "Test".Equals(env, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Log.Error($"Error: {ex}");
            }
            return false;
        }

        /// <summary>
        /// 旧AppDomain名称
        /// </summary>
        /// <returns></returns>
        public static string GetOldAppDomainName()
        {
            // This fixed name forms the older per-user directory under Norlenex.
            return "NorlenexEditor";
        }

        /// <summary>
        /// 新AppDomain名称
        /// </summary>
        /// <returns></returns>
        public static string GetAppDomainName()
        {
            return "NorlenexPrint";
        }
        
        /// <summary>
        /// 程序根目录
        /// </summary>
        /// <returns></returns>
        public static string GetAppBaseDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 获取用户数据根目录（XDG_DATA_HOME，未设置时为 用户目录/.local/share）
        /// </summary>
        /// <returns></returns>
        public static string GetUserDataHome()
        {
            string dataHome = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // XDG_DATA_HOME is used only when it is set and fully qualified, so a relative value
            // is ignored. Example: when it is unset and the user profile is /home/u, the result is
            // /home/u/.local/share.
            if (string.IsNullOrWhiteSpace(dataHome) || !Path.IsPathFullyQualified(dataHome))
            {
                string userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                if (string.IsNullOrWhiteSpace(userProfile))
                {
                    // Falls back to the program directory when no user profile is available,
                    // giving BaseDir/.local/share.
                    userProfile = GetAppBaseDir();
                }
                dataHome = Path.Combine(userProfile, ".local", "share");
            }
            return dataHome;
        }

        /// <summary>
        /// 获取 用户数据/应用环境/ 目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetUserDataBaseDir(bool autoCreate = false)
        {
            // Example: with data home /home/u/.local/share this gives
            // /home/u/.local/share/Norlenex/NorlenexPrint.
            var baseDir = Path.Combine(GetUserDataHome(), "Norlenex", GetAppDomainName());
            // The non-short-circuit & always checks whether the folder exists; only the creation
            // depends on the flag.
            if (!Directory.Exists(baseDir) & autoCreate)
            {
                Directory.CreateDirectory(baseDir);
            }
            return baseDir;
        }

        /// <summary>
        /// 获取旧的文档基础目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetOldDocBaseDir(bool autoCreate = false)
        {
            var baseDir = Path.Combine(GetUserDataHome(), "Norlenex", GetOldAppDomainName());
            if (!Directory.Exists(baseDir) & autoCreate)
            {
                Directory.CreateDirectory(baseDir);
            }
            return baseDir;
        }

        /// <summary>
        /// 获取文档基础目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetDocBaseDir(bool autoCreate = true)
        {
            // Unlike GetUserDataBaseDir, this defaults to creating the directory.
            return GetUserDataBaseDir(autoCreate);
        }


        private static readonly string _dataFolder = "Data";

        /// <summary>
        /// 获取 程序/Data/ 目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetAppDataDir(bool autoCreate = false)
        {
            var dataDir = Path.Combine(GetAppBaseDir(), _dataFolder);
            if (!Directory.Exists(dataDir) & autoCreate)
            {
                Directory.CreateDirectory(dataDir);
            }
            return dataDir;
        }

        /// <summary>
        /// 获取旧文档Data路径/用户根目录/应用环境/Data/ 目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetOldDocDataDir(bool autoCreate = false)
        {
            // autoCreate is passed to the base lookup too, so the parent folder is handled by the
            // same flag.
            var dataDir = Path.Combine(GetOldDocBaseDir(autoCreate), _dataFolder);
            if (!Directory.Exists(dataDir) & autoCreate)
            {
                Directory.CreateDirectory(dataDir);
            }
            return dataDir;
        }

        /// <summary>
        /// 获取文档Data路径/用户根目录/应用环境/Data/ 目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetDocDataDir(bool autoCreate = true)
        {
            var dataDir = Path.Combine(GetDocBaseDir(autoCreate), _dataFolder);
            if (!Directory.Exists(dataDir) & autoCreate)
            {
                Directory.CreateDirectory(dataDir);
            }
            return dataDir;
        }

        private static readonly string _tempFolder = "Temp";


        /// <summary>
        /// 获取 程序/Temp/ 目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetAppTempDir(bool autoCreate = false)
        {
            // The program-side Temp folder sits under the base directory and is created only on
            // request.
            var dataDir = Path.Combine(GetAppBaseDir(), _tempFolder);
            if (!Directory.Exists(dataDir) & autoCreate)
            {
                Directory.CreateDirectory(dataDir);
            }
            return dataDir;
        }

        /// <summary>
        /// 获取 用户根目录/应用环境/Temp/ 目录
        /// </summary>
        /// <param name="autoCreate"></param>
        /// <returns></returns>
        public static string GetDocTempDir(bool autoCreate = true)
        {
            var dataDir = Path.Combine(GetDocBaseDir(autoCreate), _tempFolder);
            if (!Directory.Exists(dataDir) & autoCreate)
            {
                Directory.CreateDirectory(dataDir);
            }
            return dataDir;
        }

        /// <summary>
        /// The old and new login files share this name and differ only in folder: the program Data
        /// folder versus the per-user Data folder.
        /// </summary>
        private static readonly string _loginInfoFileName = "LoginInfo.json";
        public static string GetOldLoginInfoFileName()
        {
            // Uses the program Data folder without creating it.
            return Path.Combine(GetAppDataDir(), _loginInfoFileName);
        }
        public static string GetLoginInfoFileName()
        {
            // GetDocDataDir is called with its default, so asking for this path creates the
            // per-user Data folder if it is missing.
            return Path.Combine(GetDocDataDir(), _loginInfoFileName);
        }
        
        /// <summary>
        /// 获取当前进程占用的内存
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public static double GetProcessMemory(Process process = null)
        {
            try
            {
                // With no argument, the current process is measured.
                if (process == null)
                {
                    process = Process.GetCurrentProcess();
                }
                // PrivateMemorySize64 is in bytes, and dividing by 1024 twice gives mebibytes; for
                // example, 52428800 bytes returns 50.0.
                return process.PrivateMemorySize64 / 1024.0 / 1024;
            }
            catch(Exception ex)
            {
                Log.Error($"Error: {ex}");
                // Any failure while reading the process is logged and reported as 0.
                return 0;
            }
            
        }
    }
}
