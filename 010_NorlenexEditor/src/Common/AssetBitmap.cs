/*
 * Builds a bitmap from the application asset at the given URI.
 */
using System;
using Avalonia.Media.Imaging;

namespace norlenex.Editor.Common;

public class AssetBitmap: Bitmap
{
    public AssetBitmap(string url) : base(Avalonia.Platform.AssetLoader.Open(new Uri(url)))
    {

    }
}
