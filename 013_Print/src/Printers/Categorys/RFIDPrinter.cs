/*
 * Drives an ESC printer that can also write RFID tags by wrapping RFID commands in packets
 * (GetPackage): header bytes, a little-endian length, the FN byte, a command byte and parameters.
 * For items carrying RFID data, Print waits for the printer to report idle, moves to the RFID
 * area, waits again, inventories a tag's EPC, writes the data and then hands over to the base ESC
 * printing. GetError reads the status byte of each reply and records failures in LastError and
 * _lastRFIDError. GetState decodes the status bits and is polled by WaitUntilIdle, and static
 * helpers probe a device for RFID support and read the printer name.
 */
using Print.RFID;
using RFID;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using USB;
using Utils;

namespace Print.Printers.Categorys
{
    public class RFIDPrinter : ESCPrinter
    {
        /// <summary>
        /// Poll interval in milliseconds for WaitUntilIdle; it is also the amount added to the
        /// elapsed counter on each poll.
        /// </summary>
        const int _waitTimeSpan = 300;
        #region 生成RFID数据包

        const int RFIDErrorIndex = 7;  // RFID 执行状态所在的节点

        // RFID数据包头
        static readonly byte[] RFIDDataPackageHeader = new byte[] { 0x1D, 0x28, 0x4C };

        /// <summary>
        /// Last status code other than NoError seen by GetError; cleared when GetState gets a reply
        /// with no error.
        /// </summary>
        RFIDError? _lastRFIDError = null;

        /// <summary>
        /// Expected first byte of a successful reply in GetPrinterName.
        /// </summary>
        const byte OK = 0x4F;
        const byte FN = 0x55;

        #endregion

        public RFIDPrinter(string vPath) : base(vPath) { }

        /// <summary>
        /// When the item writes RFID, the paper gap type is left unchanged; density and speed are
        /// sent for every task.
        /// </summary>
        protected override void OnPrintTaskBegin(global::Print.PrintTask printTask)
        {
            var printItem = printTask.PrintItem;
            if (printItem != null && printItem.WriteRFID)
            {
            }
            else
            {
                SetPaperType(printTask.PrintItem.PagerGapType);
            }
            SetPrintDensity(printTask.PrintItem.Density);
            SetPrintSpeed(printTask.PrintItem.Speed);
        }

        protected override PrinterError Print(global::Print.PrintItem printItem)
        {
            // The RFID steps run only with WriteRFID set and non-empty RFIDData; any failing step
            // returns the error from GetLastError and base.Print is not reached.
            if (printItem.WriteRFID && printItem.RFIDData != null && printItem.RFIDData.Length > 0)
            {
                // 检查是否空闲
                var flag = WaitUntilIdle();
                if (!flag)
                {
                    //如果是异常状态 则认为是打印机状态异常
                    return (PrinterError)GetLastError();
                }

                // 跳转到RFID区域
                if (!GoToFFIDArea())
                {
                    return (PrinterError)GetLastError();
                }

                // 等待空闲
                if (!WaitUntilIdle())
                {
                    return (PrinterError)GetLastError();
                }

                // Only ISO18K6C gets a tag write; ISO14443A and any other type go straight to
                // base.Print after the idle wait.
                if (printItem.RFIDType == RFIDType.ISO18K6C)
                {
                    // 写入ISO18K6C
                    byte[] epc = ContinuousInventory();

                    if (epc != null)
                    {
                        Utils.LogUtil.Debug("EPC.Length:" + epc.Length.ToString());
                    }
                    else
                    {
                        Utils.LogUtil.Debug("EPC.Length:0");
                    }

                    if (epc != null)
                    {
                        byte[] piEPCData = printItem.RFIDData;
                        // A shorter payload is padded with zero bytes to one less than the found
                        // EPC length: RFIDData of 6 bytes and an EPC of 12 bytes give an 11-byte
                        // array whose last 5 bytes are zero. Longer or equal payloads are sent as
                        // they are.
                        if (printItem.RFIDData.Length < epc.Length - 1)
                        {
                            int len = epc.Length - 1;  // RFIDData 小于EPCLength 执行EPC修改操作
                            piEPCData = new byte[len];

                            printItem.RFIDData.CopyTo(piEPCData, 0);
                        }
                        if (!WriteRFIDData_ISO18K6C(piEPCData, printItem.RFIDPosition))
                        {
                            return (PrinterError)GetLastError();
                        }
                    }
                    else
                    {
                        // 没有找到EPC，直接写入数据
                        if (!WriteRFIDData_ISO18K6C(printItem.RFIDData, printItem.RFIDPosition))
                        {
                            return (PrinterError)GetLastError();
                        }
                    }
                }
                else if (printItem.RFIDType == RFIDType.ISO14443A)
                {
                }
                return base.Print(printItem);
            }
            else
            {
                return base.Print(printItem);
            }
        }

