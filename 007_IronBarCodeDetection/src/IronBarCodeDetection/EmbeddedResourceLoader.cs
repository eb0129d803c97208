/*
 * Loads manifest resources from this assembly by name and caches their bytes in a static
 * dictionary, so each resource is read once per process. Every call returns a fresh MemoryStream
 * over the cached array, so callers can dispose their streams independently.
 */
using System.Collections.Concurrent;
using System.Reflection;
using IronBarCodeDetection.Exceptions;

namespace IronBarcodeDetection;

public class EmbeddedResourceLoader
{
    private static readonly Dictionary<string, byte[]> _cache = [];

    public static Stream LoadResource(string resourceName)
    {
        if (_cache.TryGetValue(resourceName, out byte[]? cachedBytes))
        {
            return new MemoryStream(cachedBytes);
        }

        var embeddedStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

        if (embeddedStream is null)
        {
            throw new IronBarcodeDetectionException("Resource " + resourceName + " not found in Ocr resources.");
        }

        // Convert Stream to byte[]
        using var memoryStream = new MemoryStream();
        embeddedStream.CopyTo(memoryStream);

        byte[] bytes = memoryStream.ToArray();

        _cache[resourceName] = bytes;

        return new MemoryStream(bytes);
    }
}
