/*
 * Image view model for a bordered content frame that works out its inner padding from its image.
 * After the base initializes or handles a downloaded image, the Base64 image data is checked for
 * nine-patch data. If present, the padding comes from that data and the original bitmap's size;
 * otherwise the resolver derives it from the bitmap itself.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.NinePatch;
using SkiaSharp;
using System;
using System.IO;


namespace Norlenex.Document.Views.ViewModels;
public class ContentBorderViewModel : ImageViewModel {
    public ContentBorderViewModel(ContentBorder element, DocumentViewModel parent) : base(element, parent) {
    }
    private Thickness _ninePatchPadding;
    /// <summary>
    /// 计算得出的九宫格内部安全边距（Thickness格式）
    /// </summary>
    public Thickness NinePatchPadding {
        get => _ninePatchPadding;
        set {
            if (_ninePatchPadding != value) {
                _ninePatchPadding = value;
                OnPropertyChanged(nameof(NinePatchPadding));
            }
        }
    }
    /// <summary>
    /// Draws the source over a white background into a new bitmap of the same pixel size, then
    /// disposes the source, so callers must not use sourceBitmap afterwards.
    /// </summary>
    protected override Bitmap GetHightQualityBitmap(Bitmap sourceBitmap) {
        var pixelSize = sourceBitmap.PixelSize;
        var targetBitmap = new RenderTargetBitmap(pixelSize);

        using (var context = targetBitmap.CreateDrawingContext()) {
            // 填充白色背景
            context.FillRectangle(Brushes.White,
                new Rect(0, 0, pixelSize.Width, pixelSize.Height));

            // 直接绘制原图
            context.DrawImage(sourceBitmap,
                new Rect(0, 0, pixelSize.Width, pixelSize.Height),
                new Rect(0, 0, pixelSize.Width, pixelSize.Height));
        }
        sourceBitmap.Dispose(); // 手动释放原位图

        return targetBitmap;
    }

    /// <summary>
    /// Encodes the Skia bitmap as PNG at quality 100 and reads that stream into an Avalonia bitmap.
    /// </summary>
    private Bitmap ConvertToAvaloniaBitmap(SKBitmap skBitmap) {
        using SKImage image = SKImage.FromBitmap(skBitmap);
        using SKData? encodedData = image.Encode(SKEncodedImageFormat.Png, 100);
        return new Bitmap(encodedData!.AsStream());
    }
    protected override void Initialize() {
        // Reset first, so that when there is no image data the padding is zero rather than an
        // earlier value.
        this.NinePatchPadding = new Thickness(0, 0, 0, 0);
        base.Initialize();
        // Runs after base.Initialize because it reads ImageBase64String and OriginalBitmap.
        InitializeBorderPadding();
    }
    private void InitializeBorderPadding() {
        // With empty image data, the padding is left as it is.
        if (!string.IsNullOrEmpty(this.ImageBase64String)) {
            var imageStream = new MemoryStream(Convert.FromBase64String(this.ImageBase64String));
            var resolver = new NinePatchResolver();
            var chunk = resolver.GetNinePatchChunk(imageStream);
            if (chunk.HasValue) {
                this.NinePatchPadding = resolver.GetPadding(this.OriginalBitmap.Size.Width, this.OriginalBitmap.Size.Height, chunk.Value);
            } else {
                this.NinePatchPadding = resolver.GetPadding(this.OriginalBitmap);
            }
        }
    }
    protected override void OnImageDownloaded() {
        base.OnImageDownloaded();
        // Recomputes the padding after the base has handled the downloaded image.
        InitializeBorderPadding();
    }
}
