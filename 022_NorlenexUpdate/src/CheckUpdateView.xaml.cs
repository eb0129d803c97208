/*
 * Modal window that runs the update check on a background thread, then closes itself and either
 * offers to start the updater or shows NoNeedUpdateView. The worker reaches the UI only through
 * Dispatcher.BeginInvoke. The _isCanceled flag, set by the Cancel button, keeps any result from
 * being shown.
 */
using norlenex.Util;
using System;
using System.Threading;
using System.Windows;

namespace Norlenex.Update
{
    /// <summary>
    /// 检查更新视图
    /// </summary>
    public partial class CheckUpdateView : WPF.Windows.SimpleWindow
    {
        #region Variables

        Thread _checkUpdateThread;
        bool _isCanceled = false;

        #endregion

        #region Control Methods

        public CheckUpdateView()
        {
            InitializeComponent();
            this.CancelButton.Click += CancelButton_Click;
            // The thread starts in the constructor, before the caller shows the window, so the
            // check may already be running or finished by then; its posted actions run once the UI
            // thread processes them.
            StartCheckUpdate();
        }

        #endregion

        #region Public Methods

        void StartCheckUpdate()
        {
            _checkUpdateThread = new Thread(CheckUpdate);
            // A background thread, so a check stuck on the download does not keep the process
            // alive after the app exits.
            _checkUpdateThread.IsBackground = true;
            _checkUpdateThread.Start();
        }

        #endregion

        #region Private Methods

        void CheckUpdate()
        {
            AppManager manager = new AppManager();
            bool isNeedUpdate = manager.IsNeedUpdate();
            //在弹出提示框的时，如果不是取消更新操作
            if (isNeedUpdate == true && _isCanceled == false)
            {
                // The flag is tested before posting, so once posted this action runs even if
                // Cancel is pressed afterwards.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //关闭本窗体
                    this.Close();

                    var result = WPF.Windows.CustomMessageBox.Show(norlenex.Util.ResourceUtil.GetString("Updater.NeedUpdateTip"), norlenex.Util.ResourceUtil.GetString("MessageBox.Tip"), MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        //开始更新程序
                        AppManager.StartUpdater();
                    }
                }));
            }
            else if (isNeedUpdate == false && _isCanceled == false)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Close();
                    //显示无需更新信息

                    var view = new NoNeedUpdateView();
                    view.Owner = Application.Current.MainWindow;
                    view.ShowDialog();
                }));
            }
        }

        #endregion


        #region Event Handlers

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only marks the result as unwanted; the worker thread keeps running until
            // IsNeedUpdate returns.
            _isCanceled = true;
            this.Close();
        }

        #endregion
    }
}
