/*
 * Configures a wider model with 11.8 pixels per mm and a print width of 300, and replaces
 * readiness checking with a simpler &ER& poll. Each query clears the read channel, writes, waits
 * ReadTimeSpan and reads, and a null read is retried. The first non-empty reply is read as a bit
 * field whose set bits from index 2 name the error. A missing reply or an offline state reports
 * failure.
 */
using norlenex.Print.Series;
using norlenex.Util;
using System;
using System.Collections;
using System.Threading;

namespace norlenex.Print.Printers {
    public class T3300 : WidePrinter {
        public T3300(string vid, string pid) : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();
            // Set after the base defaults so this resolution overrides the base value.
            PixelCountPerMM = 11.8;


            DefaultName = "T3300";
            DefaultDensity = 5;

            MinDensity = 0;
            MaxDensity = 15;
            MaxPrintWidth = 300;
            PrintPosition = PrintPosition.Center;

            MinLabelHeight = 60;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1;
            IconPath = "avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true);

            //压句末空格
            PrintCmdMode = PrintCmdMode.Custom;
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }

        /// <summary>
        /// Number of extra status queries made after a null read.
        /// </summary>
        protected virtual int GetMaxTryGetStateCount() {
            return 15;
        }

        public override bool WaitForPrinterReady(int timeOut = 60000) {
            int whileCount = 0;
            byte[] checkData = GetAscIIBytesByString("&ER&");
            //超时退出循环
            while (whileCount < timeOut) {
                if (State == PrinterState.Offline) {
                    return false;
                }
                // whileCount grows by 10 per pass and is compared with timeOut, so it counts
                // passes rather than elapsed time.
                whileCount += 10;
                UsbDevice.ClearReadChannel(); //让读通道回到空状态
                UsbDevice.Write(checkData, 10000);
                Thread.Sleep(ReadTimeSpan);
                byte[]? resutBytes = UsbDevice.Read(2000);
                if (resutBytes == null) {
                    // Retries only while no reply has come; each retry repeats clear, write, wait
                    // and read, so the default of 15 allows up to 16 queries.
                    for (int i = 0, c = GetMaxTryGetStateCount(); resutBytes == null && i < c; i++) {
                        UsbDevice.ClearReadChannel(); //让读通道回到空状态
                        UsbDevice.Write(checkData, 10000);
                        Thread.Sleep(ReadTimeSpan);
                        resutBytes = UsbDevice.Read(2000);
                        if (resutBytes != null) {
                            break;
                        }
                    }
                }
                // No header is checked here: up to the first 3 bytes are taken, and a first byte
                // of 0x04 sets bit 2 and gives (PrinterError)2.
                if (resutBytes != null && resutBytes.Length >= 1) {
                    int indexCount = 3;
                    if (resutBytes.Length < indexCount) {
                        indexCount = resutBytes.Length;
                    }
                    byte[] bytes = new byte[indexCount];
                    Array.Copy(resutBytes, bytes, indexCount);
                    BitArray binArray = new BitArray(bytes);
                    for (int i = 2; i < binArray.Count; i++) {
                        if (binArray[i]) {
                            //有报错信息
                            LastError = (PrinterError)i;
                            return false;
                        }
                    }
                    return true;
                }
                // A null or empty reply after all retries is reported as offline.
                LastError = PrinterError.Offlined;
                return false;
            }
            LastError = PrinterError.Offlined;
            return false;
        }
    }
}
