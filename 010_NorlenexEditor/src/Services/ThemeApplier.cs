/*
 * Switches the running application between the light and dark themes by setting the requested
 * theme variant and swapping the merged brush dictionary. On failure it logs the error, tries the
 * light theme once, and returns false.
 */
using System.Linq;
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;
using norlenex.Editor.Models;
using norlenex.Util;

namespace norlenex.Editor.Services;

public static class ThemeApplier
{
    public static bool TryApply(ThemeInfo theme)
    {
        if (theme == null) theme = ThemeManager.Light;

        try
        {
            return ApplyCore(theme);
        }
        catch (Exception ex)
        {
            Log.Error($"ThemeApplier failed for {theme.Code}: {ex}");
            // Returns false even when the Light fallback succeeds, and Light itself is never
            // retried.
            if (theme != ThemeManager.Light)
            {
                try
                {
                    ApplyCore(ThemeManager.Light);
                }
                catch (Exception fastEx)
                {
                    Log.Error($"ThemeApplier Light fallback failed: {fastEx}");
                }
            }
            return false;
        }
    }

    private static bool ApplyCore(ThemeInfo theme)
    {
        var app = Avalonia.Application.Current;
        if (app == null)
        {
            Log.Error("ThemeApplier: Application.Current is null");
            return false;
        }

        // The variant changes before the new dictionary loads, so a load failure leaves it
        // switched until the Light fallback resets it.
        app.RequestedThemeVariant = theme.IsDark
            ? Avalonia.Styling.ThemeVariant.Dark
            : Avalonia.Styling.ThemeVariant.Light;

        var resources = app.Resources.MergedDictionaries;
        // Both theme URIs contain "SkinBrushes", so switching from Light to Dark finds and
        // replaces the SkinBrushesLight entry.
        var existingInclude = resources.OfType<ResourceInclude>()
            .FirstOrDefault(rd => rd.Source?.ToString().Contains("SkinBrushes", StringComparison.OrdinalIgnoreCase) == true);
        var source = new Uri(theme.ResourceUri, UriKind.Absolute);
        var include = new ResourceInclude(source)
        {
            Source = source
        };
        // Reading Loaded forces the dictionary to load now, so a bad URI or bad XAML throws before
        // the existing include is replaced.
        _ = include.Loaded;

        if (existingInclude != null)
        {
            var idx = resources.IndexOf(existingInclude);
            resources[idx] = include;
        }
        else
        {
            resources.Add(include);
        }
        return true;
    }
}
