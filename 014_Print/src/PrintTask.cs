/*
 * Callback signatures for print tasks. They supply content for a given page number: an image, RFID
 * bytes, carving paths, or a WPF UIElement drawn at a scale. Two more signatures query a nullable
 * print color and report a color that has finished printing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Utils;
using System.Windows.Media;
using System.Windows;
using Print.MutilColorPrint;
using Res = System.Drawing.Image;
using RFID;
using Carving;

namespace Print
{
    public delegate void ColorPrintedEventHandler(PrintTask sender, System.Drawing.Color color);

    public delegate Nullable<System.Drawing.Color> GetPrintColorHandler();

    public delegate byte[] GetRFIDDataHandler(int pageNumber);

    public delegate IImage GetPrintImageHandler(int pageNumber);

    public delegate global::Carving.CarvingInfo GetCarvingPathsHandler(int pageNumber);

    /// <summary>
    /// scale默认为1，当绘图为打印纸张的一半时为2，四分之一时为4,主要用于设计，获取的图像为放大后的，打印时再压缩回来，目前只用在太阳机上。
    /// </summary>
    /// <param name="pageNumber"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public delegate UIElement GetPrintUIHandler(int pageNumber,double scale);
}
