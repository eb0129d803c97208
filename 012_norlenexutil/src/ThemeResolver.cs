/*
 * Maps stored theme codes to exactly "Light" or "Dark" and picks the option preselected in the
 * theme guide.
 */
using System;

namespace norlenex.Util;

public static class ThemeResolver
{
    public const string LightCode = "Light";
    public const string DarkCode = "Dark";

    public static string NormalizeCode(string? code)
    {
        // Trimmed, case-insensitive "dark" gives Dark; anything else, null included, gives Light.
        bool isDark = string.Equals(code?.Trim(), DarkCode, StringComparison.OrdinalIgnoreCase);
        return isDark ? DarkCode : LightCode;
    }

    public static bool IsDark(string? code)
    {
        return NormalizeCode(code) == DarkCode;
    }

    public static bool NeedsGuide(bool themeGuided)
    {
        return !themeGuided;
    }

    public static string DefaultGuideSelection(string? existingTheme)
    {
        // Unlike NormalizeCode, blank or unrecognised values default to Dark here, e.g. "blue"
        // gives Dark; only a trimmed, case-insensitive "light" gives Light.
        if (string.IsNullOrWhiteSpace(existingTheme))
        {
            return DarkCode;
        }

        string normalized = existingTheme.Trim();
        if (string.Equals(normalized, LightCode, StringComparison.OrdinalIgnoreCase))
        {
            return LightCode;
        }

        if (string.Equals(normalized, DarkCode, StringComparison.OrdinalIgnoreCase))
        {
            return DarkCode;
        }

        return DarkCode;
    }
}