        /// <summary>
        /// Polls GetState every 300 ms. It returns true on Idle and false on Error or Pause, and
        /// keeps waiting while Working or while a buffer is full. Only the sleeps are counted, so
        /// the default 30000 ms allows 100 polls, and each GetState may add up to its 2000 ms read
        /// timeout. After Error, LastError holds the cause set by GetState or GetError; a timeout
        /// leaves it unchanged.
        /// </summary>
        private bool WaitUntilIdle(int timeOut = 30000)
        {
            int timePassed = 0;
            while (timePassed < timeOut)
            {
                RFIDState state = GetState();
                switch (state)
                {
                    case RFIDState.Idle:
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

                timePassed += _waitTimeSpan;
                System.Threading.Thread.Sleep(_waitTimeSpan);
            }

            return false;
        }

        /// <summary>
        /// These overloads forward to GetPackage(byte, byte[]); a single-byte argument becomes a
        /// one-element parameter array.
        /// </summary>
        protected static byte[] GetPackage(RFIDCommands command)
        {
            return GetPackage((byte)command, null);
        }

        protected static byte[] GetPackage(RFIDCommands command, byte arg)
        {
            return GetPackage((byte)command, new byte[] { arg });
        }

        protected static byte[] GetPackage(RFIDCommands command, byte[] args)
        {
            return GetPackage((byte)command, args);
        }

        protected static byte[] GetPackage(byte command)
        {
            return GetPackage(command, null);
        }

        /// <summary>
        /// Reads the status byte at index 7 of a reply. A code other than NoError is stored in
        /// _lastRFIDError and mapped into LastError as 1000 plus the code, so code 3 becomes
        /// PrinterError 1003. A null reply, or one of 7 bytes or fewer, returns UnknowError without
        /// touching LastError.
        /// </summary>
        protected RFIDError GetError(byte[] response)
        {
            if (response != null && response.Length > RFIDErrorIndex)
            {
                RFIDError code = (RFIDError)response[RFIDErrorIndex];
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
        /// Sends the GetState packet and decodes the reply. Any RFID error gives Error. Otherwise
        /// bytes 8 and 9 are read as bit flags and checked in a fixed order, so the first matching
        /// fault sets LastError. A zero in byte 10, or bit 6 of byte 9, gives BufferFullyUsed; only
        /// after that does bit 0 of byte 8 decide between Working and Idle.
        /// </summary>
        protected RFIDState GetState()
        {
            byte[] package = GetPackage(RFIDCommands.GetState);

            byte[] response = UsbDevice.WriteAndRead(package, 2000);

            RFIDError rfidError = GetError(response);

            if (rfidError != RFIDError.NoError)
            {
                //执行异常
                return RFIDState.Error;
            }
            else
            {
                _lastRFIDError = null;

                // BitArray indexes bits from the least significant one, so status[2] is the 0x04
                // bit of byte 8.
                BitArray status = new BitArray(new byte[] { response[8] });
                if (status[2])
                {
                    LastError = PrinterError.OutOfPaper;
                    return RFIDState.Error;
                }

                if (status[3])
                {
                    LastError = PrinterError.PrinterEngineError;
                    return RFIDState.Error;
                }

                if (status[4])
                {
                    LastError = PrinterError.PrinterHeaderUnLocked;
                    return RFIDState.Error;
                }
                BitArray status2 = new BitArray(new byte[] { response[9] });
                if (status2[3])
                {
                    LastError = PrinterError.OutOfCarbonRibbon;
                    return RFIDState.Error;
                }

                if (status2[4])
                {
                    LastError = PrinterError.PrintCanceled;
                    return RFIDState.Error;
                }

                if (status2[5])
                {
                    LastError = PrinterError.WriteRFIDFailed;
                    return RFIDState.Error;
                }

                if (status2[6])
                {
                    return RFIDState.BufferFullyUsed;
                }

                // A zero value here is reported as BufferFullyUsed before the busy bit is looked
                // at.
                byte rfidWriteFIFObuffer_fulled = response[10];
                if (rfidWriteFIFObuffer_fulled == 0)
                {
                    return RFIDState.BufferFullyUsed;
                }

                if (status[0])
                {
                    return RFIDState.Working;
                }
                else
                {
                    return RFIDState.Idle;
                }
            }
        }

        /// <summary>
        /// 跳转到RFID区域
        /// </summary>
        /// <returns></returns>
        protected bool GoToFFIDArea()
        {
            // Success depends only on the status byte of the reply; in Print the move is followed
            // by WaitUntilIdle.
            byte[] package = GetPackage(RFIDCommands.GotoRFIDArea);
            byte[] response = UsbDevice.WriteAndRead(package, 2000);
            return GetError(response) == RFIDError.NoError;
        }

        /// <summary>
        /// 跳到起始位
        /// </summary>
        protected void BackToPrintStartPosition()
        {
            byte[] package = GetPackage(RFIDCommands.BackToPrintStartPosition);
            UsbDevice.Write(package, 10000);
        }

        /// <summary>
        /// CancelPrint and ContinuePrint send the same Print command, with argument 1 to cancel and
        /// 0 to continue, and neither waits for a reply.
        /// </summary>
        public void CancelPrint()
        {
            byte[] package = GetPackage(RFIDCommands.Print, 1);
            UsbDevice.Write(package, 10000);
        }

        public void ContinuePrint()
        {
            byte[] package = GetPackage(RFIDCommands.Print, 0);
            UsbDevice.Write(package, 10000);
        }

        /// <summary>
        /// Static probe: sends GetState and treats the device as RFID-capable when the reply starts
        /// with the same three header bytes that outgoing packets use; no reply gives false.
        /// </summary>
        public static bool IsRFIDPrinter(USB.IUsbDevice usbDevice)
        {
            byte[] package = GetPackage(RFIDCommands.GetState);
            byte[] response = usbDevice.WriteAndRead(package, 2000);
            return IsRFIDPackage(response);
        }

        #region FilterTag相关命令

        /// <summary>
        /// Builds the tag write payload in this order: four password bytes, the memory bank taken
        /// from the position value, a two-byte start offset (02 00 for the USER bank, otherwise
        /// zero), the length in 16-bit words with the low byte first, and then the data. A 12-byte
        /// payload gives a length of 6 words, sent as 06 00.
        /// </summary>
        protected bool WriteRFIDData_ISO18K6C(byte[] data, RFIDPosition position)
        {
            byte[] EMPACK = new byte[4] { 0x30, 0x30, 0x30, 0x30 };  // 密码
            byte membank = (byte)position;   // 写入位置  保存区域为EPC

            byte[] epcAdd = new byte[2] { 0x00, 0x00 };   // 写入偏移位置   EPC去掉PC的数据 从第0位开始写入

            if (position == RFIDPosition.ISO18K6C_USER) epcAdd[0] = (byte)0x02;

            int val = data.Length / 2;
            int epcLengthHigh = val / 256;  // 长度高8位
            int epcLengthLow = val % 256;  // 长度低8位

            List<byte> temp = new List<byte>();
            temp.AddRange(EMPACK); // 密码
            temp.Add(membank);  // 写入区域
            temp.AddRange(epcAdd);  // 写入偏移位置
            temp.Add((byte)epcLengthLow); // 写入字节长度低8位
            temp.Add((byte)epcLengthHigh);    // 写入字节长度高8位
            temp.AddRange(data);  // 写入数据内容  

            byte[] rfidPackage = GetPackage(RFIDCommands.WriteTagInfo, temp.ToArray());
            byte[] result = UsbDevice.WriteAndRead(rfidPackage, 2000);
            return GetError(result) == RFIDError.NoError;
        }

        /// <summary>
        /// Counts bytes in a hex string, rounding up: a 3-character string gives 2.
        /// </summary>
        static int GetLength(string content)
        {
            // 标签内容为16进制字符串，每两个字符为一个字节
            return (int)Math.Ceiling(content.Length / 2.0);
        }

        /// <summary>
        /// Uses the same payload layout as the write, without the data. The length is sent as given
        /// (default 4), and the raw reply is returned, so the caller must check it with GetError.
        /// </summary>
        protected byte[] ReadRFIDData_ISO18K6C(RFIDPosition position, int length = 0x04)
        {
            byte[] EMPACK = new byte[4] { 0x30, 0x30, 0x30, 0x30 };  // 密码
            byte membank = (byte)position;   // 读取位置

            byte[] epcAdd = new byte[2] { 0x00, 0x00 };   // 读取偏移位置   EPC去掉PC的数据 从第0位开始

            if (position == RFIDPosition.ISO18K6C_USER) epcAdd[0] = (byte)0x02;

            int epcLengthHigh = length / 256;  // 长度高8位
            int epcLengthLow = length % 256;  // 长度低8位

            List<byte> temp = new List<byte>();
            temp.AddRange(EMPACK); // 密码
            temp.Add(membank);  // 读取区域
            temp.AddRange(epcAdd);  // 读取偏移位置
            temp.Add((byte)epcLengthLow); // 读取长度低8位
            temp.Add((byte)epcLengthHigh);    // 读取长度高8位

            byte[] rfidPackage = GetPackage(RFIDCommands.ReadTagInfo, temp.ToArray());
            return UsbDevice.WriteAndRead(rfidPackage, 2000);
        }

        /// <summary>
        /// 设置RFID过滤内容
        /// </summary>
        /// <param name="epcData"></param>
        /// <returns></returns>
        protected bool SetRFIDFilter(byte[] epcData)
        {
            if (epcData == null)
            {
                return false;
            }

            byte membank = 0x20;  // 写入位置  保存区域为EPC
            // The filter length is given in bits: 12 EPC bytes give 96, sent as 60 00. This
            // payload starts with the bit address 01 and the bank bytes 20 00, so its layout
            // differs from the write payload.
            int bitLength = epcData.Length * 8;
            byte bitAddress = 0x01;
            byte[] dataUpload = epcData;

            List<byte> temp = new List<byte>();
            temp.Add(bitAddress);  // 写入偏移位置
            temp.AddRange(new byte[] { membank, 0x00 });  // 写入区域
            temp.Add((byte)(bitLength % 256)); // 写入字节长度低8位
            temp.Add((byte)(bitLength / 256));    // 写入字节长度高8位
            temp.AddRange(epcData);  // 写入数据内容  

            byte[] rfidPackage = GetPackage(RFIDCommands.FilterSet, temp.ToArray());
            byte[] result = UsbDevice.WriteAndRead(rfidPackage, 2000);
            return GetError(result) == RFIDError.NoError;
        }

        /// <summary>
        /// 过滤方式写入数据。
        /// </summary>
        protected bool FilterWrite(byte[] data, RFIDPosition position)
        {
            // Uses the same payload as WriteRFIDData_ISO18K6C, including the word length from
            // data.Length / 2, but sends it with the FilterTagWrite command.
            byte[] EMPACK = new byte[] { 0x30, 0x30, 0x30, 0x30 };  // 密码
            byte membank = (byte)position; // 写入区域

            byte[] epcAdd = new byte[2] { 0x00, 0x00 };   // 写入偏移位置   EPC去掉PC的数据 从第0位开始写入

            if (position == RFIDPosition.ISO18K6C_USER) epcAdd[0] = (byte)0x02;

            int val = data.Length / 2;

            int epcLengthHigh = val / 256;  // 长度高8位
            int epcLengthLow = val % 256;  // 长度低8位

            List<byte> temp = new List<byte>();
            temp.AddRange(EMPACK);  // 密码
            temp.Add(membank);  // 写入区域
            temp.AddRange(epcAdd);  // 写入偏移量
            temp.Add((byte)epcLengthLow); // 写入字节长度低8位
            temp.Add((byte)epcLengthHigh);    // 写入字节长度高8位
            temp.AddRange(data);  // 写入数据内容  

            byte[] rfidPackage = GetPackage(RFIDCommands.FilterTagWrite, temp.ToArray());
            byte[] result = UsbDevice.WriteAndRead(rfidPackage, 2000);
            return GetError(result) == RFIDError.NoError;
        }

        #endregion

        /// <summary>
        /// 帧连续询查EPC
        /// </summary>
        /// <returns></returns>
        protected byte[] ContinuousInventory()
        {
            // 5515 帧连续询查EPC  时帧重复， 选取电波强弱 0-15
            byte[] package = GetPackage(RFIDCommands.TagContinuousInventory, 0x15);
            byte[] response = UsbDevice.WriteAndRead(package, 2000);
            RFIDError status = GetError(response);
            byte[] PC = null, EPC = null;
            if (status == RFIDError.NoError)
            {
                // Each tag entry in the reply is a two-byte PC, then an EPC whose length is the
                // second PC byte divided by 4, then one more byte that is skipped. Entries are
                // read to the end of the reply and each overwrites the previous one, so only the
                // last tag's EPC is returned. The result is null if the status is not NoError or
                // there is no entry.
                int startIndex = 8;   //详见数据手册4.2.31.1.2连续帧查询EPC返回消息 第一个EPC Tag Number： 01  EPC Length:  1E
                while (startIndex < response.Length - 1)    //response为响应消息内容
                {
                    byte[] pc = new byte[] { response[startIndex], response[startIndex + 1] };
                    int EPCLength = GetEPCLength(response[startIndex + 1]);  //根据PC计算EPC长度

                    startIndex += 2;
                    byte[] epc = new byte[EPCLength];
                    for (int i = 0; i < EPCLength; i++)
                    {
                        epc[i] = response[startIndex];
                        startIndex++;
                    }
                    startIndex++;
                    PC = pc;
                    EPC = epc;
                }
            }
            return EPC;
        }

        /// <summary>
        /// Integer division by 4: a PC byte of 0x30 (48) gives an EPC of 12 bytes.
        /// </summary>
        private static int GetEPCLength(byte byteValue)
        {
            return byteValue / 4;
        }

        #region 打印protocol命令

        /// <summary>
        /// Sends FactoryEnableCmd and then Get6068NameCmd, and each must answer with OK as its
        /// first byte. The name is the 16 bytes at offset 45 of the second reply, decoded as ASCII
        /// without trimming. Any missing or non-OK reply gives null, and the second reply must be
        /// at least 61 bytes long for the copy.
        /// </summary>
        public static string GetPrinterName(USB.IUsbDevice usbDevice)
        {
            byte[] package = ESCCommandBytes.FactoryEnableCmd;
            byte[] response = usbDevice.WriteAndRead(package, 2000);

            bool flag1 = response == null || response.Length < 1;
            if (!flag1)
            {
                bool flag2 = response[0] == OK;
                if (flag2)
                {
                    byte[] package2 = ESCCommandBytes.Get6068NameCmd;
                    byte[] response2 = usbDevice.WriteAndRead(package2, 2000);

                    bool flag3 = response2 != null && response2.Length != 0;
                    if (flag3)
                    {
                        bool flag4 = response2[0] == OK;
                        if (flag4)
                        {
                            byte[] temp = new byte[16];
                            Array.Copy(response2, 45, temp, 0, temp.Length);

                            return System.Text.Encoding.ASCII.GetString(temp);
                        }
                    }

                    return null;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// True when the first three bytes equal RFIDDataPackageHeader; null or shorter input gives
        /// false.
        /// </summary>
        public static bool IsRFIDPackage(byte[] package)
        {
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
        /// Packet layout: the three header bytes, the length low byte then high byte, FN, the
        /// command, then the parameters. The length is 2 plus the parameter count, so a command
        /// with no parameters gets 02 00 and one with 10 parameter bytes gets 0C 00.
        /// </summary>
        protected static byte[] GetPackage(byte command, byte[] parameters)
        {
            List<byte> package = new List<byte>();

            //根据header计算有效的参数个数
            int length = Convert.ToInt32(2);
            //计算参数个数
            if (parameters != null)
            {
                length = length + parameters.Length;
            }
            //获取最小字节
            int low = length % 256;
            double dd = (Math.Floor(length / 256.0));
            //获取最大字节
            int high = Convert.ToInt32(dd);

            package.AddRange(RFIDDataPackageHeader);
            package.Add((byte)low);
            package.Add((byte)high);
            package.Add(FN);
            package.Add(command);

            if (parameters != null && parameters.Length > 0)
            {
                package.AddRange(parameters);
            }

            return package.ToArray();
        }
    }
}
