/*
 * Models a PT66-series ESC printer with a fixed 11.8 pixels per mm and its own status decoding.
 * OnError polls the device for an error reply and reads its first three bytes as bits. It maps the
 * lowest set bit from index 2 upward to a PrinterError, and records Offlined when nothing
 * decodable comes back.
 */
using norlenex.Print.Printers;
using norlenex.Print.Series;
using norlenex.Util;
using System;
using System.Collections;

namespace norlenex.Print.Printers
{
    public class PT66DC300DPI : ESCPrinter
    {
        public PT66DC300DPI(string vid, string pid) : base(vid, pid)
        {

        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "T20";
            DefaultMarginLeft = 2.5;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "avares://norlenex.Print/Images/66.png";
            MaxPrintWidth = 48;
            SeriesType = PrinterSeriesType.PT66Series;
            PixelCountPerMM = 11.8;
        }

        protected override void OnError()
        {
            this.UsbDevice.ClearReadChannel();
            var response = this.UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
            // After the first query there are up to 15 more tries, so 16 attempts in all, each
            // passing a 2000 timeout value. Only a null reply triggers a retry.
            var retryTimes = 15;
            for (var i = 0; response == null && i < retryTimes; i++)
            {
                this.UsbDevice.ClearReadChannel();
                response = this.UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
                if (response != null)
                {
                    break;
                }
            }
            if (response != null && response.Length >= 1)
            {
                // At most the first three bytes are used, giving bit indexes 0 to 23; GetError
                // maps only 2 to 14.
                var length = 3;
                if (response.Length < length)
                {
                    length = response.Length;
                }
                byte[] arr = new byte[length];
                Array.Copy(response, arr, length);
                // BitArray numbers bits from the least significant bit of byte 0 upward, so index
                // i is bit i%8 of byte i/8. Example: a first byte of 0x04 sets index 2, which is
                // OutOfPaper. A second byte of 0x01 sets index 8, which is CutFailed.
                BitArray ba = new BitArray(arr);
                // Indexes 0 and 1 are skipped. The lowest set index wins, so OutOfPaper takes
                // priority over every later bit.
                for (var i = 2; i < ba.Count; i++)
                {
                    if (ba[i])
                    {
                        LastError = GetError(i);
                        return;
                    }
                }
            }
            // Reached for a null or empty reply, and also for a reply with no bit set from index 2
            // on. Such a reply is reported as Offlined, not as no error.
            this.LastError = PrinterError.Offlined;
        }

        /// <summary>
        /// Indexes 10 and 11 both give PowerIsTooLow. Indexes outside 2 to 14, such as 15 to 23
        /// from the third byte, give UnknowError.
        /// </summary>
        private PrinterError GetError(int errorCode)
        {
            switch (errorCode)
            {
                case 2:
                    return PrinterError.OutOfPaper;
                case 3:
                    return PrinterError.LidOpened;
                case 4:
                    return PrinterError.PrinterEngineError;
                case 5:
                    return PrinterError.Overheated;
                case 6:
                    return PrinterError.UnidentifiedCarbonRibbon;
                case 7:
                    return PrinterError.OutOfCarbonRibbon;
                case 8:
                    return PrinterError.CutFailed;
                case 9:
                    return PrinterError.LockedRotor;
                case 10:
                    return PrinterError.PowerIsTooLow;
                case 11:
                    return PrinterError.PowerIsTooLow;
                case 12:
                    return PrinterError.BatteryOverTemp;
                case 13:
                    return PrinterError.UnidentifiedRibbon;
                case 14:
                    return PrinterError.BatteryTempError;
                default:
                    return PrinterError.UnknowError;
            }
        }
    }
}
