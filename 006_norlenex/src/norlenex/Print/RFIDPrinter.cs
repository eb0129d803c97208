/*
 * Adds RFID tag writing to an ESC printer by sending framed commands over USB and parsing their
 * status replies. GetPackage frames every command (header, two-byte length, FN, command byte).
 * GetError checks every reply and records failures in LastError and _lastRFIDError. Print drives
 * the sequence: wait for idle, move to the RFID area, and wait again. For ISO18K6C tags it then
 * inventories the tag and writes the data before handing the item to the base ESC print path.
 * Static helpers probe an unknown device for an RFID reply header or its name without needing an
 * instance.
 */
namespace norlenex.Print;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using norlenex.Print.RFID;
using norlenex.USB;
using global::RFID;

using norlenex.Util;
using AI = norlenex.Util.AsyncMethodInvoker;

public class RFIDPrinter : ESCPrinter
{
    #region Constructors

    public RFIDPrinter(string vid, string pid)
        : base(vid, pid)
    {
    }
    #endregion

    /// <summary>
    /// Returns early without configuring anything when the task has no PrintItem. Paper gap type is
    /// set only for items that do not write RFID; density and speed are sent for every item.
    /// </summary>
    protected override void OnPrintTaskBegin(PrintTask printTask)
    {
        if (printTask.PrintItem == null)
        {
            return;
        }
        if (printTask.PrintItem == null || !printTask.PrintItem.WriteRFID)
        {
            SetPaperType(printTask.PrintItem!.PagerGapType);
        }

        SetPrintDensity(printTask.PrintItem!.Density);
        SetPrintSpeed(printTask.PrintItem.Speed);
    }
    /// <summary>
    /// Items with WriteRFID but an empty or null RFIDData skip the tag steps and print normally. If
    /// any tag step fails, the method returns the printer's last recorded error and does not reach
    /// base.Print.
    /// </summary>
    protected override PrinterError Print(PrintItem printItem)
    {
        if (printItem.WriteRFID && printItem.RFIDData != null && printItem.RFIDData.Length > 0)
        {

            if (!WaitUntilIdle())
            {
                return GetLastError()!.Value;
            }

            // 判断是否跳到 RFID 区域
            if (!GoToFFIDArea())
            {
                return GetLastError()!.Value;
            }

            if (!WaitUntilIdle())
            {
                return GetLastError()!.Value;
            }

            // Only ISO18K6C tags get an inventory and write; other RFID types go straight to
            // printing after the area move.
            if (printItem.RFIDType == RFIDType.ISO18K6C)
            {
                // 连续盘点,确保检测到标签
                byte[]? epc = ContinuousInventory();
                Log.Debug("EPC.Length:" + (epc != null ? epc.Length.ToString() : "0"));
                if (epc != null)
                {
                    byte[] dataToWrite = printItem.RFIDData;
                    // 如果数据 小于标签大小，则补充 0x00 数据
                    //因为超出时数据会错位
                    if (printItem.RFIDData.Length < epc.Length - 1)
                    {
                        // Pads to one byte less than the inventoried EPC length. A 13-byte EPC and
                        // 6 data bytes give a 12-byte buffer with the data first and zeros after.
                        // Data already that long or longer is written unchanged.
                        dataToWrite = new byte[epc.Length - 1];
                        printItem.RFIDData.CopyTo(dataToWrite, 0);
                    }
                    // 写入数据
                    if (!WriteRFIDData_ISO18K6C(dataToWrite, printItem.RFIDPosition))
                    {
                        return GetLastError()!.Value;
                    }
                }
                else
                {
                    // The inventory returned no EPC, so the data is written as given, without
                    // padding.
                    if (!WriteRFIDData_ISO18K6C(printItem.RFIDData, printItem.RFIDPosition))
                    {
                        return GetLastError()!.Value;
                    }
                }
            }

            return base.Print(printItem);
        }


        return base.Print(printItem);
    }

    /// <summary>
    /// Polls GetState every 300 ms, about 100 polls in the default 30 s. Idle succeeds; Pause,
    /// Error or timeout fail. Working, and BufferFullyUsed, which has no case here, keep polling.
    /// </summary>
    private bool WaitUntilIdle(int timeOut = 30000)
    {
        int time = 0;
        while (time < timeOut)
        {
            var state = GetState();
            switch (state)
            {
                case RFIDState.Idle:
                    return true;
                case RFIDState.Pause:
                    return false;
                case RFIDState.Working:
                    break;
                case RFIDState.Error:
                    return false;
            }
            time += _waitTimeSpan;
            Thread.Sleep(_waitTimeSpan);
        }

        return false;
    }

