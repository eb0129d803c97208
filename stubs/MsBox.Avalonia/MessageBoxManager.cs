// Stand-in for MsBox.Avalonia's MessageBoxManager and standard message box (the MsBox.Avalonia
// package is not served): a plain Avalonia window with the text and one button per answer of
// the button set; ShowAsync returns the button that was clicked (None when the window is closed
// without a click).
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static StandardMessageBox GetMessageBoxStandard(string title, string text,
            ButtonEnum @enum = ButtonEnum.Ok, Icon icon = Icon.None)
        {
            // The icon is dropped, so this window shows no icon. MsBox.Avalonia shows the chosen
            // icon.
            return new StandardMessageBox(title, text, @enum);
        }
    }

    public sealed class StandardMessageBox
    {
        private readonly string _title;
        private readonly string _text;
        private readonly ButtonEnum _buttons;

        internal StandardMessageBox(string title, string text, ButtonEnum buttons)
        {
            _title = title;
            _text = text;
            _buttons = buttons;
        }

        public Task<ButtonResult> ShowAsync()
        {
            var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows
                .FirstOrDefault(w => w.IsActive && w.IsVisible);
            return owner != null ? ShowDialog(owner) : ShowAlone();
        }

        private async Task<ButtonResult> ShowDialog(Window owner)
        {
            var (window, result) = Build();
            await window.ShowDialog(owner);
            return result.Value;
        }

        private Task<ButtonResult> ShowAlone()
        {
            var (window, result) = Build();
            var done = new TaskCompletionSource<ButtonResult>();
            window.Closed += (_, _) => done.TrySetResult(result.Value);
            window.Show();
            return done.Task;
        }

        private (Window, StrongBox) Build()
        {
            var result = new StrongBox { Value = ButtonResult.None };
            var window = new Window
            {
                Title = _title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 260,
                MaxWidth = 600,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8,
            };
            foreach (var answer in Answers(_buttons))
            {
                var button = new Button { Content = answer.ToString(), MinWidth = 70 };
                button.Click += (_, _) =>
                {
                    result.Value = answer;
                    window.Close();
                };
                buttons.Children.Add(button);
            }
            window.Content = new StackPanel
            {
                Margin = new Thickness(16),
                Spacing = 16,
                Children =
                {
                    new TextBlock { Text = _text ?? string.Empty, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap },
                    buttons,
                },
            };
            return (window, result);
        }

        private static ButtonResult[] Answers(ButtonEnum buttons) => buttons switch
        {
            ButtonEnum.YesNo => new[] { ButtonResult.Yes, ButtonResult.No },
            ButtonEnum.OkCancel => new[] { ButtonResult.Ok, ButtonResult.Cancel },
            ButtonEnum.OkAbort => new[] { ButtonResult.Ok, ButtonResult.Abort },
            ButtonEnum.YesNoCancel => new[] { ButtonResult.Yes, ButtonResult.No, ButtonResult.Cancel },
            _ => new[] { ButtonResult.Ok },
        };

        private sealed class StrongBox
        {
            public ButtonResult Value;
        }
    }
}
