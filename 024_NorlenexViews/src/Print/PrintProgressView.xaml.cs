/*
 * A progress window, owned by the print window, that follows a print task and closes itself when
 * the task reaches Printed or Canceled. The constructor subscribes to the task's StateChanged
 * event and to the window's Closing and Closed events. Whichever way the window closes, Closing
 * decides from the task state whether to cancel the task. For a task that is still printing, it
 * asks the user first, and answering No keeps the window open. After closing, Closed also runs the
 * view model's cancel command when the task is in the Printed state.
 */
using System;
using System.Text;
using Utils;
using WPF.Windows;
using Norlenex.ViewModels;
using System.Windows.Input;
using System.Windows;
using HandyControl.Controls;

namespace Norlenex.Views.Print
{
    /// <summary>
    /// 打印进度视图窗体
    /// </summary>
    public partial class PrintProgressView : SimpleWindow
    {
        private PrintProgressViewModel _viewModel;
        public PrintProgressView(PrintProgressViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            Owner = MainWindow.PrintWindow;
            // State changes drive automatic closing, which in turn goes through the Closing
            // handler below.
            _viewModel.PrintTask.StateChanged += Model_StateChanged;
            this.Closing += PrintProgressView_Closing;
            this.Closed += PrintProgressView_Closed;
        }
        #region 便利
        void PrintProgressView_Closed(object sender, EventArgs e)
        {
            // Closing has already routed Printed to the default branch and called CancelTask, so
            // the view model's cancel command runs in addition to that.
            if (_viewModel.PrintTask.State == global::Print.PrintTaskState.Printed)
            {//已经是打印状态下，进度条一直卡着的话，可以直接取关闭
                _viewModel.CancelPrintCommand.Execute(null);
            }
        }

        private void CancelTask()
        {
            this.Cursor = Cursors.Wait;

            // Failures from cancelling the task or stopping the device listener are logged and not
            // rethrown, so they cannot break the close.
            UIAction.STAAsync(() =>
            {
                try
                {
                    if (_viewModel != null && _viewModel.PrintTask != null)
                    {
                        _viewModel.PrintTask.Cancel();
                        _viewModel.OnPrinterDeviceListenStop();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Error(ex);
                }

            });


            this.Cursor = Cursors.Arrow;
        }
        private void PrintProgressView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_viewModel != null && _viewModel.PrintTask != null)
            {

                // Closing proceeds unless the user answers No while the task is Printing.
                switch (_viewModel.PrintTask.State)
                {

                    case global::Print.PrintTaskState.Canceled:
                        e.Cancel = false;//已经取消时，不用再处理
                        break;

                    case global::Print.PrintTaskState.Printing:
                        if (CustomMessageBox.Show(ResourceUtil.GetString("PrintTask.IsCancelPrint"), ResourceUtil.GetString("MessageBox.Caption"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            //窗体关闭事件执行
                            //自动清理集合，释放相应打印机
                            CancelTask();
                        }
                        else
                        {
                            e.Cancel = true;//要打印中，点是取消关闭，这时要准备继续监听打印，故主动关闭后，不需要调用开始监听;

                        }

                        break;

                    case global::Print.PrintTaskState.Completed:
                        e.Cancel = false;
                        CancelTask();
                        break;


                    // Any other state, Printed included, cancels the task without asking the user.
                    default:
                        CancelTask();
                        break;
                }

            }
        }
        #endregion

        /// <summary>
        /// 监听处理完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="newState"></param>
        private void Model_StateChanged(global::Print.PrintTask sender, global::Print.PrintTaskState newState)
        {

            // Only the two terminal states close the window, and other states leave it open.
            if (newState == global::Print.PrintTaskState.Printed
                || newState == global::Print.PrintTaskState.Canceled
                )
            {
                // Close is queued on the application dispatcher so that it runs on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {

                    // Only a visible window is closed, so a hidden or already closed window is
                    // left alone.
                    if (this.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            this.Close();
                        }
                        catch (Exception)
                        {

                        }
                    }

                }));

            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Closing this way goes through PrintProgressView_Closing, so in the Printing
                // state the user is asked to confirm cancellation.
                this.Close();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
    }
}