    #region 获取 Package

    protected static byte[] GetPackage(RFIDCommands command)
    {
        return GetPackage((byte)command, null);
    }

    protected static byte[] GetPackage(RFIDCommands command, byte arg)
    {
        return GetPackage((byte)command, new byte[] { arg });
    }

    protected static byte[] GetPackage(RFIDCommands command, byte[]? args)
    {
        return GetPackage((byte)command, args);
    }

    protected static byte[] GetPackage(byte command)
    {
        return GetPackage(command, null);
    }

    #endregion

    /// <summary>
    /// The status code sits at byte 7 of a reply. A non-zero code is stored in _lastRFIDError and
    /// mapped into LastError as 1000 plus the code, so code 3 becomes PrinterError 1003. A null or
    /// shorter reply yields UnknowError without touching LastError.
    /// </summary>
    protected RFIDError GetError(byte[] response)
    {
        const int RFIDErrorIndex = 7;
        if (response != null && response.Length > RFIDErrorIndex)
        {
            var code = (RFIDError)response[RFIDErrorIndex];
            if (code != RFIDError.NoError)
            {
                _lastRFIDError = code;
                LastError = (PrinterError)(1000 + (int)code);
            }

            return code;
        }
        return RFIDError.UnknowError;
    }

    /// <summary>
    /// Reads status bytes 8 to 10 after the code check, so the reply needs at least 11 bytes;
    /// BitArray index 0 is the lowest bit. The checks run in a fixed priority: faults in byte 8,
    /// then faults in byte 9, then buffer exhaustion, and only then the busy bit 0 of byte 8.
    /// </summary>
    protected RFIDState GetState()
    {
        var package = GetPackage(RFIDCommands.GetState);
        var response = UsbDevice.WriteAndRead(package, 2000);
        var error = GetError(response);
        if (error != RFIDError.NoError)
        {
            return RFIDState.Error;
        }

        // A clean reply clears any RFID error left over from an earlier command.
        _lastRFIDError = null;

        var device_error_status = new BitArray(new[] { response[8] });
        if (device_error_status[2])
        {
            LastError = PrinterError.OutOfPaper;
            return RFIDState.Error;
        }
        if (device_error_status[3])
        {
            LastError = PrinterError.PrinterEngineError;
            return RFIDState.Error;
        }
        if (device_error_status[4])
        {
            LastError = PrinterError.PrinterHeaderUnLocked;
            return RFIDState.Error;
        }

        var printer_error_status = new BitArray(new[] { response[9] });
        if (printer_error_status[3])
        {
            LastError = PrinterError.OutOfCarbonRibbon;
            return RFIDState.Error;
        }

        if (printer_error_status[4])
        {
            LastError = PrinterError.PrintCanceled;
            return RFIDState.Error;
        }

        if (printer_error_status[5])
        {
            LastError = PrinterError.WriteRFIDFailed;
            return RFIDState.Error;
        }

        if (printer_error_status[6])    // 打印缓存已用尽
        {
            return RFIDState.BufferFullyUsed;
        }

        if (response[10] == 0)  // 打印缓存可用空间为 0 
        {
            return RFIDState.BufferFullyUsed;
        }

        if (device_error_status[0])
        {
            return RFIDState.Working;
        }

        return RFIDState.Idle;
    }

    protected bool GoToFFIDArea()
    {
        var package = GetPackage(RFIDCommands.GotoRFIDArea);
        var response = UsbDevice.WriteAndRead(package, 2000);
        return GetError(response) == RFIDError.NoError;
    }

    protected void BackToPrintStartPosition()
    {
        var package = GetPackage(RFIDCommands.BackToPrintStartPosition);
        UsbDevice.Write(package, 10000);
    }

    /// <summary>
    /// 退到相应打印位置: 打印结束 RFID 失败则需要退卡，重新打印
    /// </summary>
    public void CancelPrint()
    {
        // Sends the Print command with argument 0x01; ContinuePrint sends the same command with
        // 0x00. Both, like BackToPrintStartPosition, are write-only with a 10 s timeout and ignore
        // whether the write succeeded.
        var package = GetPackage(RFIDCommands.Print, 0x01);
        UsbDevice.Write(package, 10000);
    }

    /// <summary>
    /// 打印结束 RFID 结束需要调用让其进入下一次打印
    /// </summary>
    public void ContinuePrint()
    {
        var package = GetPackage(RFIDCommands.Print, 0x00);
        UsbDevice.Write(package, 10000);
    }
    #region 静态方法

