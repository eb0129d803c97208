/*
 * Declares two source-generated regexes that check sysfs-style USB device paths.
 */
using System.Text.RegularExpressions;

namespace Norlenex.Usb.Object;

public partial class UsbObject
{
    /// <summary>
    /// Matches a PCI root, any bridge addresses, then usbN/bus-port, with an optional
    /// :config.interface suffix.
    /// </summary>
    [GeneratedRegex(@"^/devices/pci[0-9a-f]{4}:[0-9a-f]{2}(?:/[0-9a-f]{4}:[0-9a-f]{2}:[0-9a-f]{2}\.[0-9a-f]+)*/usb\d+/\d+-\d+(?::\d+\.\d+)?$", RegexOptions.IgnoreCase)]
    private static partial Regex LinuxDmesgUsbDeviceIdRegex { get; }

    /// <summary>
    /// Captures the path as deviceId and allows a trailing parenthesized note.
    /// </summary>
    [GeneratedRegex(@"^(?<deviceId>/devices/(?:[^/\s(]+/)*[^/\s(]+)(?:\s+\([^)]+\))?$")]
    private static partial Regex LinuxSysfsSpoolsRegex { get; }
}
