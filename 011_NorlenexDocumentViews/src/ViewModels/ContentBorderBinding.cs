/*
 * Null-tolerant accessors for bindings: a missing ContentBorderViewModel gives zero padding and no
 * bitmap.
 */
using Avalonia;
using Avalonia.Media.Imaging;
namespace Norlenex.Document.Views.ViewModels;
public static class ContentBorderBinding {
    public static Thickness GetNinePatchPadding(ContentBorderViewModel? contentBorder) {
        return contentBorder?.NinePatchPadding ?? new Thickness(0);
    }

    public static Bitmap? GetOriginalBitmap(ContentBorderViewModel? contentBorder) {
        return contentBorder?.OriginalBitmap;
    }
}
