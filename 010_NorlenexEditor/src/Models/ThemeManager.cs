/*
 * Defines the two selectable themes and maps a stored theme code to one of them after normalizing
 * it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace norlenex.Editor.Models;

/// <summary>One-click theme card: code + avares resource URI.</summary>
public sealed class ThemeInfo
{
    public string Code { get; init; } = null!;

    /// <summary>
    /// Must be an absolute URI, because ThemeApplier builds it with UriKind.Absolute.
    /// </summary>
    public string ResourceUri { get; init; } = null!;

    public bool IsDark { get; init; }
}

public static class ThemeManager
{
    public static readonly ThemeInfo Light = new()
    {
        Code = "Light",
        ResourceUri = "avares://norlenex.Editor/Views/Themes/SkinBrushesLight.axaml",
        IsDark = false
    };

    public static readonly ThemeInfo Dark = new()
    {
        Code = "Dark",
        ResourceUri = "avares://norlenex.Editor/Views/Themes/SkinBrushesDark.axaml",
        IsDark = true
    };

    public static IReadOnlyList<ThemeInfo> Themes { get; } =
        [Light, Dark];

    public static ThemeInfo Resolve(string? code)
    {
        var canonical = norlenex.Util.ThemeResolver.NormalizeCode(code);
        // First throws if the normalized code is not exactly "Light" or "Dark", since the match is
        // ordinal and case-sensitive.
        return Themes.First(t =>
            string.Equals(t.Code, canonical, StringComparison.Ordinal));
    }
}
