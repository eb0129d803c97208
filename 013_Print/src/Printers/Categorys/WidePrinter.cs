/*
 * Turns a print item into one command byte stream for a USB printer and writes it to the device.
 * GetPrintData and GetPrintDataWithCopy render the item's bitmap and pass it to GetImageData.
 * GetImageData packs each pixel row into 1-bit bytes, replaces runs of repeated rows with a skip
 * command, and stores each remaining row raw or RLE-compressed, whichever is shorter. GetPrintCmd
 * wraps those rows in ASCII setup commands and closing commands, and Send writes the result over
 * USB.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Print.Printers.Item;
using Utils;
using System.Linq;

namespace Print.Printers.Categorys
{
    /// <summary>栈纸的宽幅插线机</summary>
    public class WidePrinter : USBPrinter
    {
        /// <summary>
        /// Readonly and set to 1 here, so GetPrintCmd always takes the &amp;WH branch.
        /// </summary>
        private readonly int LabelType = 1;//0黑标 1穿孔
        /// <summary>
        /// Bit masks indexed by pixel position within a group of 8, most significant bit first: the
        /// first pixel of a group sets 0x80.
        /// </summary>
        public int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };

        /// <summary>
        /// Threshold compared by IsBlack against each colour channel after alpha scaling.
        /// </summary>
        protected int PrintColorFlag = 150;

        public WidePrinter(string vPath)
            : base(vPath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // Runs after base initialization, so this list replaces whatever paper types the base
            // set.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
        }

        protected override PrinterError Send(byte[] data)
        {
            // Any failed write is reported as Offlined; no other error is distinguished.
            bool success = UsbDevice.Write(data, 60000);
            if (success) return PrinterError.NoError;
            return PrinterError.Offlined;
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            var bitmap = GetActualPrintBitmap(printItem);
            var imageData = GetImageData(bitmap);

            int height = bitmap.Height;
            int width = bitmap.Width;
            // Requests a single copy; GetPrintDataWithCopy differs only in passing the caller's
            // count.
            return GetPrintCmd(height, width, imageData, printItem.Density, printItem.Speed, 1,printItem.PagerGapType);
        }

        public override byte[] GetPrintDataWithCopy(PrintItem printItem, int copy)
        {
            var bitmap = GetActualPrintBitmap(printItem);
            var imageData = GetImageData(bitmap);

            int height = bitmap.Height;
            int width = bitmap.Width;

            return GetPrintCmd(height, width, imageData, printItem.Density, printItem.Speed, copy, printItem.PagerGapType);
        }

        protected byte[] GetPrintCmd(int height, int width, byte[] imageData, int density, int speed, int copy, PaperGapType paperType)
        {
            // The enum's hash code is sent as the numeric paper type in the label-type command.
            int pagerType = paperType.GetHashCode();
            List<byte> data = new List<byte>();
            int printHeight = height;
            int printWidth0 = width;
            // Width rounded down to a multiple of 8 pixels, e.g. 203 becomes 200; GetImageData
            // sends 25 bytes per row for that width.
            int numBin = (int) (printWidth0 - printWidth0%8.0);
            
            data.AddRange(GetAscIIBytesByString("&WK&"));//；进入WK标签格式设置

            // Copy count is clamped to 1..1015, so 0 sends 1 and 2000 sends 1015.
            data.AddRange(GetAscIIBytesByString(string.Format("&DY&{0}", Math.Min(1015, Math.Max(1, copy)))));//设置打印数量

            data.AddRange(GetAscIIBytesByString(string.Format("&G{0}K{1}&", printHeight, numBin)));

            data.AddRange(GetAscIIBytesByString(LabelType == 0 ? string.Format("&YH{0}&", pagerType) : string.Format("&WH{0}&", pagerType)));//标签类型 0黑标 1穿孔

            data.AddRange(GetAscIIBytesByString(string.Format("&H{0}&", density)));//打印浓度

            data.AddRange(GetAscIIBytesByString(string.Format("&S{0}&", speed)));//打印速度

            // Settings take effect only after this command, so it must follow the size, type,
            // density and speed commands.
            data.AddRange(GetAscIIBytesByString("&YK&"));//执行标签格式设置

            data.AddRange(GetAscIIBytesByString("&KW&0&"));//设置Y轴方向

            // Image rows sit between the Y-direction command and the cut and exit commands.
            data.AddRange(imageData);

            data.AddRange(GetAscIIBytesByString("&YJ&"));//执行切刀命令
            data.AddRange(GetAscIIBytesByString("&WJ&"));//退出WJ标签设置


            return data.ToArray();
        }

        protected byte[] GetAscIIBytesByString(string strContent)
        {
            var res = System.Text.Encoding.ASCII.GetBytes(strContent);

            return res;
        }

        protected byte[] GetImageData(IImage bmp)
        {
            var data = new List<byte>();
            var imageWidth = bmp.Width;
            var imageHeight = bmp.Height;

            //RLE压缩会出现0x00导致错乱，因此数量减去，添加0x01
            #region 轮廓压缩RLE
            var numBin = (int) Math.Floor(imageWidth/8.0);

            
            
            // Rows are handled in blocks of 400, and repeat counting is flushed at each block
            // edge.
            var blockY = 400;//一次读取的个数，从上往下的y轴方向的数量
            
            var max = imageWidth;

            // Example: height 1000 gives 2 full blocks plus 1 for the 200-row remainder; height
            // 800 also gives 3, but the last loop finds a remainder of 0 and breaks.
            var numSect = (int) Math.Floor(imageHeight/(double) blockY);
            var restBlock = imageHeight%blockY;
            numSect += 1;

            // Starts all zero and is updated only from emitted rows.
            var lastlineData = new byte[numBin];
            var curLineData = new byte[numBin];
            uint sameLineCount = 0;
            for (var block = 0; block < numSect; block++)
            {

                var lineCount = 0;
                if ((numSect - 1) == block)
                {
                    if (restBlock > 0)
                    {
                        lineCount = restBlock;
                    }
                    else
                    {
                        break;
                    }

                }
                else
                {
                    lineCount = blockY;
                }

                for (var line = 0; line < lineCount; line++)
                {

                    var imageY = block * blockY + line;//y轴方向的行数
                    curLineData = new byte[numBin];
                    var imageX = 0;

                    //获得  图像某一行的二进制打包流数据
                    for (var tb1 = 0; tb1 < numBin; tb1++)
                    {
                        var curBlock = 0;
                        // Pixels after the last full group of 8 are never read, because the loop
                        // runs only numBin times.
                        for (var t = 0; t < 8 && imageX < max; t++)
                        {
                            var color = bmp.GetColor(imageX, imageY);

                            if (IsBlack(color))
                            {
                                var value = valueArr[t];
                                curBlock += value;
                            }
                            imageX++;
                        }
                        curLineData[tb1] = (byte) curBlock;
                    }
                    //发送行字节流


                    if ((curLineData.SequenceEqual(lastlineData)))//当前行和上一行相等
                    {
                        // A row is skipped only when it matches the previous row and is neither
                        // the first nor the last of its block. Otherwise a matching row is still
                        // sent in full, after the pending skip count is flushed.
                        if (line > 0 && line != lineCount - 1)
                        {
                            sameLineCount++;
                            continue;
                        }

                    }
                    if (sameLineCount != 0)
                    {
                        // The number of skipped identical rows is flushed before the next row that
                        // is actually sent.
                        data.AddRange(GetAscIIBytesByString(string.Format("&KH&0&    {0}&", sameLineCount)));//转入发送Y方向下一行字节流
                        sameLineCount = 0;
                    }

                    var tempArray = ToRleRowDataArray(curLineData);
                    // Example: a blank 25-byte row compresses to 2 bytes (217, 0), so the RLE form
                    // is chosen.
                    if (tempArray.Length>=curLineData.Length)//压缩后比不压缩大，使用不压缩
                    {
                        data.AddRange(GetAscIIBytesByString(string.Format("&HA&{0}&", curLineData.Length)));
                        data.AddRange(curLineData);
                    }
                    else
                    {
                        data.AddRange(GetAscIIBytesByString(string.Format("&HA&{0}&", tempArray.Length)));
                        data.AddRange(tempArray);
                    }

                    // Kept for comparison with the next row.
                    curLineData.CopyTo(lastlineData, 0);

                }

            }
            #endregion

            return data.ToArray();
        }

        /// <summary>判断像素点颜色是否为黑色</summary>
        /// <param name="color"></param>
        /// <returns></returns>
        protected virtual bool IsBlack(Color color)
        {
            //加颜色是黑色灰色的阀值区域  100%白色 R=255,B=255,G=255    
            //A越小越接近白色，按比例x=255/A换算
            //R<150||G<150||B<150
            if (color.A <= 0) return false;

            // Example: A=255 gives factor 1; A=128 gives about 1.99, so R=100 scales to about 199,
            // which is not below 150, so the pixel counts as white.
            var alpha = (double)255 / color.A;

            // A pixel counts as black if any one scaled channel is under the threshold.
            return color.R * alpha < PrintColorFlag || color.G * alpha < PrintColorFlag || color.B * alpha < PrintColorFlag;
        }
        /// <summary>Rle二进制压缩</summary>
        /// <param name="srcData"></param>
        public static Byte[] ToRleRowDataArray(byte[] srcData)
        {
            // Runs of up to 63 equal bytes become (192+count, byte). Single bytes are written raw,
            // except those above 192, which get a 193 prefix so they are not read as a counter.
            // Example: [5,5,5,200] becomes [195,5,193,200]. srcData must not be empty, or reading
            // index 0 throws.
            List<Byte> tr = new List<Byte>();
            Byte count = 1;
            //begin to rle
            Byte srcByte = srcData[0];

            for (int j = 1; j < srcData.Length; j++)
            {
                // Reaching 63 closes the run even if the byte repeats, so the counter byte never
                // goes above 255.
                if (srcData[j] == srcByte && count < 63)
                {
                    count++;
                }
                else
                {
                    if (count == 1)
                    {
                        if (srcByte > 192) tr.Add(193);//上一个值大于192 则添加分割符
                    }
                    else
                    {
                        Byte iRLECtr =(Byte) (count + 192);
                        tr.Add(iRLECtr);
                    }
                    tr.Add(srcByte);
                    srcByte = srcData[j];
                    count = 1;
                }
            }

            // The run still open when the loop ends is written with the same rules as inside the
            // loop.
            if (count > 1)
            {
                int iRLECtr = count + 192;
                tr.Add((Byte)iRLECtr);
                tr.Add(srcByte);
            }
            else
            {
                if (srcByte > 192) tr.Add(193);//上一个值大于192 则添加分割符
                tr.Add(srcByte);
            }

            return tr.ToArray();
        }
    }
}
