/*
 * Sends ESC label data in batches sized to the printer's free buffer rows rather than in one
 * write. GetPrintDataList turns the bitmap into a label parameter package followed by one package
 * per pixel row. Send then repeatedly asks GetBufferRowCount how many rows fit, waiting until at
 * least MinPackageRowCount are free. It writes at most MaxPackageRowCount packages at a time.
 * WaitForPrinterReady separately polls the status byte until the printer is neither busy nor
 * faulted.
 */
namespace norlenex.Print;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Media;

public class SmallBufferESCPrinter(string vid, string pid) : ESCPrinter(vid, pid)
{
    protected override void InitializeDefaultProperty()
    {
        // Runs the base setup first, then fixes the batch limits at 64 to 256 rows.
        base.InitializeDefaultProperty();
        MaxPackageRowCount = 256;
        MinPackageRowCount = 64;
    }

    public int MaxPackageRowCount { get; protected set; }
    public int MinPackageRowCount { get; protected set; }
    /// <summary>
    /// Each list entry counts as one buffer row, including the parameter and trailing command
    /// packages. With 300 entries and 1000 free rows, the first write carries 256 entries, and a
    /// new query decides how many of the remaining 44 follow. A failed query or write stops with
    /// UnknowError, leaving earlier batches already sent.
    /// </summary>
    protected override PrinterError Send(List<byte[]> packages)
    {
        int i = 0;
        while (i < packages.Count)
        {
            var rowCount = GetBufferRowCount();
            if (rowCount == null)
            {
                return PrinterError.UnknowError;
            }

            var currentPackages = new List<byte>();
            if (rowCount >= MaxPackageRowCount)
            {
                rowCount = MaxPackageRowCount;
            }
            for (int j = 0; j < rowCount && i < packages.Count; i++, j++)
            {
                currentPackages.AddRange(packages[i]);
            }

            var response = UsbDevice.Write(currentPackages.ToArray(), 20000);
            if (response == false)
            {
                return PrinterError.UnknowError;
            }
        }
        return PrinterError.NoError;
    }

