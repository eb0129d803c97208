/*
 * Builds mouse cursors from PNG assets in two resource folders, one for element-type cursors and
 * one for tool cursors. When an image is missing, it falls back to standard system cursors. Loaded
 * bitmaps are cached by full URI and shared by every cursor created from them.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.Elements.Tables;
using System.Collections.Generic;
using Norlenex.Documents.Elements.Paths;
using System;

namespace Norlenex.Document.Views.ViewModels;
public static class CursorFactory {

    private const string ImageCursorsBase = "avares://norlenex.Editor/ViewModels/ImageCursors/";
    private const string ToolCursorsBase = "avares://norlenex.Editor/Views/Themes/Images/Cursors/";
    /// <summary>
    /// Keys compare case-insensitively. Only successful loads are stored, so a missing or broken
    /// asset is looked up again on each request.
    /// </summary>
    private static readonly Dictionary<string, Bitmap?> BitmapCache = new(StringComparer.OrdinalIgnoreCase);


    /// <summary>
    /// 产生一个元素类型的光标
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static Cursor GetCursor(DocumentElement? element) {
        if (element == null) {
            return new Cursor(StandardCursorType.Cross);
        }
        string imgName;
        if (element is ArrowElement arrow) {
            imgName = arrow.Direction == ArrowDirection.Left ? "Arrow" : "RightArrow";
        } else if (element is TextPathElement) {
            imgName = "Text";
        } else {
            // Every "Element" in the type name is removed, so a type named RectangleElement maps
            // to Rectangle.png.
            imgName = element.GetType().Name.Replace("Element", "", StringComparison.Ordinal);
        }

        // Element cursors use a fixed hot spot of (5, 6) pixels.
        return GetImageCursor(imgName, 5, 6);
    }

    /// <summary>
    /// Falls back to the cross cursor when the image cannot be loaded.
    /// </summary>
    public static Cursor GetImageCursor(string name, int hotSpotX = 0, int hotSpotY = 0) {
        var bitmap = GetOrLoadBitmap(ImageCursorsBase + $"{name}.png");
        if (bitmap == null) {
            return new Cursor(StandardCursorType.Cross);
        }

        return new Cursor(bitmap, new PixelPoint(hotSpotX, hotSpotY));
    }
    /// <summary>
    /// Loads from the tool folder and, unlike the element variant, falls back to the arrow cursor.
    /// </summary>
    public static Cursor GetCursor(string name, int hotSpotX = 0, int hotSpotY = 0) {
        var bitmap = GetOrLoadBitmap(ToolCursorsBase + $"{name}.png");
        if (bitmap == null) {
            return new Cursor(StandardCursorType.Arrow);
        }

        return new Cursor(bitmap, new PixelPoint(hotSpotX, hotSpotY));
    }
    private static Bitmap? GetOrLoadBitmap(string uri) {
        if (BitmapCache.TryGetValue(uri, out var bitmap)) {
            return bitmap;
        }

        // Any failure, such as an invalid URI or an image that cannot be decoded, returns null so
        // the caller uses its fallback cursor.
        try {
            if (!AssetLoader.Exists(new Uri(uri))) {
                return null;
            }

            using var stream = AssetLoader.Open(new Uri(uri));
            var loadedBitmap = new Bitmap(stream);
            BitmapCache[uri] = loadedBitmap;
            return loadedBitmap;
        } catch {
            return null;
        }
    }
}
