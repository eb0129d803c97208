using System;
using System.Collections.Generic;
using norlenex.util;

namespace norlenex.USB
{
    /// <summary>
    /// Plain data record filled by the platform enumerators. The Linux enumerator stores VendorId
    /// and ProductId as decimal text, e.g. "1133" for hex 046d, and never sets DeviceClass.
    /// </summary>
    public class UsbDeviceInfo
    {
        // Basic device information
        public string DeviceId { get; set; }
        public string DevicePath { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
        public string VendorName { get; set; }
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceClass { get; set; }
        public string DeviceSubclass { get; set; }
        public string DeviceProtocol { get; set; }

        // Additional properties for enhanced functionality
        public int BusNumber { get; set; }
        public int DeviceNumber { get; set; }
        public int PortNumber { get; set; }
        public string Speed { get; set; }
        public string DeviceType { get; set; }

        // Additional properties needed by UsbEnumerator_Win.cs
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Product { get; set; }

        // Additional properties for advanced WMI device descriptor
        public string DeviceSpeed { get; set; }
        public string DeviceSubClass { get; set; }
        public byte MaxPacketSize { get; set; }
        public byte ConfigurationCount { get; set; }

        /// <summary>
        /// Platform on which this device was detected (Windows, Linux, MacOS)
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Timestamp when device was first detected (DateTime)
        /// </summary>
        public DateTime ConnectionTime { get; set; }

        /// <summary>
        /// Last error message related to this device
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Timestamp of when this device info was last updated
        /// </summary>
        public DateTime EventTime { get; set; }

        /// <summary>
        /// Raw data received from the device (for custom user interpretation)
        /// </summary>
        public string RawData { get; set; }

        /// <summary>
        /// Device node path (Linux /dev/ path)
        /// </summary>
        public string DeviceNode { get; set; }

        /// <summary>
        /// Get display name for the device
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Falls back from Product to Name to Manufacturer, then to the ID text; empty
                // strings count as missing.
                if (!string.IsNullOrEmpty(Product)) return Product;
                if (!string.IsNullOrEmpty(Name)) return Name;
                if (!string.IsNullOrEmpty(Manufacturer)) return $"{Manufacturer} USB Device";
                return $"USB Device (VID:{VendorId:X4}, PID:{ProductId:X4})";
            }
        }

        /// <summary>
        /// Get unique identifier for the device
        /// </summary>
        public string DeviceIdentifier => $"{VendorId:X4}:{ProductId:X4}:{SerialNumber ?? "N/A"}";

        /// <summary>
        /// Device status: "connected" or "removed"
        /// </summary>
        public string Status { get; set; } = "connected";

        /// <summary>
        /// Timestamp when device was first discovered
        /// </summary>
        public DateTime DiscoveredTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Last updated timestamp (for tracking changes)
        /// </summary>
        public DateTime LastUpdated { get; set; } = DateTime.Now;

        /// <summary>
        /// Device class description based on USB class code
        /// </summary>
        public string DeviceClassDescription => GetDeviceClassDescription(DeviceClass);

        /// <summary>
        /// Get readable device class description
        /// </summary>
        private static string GetDeviceClassDescription(string? deviceClass)
        {
            // Codes match only as two-digit uppercase hex text; "8", "0a" or null give "Unknown".
            return deviceClass switch
            {
                "00" => "Per Interface",
                "01" => "Audio",
                "02" => "Communications",
                "03" => "HID (Human Interface Device)",
                "05" => "Physical",
                "06" => "Image",
                "07" => "Printer",
                "08" => "Mass Storage",
                "09" => "Hub",
                "0A" => "CDC Data",
                "0B" => "Smart Card",
                "0D" => "Content Security",
                "0E" => "Video",
                "0F" => "Personal Healthcare",
                "DC" => "Diagnostic Device",
                "E0" => "Wireless Controller",
                "EF" => "Miscellaneous",
                "FE" => "Application Specific",
                "FF" => "Vendor Specific",
                _ => "Unknown"
            };
        }

        public override string ToString()
        {
            // Uses VendorName and ProductName, not Manufacturer and Product; the Linux enumerator
            // fills only the latter two, so its devices print blanks before the IDs.
            return $"{VendorName} {ProductName} ({VendorId}:{ProductId})";
        }

        /// <summary>
        /// Convert device info to JSON string
        /// </summary>
        public string ToJson()
        {
            // Null properties are omitted; computed read-only properties such as DisplayName,
            // DeviceIdentifier and DeviceClassDescription are written too. New options are built
            // on every call.
            return System.Text.Json.JsonSerializer.Serialize(this, new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            });
        }

        /// <summary>
        /// Check if device is a storage device (mass storage)
        /// </summary>
        public bool IsStorageDevice()
        {
            // The "Storage" match is case-sensitive; either test alone marks the device as
            // storage.
            return DeviceType?.Contains("Storage") == true || DeviceClass == "08";
        }

        /// <summary>
        /// Check if device is an HID (Human Interface Device)
        /// </summary>
        public bool IsHidDevice()
        {
            return DeviceClass == "03"; // HID class code
        }

        /// <summary>
        /// Check if device is a hub (USB hub)
        /// </summary>
        public bool IsHub()
        {
            return DeviceClass == "09"; // Hub class code
        }

        /// <summary>
        /// List of mount points for a mass storage device
        /// </summary>
        public List<string> MountPoints { get; set; } = new();
    }

    public class PlatformDeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeType ChangeType { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class UsbDeviceEventArgs : EventArgs
    {
        public UsbDeviceInfo DeviceInfo { get; set; }
        public UsbDeviceEventType EventType { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Neither constructor sets EventType or Timestamp; Timestamp stays default(DateTime)
        /// unless assigned.
        /// </summary>
        public UsbDeviceEventArgs(UsbDeviceInfo? deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Leaves DeviceInfo null.
        /// </summary>
        public UsbDeviceEventArgs()
        {
            
        }
    }

    public class UsbDeviceListChangedEventArgs : EventArgs
    {
        public List<UsbDeviceInfo> AddedDevices { get; set; }
        public List<UsbDeviceInfo> RemovedDevices { get; set; }
        public List<UsbDeviceInfo> CurrentDevices { get; set; }
        public DateTime ChangeTime { get; set; }
    }

    public class MonitoringStatusChangedEventArgs : EventArgs
    {
        public bool IsMonitoring { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class UsbMonitorErrorEventArgs : EventArgs
    {
        public UsbMonitorErrorType ErrorType { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class UsbEventArgs : EventArgs
    {
        public UsbEventType EventType { get; }
        public UsbDeviceInfo DeviceInfo { get; }
        public DateTime EventTime { get; } // Read-only property, assigned in constructor
        public string? AdditionalInfo { get; }

        /// <summary>
        /// deviceInfo is stored as given, null included; EventTime is local time.
        /// </summary>
        public UsbEventArgs(UsbEventType eventType, UsbDeviceInfo deviceInfo, string? additionalInfo = null)
        {
            EventType = eventType;
            DeviceInfo = deviceInfo;
            EventTime = DateTime.Now; // Assigned in constructor
            AdditionalInfo = additionalInfo;
        }
    }
}