    /// <summary>
    /// Replies must be exactly 2 bytes, read little-endian: 0x40, 0x01 gives 64 + 256 = 320 rows.
    /// Malformed replies are retried once a second, and counts below MinPackageRowCount trigger
    /// another query at once. Returns null once maxTime ms have passed since the first query.
    /// </summary>
    protected virtual int? GetBufferRowCount(int maxTime = 60000)
    {
        var waitTime = 0;
        var start = DateTime.Now;
        while (waitTime == 0)
        {
            var ts = DateTime.Now - start;
            if (ts.TotalMilliseconds > maxTime)
            {
                return null;
            }

            var response = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferRowCount, 20000);
            while (response == null || response.Length != 2)
            {
                ts = DateTime.Now - start;
                if (ts.TotalMilliseconds > maxTime)
                {
                    return null;
                }

                Thread.Sleep(1000);
                response = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferRowCount, 20000);
            }
            waitTime = response[0] + response[1] * 256;
            // 最低剩余空间
            if (waitTime < MinPackageRowCount)
            {
                waitTime = 0;
            }
            else
            {
                return waitTime;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads TotalPageCount and CurrentPageIndex, so these must describe the current page before
    /// the call. Width is packed 8 pixels per byte, so a 384-pixel row gives 48 bytes per line.
    /// </summary>
    public override List<byte[]> GetPrintDataList(PrintItem printItem)
    {
        List<byte[]> list = new();

        var bitmap = GetActualPrintBitmap(printItem);
        int height = bitmap.Height;
        int width = bitmap.Width;

        int bytes_per_line = width / 8;

        List<byte> labelParameters = new List<byte>();

        byte label_printer_label_copies = 0x01;
        byte label_printer_label_total_copies = 0x01;

        int totalPageCount = TotalPageCount;
        int currentPageCount = CurrentPageIndex;
        int calc_totalPageCount = totalPageCount;
        int calc_pageCount = currentPageCount;
        // Page counts above 255 are split into blocks of 255 for the one-byte copy fields. With
        // 600 pages, the last block starts at 510, so index 520 gets total 90 and copy byte 520 %
        // 255 + 1 = 11. Index 100 gets 255 and 101.
        if (totalPageCount > 255)
        {
            if (currentPageCount < totalPageCount - totalPageCount % 255)
            {
                calc_totalPageCount = 255;
            }
            else
            {
                calc_totalPageCount = totalPageCount % 255;
            }
            calc_pageCount = currentPageCount % 255;
        }


        currentPageCount = currentPageCount + 1;
        label_printer_label_total_copies = (byte)calc_totalPageCount;
        label_printer_label_copies = (byte)(calc_pageCount + 1); ;

        byte label_printer_rotaton = 0x00;

        // Height is sent as two bytes, low first; the gap is always 0.
        int label_printer_height = bitmap.Height;
        int label_printer_height_high = label_printer_height / 256;
        int label_printer_height_low = label_printer_height % 256;

        int label_printer_gap = 0;
        int label_printer_gap_low = label_printer_gap % 256;
        int label_printer_gap_high = label_printer_gap / 256;

        labelParameters.AddRange(ESCCommandBytes.SetLabelParameters);
        labelParameters.Add((byte)label_printer_height_low);
        labelParameters.Add((byte)label_printer_height_high);
        labelParameters.Add((byte)label_printer_gap_low);
        labelParameters.Add((byte)label_printer_gap_high);
        labelParameters.Add((byte)bytes_per_line);
        labelParameters.Add(label_printer_rotaton);
        labelParameters.Add(label_printer_label_total_copies);
        labelParameters.Add(label_printer_label_copies);


        // The declared data size is bytes per line plus 2, times the row count, sent as four
        // little-endian bytes. 48 bytes per line and 200 rows give 10000, sent as 16, 39, 0, 0.
        int printDataCountPerLine = (bytes_per_line + 2) * bitmap.Height;
        int dataBit4 = printDataCountPerLine / (256 * 256 * 256); // (0x1000000)
        int dadaBit3 = ((printDataCountPerLine) - dataBit4 * 256 * 256 * 256) / (256 * 256);  // (0x10000)
        int dataBit2 = ((printDataCountPerLine) - (dataBit4 * 256 * 256 * 256) - dadaBit3 * 256 * 256) / 256;
        int dataBit1 = (printDataCountPerLine) % 256;
        labelParameters.Add((byte)dataBit1);
        labelParameters.Add((byte)dataBit2);
        labelParameters.Add((byte)dadaBit3);
        labelParameters.Add((byte)dataBit4);
        list.Add(labelParameters.ToArray());

        int[] source = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
        // Each row package holds PrintLine, the byte count, then pixels packed most significant
        // bit first. A pixel prints when it is not fully transparent and any of R, G or B is below
        // 150, so 160, 160, 140 prints.
        for (int y = 0; y < bitmap.Height; y++)
        {
            var linePackage = new List<byte>();
            linePackage.AddRange(ESCCommandBytes.PrintLine);
            linePackage.Add((byte)bytes_per_line);
            var total = 0;
            int x = 0;
            for (int i = 0; i < bytes_per_line; i++)
            {
                int byteVal = 0;
                for (int j = 0; j < 8 && x < bitmap.Width; j++)
                {
                    x++;
                    var color = bitmap.GetColor(x - 1, y);
                    if (color.A > 0)
                    {
                        if (color.R < 150 || color.G < 150 || color.B < 150)
                        {
                            int val = source[j];
                            byteVal += val;
                        }
                    }
                    total += 3;
                }
                linePackage.Add((byte)byteVal);
            }
            list.Add(linePackage.ToArray());
        }

        // Ends with the GoToNextGap and Initialize packages, which Send also counts as rows.
        list.Add(ESCCommandBytes.GoToNextGap);

        list.Add(ESCCommandBytes.Initialize);
        return list;
    }

    protected override int GetMaxTryGetStateCount()
    {
        // Allows 60 retries of 300 ms each, about 18 s, per status query in WaitForPrinterReady.
        return 60;
    }

    /// <summary>
    /// Clears the read channel first so an old reply is not taken as status. The time counter grows
    /// by 10 per round, not by real elapsed time. Status bit 4 reports through OnError and fails.
    /// Bits 2 or 5 mean wait 100 ms and ask again, and none of the three set returns true. No reply
    /// after all retries sets Offlined.
    /// </summary>
    public override bool WaitForPrinterReady(int timeOut = 60000)
    {
        int time = 0;
        UsbDevice.ClearReadChannel();
        while (time < timeOut)
        {
            if (State == PrinterState.Offline)
            {
                return false;
            }

            time += 10;
            var data = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 1000);
            for (int i = 0, MaxTryGetStateCount = GetMaxTryGetStateCount(); data == null && i < MaxTryGetStateCount; i++)
            {
                Thread.Sleep(300);
                if (State == PrinterState.Offline)
                {
                    return false;
                }

                data = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 1000);
            }
            if (data != null && data.Length >= 1)
            {
                var bits = new System.Collections.BitArray(new byte[] { data[0] });
                if (bits[4])
                {
                    OnError();
                    return false;
                }
                else if (bits[2])
                {
                    Thread.Sleep(100);
                }
                else if (bits[5])   // 打印机忙
                {
                    Thread.Sleep(100);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                LastError = PrinterError.Offlined;
                return false;
            }
        }
        LastError = PrinterError.Offlined;
        return false;
    }
}
