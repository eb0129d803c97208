/*
 * Both exception types have matching constructors, all internal, so only this assembly raises
 * them. IronBarcodeRuntimesCopyException derives directly from Exception, so a handler for
 * IronBarcodeDetectionException does not catch it.
 */
namespace IronBarCodeDetection.Exceptions;

/// <summary>
/// Base class for exceptions thrown by IronBarcode.Detection.
/// </summary>
public class IronBarcodeDetectionException : Exception
{
    internal IronBarcodeDetectionException()
    {
    }

    internal IronBarcodeDetectionException(string message) : base(message)
    {
    }

    internal IronBarcodeDetectionException(string message, Exception inner) : base(message, inner)
    {
    }
}

/// <summary>
/// Exceptions from IronBarCodeDetection
/// </summary>
public class IronBarcodeRuntimesCopyException : Exception
{
    internal IronBarcodeRuntimesCopyException()
    {
    }

    internal IronBarcodeRuntimesCopyException(string message) : base(message)
    {
    }

    internal IronBarcodeRuntimesCopyException(string message, Exception inner) : base(message, inner)
    {

    }
}
