/*
 * Holds one printer's description, status, job counts and optional USB details, with helpers that
 * test for a USB connection, build a one-line summary and serialize the record to indented JSON.
 * PrinterEventArgs wraps such a record with an event type, a timestamp taken at construction,
 * optional text and an optional job id, for handlers of printer events.
 */
using norlenex.USB;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace norlenex.USB
{
    #region 数据结构

    /// <summary>
    /// 打印机信息
    /// </summary>
    public class PrinterInfo
    {
        // 打印机名称
        public string? Name { get; set; }

        // 描述信息
        public string? Description { get; set; }

        // 位置
        public string? Location { get; set; }

        // 状态
        public PrinterStatus Status { get; set; }

        // 是否启用
        public bool Enabled { get; set; }

        // 是否接受打印任务
        public bool AcceptingJobs { get; set; }

        // 制造商
        public string? Manufacturer { get; set; }

        // 型号
        public string? Model { get; set; }

        // 产品名称
        public string? ProductName { get; set; }

        // 设备URI
        public string? DeviceUri { get; set; }

        // PPD文件路径
        public string? PpdFile { get; set; }

        // 驱动
        public string? Driver { get; set; }

        // 连接类型
        public string? ConnectionType { get; set; }

        // USB设备信息（如果是USB连接）
        public UsbDeviceInfo? UsbInfo { get; set; }

        // 是否是默认打印机
        public bool IsDefault { get; set; }

        // 打印队列中的作业数
        public int PendingJobs { get; set; }

        // 已完成的作业数
        public int CompletedJobs { get; set; }

        // 原始数据（用于调试）
        public string RawData { get; set; }

        // 发现时间
        public DateTime DiscoveredTime { get; set; } = DateTime.Now;

        // 最后更新时间
        public DateTime LastUpdated { get; set; } = DateTime.Now;

        /// <summary>
        /// 判断是否是USB打印机
        /// </summary>
        public bool IsUsbPrinter()
        {
            return (DeviceUri?.StartsWith("usb://") ?? false) || ConnectionType?.Equals("usb", StringComparison.OrdinalIgnoreCase) == true;
        }

        /// <summary>
        /// 获取打印机的描述性字符串
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({Model}) [{(IsUsbPrinter() ? "USB" : ConnectionType)}] - {Status}";
        }

        /// <summary>
        /// 转换为JSON字符串
        /// </summary>
        public string ToJson()
        {
            // Null properties are left out of the output, including UsbInfo when it is not set,
            // and a new options object is built on each call.
            return JsonSerializer.Serialize(this, new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            });
        }
    }

    #endregion

    #region 事件参数类

    /// <summary>
    /// 打印机事件参数
    /// </summary>
    public class PrinterEventArgs : EventArgs
    {
        // 事件类型
        public PrinterEventType EventType { get; }

        // 打印机信息
        public PrinterInfo PrinterInfo { get; }

        // 事件时间
        public DateTime EventTime { get; }

        // 附加信息（事件相关的详细说明）
        public string AdditionalInfo { get; }

        // 打印任务ID（如果有关联）
        public int? JobId { get; }

        /// <summary>
        /// 打印机事件参数构造函数
        /// </summary>
        /// <param name="eventType">事件类型</param>
        /// <param name="printerInfo">打印机信息</param>
        /// <param name="additionalInfo">附加信息</param>
        /// <param name="jobId">任务ID</param>
        public PrinterEventArgs(PrinterEventType eventType, PrinterInfo printerInfo,
                               string additionalInfo = null, int? jobId = null)
        {
            EventType = eventType;
            PrinterInfo = printerInfo;
            // Stamped when these args are built, in local time.
            EventTime = DateTime.Now;
            AdditionalInfo = additionalInfo;
            JobId = jobId;
        }
    }

    #endregion
}
