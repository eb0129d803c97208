/*
 * Theme-choice view bound to the shared AppViewModel whose static command switches between day and
 * night themes through AppViewModel.UpdateThemeCommand and then closes the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norlenex.Themes;
using Norlenex.ViewModels;
using System;
using Utils;
using WPF.Windows;
using Utils.MVVM;

namespace Norlenex.Views.Settings
{
    /// <summary>
    /// ChangeThemeView.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeThemeView
    {
        static ChangeThemeView view;
        public ChangeThemeView()
        {
            InitializeComponent();
            
            var viewModel = AppViewModel.Instance;
            DataContext = viewModel;
            
            // The static field keeps the latest constructed instance for ChangeTheme's cursor and
            // close calls, so the command needs a view to have been constructed first.
            view = this;

        }

        public static ICommand ChangeThemeCommand
        {
            get{
                return new RelayCommand<bool>(ChangeTheme);
            }
        }

        private static void ChangeTheme(bool isNight)
        {
            // Queued on the UI dispatcher, so the change runs after the current input handling. If
            // the update throws, the error is logged and the finally block still restores the
            // cursor and closes the view.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    view.Cursor = Cursors.Wait;
                    AppViewModel.UpdateThemeCommand.Execute(isNight);
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
                finally
                {
                    view.Cursor = Cursors.Arrow;
                    view.Close();
                }

            }));
        }
    }
}
