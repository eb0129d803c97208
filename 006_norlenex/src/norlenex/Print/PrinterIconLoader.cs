using System;
using System.IO;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace norlenex.Print;

public static class PrinterIconLoader
{
    private const string PackApplicationPrefix = "pack://application:,,,/";
    private const string ComponentMarker = ";component/";

    public static string ToAvaloniaAssetUri(string iconPath)
    {
        if (string.IsNullOrWhiteSpace(iconPath))
        {
            return iconPath;
        }

        // The printing part's assets are built into norlenex.Editor.
        if (iconPath.StartsWith("avares://norlenex.Print/", StringComparison.OrdinalIgnoreCase))
        {
            return "avares://norlenex.Editor/" + iconPath.Substring("avares://norlenex.Print/".Length);
        }
        if (!iconPath.StartsWith(PackApplicationPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return iconPath;
        }

        var rest = iconPath.Substring(PackApplicationPrefix.Length);
        var markerIndex = rest.IndexOf(ComponentMarker, StringComparison.OrdinalIgnoreCase);
        if (markerIndex < 0)
        {
            return iconPath;
        }

        var assemblyName = rest.Substring(0, markerIndex);
        var assetPath = rest.Substring(markerIndex + ComponentMarker.Length);

        if (string.Equals(assemblyName, "Print", StringComparison.OrdinalIgnoreCase))
        {
            assemblyName = "norlenex.Editor";
        }
        else if (string.Equals(assemblyName, "Norlenex.Views", StringComparison.OrdinalIgnoreCase))
        {
            assemblyName = "norlenex.Editor";
        }

        return $"avares://{assemblyName}/{assetPath}";
    }

    public static Bitmap Load(string iconPath)
    {
        if (string.IsNullOrWhiteSpace(iconPath))
        {
            return null;
        }

        if (File.Exists(iconPath))
        {
            return new Bitmap(iconPath);
        }

        // A path that is neither an existing file nor an absolute URI makes the Uri constructor
        // throw UriFormatException.
        var uri = new Uri(ToAvaloniaAssetUri(iconPath));
        return new Bitmap(AssetLoader.Open(uri));
    }
}
