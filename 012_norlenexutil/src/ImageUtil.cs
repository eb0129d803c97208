/*
 * Converts images between Avalonia bitmaps, ImageSharp images, SkiaSharp and FreeImage, reads
 * image data from the Linux clipboard, renders controls to files and applies simple pixel filters.
 * Decoding first checks the file's leading bytes, then ImageSharp loads RGBA pixels, may shrink
 * them, and copies them into a BGRA WriteableBitmap; PCX and TGA files take a FreeImage path with
 * a PNG round trip instead. Clipboard reads shell out to wl-paste under Wayland or xclip
 * otherwise: they list the offered MIME types first, then pipe the chosen one into memory. Many
 * other conversions pass images between libraries by encoding PNG into a MemoryStream, rewinding
 * it and decoding again. No state is kept between calls apart from the constant edge limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CliWrap;
using CliWrap.Buffered;
using FreeImageAPI;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SkiaSharp;
using Image = SixLabors.ImageSharp.Image;

namespace norlenex.util;

/// <summary>
/// All members are static; Save and ToAvaloniaColor are also declared as extension methods.
/// </summary>
public static class ImageUtil
{
    /// <summary>
    /// 列表图 / 缩略图解码上限边长(像素)。
    /// </summary>
    public const int ListPreviewMaxEdge = 480;

    /// <summary>
    /// Decodes at full size through ImageSharp with nothing caught here, so malformed Base64 or
    /// undecodable bytes throw to the caller, unlike FromBase64, which logs and returns null.
    /// </summary>
    public static Bitmap? Base64ToBitmap(string base64String)
    {
        byte[] bytes = Convert.FromBase64String(base64String);
        return DecodeWithImageSharp(bytes);
    }

    /// <summary>
    /// Returns the raw file bytes as Base64 without checking that they are an image; a missing file
    /// gives null, and any read error is logged and also gives null.
    /// </summary>
    public static string ImageToBase64(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            byte[] bytes = File.ReadAllBytes(filePath);
            return Convert.ToBase64String(bytes);
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Returns the clipboard image's encoded bytes unchanged. Off Linux the result is an empty
    /// array, while on Linux a clipboard without PNG or JPEG, or a paste command with a non-zero
    /// exit code, returns null, so callers must handle both empty and null.
    /// </summary>
    public static async Task<byte[]> GetImageAsync()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return [];
        // Wayland is chosen only when XDG_SESSION_TYPE is exactly "wayland"; any other value, or
        // none at all, uses xclip.
        bool isWayland = Environment.GetEnvironmentVariable("XDG_SESSION_TYPE") == "wayland";

        // 获取剪贴板支持的MIME类型列表
        var types = await GetAvailableMimeAsync(isWayland);

        // 获取图像数据（优先PNG，其次JPEG）
        if (!types.Contains("image/png") && !types.Contains("image/jpeg"))
            return null; // 没有图片内容

        // PNG wins when both are offered, e.g. types ["text/plain","image/jpeg","image/png"]
        // select "image/png".
        var imageType = types.Contains("image/png") ? "image/png" : "image/jpeg";
        // The paste tool's standard output is piped straight into this stream, so the whole image
        // sits in memory before ToArray copies it out.
        using var mem = new MemoryStream();
        CommandResult result;
        if (isWayland)
        {
            result = await Cli.Wrap("wl-paste")
                              .WithArguments(["--type", imageType])
                              .WithStandardOutputPipe(PipeTarget.ToStream(mem))
                              .ExecuteAsync();

            return result.ExitCode == 0 ? mem.ToArray() : null;
        }

        // xclip -out -selection clipboard -t TYPE prints the clipboard content converted to the
        // requested target type.
        result = await Cli.Wrap("xclip")
                          .WithArguments([
                              "-out", "-selection",
                              "clipboard",
                              "-t",
                              imageType
                          ])
                          .WithStandardOutputPipe(PipeTarget.ToStream(mem))
                          .ExecuteAsync();

        return result.ExitCode == 0 ? mem.ToArray() : null;
    }

    /// <summary>
    /// Lists the MIME types the clipboard currently offers by running wl-paste --list, or by asking
    /// xclip for the special TARGETS target, which returns the list of available types.
    /// </summary>
    private static async Task<IReadOnlyList<string>> GetAvailableMimeAsync(bool isWayland)
    {
        BufferedCommandResult mimeResult;
        if (isWayland)
        {
            mimeResult = await Cli.Wrap("wl-paste")
                                  .WithArguments(["--list"])
                                  .ExecuteBufferedAsync();
        }
        else
        {
            mimeResult = await Cli.Wrap("xclip")
                                  .WithArguments([
                                      "-out", "-selection",
                                      "clipboard",
                                      "-t",
                                      "TARGETS"
                                  ])
                                  .ExecuteBufferedAsync();
        }

        // Output is split on tabs and newlines, trimmed and stripped of empty entries, so
        // "image/png\ntext/plain\n" becomes ["image/png","text/plain"]; a non-zero exit code gives
        // an empty list, which callers read as no image.
        return mimeResult.ExitCode == 0
            ? mimeResult.StandardOutput.Split(['\t', '\n'], StringSplitOptions.RemoveEmptyEntries)
                        .Select(l => l.Trim()).ToArray()
            : Array.Empty<string>();
    }

    /// <summary>
    /// Writes the clipboard image to a new file in saveDir and returns its path, or null when no
    /// PNG or JPEG is offered or the paste exits non-zero. It runs wl-paste or xclip without a
    /// Linux check first.
    /// </summary>
    public static async Task<string?> GetImagePngAsync(string saveDir)
    {
        // 1. 获取支持的mime行表（固定带象电脑没有/dev/shm挂载，直接用进程缓冲）
        var types = await GetAvailableMimeAsync();

        // 2. 选一个高保真格式（先png再jpg）
        if (!types.Contains("image/png") && !types.Contains("image/jpeg"))
            return null; // 没有图片内容
        // The extension doubles as the MIME subtype, so JPEG data is requested as "image/jpeg" and
        // saved with ".jpeg".
        var ext = types.Contains("image/png") ? "png" : "jpeg";

        // 3. 写到内存/文件
        using var mem = new MemoryStream();
        CommandResult result;
        // Wayland is detected from XDG_SESSION_TYPE, as in
        // GetImageAsync.
        bool isWayland = Environment.GetEnvironmentVariable("XDG_SESSION_TYPE") == "wayland";
        if (isWayland)
        {
            result = await Cli.Wrap("wl-paste")
                              .WithArguments(["--type", $"image/{ext}"])
                              .WithStandardOutputPipe(PipeTarget.ToStream(mem))
                              .ExecuteAsync();
        }
        else
        {
            result = await Cli.Wrap("xclip")
                              .WithArguments([
                                  "-out", "-selection",
                                  "clipboard",
                                  "-t",
                                  $"image/{ext}"
                              ])
                              .WithStandardOutputPipe(PipeTarget.ToStream(mem))
                              .ExecuteAsync();
        }

        if (result.ExitCode != 0)
            return null;
        // The name holds only local hours, minutes and seconds, e.g. clip_143005.png at 14:30:05,
        // so saves within the same second map to the same path.
        string pngPath = Path.Combine(saveDir, $"clip_{DateTime.Now:HHmmss}.{ext}");
        // saveDir is not created here, so it must already exist.
        await File.WriteAllBytesAsync(pngPath, mem.ToArray());
        return pngPath;
    }

    /// <summary>
    /// Same listing as the overload that takes a flag, but it detects Wayland itself and returns a
    /// List for GetImagePngAsync.
    /// </summary>
    private static async Task<List<string>> GetAvailableMimeAsync()
    {
        BufferedCommandResult mimeResult;
        bool isWayland = Environment.GetEnvironmentVariable("XDG_SESSION_TYPE") == "wayland";
        if (isWayland)
        {
            mimeResult = await Cli.Wrap("wl-paste")
                                  .WithArguments(["--list"])
                                  .ExecuteBufferedAsync();
        }
        else
        {
            mimeResult = await Cli.Wrap("xclip")
                                  .WithArguments([
                                      "-out", "-selection",
                                      "clipboard",
                                      "-t",
                                      "TARGETS"
                                  ])
                                  .ExecuteBufferedAsync();
        }

        return mimeResult.ExitCode == 0
            ? mimeResult.StandardOutput.Split(['\t', '\n'], StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim()).ToList()
            : [];
    }

    /// <summary>
    /// Writes through Avalonia's own Bitmap.Save, creating the parent folder first when it is
    /// missing; any exception, including one from creating the folder, is logged and reported as
    /// false.
    /// </summary>
    public static bool SaveImage(string filePath, Bitmap source)
    {
        try
        {
            string folder = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder!);
            }

            source.Save(filePath);
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error: {ex}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 截图并保存Control控件 - Ubuntu优化版本(解决花屏问题)
    /// </summary>
    /// <param name="element">要截图的控件</param>
    /// <param name="filePath">保存路径</param>
    public static void SaveUnloadControlImage(Control element, string filePath)
    {
        try
        {
            // Works on a control that may not be laid out. A Width or Height of NaN means no
            // explicit size was set, so the control is measured with unbounded space and its
            // desired size fills in only the missing dimension.
            double width = element.Width;
            double height = element.Height;
            if (double.IsNaN(width) || double.IsNaN(height))
            {
                element.Measure(Avalonia.Size.Infinity);
                if (double.IsNaN(width))
                {
                    width = element.DesiredSize.Width;
                }

                if (double.IsNaN(height))
                {
                    height = element.DesiredSize.Height;
                }
            }

            // 确保非零尺寸
            width = Math.Max(1, width);
            // Both sizes are raised to at least 1, so a control that measures 0 still renders a
            // 1×1 image.
            height = Math.Max(1, height);

            // 大图分块渲染（或降级）
            double scale = Math.Max(width, height);
            // The longest edge is capped at 1024 while keeping proportions: 2048×1536 gives ratio
            // 0.5 and becomes 1024×768.
            if (scale > 1024)
            {
                // 先降级（简化处理）
                double resizeRatio = 1024.0 / scale;
                width = Math.Max(1, width * resizeRatio);
                height = Math.Max(1, height * resizeRatio);
                element.Measure(new Avalonia.Size(width, height));
                element.Arrange(new Avalonia.Rect(0, 0, width, height));
            }

            // Arrange runs for every size so the control has bounds before rendering; the sizes
            // are then truncated to whole pixels, e.g. 300.7 becomes 300.
            element.Arrange(new Avalonia.Rect(0, 0, width, height));

            var renderBitmap = new RenderTargetBitmap(new PixelSize(width: (int)width, height: (int)height));
            try
            {
                renderBitmap.Render(element);
                // Calls this class's SkiaSharp Save explicitly, writing PNG at quality 90; the
                // render target is disposed in the finally block, and errors anywhere are logged
                // rather than thrown.
                Save(renderBitmap, filePath);
            }
            finally
            {
                renderBitmap?.Dispose();
            }
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// Ubuntu专用保存方法（使用SkiaSharp）
    /// </summary>
    public static void Save(this Bitmap bmp, string filePath,
                                SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 90)
    {
        // Pixels are copied into an unmanaged buffer as tightly packed BGRA with four bytes per
        // pixel and are then read as premultiplied, e.g. 100×50 gives a 400-byte stride and 20000
        // bytes.
        int width = bmp.PixelSize.Width;
        int height = bmp.PixelSize.Height;
        int rowStride = width * 4; // BGRA32
        int totalBytes = rowStride * height;
        // The buffer is freed in the finally block only after encoding and writing finish, and the
        // SKImage reading from it is disposed at the end of the try block, before that.
        IntPtr pixelsPtr = Marshal.AllocHGlobal(totalBytes);
        try
        {
            // 复制像素（BGRA32格式，带有正确对齐）
            bmp.CopyPixels(new PixelRect(x: 0, y: 0, width: width, height: height), pixelsPtr, totalBytes,
                           rowStride);
            // 创建SKImage
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using SKImage image = SKImage.FromPixels(info, pixelsPtr, rowStride);
            using SKData data = image.Encode(format, quality);
            // The encoded file is written in one call and replaces any existing file; quality only
            // affects lossy formats such as JPEG or WebP.
            File.WriteAllBytes(filePath, data.ToArray());
        }
        finally
        {
            Marshal.FreeHGlobal(pixelsPtr);
        }
    }

    /// <summary>
    /// 创建Avalonia Bitmap 从Stream - 适用于跨平台
    /// </summary>
    private static Bitmap? CreateBitmapFromStream(Stream stream)
    {
        // Returns null for unseekable or empty streams and for any decoding error; a stream that
        // is not at its start is rewound so the decoder reads the whole image.
        try
        {
            if (stream is not { CanSeek: true, Length: > 0 })
            {
                return null;
            }

            if (stream.Position > 0)
            {
                stream.Position = 0;
            }

            return new Bitmap(stream);
        }
        catch (Exception)
        {
            // 静默失败，让外层尝试其他方法
            return null;
        }
    }

    /// <summary>
    /// 从字节数组创建Bitmap
    /// </summary>
    private static Bitmap? CreateBitmapFromBytes(byte[] bytes)
    {
        // Null or empty arrays return null without logging, while decoding errors are logged
        // before returning null.
        try
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            using var stream = new MemoryStream(bytes);
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error: {ex}");
            return null;
        }
    }

    /// <summary>
    /// 处理其他类型的图像数据（base64字符串等）
    /// </summary>
    private static Bitmap? HandleOtherImageType(object imageData, string format)
    {
        // Accepts either a Base64 string or any enumerable, and the format argument is not read. A
        // string that is not valid Base64 throws inside the try and ends as null.
        try
        {
            if (imageData is string base64String)
            {
                byte[] bytes = Convert.FromBase64String(base64String);
                return CreateBitmapFromBytes(bytes);
            }

            if (imageData is System.Collections.IEnumerable enumerable)
            {
                var byteList = new List<byte>();
                // Only elements that are boxed bytes are kept, so a mixed sequence yields just its
                // byte elements, in order; if none are found the result is null.
                foreach (object item in enumerable)
                {
                    if (item is byte b)
                    {
                        byteList.Add(b);
                    }
                }

                if (byteList.Count > 0)
                {
                    return CreateBitmapFromBytes(byteList.ToArray());
                }
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// 快速检测是否包含图片数据
    /// </summary>
    public static async Task<bool> HasImageInClipboardAsync(Window window)
    {
        // Reports true when the clipboard lists the Bitmap format or any identifier starting with
        // "image/" (case-insensitive). Only format names are inspected, so no image data is read;
        // a missing clipboard or any exception gives false.
        try
        {
            var topLevel = TopLevel.GetTopLevel(window);
            IClipboard? clipboard = topLevel?.Clipboard;

            if (clipboard == null)
            {
                return false;
            }

            // 麒麟系统兼容的格式检测
            IReadOnlyList<DataFormat>? formats = await clipboard.GetDataFormatsAsync();
            if (formats == null)
            {
                return false;
            }

            // 检查是否有任何包含"image"的格式
            bool hasImage = formats.Any(f =>
                                            f == DataFormat.Bitmap ||
                                            f.Identifier.StartsWith("image/",
                                             StringComparison.OrdinalIgnoreCase));
            return hasImage;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 获取剪贴板信息用于调试 - 显示详细的格式信息
    /// </summary>
    public static async Task<List<string>> GetKylinClipboardInfoAsync(Window window)
    {
        // Builds readable lines: a heading, the format count, one indented line per format
        // identifier and, under each text-like format, a preview of the clipboard text. Failures
        // become a final message line instead of an exception.
        var result = new List<string>();

        try
        {
            var topLevel = TopLevel.GetTopLevel(window);
            IClipboard? clipboard = topLevel?.Clipboard;

            if (clipboard == null)
            {
                result.Add("无法访问剪贴板");
                return result;
            }

            IReadOnlyList<DataFormat>? formats = await clipboard.GetDataFormatsAsync();
            if (formats == null || !formats.Any())
            {
                result.Add("剪贴板为空");
                return result;
            }

            result.Add("麒麟系统剪贴板信息:");
            result.Add($"格式数量: {formats.Count}");

            foreach (DataFormat format in formats)
            {
                string formatId = format.Identifier;
                result.Add($"  - {formatId}");

                // 显示文本格式的预览
                if (format != DataFormat.Text && !formatId.StartsWith("text/", StringComparison.OrdinalIgnoreCase) &&
                    !formatId.Equals("text", StringComparison.OrdinalIgnoreCase) &&
                    !formatId.Equals("UTF8_STRING", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                try
                {
                    // The same clipboard text is fetched for each text-like format, so several
                    // text formats repeat the same preview, and errors while reading it are
                    // ignored.
                    string? text = await clipboard.TryGetTextAsync();
                    if (!string.IsNullOrEmpty(text))
                    {
                        // A 120-character text shows its first 50 characters plus "..."; text of
                        // 50 characters or fewer is shown whole.
                        string preview = text.Length > 50 ? text.Substring(startIndex: 0, length: 50) + "..." : text;
                        result.Add($"    预览: {preview}");
                    }
                }
                catch
                {
                    // 忽略获取文本的错误
                }
            }
        }
        catch (Exception ex)
        {
            result.Add($"获取剪贴板信息失败: {ex.Message}");
        }

        return result;
    }

    // SkiaSharp 位图转换为 Avalonia Bitmap
    private static Bitmap? SKBitmapToAvaloniaBitmap(SKBitmap skBitmap)
    {
        using SKImage image = SKImage.FromBitmap(skBitmap);
        using SKData data = image.Encode(SKEncodedImageFormat.Png, quality: 100);
        using Stream stream = data.AsStream();
        // Hands the pixels to Avalonia through a lossless PNG encode; the stream and SkiaSharp
        // objects are disposed when the method returns.
        return new Bitmap(stream);
    }

    public static bool IsDecodableImageFile(string? filePath)
    {
        // Decides from the file's first bytes, not its name, whether a decoder should accept it.
        // Null, blank, missing or zero-length paths return false, and any I/O error returns false.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return false;
        }

        try
        {
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Length <= 0)
            {
                return false;
            }

            string extension = fileInfo.Extension.ToLowerInvariant();
            // PCX / TGA 由 GetBitmap 走 FreeImage 路径解码,这里不做魔数预检。
            if (extension is ".pcx" or ".tga")
            {
                // These two extensions skip the header check entirely, so any non-empty .pcx or
                // .tga file passes.
                return true;
            }

            using FileStream stream = File.OpenRead(filePath);
            if (stream.Length < 3)
            {
                return false;
            }

            // Twelve bytes cover the longest check, WebP; the PNG test needs at least 4 bytes read
            // and the WebP test 12, while the others need 3.
            var header = new byte[12];
            int bytesRead = stream.Read(header);
            if (bytesRead < 3)
            {
                return false;
            }

            // 统一魔数校验 —— 任何一种格式命中即放行,放行后 DecodeWithImageSharp
            // 基于字节解码,与文件扩展名无关,因此服务器返回的无扩展名图片也能正常加载。
            if (bytesRead >= 4 && header[0] == 0x89 && header[1] == 0x50 && header[2] == 0x4E && header[3] == 0x47)
            {
                return true; // PNG
            }

            if (header[0] == 0xFF && header[1] == 0xD8 && header[2] == 0xFF)
            {
                return true; // JPEG
            }

            if (header[0] == 0x47 && header[1] == 0x49 && header[2] == 0x46)
            {
                return true; // GIF
            }

            // BMP is recognised from just its two-byte "BM" signature.
            if (header[0] == 0x42 && header[1] == 0x4D)
            {
                return true; // BMP
            }

            // WebP needs "RIFF" in bytes 0–3 and "WEBP" in bytes 8–11; bytes 4–7 hold the RIFF
            // chunk size and are not compared.
            return bytesRead >= 12 &&
                   header[0] == 0x52 && header[1] == 0x49 && header[2] == 0x46 && header[3] == 0x46 &&
                   header[8] == 0x57 && header[9] == 0x45 && header[10] == 0x42 && header[11] == 0x50; // WebP
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// ImageSharp detects the format from the bytes, the image is shrunk when maxEdge is positive
    /// and copied into a WriteableBitmap; load errors are not caught here.
    /// </summary>
    private static Bitmap DecodeWithImageSharp(byte[] data, int maxEdge = 0)
    {
        using Image<Rgba32> image = Image.Load<Rgba32>(data);
        ShrinkToFit(image, maxEdge);
        return ConvertToBitmap(image);
    }

    /// <summary>
    /// Same path for a file; the extension plays no part, because ImageSharp detects the format
    /// from the content.
    /// </summary>
    private static Bitmap DecodeWithImageSharp(string filePath, int maxEdge = 0)
    {
        using Image<Rgba32> image = Image.Load<Rgba32>(filePath);
        ShrinkToFit(image, maxEdge);
        return ConvertToBitmap(image);
    }

    /// <summary>
    /// maxEdge > 0 时对大图等比降采样,以 maxEdge x maxEdge 作为目标尺寸。
    /// 输出保持等比缩放,调用方显示时仍需指定 Stretch=Uniform 以免拉伸变形。
    /// </summary>
    private static void ShrinkToFit(Image<Rgba32> image, int maxEdge)
    {
        // Shrinks the image to fit a maxEdge × maxEdge box while keeping its proportions. With
        // maxEdge 480, a 4000×3000 source comes out 480×360. Only the first frame of an animated
        // GIF or WebP file is drawn. A maxEdge of 0 or less keeps the full size.
        if (maxEdge > 0 && (image.Width > maxEdge || image.Height > maxEdge))
        {
            image.Mutate(x => x.Resize(new ResizeOptions { Size = new SixLabors.ImageSharp.Size(maxEdge, maxEdge), Mode = ResizeMode.Max }));
        }
    }

    //解码图片
    public static Bitmap? GetImageSource(string filePath, int maxEdge = 0)
    {
        // The header check runs first, so unrecognised files return null without anything being
        // logged.
        if (!IsDecodableImageFile(filePath))
        {
            return null;
        }

        try
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            // PCX and TGA are loaded at full size through GetBitmap and FreeImage, ignoring
            // maxEdge; every other format honours it, e.g. ListPreviewMaxEdge for list previews.
            if (extension is ".pcx" or ".tga")
            {
                return GetBitmap(filePath);
            }

            return DecodeWithImageSharp(filePath, maxEdge);
        }
        catch (Exception ex)
        {
            // The path is logged along with the error.
            Util.Log.Error($"Error: {ex} : {filePath}");
            return null;
        }
    }

    /// <summary>
    /// Avalonia.Media.Imaging.RenderTargetBitmap截取图像
    /// </summary>
    public static Bitmap? GetImage(Control element)
    {
        // Renders a control that is already in a window at device resolution: its logical bounds
        // are multiplied by the render scaling, so a 200×100 control at scaling 1.5 becomes
        // 300×150 pixels at 144 DPI.
        var topLevel = TopLevel.GetTopLevel(element);
        if (topLevel == null)
        {
            return null;
        }

        double scaling = topLevel.RenderScaling;
        int width = (int)(element.Bounds.Width * scaling);
        int height = (int)(element.Bounds.Height * scaling);

        // A control smaller than one pixel after scaling returns null, as does one without a top
        // level.
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        var renderBitmap = new RenderTargetBitmap(new PixelSize(width, height), new Vector(x: 96 * scaling, y: 96 * scaling));
        renderBitmap.Render(element);

        // The render target is copied into a plain Bitmap by saving it to memory, rewinding and
        // decoding again.
        using var ms = new MemoryStream();
        renderBitmap.Save(ms);
        ms.Position = 0;
        return new Bitmap(ms);
    }

    /// <summary>
    /// 加载bitmap
    /// </summary>
    public static Bitmap? GetBitmap(string filePath)
    {
        // Full-size loader: the header check rejects unknown content first, PCX and TGA go through
        // FreeImage and everything else through ImageSharp, and errors are logged and give null.
        if (!IsDecodableImageFile(filePath))
        {
            return null;
        }

        try
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (extension is ".pcx" or ".tga")
            {
                var freeImageBmp = new FreeImageBitmap(filePath);
                return FreeImageBitmapToBitmap(freeImageBmp);
            }

            return DecodeWithImageSharp(filePath);
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error: {ex}");
            return null;
        }
    }

    public static Bitmap FreeImageBitmapToBitmap(FreeImageBitmap freeImageBmp)
    {
        // FreeImage data reaches Avalonia as PNG encoded into memory and rewound before decoding.
        using var ms = new MemoryStream();
        freeImageBmp.Save(ms,
                          FREE_IMAGE_FORMAT.FIF_PNG);
        ms.Position = 0;

        return new Bitmap(ms);
    }

    /// <summary>
    /// 调整Avalonia图像的尺寸
    /// </summary>
    /// <param name="sourceImage">Avalonia图像</param>
    /// <param name="newWidth">新宽</param>
    /// <param name="newHeight">新高</param>
    public static Bitmap Resize(Bitmap sourceImage, int newWidth, int newHeight)
    {
        // Stretches to exactly newWidth×newHeight without keeping proportions, via a PNG round
        // trip into SkiaSharp; SKFilterQuality.None requests no smoothing filter for the resize.
        using var stream = new MemoryStream();
        sourceImage.Save(stream);
        stream.Position = 0;

        // 加载原始图像到SKBitmap
        using SKBitmap skBitmap = SKBitmap.Decode(stream);

        // 使用SkiaSharp调整大小
        using SKImage resizedImage = SKImage.FromBitmap(skBitmap.Resize(
                                                         new SKImageInfo(newWidth, newHeight,
                                                             SKColorType.Bgra8888,
                                                             SKAlphaType.Premul), SKFilterQuality.None));

        // 保存到PNG格式
        using SKData data = resizedImage.Encode(SKEncodedImageFormat.Png, quality: 100);
        // The resized image is encoded as PNG and decoded into a new Avalonia Bitmap.
        return new Bitmap(data.AsStream());
    }

    /// <summary>
    /// 将Bitmap保存到MemoryStream.
    /// </summary>
    /// <param name="bitmap">要保存的Bitmap。</param>
    /// <returns>包含保存图像数据的MemoryStream。</returns>
    private static MemoryStream SaveToMemoryStream(Bitmap bitmap)
    {
        // The stream is returned rewound to 0, and the caller owns it and must dispose it.
        var ms = new MemoryStream();
        bitmap.Save(ms);
        ms.Position = 0;
        return ms;
    }

    /// <summary>
    /// 图片黑白地板
    /// </summary>
    /// <param name="source">图片</param>
    /// <param name="threshold">地板值0-255</param>
    public static Bitmap GetWhiteBlackBitmap(Bitmap source, int threshold)
    {
        // Each pixel becomes either a grey whose level equals its alpha, or black, and its alpha
        // is kept. Null input returns null.
        if (source == null)
        {
            return null;
        }

        // 将 Avalonia.Bitmap 转换为 ImageSharp.Image（关键转换逻辑!）
        using var memStream = new MemoryStream();
        // Saving and reloading turns the Avalonia bitmap into ImageSharp RGBA pixels that can be
        // indexed.
        source.Save(memStream);
        memStream.Position = 0;
        using Image<Rgba32> image = Image.Load<Rgba32>(memStream);

        // 创建一个新的ImageSharp.Image，它将保持与原图像相同的是内容但是带有黑白调整
        using var newImage = new Image<Rgba32>(image.Width, image.Height);

        // 遍历图像的所有像素并进行黑白地板
        for (int y = 0; y < image.Height; y++)
        {
            for (int x = 0; x < image.Width; x++)
            {
                // Luminance 0.299R+0.587G+0.114B is scaled by 255/A, e.g. A=128 and R=G=B=100
                // gives about 199.2, which above a threshold of 150 yields (128,128,128,128) and
                // otherwise (0,0,0,128).
                Rgba32 pixel = image[x, y];

                // 将完全透明的像素设置为全透明
                switch (pixel.A)
                {
                    // Fully transparent pixels become transparent black and skip the threshold
                    // test, which also avoids dividing by an alpha of 0.
                    case 0:
                        newImage[x, y] = new Rgba32(r: 0, g: 0, b: 0, a: 0);
                        continue;
                    //首先还原图像RGB 按透明度部分1/alpha= 去除比例,然后把图案轮廓所有点变为A黑白
                    case > 0 when 255f / pixel.A * (pixel.R * 0.299f + pixel.G * 0.587f + pixel.B * 0.114f) >
                                  threshold:
                        newImage[x, y] = new Rgba32(pixel.A, pixel.A, pixel.A, pixel.A); // 使用原来的Alpha通道
                        break;
                    // Pixels at or below the threshold become black with their original alpha.
                    default:
                        newImage[x, y] = new Rgba32(r: 0, g: 0, b: 0, pixel.A);
                        break;
                }
            }
        }

        var outputStream = new MemoryStream();
        ImageExtensions.SaveAsPng(newImage, outputStream);
        // Rewinding lets the Bitmap constructor read the PNG from its start.
        outputStream.Position = 0;
        return new Bitmap(outputStream);
    }

    public static Bitmap GetInverseColorsBitmap(Bitmap source)
    {
        // Null returns null; otherwise the bitmap goes through PNG into ImageSharp, Invert is
        // applied, and the result comes back through PNG.
        if (source == null)
        {
            return null;
        }

        using var memStream = new MemoryStream();
        source.Save(memStream);
        memStream.Position = 0;
        using Image<Rgba32> image = Image.Load<Rgba32>(memStream);
        image.Mutate(x => x.Invert());
        var outputStream = new MemoryStream();
        ImageExtensions.SaveAsPng(image, outputStream);
        outputStream.Position = 0;
        return new Bitmap(outputStream);
    }

    /// <summary>
    /// 从 Base64 字符串直接解码得到 Avalonia Bitmap。
    /// 不依赖文件扩展名,基于字节做魔数识别,因此服务器返回的无扩展名图片也可正确渲染。
    /// </summary>
    /// <param name="base64">Base64 编码的图片数据。</param>
    /// <param name="targetWidth">可选的目标宽度;提供时将按原始长宽等比缩放到该宽度。</param>
    /// <returns>解码后的 Bitmap;失败时返回 null。</returns>
    public static Bitmap? FromBase64(string base64, int? targetWidth = null)
    {
        // Blank input returns null without logging.
        if (string.IsNullOrWhiteSpace(base64))
        {
            return null;
        }

        try
        {
            byte[] data = Convert.FromBase64String(base64);
            using Image<Rgba32> image = Image.Load<Rgba32>(data);
            // Scales to targetWidth keeping proportions, e.g. 960×540 with targetWidth 240 gives
            // ratio 0.25 and height 135, with height at least 1. Small images are enlarged too,
            // and a null or non-positive width keeps the original size.
            if (targetWidth is > 0 && image.Width > 0)
            {
                double ratio = (double)targetWidth.Value / image.Width;
                int newHeight = Math.Max(val1: 1, (int)Math.Round(image.Height * ratio));
                image.Mutate(x => x.Resize(targetWidth.Value, newHeight));
            }

            return ConvertToBitmap(image);
        }
        catch (Exception ex)
        {
            // Only the length of the Base64 text is logged, not its content.
            Util.Log.Error($"FromBase64 decode failed, base64 length={base64?.Length}, error: {ex}");
            return null;
        }
    }

    /// <summary>
    /// 截取Bitmap图片
    /// </summary>
    public static Bitmap? CutBitmap(Bitmap source, Rectangle cutRect)
    {
        // Only width and height are checked here; a positive-size rectangle is passed on as given.
        if (cutRect.Width <= 0 || cutRect.Height <= 0)
        {
            return null;
        }

        var avaloniaRect = new PixelRect(cutRect.X, cutRect.Y, cutRect.Width, cutRect.Height);
        return CloneBitmapRegion(source, avaloniaRect);
    }

    private static Bitmap? CloneBitmapRegion(Bitmap source, PixelRect cutRect)
    {
        // Draws the chosen region of source at the origin of a new 96 DPI render target, where one
        // unit is one target pixel, e.g. cutRect (10,20,100,50) gives a 100×50 image of the region
        // starting at (10,20); the target is then saved and reloaded as an ordinary Bitmap.
        var cropBitmap = new RenderTargetBitmap(new PixelSize(cutRect.Width, cutRect.Height),
                                                new Vector(x: 96, y: 96));

        using (DrawingContext context = cropBitmap.CreateDrawingContext())
        {
            var srcRect = new Rect(cutRect.X, cutRect.Y, cutRect.Width, cutRect.Height);
            var destRect = new Rect(x: 0, y: 0, cutRect.Width, cutRect.Height);
            context.DrawImage(source, srcRect, destRect);
        }

        using var memoryStream = new MemoryStream();
        cropBitmap.Save(memoryStream);
        memoryStream.Position = 0;
        return new Bitmap(memoryStream);
    }

    /// <summary>
    /// 将CroppedBitmap转换为普通Bitmap
    /// </summary>
    public static Bitmap SimpleConvert(CroppedBitmap croppedBitmap)
    {
        // The pixel size is the crop's Size truncated to integers, e.g. 99.6 becomes 99; the whole
        // crop is drawn 1:1 at 96 DPI, then saved and reloaded as a plain Bitmap.
        var renderBitmap = new RenderTargetBitmap(
            new PixelSize((int)croppedBitmap.Size.Width, (int)croppedBitmap.Size.Height),
            new Vector(x: 96, y: 96));

        using (DrawingContext context = renderBitmap.CreateDrawingContext())
        {
            var destRect = new Rect(x: 0, y: 0, croppedBitmap.Size.Width, croppedBitmap.Size.Height);
            context.DrawImage(croppedBitmap, destRect, destRect);
        }

        // 保存为MemoryStream返回Bitmap
        using var memoryStream = new MemoryStream();
        renderBitmap.Save(memoryStream);
        memoryStream.Position = 0;
        return new Bitmap(memoryStream);
    }

    public static unsafe Bitmap? ConvertToBitmap(Image<Rgba32>? image)
    {
        // Null or empty images return null. The target uses unpremultiplied alpha, matching
        // ImageSharp's straight-alpha Rgba32, so only the channel order changes.
        if (image == null)
        {
            return null;
        }

        int width = image.Width;
        int height = image.Height;

        if (width <= 0 || height <= 0)
        {
            return null; // 空图片
        }

        // 直接创建可写Avalonia位图
        var avaloniaBitmap = new WriteableBitmap(
            new PixelSize(width, height),
            new Vector(x: 96, y: 96),
            PixelFormat.Bgra8888,
            AlphaFormat.Unpremul);

        using (ILockedFramebuffer buffer = avaloniaBitmap.Lock())
        {
            IntPtr destPtr = buffer.Address;
            // Rows are addressed with the framebuffer's RowBytes, which may exceed width×4, so
            // each row's pointer is computed from y rather than continuing from the previous row.
            int stride = buffer.RowBytes;
            // 使用ImageSharp的ProcessPixelRows扁平化数据,转换顺序
            image.ProcessPixelRows(accessor =>
            {
                for (int y = 0; y < height; y++)
                {
                    Span<Rgba32> rowSpan = accessor.GetRowSpan(y);
                    byte* rowPtr = (byte*)IntPtr.Add(destPtr, y * stride);

                    for (int x = 0; x < width; x++)
                    {
                        // RGBA is rewritten as BGRA, e.g. R=10, G=20, B=30, A=255 is stored as
                        // bytes 30, 20, 10, 255.
                        Rgba32 pixel = rowSpan[x];
                        *rowPtr = pixel.B; // B
                        rowPtr[1] = pixel.G; // G
                        rowPtr[2] = pixel.R; // R
                        rowPtr[3] = pixel.A; // A
                        rowPtr += 4;
                    }
                }
            });
        }
        return avaloniaBitmap;
    }

    public static unsafe Image<Rgba32>? ConvertToImageSharp(Bitmap? bitmap)
    {
        if (bitmap == null)
        {
            return null;
        }

        int width = bitmap.PixelSize.Width;
        int height = bitmap.PixelSize.Height;

        var newImage = new Image<Rgba32>(width, height);

        // A WriteableBitmap is read directly, taking four bytes per pixel in B, G, R, A order and
        // RowBytes as the row stride; the alpha byte is copied as it is.
        if (bitmap is WriteableBitmap writableBmp)
        {
            using (ILockedFramebuffer buffer = writableBmp.Lock())
            {
                IntPtr srcPtr = buffer.Address;
                int stride = buffer.RowBytes;

                newImage.ProcessPixelRows(accessor =>
                {
                    for (int y = 0; y < height; y++)
                    {
                        Span<Rgba32> rowSpan = accessor.GetRowSpan(y);
                        byte* rowPtr = (byte*)IntPtr.Add(srcPtr, y * stride);

                        for (int x = 0; x < width; x++)
                        {
                            byte b = rowPtr[0],
                                g = rowPtr[1],
                                r = rowPtr[2],
                                a = rowPtr[3];
                            rowSpan[x] = new Rgba32(r, g, b, a);
                            rowPtr += 4;
                        }
                    }
                });
            }
        }
        else
        {
            // 兼容性兜底
            using var ms = new MemoryStream();
            // Other bitmaps go through a PNG round trip, and the image loaded from it is what gets
            // returned.
            bitmap.Save(ms);
            ms.Position = 0;
            return Image.Load<Rgba32>(ms);
        }

        return newImage;
    }

    /// <summary>
    /// 将 ImageSharp 颜色转换为Avalonia原生颜色 (Avalonia.Media.Color)。
    /// </summary>
    public static Avalonia.Media.Color ToAvaloniaColor(this SixLabors.ImageSharp.Color imageSharpColor)
    {
        // Converts through 8-bit RGBA, then reorders into Avalonia's alpha-first argument order.
        Rgba32 rgba32 = imageSharpColor.ToPixel<Rgba32>();
        return Avalonia.Media.Color.FromArgb(rgba32.A, rgba32.R, rgba32.G, rgba32.B);
    }

    public static WriteableBitmap BitmapToWriteableBitmapDirect(Bitmap source)
    {
        // Copies the pixels into a tightly packed unmanaged buffer with rows of width×4 bytes,
        // e.g. 64×32 gives 256-byte rows and 8192 bytes, then builds the WriteableBitmap from that
        // buffer as unpremultiplied BGRA before the buffer is freed.
        int width = source.PixelSize.Width;
        int height = source.PixelSize.Height;
        int stride = width * 4; // Bgra8888
        int bufferSize = stride * height;

        IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
        source.CopyPixels(new PixelRect(x: 0, y: 0, width: width, height: height), buffer, bufferSize,
                          stride);

        var writableBitmap = new WriteableBitmap(
            PixelFormat.Bgra8888,
            AlphaFormat.Unpremul,
            buffer,
            new PixelSize(width, height),
            new Vector(x: 96, y: 96),
            stride);

        Marshal.FreeHGlobal(buffer);
        return writableBitmap;
    }
}
