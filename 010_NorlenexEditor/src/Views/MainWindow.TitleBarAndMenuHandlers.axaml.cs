/*
 * Handles title-bar dragging and a few menu and toolbar actions for the main window. Dragging a
 * maximized window below the top resize thumb restores it under the pointer, while the shared
 * flags canMaxToNormal, canNormalToMax and readyNormalToMax decide when a release re-maximizes it.
 * The menu handlers open modal dialogs or flip the dark theme, and log any exception instead of
 * letting it escape.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using norlenex.Editor.Menus;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views.Settings;
using Avalonia.Layout;
using norlenex.Util;
using System;

namespace norlenex.Editor.Views
{
    public partial class MainWindow : Controls.CustomWindow
    {

        private void gridTitle_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            if (e == null) { return; }

            var point = e.GetCurrentPoint(this);
            if (sender is Grid grid && grid == this.gridTitle)
            {
                if (point.Properties.IsLeftButtonPressed)
                {
                    // Any qualifying release ends the restore-on-drag gesture; re-maximizing needs
                    // both canNormalToMax and readyNormalToMax, and both are cleared first so it
                    // runs once.
                    canMaxToNormal = false;

                    if (canNormalToMax)
                    {
                        canNormalToMax = false;
                        if (readyNormalToMax)
                        {
                            readyNormalToMax = false;
                            this.BorderThickness = new Thickness(0, 0, 0, 0);
                            MaxWindown(true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the top resize thumb once and caches it, falling back to a 2-pixel height when
        /// no control named topSizeThumb is found.
        /// </summary>
        private double GetTopThumbHeight()
        {
            double result = 2;

            if (_topSizeThumb == null)
                _topSizeThumb = this.FindControl<Thumb>("topSizeThumb");

            if (_topSizeThumb != null)
                result = _topSizeThumb.Height;
            return result;
        }
        private void gridTitle_MouseMove(object sender, PointerEventArgs e)
        {
            var pt = e.GetCurrentPoint(this);
            if (pt.Properties.IsLeftButtonPressed)
            {
                var topThumbHeight = GetTopThumbHeight();

                var point = e.GetPosition(this);
                var truePoint = this.PointToScreen(point);
                var screen = Screens.ScreenFromPoint(truePoint);

                // Only a drag below the top thumb restores the window, so a drag that starts on
                // the resize thumb does not restore it.
                if (canMaxToNormal && point.Y > topThumbHeight)
                {
                    canMaxToNormal = false;

                    // The pointer's horizontal fraction is kept across the resize: at X 250 in a
                    // 1000-wide window mx is 0.25, so with an 800-wide normal size the window
                    // starts 200 pixels left of the pointer; a zero width is replaced by 1 to
                    // avoid dividing by zero.
                    double px = point.X;
                    double mx = px / (Bounds.Width > 0 ? Bounds.Width : 1);

                    int posX = (int)(truePoint.X - this._normalBounds.Width * mx) ;
                    // The restored window is placed at the top edge of the screen under the
                    // pointer, or at 0 if no screen is found.
                    int posY = screen?.Bounds.Y ?? 0;
                    this.Position = new PixelPoint(posX, posY);

                    NormalWindown(true);
                    canNormalToMax = WindowState == WindowState.Normal;

                    if (canNormalToMax)
                        gridTitle_MouseLeftButtonUp(sender, null);
                }
            }
        }

        private async void VersionInfoMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                VersionInfoWindow versionInfoWindow = new VersionInfoWindow();
                await versionInfoWindow.ShowDialog(this);
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }

        private async void HotKeyMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                HotKeySettingView settingView = new HotKeySettingView();
                await settingView.ShowDialog(this);
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }
        private void themeToggle_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // A missing theme counts as light, so the toggle then switches to dark.
                AppViewModel.UpdateTheme(!(AppViewModel.Instance.Settings.Theme?.IsDark??false));
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }

        private void MainWindow_SourceInitialized(object? sender, EventArgs e)
        {
        }
    }
}
