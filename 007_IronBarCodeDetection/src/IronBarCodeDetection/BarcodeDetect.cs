/*
 * Runs the embedded barcode ONNX model over one image and returns the kept detections along with
 * an annotated copy of the image. An instance is built from a file path or an AnyBitmap plus a
 * confidence threshold. DetectBarCode loads the model through EmbeddedResourceLoader and passes
 * the stream to PredictObject. PredictObject runs detection on a clone, keeps only the predictions
 * that meet the threshold, and outlines and labels each one it keeps.
 */
using Iron.BarCode.Extensions;
using Microsoft.ML.OnnxRuntime;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System.IO;
using IronSoftware.DetectionScorer;
using IronBarCodeDetection.Exceptions;
using IronBarcodeDetection;
using AnyBitmap = IronSoftware.Drawing.AnyBitmap;


namespace IronBarCodeDetection;

internal class BarcodeDetect
{
    private const string MODEL_NAME = "BarcodesVisionModel8";

    /// <summary>
    /// Compared against each prediction's score after that score is rounded to two decimals.
    /// </summary>
    internal double CONFIDENCE_THRESHOLD { get; private set; }
    internal Image<Rgba32> _inputImage { get; private set; }

    internal BarcodeDetect(string imagePath, double confidenceThreshold)
    {
        _inputImage = Image.Load<Rgba32>(imagePath);

        CONFIDENCE_THRESHOLD = confidenceThreshold;
    }

    internal BarcodeDetect(AnyBitmap anyBitmap, double confidenceThreshold)
    {
        _inputImage = (Image<Rgba32>)anyBitmap;

        CONFIDENCE_THRESHOLD = confidenceThreshold;
    }

    /// <summary>
    /// The model stream is disposed only after PredictObject returns, because the model is built
    /// from it inside that call.
    /// </summary>
    internal DetectionResult DetectBarCode()
    {
        using var modelStream = LoadModel();

        var predictionResult = PredictObject<BarcodeVisionModel>(modelStream!);

        return predictionResult;
    }

    internal Stream LoadModel()
    {
        // An unknown name makes the loader throw IronBarcodeDetectionException, so this never
        // returns null.
        var resourceStream = EmbeddedResourceLoader.LoadResource("IronBarcodeDetection.Resources.BarcodesVisionModel8.onnx");

        return resourceStream!;
    }

    internal DetectionResult PredictObject<TModel>(Stream modelStream) where TModel : IOnnxObjectDetectionModel
    {
        List<Prediction> predictions = [];

        List<Detection> detections = [];

        var width = _inputImage.Width;
        var height = _inputImage.Height;

        // Detection and drawing use a clone so _inputImage stays unmarked; the clone is disposed
        // when this block ends, which is why DetectionResult keeps its own copy.
        using (var processedImage = _inputImage.Clone())
        {
            var assembly = typeof(BarcodeDetect).Assembly;
            var embeddedStream = assembly.GetManifestResourceStream("IronBarCodeDetection.Resources.Fonts.OpenSans-Regular.ttf");
            var sampleFont = new FontCollection();
            var loadedFont = sampleFont.Add(embeddedStream!);
            var Font = loadedFont.CreateFont(30);

            try
            {
                using var model = new OnnxObjectDetectionModel<TModel>(modelStream);

                predictions = model.DetectObjects(processedImage);
            }
            catch (TypeInitializationException ex) when (ex.InnerException is DllNotFoundException innerEx)
            {
                // A native library that fails during type initialization surfaces as
                // IronBarcodeRuntimesCopyException; any other failure while building or running
                // the model is wrapped in IronBarcodeDetectionException.
                throw new IronBarcodeRuntimesCopyException("Please ensure [IronBarCode.Runtimes.Extensions] package is installed in your project within the 'Dependencies' section.", innerEx);
            }
            catch (Exception ex)
            {
                throw new IronBarcodeDetectionException("Please ensure [IronBarCode.Runtimes.Extensions] package is installed in your project within the 'Dependencies' section.", ex);
            }

            foreach (var prediction in predictions)
            {
                // Rounding comes before the threshold test, so a raw 0.497 becomes 0.5 and passes
                // a 0.5 threshold, while the Detection still stores 0.497.
                var score = Math.Round(prediction.score, 2);

                if (score < CONFIDENCE_THRESHOLD)
                {
                    continue;
                }

                detections.Add(new(prediction.score, prediction.box));

                var x = 0f;
                var y = 0f;

                // The label is anchored 3 px left of and 23 px above the box's top-left corner, so
                // a box touching the top edge gets a negative y.
                x = (float)prediction.box.Left - 3;
                y = (float)prediction.box.Top - 23;

                processedImage.Mutate(a => a.DrawPolygon(
                    Pens.Solid(prediction.label.boxColor, 2),
                    new PointF(prediction.box.Left, prediction.box.Top), new PointF(prediction.box.Right, prediction.box.Top),
                    new PointF(prediction.box.Right, prediction.box.Bottom), new PointF(prediction.box.Left, prediction.box.Bottom)
                ));

                processedImage.Mutate(a => a.DrawText(
                    $"[{prediction.label.label} - {score}]",
                    Font,
                    prediction.label.boxColor,
                    new PointF(x, y)
                ));
            }

            return new DetectionResult(processedImage, detections);
        }
    }
}

/// <summary>
/// The constructor clones the image so it outlives the disposed working copy, and the caller owns
/// that clone.
/// </summary>
public readonly struct DetectionResult
{
    private readonly Image<Rgba32> _processedImage;
    private readonly List<Detection> _detections;

    public Image<Rgba32> ProcessedImage => _processedImage;
    public List<Detection> Detections => _detections;

    public DetectionResult(Image<Rgba32> processedImage, List<Detection> detections)
    {
        _processedImage = processedImage.Clone();
        _detections = detections;
    }
}

/// <summary>
/// Holds a kept prediction's unrounded confidence and its box in the image's pixel coordinates.
/// </summary>
public struct Detection
{
    public float Confidence { readonly get; set; }

    public RectangleF Rectangle { readonly get; set; }

    public Detection(float confidence, RectangleF rectangle)
    {
        Confidence = confidence;
        Rectangle = rectangle;
    }
}
