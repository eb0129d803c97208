/*
 * Dialog telling the user that no update is needed; it exposes the current version for display.
 */
using System;
using System.Reflection;
using System.Windows;

namespace Norlenex.Update
{
    /// <summary>
    /// 不需要更新视图
    /// </summary>
    public partial class NoNeedUpdateView : WPF.Windows.SimpleWindow
    {
        #region Control Methods

        public NoNeedUpdateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 当前版本号
        /// </summary>
        public string CurrentVersion
        {
            // Computed on every read, so each access reads the local info file again.
            get
            {
                return GetCurrentVersion();
            }
        }

        string GetCurrentVersionFromLocalVersionInfo()
        {
            var local = AppManager.GetLocalAppInfo();
            if (local != null)
            {
                return local.VersionName;
            }

            return string.Empty;
        }

        string GetCurrentVersionFromAssembly()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string GetCurrentVersion()
        {
            string version = GetCurrentVersionFromLocalVersionInfo();
            if (string.IsNullOrWhiteSpace(version))
            {
                return GetCurrentVersionFromAssembly();
            }

            return version;
        }

        #endregion

    }

}