    /// <summary>
    /// Any reply that starts with the RFID frame header marks the device as an RFID printer,
    /// whatever its status code.
    /// </summary>
    public static bool IsRFIDPrinter(IUsbDevice usbDevice)
    {
        var package = GetPackage(RFIDCommands.GetState);
        var response = usbDevice.WriteAndRead(package, 2000);
        return IsRFIDPackage(response);
    }

    /// <summary>
    /// Parameter layout: four zero antinna bytes, the memory area from position, and a two-byte
    /// start address (first byte 0x02 for USER, else zero). Then come the word count, low then
    /// high, and the data. 12 data bytes give 6 words, sent as 6, 0, and a frame length of 23.
    /// </summary>
    protected bool WriteRFIDData_ISO18K6C(byte[] data, RFIDPosition position)
    {
        byte[] antinna = new byte[] { 0X00, 0X00, 0X00, 0X00 };
        byte mem_area = (byte)position;
        byte[] saddr = new byte[] { 0X00, 0X00 };
        if (position == RFIDPosition.USER)
        {
            saddr[0] = 0x02;
        }
        int wordLength = data.Length / 2;
        int high = wordLength / 256;
        int low = wordLength % 256;
        List<byte> list = new List<byte>();
        list.AddRange(antinna);
        list.Add(mem_area);
        list.AddRange(saddr);
        list.Add((byte)low);
        list.Add((byte)high);
        list.AddRange(data);
        var package = GetPackage(RFIDCommands.WriteTagInfo, list.ToArray());
        var response = UsbDevice.WriteAndRead(package, 2000);
        return GetError(response) == RFIDError.NoError;
    }

    /// <summary>
    /// Rounds half the string length up, so 5 characters give 3.
    /// </summary>
    private static int GetLength(string content)
    {
        return (int)Math.Ceiling(content.Length / 2.0);
    }


    /// <summary>
    /// Uses the same layout as the write, without data and with length in the count slot. The raw
    /// reply is returned unparsed and with no error check.
    /// </summary>
    protected byte[]? ReadRFIDData_ISO18K6C(RFIDPosition position, int length = 4)
    {
        byte[] antinna = new byte[] { 0X00, 0X00, 0X00, 0X00 };
        byte mem_area = (byte)position;
        byte[] saddr = new byte[] { 0X00, 0X00 };
        if (position == RFIDPosition.USER)
        {
            saddr[0] = 0x02;
        }
        int high = length / 256;
        int low = length % 256;
        List<byte> list = new List<byte>();
        list.AddRange(antinna);
        list.Add(mem_area);
        list.AddRange(saddr);
        list.Add((byte)low);
        list.Add((byte)high);
        var package = GetPackage(RFIDCommands.ReadTagInfo, list.ToArray());
        return UsbDevice.WriteAndRead(package, 2000);
    }

    /// <summary>
    /// Filter layout: type 0x01, antinna 0x20 and 0x00, the EPC length in bits (low then high),
    /// then the EPC. A 12-byte EPC is 96 bits, sent as 96, 0. A null EPC returns false without
    /// sending.
    /// </summary>
    protected bool SetRFIDFilter(byte[] epcData)
    {
        if (epcData != null)
        {
            byte antinna = 0x20;
            int epcLength = epcData.Length * 8;
            byte epc_type = 0x01;
            List<byte> list = new List<byte>();
            list.Add(epc_type);
            list.AddRange(new byte[] { antinna, 0x00 });
            int high = epcLength / 256;
            int low = epcLength % 256;
            list.Add((byte)low);
            list.Add((byte)high);
            list.AddRange(epcData);
            var package = GetPackage(RFIDCommands.FilterSet, list.ToArray());
            var response = UsbDevice.WriteAndRead(package, 2000);
            return GetError(response) == RFIDError.NoError;
        }
        return false;

    }

    /// <summary>
    /// Same layout as WriteRFIDData_ISO18K6C, but sent as FilterTagWrite.
    /// </summary>
    protected bool FilterWrite(byte[] data, RFIDPosition position)
    {
        byte[] antinna = new byte[] { 0X00, 0X00, 0X00, 0X00 };
        byte mem_area = (byte)position;
        byte[] saddr = new byte[] { 0X00, 0X00 };
        if (position == RFIDPosition.USER)
        {
            saddr[0] = 0x02;
        }
        int wordLength = data.Length / 2;
        int high = wordLength / 256;
        int low = wordLength % 256;
        List<byte> list = new List<byte>();
        list.AddRange(antinna);
        list.Add(mem_area);
        list.AddRange(saddr);
        list.Add((byte)low);
        list.Add((byte)high);
        list.AddRange(data);
        var package = GetPackage(RFIDCommands.FilterTagWrite, list.ToArray());
        var response = UsbDevice.WriteAndRead(package, 2000);
        return GetError(response) == RFIDError.NoError;
    }

