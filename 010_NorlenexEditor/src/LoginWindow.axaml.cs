/*
 * Keeps one modal window that shows whatever control Show is given, owned by the desktop main
 * window. The first call creates and opens it. Later calls made while it is open only swap its
 * content and title. Closing clears the shared instance, so the next call builds a new window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using norlenex.Editor.Controls;
using System;

namespace norlenex.Editor
{
    public partial class LoginWindow : SimpleWindow
    {

        private LoginWindow()
		{
			InitializeComponent();
		}

		public static LoginWindow? Current { get; private set; }

		void LoadContent(Control content)
		{
            ContentPanel.Content = content;
            // Content that is not a page view keeps the previous title.
            if (content is IPageView)
                Title = (content as IPageView)!.GetTitle(); 
        }

		public static void Show(Control content)
		{
			Window? mainWindow = null;
			if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
			{
				mainWindow = desktop.MainWindow;
			}

			if (Current == null)
			{
                Current = new LoginWindow();
				Current.Owner = mainWindow;
				Current.Closed += Current_Closed;
			}
			Current.LoadContent(content);

			// A window already on screen just takes the new content and is not opened again.
			if (!Current.IsLoaded)
			{
				Current.ShowDialog(mainWindow!);
			}
		}

		private static void Current_Closed(object? sender, EventArgs e)
		{
			// The reference check ensures that only the window currently stored in Current clears
			// it when it closes.
			if (Current == sender)
			{
				Current = null;
			}
		}

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
			Close();
        }
    }
}
