/*
 * Drives an RFID label printer over USB by wrapping command packets in a fixed three-byte header
 * and reading back status replies. Print moves the media to the RFID area, inventories the tag
 * already there for EPC items, writes the tag data, and then hands the item to the inherited ESC
 * printing path. GetState, GoToFFIDArea and the write methods all pass their replies through
 * GetError. GetError records a failing device code in _lastRFIDError and LastError, so callers
 * report failures through GetLastError. Every request is built by GetPackage, and every exchange
 * goes through the shared UsbDevice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using USB;

using Utils;

using Print.RFID;

using RFID;

using System.Threading;


namespace Print.Printers.Categorys
{
    /// <summary>
    /// 标签机
    /// </summary>
    public class RFIDPrinter : ESCPrinter
    {

        public RFIDPrinter(string vPath)
            : base(vPath)
        {

        }

        #region 属性

        /// <summary>
        /// 上一次的RFID错误类型
        /// </summary>
        private RFIDError? _lastRFIDError = null;

        /// <summary>
        /// 等待时间
        /// </summary>
        const int _waitTimeSpan = 300;

        #endregion

        #region 重写

        /// <summary>
        /// 打印任务开始
        /// </summary>
        /// <param name="printTask"></param>
        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            PrintItem printItem = printTask.PrintItem;

            // Paper type is sent only when no tag will be written; density and speed are sent for
            // every task that has a print item.
            if (printItem == null)
            {
                return;
            }

            if (printItem == null || !printItem.WriteRFID)
            {
                SetPaperType(printTask.PrintItem.PagerGapType);
            }

            SetPrintDensity(printTask.PrintItem.Density);

            SetPrintSpeed(printTask.PrintItem.Speed);
        }

        /// <summary>
        /// 打印（需要时先写入RFID）
        /// </summary>
        /// <param name="printItem"></param>
        /// <returns></returns>
        protected override PrinterError Print(PrintItem printItem)
        {
            // Tags are written only when the item asks for it and carries at least one data byte;
            // every other item goes straight to the inherited print path.
            if (printItem.WriteRFID && printItem.RFIDData != null && printItem.RFIDData.Length != 0)
            {
                // The printer must report idle before it is moved to the RFID area, and it is
                // polled again after the move so the write starts only once it is idle. Each wait
                // allows up to 30 seconds of polling, and any failure returns whatever
                // GetLastError reports.
                if (!WaitUntilIdle(30000))
                {
                    return GetLastError().Value;
                }

                if (!GoToFFIDArea())
                {
                    return GetLastError().Value;
                }

                if (!WaitUntilIdle(30000))
                {
                    return GetLastError().Value;
                }

                // Only EPC items are written. For any other RFIDType the media is still moved to
                // the RFID area, but no tag data is sent before printing.
                if (printItem.RFIDType == RFIDType.EPC)
                {
                    // Reads the EPC of the tag currently reported by the printer, if any; its
                    // length decides how far the data is padded.
                    byte[] epc = ContinuousInventory();

                    if (epc != null)
                    {
                        LogUtil.Debug("EPC.Length:" + epc.Length.ToString());
                    }
                    else
                    {
                        LogUtil.Debug("EPC.Length:0");
                    }

                    if (epc != null)
                    {
                        byte[] writeData = printItem.RFIDData;

                        // Shorter data is zero-padded to one byte less than the EPC found. For a
                        // 12-byte EPC and 4 bytes of data, an 11-byte array holds the 4 bytes
                        // followed by 7 zeros. Data of that length or longer is written unchanged.
                        if (printItem.RFIDData.Length < epc.Length - 1)
                        {
                            writeData = new byte[epc.Length - 1];

                            printItem.RFIDData.CopyTo(writeData, 0);
                        }

                        if (!WriteRFIDData_ISO18K6C(writeData, printItem.RFIDPosition))
                        {
                            return GetLastError().Value;
                        }
                    }
                    else
                    {
                        // When the inventory reports no tag, the data is written exactly as given.
                        if (!WriteRFIDData_ISO18K6C(printItem.RFIDData, printItem.RFIDPosition))
                        {
                            return GetLastError().Value;
                        }
                    }
                }

                // After a successful write, printing continues through ESCPrinter.
                return base.Print(printItem);
            }

            return base.Print(printItem);
        }

        #endregion

        #region 方法

        /// <summary>
        /// 获取打印机状态
        /// </summary>
        /// <returns></returns>
        protected RFIDState GetState()
        {
            // Sends the GetState command and waits up to 2 seconds for the reply.
            byte[] data = GetPackage(RFIDCommands.GetState);

            byte[] response = UsbDevice.WriteAndRead(data, 2000);

            RFIDError error = GetError(response);

            // A device error ends the check at once, because GetError has already recorded it in
            // LastError.
            if (error != RFIDError.NoError)
            {
                return RFIDState.Error;
            }
            else
            {
                _lastRFIDError = null;
            }

            // Status comes from reply bytes 8 and 9 read as bit flags, where BitArray index 0 is
            // the least significant bit of the byte. The checks run in a fixed order so that error
            // flags win over busy flags: paper, engine and head on byte 8 come first, then ribbon,
            // cancel and RFID write failure on byte 9.
            var state = new BitArray(new byte[] { response[8] });

            if (state[2])
            {
                LastError = PrinterError.OutOfPaper;
                return RFIDState.Error;
            }
            if (state[3])
            {
                LastError = PrinterError.PrinterEngineError;
                return RFIDState.Error;
            }
            if (state[4])
            {
                LastError = PrinterError.PrinterHeaderUnLocked;
                return RFIDState.Error;
            }
            var state1 = new BitArray(new byte[] { response[9] });

            if (state1[3])
            {
                LastError = PrinterError.OutOfCarbonRibbon;
                return RFIDState.Error;
            }
            if (state1[4])
            {
                LastError = PrinterError.PrintCanceled;
                return RFIDState.Error;
            }
            if (state1[5])
            {
                LastError = PrinterError.WriteRFIDFailed;
                return RFIDState.Error;
            }
            // Bit 6 of byte 9 being set, or byte 10 being zero, both yield BufferFullyUsed, and
            // WaitUntilIdle keeps polling on that result.
            if (state1[6])
            {
                return RFIDState.BufferFullyUsed;
            }
            var writeBuffer = response[10];
            if (writeBuffer == 0)
            {
                return RFIDState.BufferFullyUsed;
            }

            // Bit 0 of byte 8 is tested last, so Working is returned only when no error or buffer
            // flag is set.
            if (state[0])
            {
                return RFIDState.Working;
            }


            return RFIDState.Idle;
        }

        /// <summary>
        /// 定位到RFID区域
        /// </summary>
        protected bool GoToFFIDArea()
        {
            // Succeeds only if the reply carries no error code; a missing or short reply yields
            // UnknowError and false.
            byte[] data = GetPackage(RFIDCommands.GotoRFIDArea);

            byte[] response = UsbDevice.WriteAndRead(data, 2000);

            return GetError(response) == RFIDError.NoError;
        }

        /// <summary>
        /// 设置打印机回到起始位置
        /// </summary>
        protected void BackToPrintStartPosition()
        {
            byte[] data = GetPackage(RFIDCommands.BackToPrintStartPosition);

            // Writes with a 10-second timeout and reads no reply, so no device error is checked
            // here.
            UsbDevice.Write(data, 10000);
        }

        /// <summary>
        /// 取消打印
        /// </summary>
        public void CancelPrint()
        {
            // CancelPrint and ContinuePrint send the same Print command and differ only in the
            // argument byte: 1 here and 0 in ContinuePrint.
            byte[] data = GetPackage(RFIDCommands.Print, 1);

            UsbDevice.Write(data, 10000);
        }

        /// <summary>
        /// 继续打印
        /// </summary>
        public void ContinuePrint()
        {
            byte[] data = GetPackage(RFIDCommands.Print, 0);

            UsbDevice.Write(data, 10000);
        }


        /// <summary>
        /// 等待直到打印机空闲
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        private bool WaitUntilIdle(int timeOut = 30000)
        {
            // Elapsed time is counted in fixed 300 ms steps and excludes the up to 2 seconds that
            // each GetState exchange may take. The default 30000 therefore allows 100 polls, and
            // the wall time can be well beyond 30 seconds.
            int waitTime = 0;

            while (waitTime < timeOut)
            {
                var state = GetState();
                // Idle ends the wait with success, Pause and Error end it with failure, and the
                // working and buffer-full states sleep and then poll again.
                switch (state)
                {
                    case RFIDState.Idle:
                        //空闲状态
                        return true;
                    case RFIDState.Working:
                        break;
                    case RFIDState.Pause:
                        return false;
                    case RFIDState.RFIDWriteBufferFullyUsed:
                        break;
                    case RFIDState.BufferFullyUsed:
                        break;
                    case RFIDState.Error:
                        return false;
                }
                waitTime += _waitTimeSpan;

                Thread.Sleep(_waitTimeSpan);
            }

            // Reached when the step count runs out. LastError is not changed here, so callers see
            // whatever the last poll recorded.
            return false;
        }

        /// <summary>
        /// 获取RFIDError
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        protected RFIDError GetError(byte[] response)
        {
            // A null reply, or one of seven bytes or fewer, gives UnknowError and leaves both
            // LastError and _lastRFIDError untouched.
            if (response != null && response.Length > RFIDErrorIndex)
            {
                var error = (RFIDError)response[RFIDErrorIndex];
                if (error != RFIDError.NoError)
                {
                    // Device codes are carried into PrinterError by adding 1000, so device code 3
                    // becomes PrinterError value 1003.
                    _lastRFIDError = error;

                    //错误码顺延
                    LastError = (PrinterError)(1000 + (int)error);
                }
                return error;
            }
            else
            {
                return RFIDError.UnknowError;
            }
        }

        /// <summary>
        /// 获取打印机名称
        /// </summary>
        /// <returns></returns>
        public static string GetPrinterName(IUsbDevice usbDevice)
        {
            // Makes two exchanges: a factory-enable command whose reply must start with OK, then
            // the name query. Null is returned when either reply is missing, empty or does not
            // start with OK.
            byte[] enableCmd = ESCCommandBytes.FactoryEnableCmd;

            byte[] enableResponse = usbDevice.WriteAndRead(enableCmd, 2000);

            if (enableResponse == null || enableResponse.Length < 1)
            {
                return null;
            }

            if (enableResponse[0] != OK)
            {
                return null;
            }

            byte[] getNameCmd = ESCCommandBytes.Get6068NameCmd;

            byte[] nameResponse = usbDevice.WriteAndRead(getNameCmd, 2000);

            if (nameResponse != null && nameResponse.Length > 0)
            {
                if (nameResponse[0] == OK)
                {
                    byte[] nameBytes = new byte[16];

                    // The name is the 16 bytes starting at offset 45 of the reply, decoded as
                    // ASCII with any padding bytes kept. Array.Copy throws if the reply is shorter
                    // than 61 bytes.
                    Array.Copy(nameResponse, 45, nameBytes, 0, nameBytes.Length);

                    return Encoding.ASCII.GetString(nameBytes);
                }
            }

            return null;
        }

        /// <summary>
        /// 是否RFID打印机
        /// </summary>
        /// <param name="usbDevice"></param>
        /// <returns></returns>
        public static bool IsRFIDPrinter(IUsbDevice usbDevice)
        {
            // A device counts as an RFID printer when its reply to the GetState packet begins with
            // the same three-byte header that requests use.
            byte[] data = GetPackage(RFIDCommands.GetState);

            byte[] response = usbDevice.WriteAndRead(data, 2000);

            return IsRFIDPackage(response);
        }

        /// <summary>
        /// 写入EPC
        /// </summary>
        /// <param name="data"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected bool WriteRFIDData_ISO18K6C(byte[] data, RFIDPosition position)
        {
            // The payload is four zero bytes, the position byte, a two-byte start address (first
            // byte 3, or 2 for RFIDPosition.Second), the data length in two-byte words low byte
            // first, and then the data. For 12 bytes of data the length is 6, sent as 6 and 0. An
            // odd byte count is rounded down, so 11 bytes send a length of 5.
            byte[] nullData = new byte[] { 0x00, 0x00, 0x00, 0x00 };

            byte positionByteValue = (byte)position;

            byte[] startAddress = new byte[] {03, 00 };
            if (position == RFIDPosition.Second)
            {
                startAddress[0] = 02;
            }

            int len = data.Length / 2;

            int lenH = len / 256;

            int lenL = len % 256;

            List<byte> bytes = new List<byte>();

            bytes.AddRange(nullData);
            bytes.Add(positionByteValue);
            bytes.AddRange(startAddress);
            bytes.Add((byte)lenL);
            bytes.Add((byte)lenH);
            bytes.AddRange(data);

            var package = GetPackage(RFIDCommands.WriteTagInfo, bytes.ToArray());

            var response = UsbDevice.WriteAndRead(package, 2000);

            return GetError(response) == RFIDError.NoError;
        }

        /// <summary>
        /// Returns half the string length rounded up, so 5 characters give 3.
        /// </summary>
        private static int GetLength(string content)
        {
            return (int)Math.Ceiling(content.Length / 2d);
        }

        /// <summary>
        /// 读取被打印机
        /// </summary>
        /// <param name="position"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        protected byte[] ReadRFIDData_ISO18K6C(RFIDPosition position, int length = 4)
        {
            // Builds the same header as the write command but sends no data. The length is used as
            // given rather than halved, and defaults to 4.
            byte[] nullData = new byte[] { 0x00, 0x00, 0x00, 0x00 };

            byte positionByteValue = (byte)position;

            byte[] startAddress = new byte[] { 03, 00 };
            if (position == RFIDPosition.Second)
            {
                startAddress[0] = 02;
            }

            int lenH = length / 256;

            int lenL = length % 256;

            List<byte> bytes = new List<byte>();

            bytes.AddRange(nullData);
            bytes.Add(positionByteValue);
            bytes.AddRange(startAddress);
            bytes.Add((byte)lenL);
            bytes.Add((byte)lenH);

            var package = GetPackage(RFIDCommands.ReadTagInfo, bytes.ToArray());

            // Returns the raw reply without checking its error byte.
            return UsbDevice.WriteAndRead(package, 2000);
        }

        /// <summary>
        /// 设置RFID过滤条件
        /// </summary>
        /// <param name="epcData"></param>
        /// <returns></returns>
        protected bool SetRFIDFilter(byte[] epcData)
        {
            // A null mask sends nothing and returns false.
            if (epcData != null)
            {
                byte maskStart = 0x20;

                // The mask length is sent in bits, low byte first: a 12-byte EPC gives 96, sent as
                // 96 and 0. The payload begins with matching value 1 and start byte 0x20 followed
                // by a zero byte.
                int maskLength = epcData.Length * 8;

                byte matchingValue = 0x01;

                byte[] mask = epcData;

                List<byte> cmdBytes = new List<byte>();

                cmdBytes.Add(matchingValue);
                cmdBytes.AddRange(new byte[] { maskStart, 0x00 });

                int lenH = maskLength / 256;

                int lenL = maskLength % 256;

                cmdBytes.Add((byte)lenL);
                cmdBytes.Add((byte)lenH);

                cmdBytes.AddRange(epcData);

                var package = GetPackage(RFIDCommands.FilterSet, cmdBytes.ToArray());

                var response = UsbDevice.WriteAndRead(package, 2000);

                return GetError(response) == RFIDError.NoError;
            }

            return false;
        }

        /// <summary>
        /// 过滤写入项
        /// </summary>
        /// <param name="data"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected bool FilterWrite(byte[] data, RFIDPosition position)
        {
            // Uses the same payload layout as WriteRFIDData_ISO18K6C, including the length in
            // words rounded down, but sends it with the FilterTagWrite command.
            byte[] nullData = new byte[] { 0x00, 0x00, 0x00, 0x00 };

            byte positionByteValue = (byte)position;

            byte[] startAddress = new byte[] { 03, 00 };
            if (position == RFIDPosition.Second)
            {
                startAddress[0] = 02;
            }

            int len = data.Length / 2;

            int lenH = len / 256;

            int lenL = len % 256;

            List<byte> bytes = new List<byte>();

            bytes.AddRange(nullData);
            bytes.Add(positionByteValue);
            bytes.AddRange(startAddress);
            bytes.Add((byte)lenL);
            bytes.Add((byte)lenH);
            bytes.AddRange(data);

            var package = GetPackage(RFIDCommands.FilterTagWrite, bytes.ToArray());

            var response = UsbDevice.WriteAndRead(package, 2000);

            return GetError(response) == RFIDError.NoError;
        }

        /// <summary>
        /// 执行盘存指令
        /// </summary>
        /// <returns></returns>
        protected byte[] ContinuousInventory()
        {
            // Sends the inventory command with argument 21 and parses the tag records that follow
            // the error byte.
            byte[] package = GetPackage(RFIDCommands.TagContinuousInventory, 21);

            byte[] response = UsbDevice.WriteAndRead(package, 2000);

            RFIDError error = GetError(response);

            byte[] pc = null;
            byte[] epc = null;

            if (error == RFIDError.NoError)
            {
                int index = 8;

                int tagCount = 0;

                // Each record is two PC bytes, then an EPC whose byte count is the second PC byte
                // divided by 4, then one more byte that is skipped. A second PC byte of 48 gives a
                // 12-byte EPC, so that record spans 15 bytes. When several tags are reported, each
                // overwrites the previous one and only the last EPC is returned. Null is returned
                // on an error or when no record follows.
                while (index < response.Length - 1)
                {
                    byte[] currentPC_Bytes = new byte[] { response[index], response[index + 1] };

                    int currentEPC_Length = GetEPCLength(response[index + 1]);

                    index = index + 2;

                    byte[] currentEPC_Bytes = new byte[currentEPC_Length];

                    for (int i = 0; i < currentEPC_Length; i++)
                    {
                        currentEPC_Bytes[i] = response[index];

                        index++;
                    }

                    index++;

                    pc = currentPC_Bytes;

                    epc = currentEPC_Bytes;
                }
            }
            return epc;
        }

        private static int GetEPCLength(byte byteValue)
        {
            // Uses integer division, so values below 4 give an empty EPC.
            return byteValue / 4;
        }

        #endregion

        #region 常量

        /// <summary>
        /// RFID数据包头
        /// </summary>
        private static readonly byte[] RFIDDataPackageHeader = new byte[]
        {
            0x1d,0x28,0x4c
        };

        /// <summary>
        /// RFID错误索引
        /// </summary>
        const int RFIDErrorIndex = 7;

        /// <summary>
        /// 确认
        /// </summary>
        const byte OK = 0x4f;
        /// <summary>
        /// 失败
        /// </summary>
        const byte FN = 0x55;
        #endregion

        #region 优化


        /// <summary>
        /// 是否RFID数据包
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public static bool IsRFIDPackage(byte[] package)
        {
            // Only the first three bytes are compared; anything after the header is ignored.
            if (package == null || package.Length < RFIDDataPackageHeader.Length)
            {
                return false;
            }

            for (int i = 0; i < RFIDDataPackageHeader.Length; i++)
            {
                if (RFIDDataPackageHeader[i] != package[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取数据包
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        protected static byte[] GetPackage(RFIDCommands command)
        {
            // Casting null to byte[] picks the byte-command overload with no parameters, which
            // gives a 7-byte packet.
            return GetPackage((byte)command, null as byte[]);
        }

        /// <summary>
        /// 获取数据包
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected static byte[] GetPackage(RFIDCommands command, byte arg)
        {
            // Wraps the single argument in a one-byte parameter array.
            return GetPackage((byte)command, new byte[] { arg });
        }

        /// <summary>
        /// 获取数据包
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        protected static byte[] GetPackage(RFIDCommands command, byte[] args)
        {
            return GetPackage((byte)command, args);
        }

        /// <summary>
        /// 获取数据包
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        protected static byte[] GetPackage(byte command)
        {
            return GetPackage(command, null);
        }

        /// <summary>
        /// 获取数据包
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected static byte[] GetPackage(byte command, byte[] parameters)
        {
            // The packet is the header, the length low and high bytes, 0x55, the command, and then
            // the parameters. The length is 2 plus the parameter count, so one argument gives 3,
            // sent as 3 and 0, in an 8-byte packet. 300 parameter bytes give 302, sent as 46 and
            // 1.
            List<byte> data = new List<byte>();

            int length = 0x02;

            if (parameters != null)
            {
                length += parameters.Length;
            }

            /// <summary>
            /// PL
            /// </summary>
            byte pL = (byte)(length % 256);

            /// <summary>
            /// PH
            /// </summary>
            byte pH = (byte)Math.Floor(length / 256d);

            data.AddRange(RFIDDataPackageHeader);
            data.Add(pL);
            data.Add(pH);
            data.Add(0x55);
            data.Add(command);
            if (parameters != null && parameters.Length > 0)
            {
                data.AddRange(parameters);
            }

            return data.ToArray();
        }
        #endregion
    }
}
