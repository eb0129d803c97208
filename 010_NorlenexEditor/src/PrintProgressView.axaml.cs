/*
 * Shows a print task's progress and ties the window's lifetime to the task's state. When the task
 * reports Canceled or Finnished, Model_StateChanged closes the window on the UI thread. Any close,
 * including the cancel button, passes through PrintProgressView_Closing, which picks per state
 * whether to block the close and whether to cancel the task.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;
using Avalonia.Threading;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Util;

namespace norlenex.Editor;

public partial class PrintProgressView : SimpleWindow
{
    private readonly PrintProgressViewModel _viewModel;

    public PrintProgressView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only this constructor wires the task and window events; a view built with the parameterless
    /// one has none of these handlers.
    /// </summary>
    public PrintProgressView(PrintProgressViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        _viewModel.PrintTask.StateChanged += Model_StateChanged;

        Closing += PrintProgressView_Closing;
        Closed += PrintProgressView_Closed;
    }

    private void PrintProgressView_Closed(object? sender, EventArgs e)
    {
        if (_viewModel.PrintTask.State == PrintTaskState.Canceled)
            _viewModel.CancelPrintCommand.Execute(null);
    }

    private void CancelTask()
    {
        Cursor = new Cursor(StandardCursorType.Wait);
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
                Log.Error($"Error:{ex}");
            }
        });
        Cursor = new Cursor(StandardCursorType.Arrow);
    }

    private void PrintProgressView_Closing(object? sender, WindowClosingEventArgs e)
    {
        if (_viewModel != null && _viewModel.PrintTask != null) //如果数据不可用，直接关闭
        {
            switch (_viewModel.PrintTask.State)
            {
                case PrintTaskState.Printing:
                    // While printing, the close is blocked and cancellation is requested; the
                    // window closes later only if the task reports Canceled or Finnished.
                    e.Cancel = true;
                    CancelTask();
                    break;
                case PrintTaskState.Finnished:
                    e.Cancel = false;
                    break;
                case PrintTaskState.Paused:
                    e.Cancel = false;
                    CancelTask();
                    break;
                // Other states leave e.Cancel as it is, so the close goes ahead after cancellation
                // is requested.
                default:
                    CancelTask();
                    break;
            }
        }
    }

    private void Model_StateChanged(PrintTask sender, PrintTaskState newState)
    {
        //print完成后 或者 web取消后主动从web端取消了打印即关闭窗体   
        if (newState == PrintTaskState.Canceled ||
            newState == PrintTaskState.Finnished)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Skips closing a window that is no longer visible, and any close errors are
                // ignored.
                if (IsVisible)
                {
                    try
                    {
                        Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
    }

    #region 组件事件

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // This goes through PrintProgressView_Closing, so during printing it requests
            // cancellation instead of closing at once.
            Close();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    #endregion
}