    /// <summary>
    /// Entries start at byte 8, and the final byte is never parsed. Each entry is two bytes, the
    /// second giving the EPC length via GetEPCLength, then the EPC, then one skipped byte. Only the
    /// last entry is kept; a failed reply or one with no entries returns null.
    /// </summary>
    protected byte[]? ContinuousInventory()
    {
        var package = GetPackage(RFIDCommands.TagContinuousInventory, 0x15);
        var response = UsbDevice.WriteAndRead(package, 2000);
        var error = GetError(response);
        byte[]? epcList = null;

        // 解析报文
        if (error == RFIDError.NoError)
        {
            int i = 8;
            while (i < response.Length - 1)  // 去掉最后一个字符
            {
                byte[] ANT = new byte[] { response[i], response[i + 1] };
                int epcLength = GetEPCLength(response[i + 1]);
                i = i + 2;
                byte[] epcdata = new byte[epcLength];
                for (int j = 0; j < epcLength; j++)
                {
                    epcdata[j] = response[i];
                    i++;
                }
                i++;
                epcList = epcdata;
            }
        }


        return epcList;
    }

    private static int GetEPCLength(byte byteValue)
    {
        // Length byte divided by 4, so 48 gives 12 EPC bytes.
        return byteValue / 4;
    }

    /// <summary>
    /// The name query is sent only after FactoryEnableCmd answers OK in its first byte. The name is
    /// the 16 bytes at offset 45 of the second reply, decoded as ASCII without trimming, so any
    /// padding stays in the string. Any missing or non-OK reply returns null.
    /// </summary>
    public static string? GetPrinterName(USB.IUsbDevice usbDevice)
    {
        var package = ESCCommandBytes.FactoryEnableCmd;
        var response = usbDevice.WriteAndRead(package, 2000);
        if (response != null && response.Length >= 1)
        {
            if (response[0] == OK)
            {
                var package1 = ESCCommandBytes.Get6068NameCmd;
                var response1 = usbDevice.WriteAndRead(package1, 2000);
                if (response1 != null && response1.Length > 0)
                {
                    if (response1[0] == OK)
                    {
                        byte[] nameData = new byte[16];
                        Array.Copy(response1, 45, nameData, 0, nameData.Length);
                        var name = System.Text.ASCIIEncoding.ASCII.GetString(nameData);

                        return name;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }

            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    public static bool IsRFIDPackage(byte[] package)
    {
        // Compares only the first three bytes against RFIDDataPackageHeader; null or shorter input
        // is rejected.
        if (package != null && package.Length >= RFIDDataPackageHeader.Length)
        {
            for (int i = 0; i < RFIDDataPackageHeader.Length; i++)
            {
                if (RFIDDataPackageHeader[i] != package[i])
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    #endregion

    #region 私有方法

    private static readonly byte[] RFIDDataPackageHeader = new byte[] { 0x1D, 0x28, 0x4C };

    #endregion
    #region 获取数据

    /// <summary>
    /// Frame order: header, two-byte little-endian length, FN, command, parameters. The length
    /// counts FN, the command and the parameters, so no parameters give 2 and a 7-byte frame, and
    /// one argument gives 3.
    /// </summary>
    protected static byte[] GetPackage(byte command, byte[]? parameters)
    {
        List<byte> list = new List<byte>();

        int length = 2;
        if (parameters != null)
        {
            length = length + parameters.Length;
        }

        int low = length % 256;
        double high = Math.Floor(length / 256.0);
        list.AddRange(RFIDDataPackageHeader);
        list.Add((byte)low);
        list.Add((byte)high);
        list.Add(FN);
        list.Add(command);

        if (parameters != null && parameters.Length > 0)
        {
            list.AddRange(parameters);
        }

        return list.ToArray();
    }

    #endregion
    /// <summary>
    /// Poll interval in milliseconds for WaitUntilIdle.
    /// </summary>
    const int _waitTimeSpan = 300;
    /// <summary>
    /// Expected in the first byte of replies to the ESC name queries in GetPrinterName; FN follows
    /// the length in every RFID frame.
    /// </summary>
    const byte OK = 0x4F;
    const byte FN = 0x55;

    /// <summary>
    /// Last non-zero RFID code; GetState clears it when it reads a clean reply.
    /// </summary>
    RFIDError? _lastRFIDError;
}
