/*
 * Shows a window where the user picks a light or dark theme, and it refuses to close until Start
 * is clicked. The first pick is resolved from the saved theme code when settings report
 * ThemeGuided as true; otherwise null is passed to the resolver. Card clicks replace _selected and
 * redraw the highlight. Start saves the choice and raises a theme change, then sets _completed so
 * the Closing handler lets the window close.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

using norlenex.Editor.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels;

using static norlenex.Editor.Models.ThemeManager;
using norlenex.Util;

namespace norlenex.Editor.Views;

/// <summary>
/// First-run theme prompt.
/// Width 720 / Height 520. Close or Esc → no close (forces selection).
/// </summary>
public partial class ChangeThemeView : SimpleWindow
{
    private ThemeInfo _selected;
    /// <summary>
    /// Stays false until Start_Click; the Closing handler cancels every close attempt while it is
    /// false.
    /// </summary>
    private bool _completed;

    public ChangeThemeView()
    {
        InitializeComponent();

        // Instance or Settings may be null here; null is then passed to the resolver.
        var settings = AppViewModel.Instance?.Settings;
        var code = ThemeResolver.DefaultGuideSelection(
            settings?.ThemeGuided == true ? settings.Theme?.Code : null);
        _selected = ThemeManager.Resolve(code);

        UpdateCards();

        Closing += (_, e) =>
        {
            // Prevent close until user has clicked Start
            if (!_completed)
                e.Cancel = true;
        };
    }

    /// <summary>Esc → no close (override default SimpleWindow Esc-close).</summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // Marking Escape handled and returning skips base.OnKeyDown for that key.
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }

    private void LightCard_Click(object? sender, RoutedEventArgs e)
    {
        _selected = Light;
        UpdateCards();
    }

    private void DarkCard_Click(object? sender, RoutedEventArgs e)
    {
        _selected = Dark;
        UpdateCards();
    }

    private void Start_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // A failure is only logged, and the window still closes afterwards.
            AppViewModel.Instance.Settings.CompleteThemeGuide(_selected);
            AppViewModel.Instance.RaiseThemeChanged();
        }
        catch (Exception ex)
        {
            Log.Error($"Theme guide persist failed: {ex}");
        }

        // Must be set before Close, otherwise the Closing handler cancels it.
        _completed = true;
        Close();
    }

    private void UpdateCards()
    {
        var blue = new SolidColorBrush(Color.Parse("#6860FF"));
        var gray = new SolidColorBrush(Color.Parse("#DDDDDD"));

        // Only IsDark decides the highlight, so any non-dark theme marks the light card.
        if (_selected.IsDark)
        {
            DarkCardBorder.BorderBrush = blue;
            LightCardBorder.BorderBrush = gray;
            DarkCheck.IsVisible = true;
            LightCheck.IsVisible = false;
        }
        else
        {
            LightCardBorder.BorderBrush = blue;
            DarkCardBorder.BorderBrush = gray;
            LightCheck.IsVisible = true;
            DarkCheck.IsVisible = false;
        }
    }
}
