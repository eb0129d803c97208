/*
 * Entry point for update checks; it returns at once when the app-wide IsUpdateEnabled setting is
 * off. With showProgressView the check runs inside the modal CheckUpdateView, which blocks the
 * caller until it closes. Otherwise it runs on a background thread, and when an update is found it
 * asks the user on the UI thread before starting the updater.
 */
using System;
using System.Windows;
using System.Threading;
using Utils;
namespace Norlenex.Update
{
    /// <summary>
    /// Updater工具
    /// 兼容多个更新方式
    /// </summary>
    public class UpdateUtil
    {
        #region Public Methods
        /// <summary>
        /// Overwritten on each silent call; threads started earlier keep running.
        /// </summary>
        static Thread _checkUpdateThread;

        /// <summary>
        /// 开启检查更新
        /// </summary>
        /// <param name="showProgressView">是否显示进度界面</param>
        public static void StartCheckUpdate(bool showProgressView=false)
        {
            if (norlenex.Util.AppConfigManager.CurrentAppInfo.IsUpdateEnabled == false)
                return;

            if (showProgressView)
            {
                //检查更新视图
                var view = new CheckUpdateView();
                // WPF windows must be created on an STA thread, so this path has to be called from
                // the UI thread.
                view.Owner = Application.Current.MainWindow;
                view.ShowDialog();
            }
            else
            {
                _checkUpdateThread = new Thread(CheckUpdate);
                _checkUpdateThread.IsBackground = true;
                _checkUpdateThread.Start();
            }

        }

        static void CheckUpdate()
        {
            //是否开启自动更新

            bool isAutoCheckUpdate = true;
            isAutoCheckUpdate = false;
            if (isAutoCheckUpdate)
            {
                AppManager manager = new AppManager();
                bool isNeedUpdate = manager.IsNeedUpdate();
                // Dispatcher.Invoke blocks this worker until the user answers. The try/catch logs
                // any failure from showing the box or starting the updater, so it does not escape
                // on the UI thread.
                if (isNeedUpdate == true)
                {
                    //在UI线程同步做
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            var result = WPF.Windows.CustomMessageBox.Show(norlenex.Util.ResourceUtil.GetString("Updater.NeedUpdateTip"), norlenex.Util.ResourceUtil.GetString("MessageBox.Tip"), MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                //开始更新程序
                                AppManager.StartUpdater();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex);
                        }
                    }));
                }
            }
        }

        #endregion

    }
}
