/*
 * Carries one label job's settings between the printing layers: the image, page range, RFID
 * payload, media type, speed, density, size and offsets in millimetres, and cut and mirror
 * options. Printer.GetActualPrintItem copies part of it into a printer-specific instance. While a
 * task runs, the print thread rewrites Image, CarvingInfo and RFIDData for each page or copy, so
 * the object changes during printing.
 */
using Print.TubeMarking;
using RFID;
using System.Collections.Generic;
using Utils;

namespace Print
{
    public class PrintItem
    {
        /// <summary>
        /// 获取或者设置要打印的标签图片
        /// </summary>
        public IImage Image
        {
            get;
            set;
        }

        /// <summary>
        ///  获取或者设置彩色打印设置
        /// </summary>
        public List<MutilColorPrint.ColorInfo> ColorInfos
        {
            get;
            set;
        }

        /// <summary>
        /// 雕刻设置
        /// </summary>
        public global::Carving.CarvingInfo CarvingInfo
        {
            get;
            set;
        }

        /// <summary>
        /// The page range takes effect only when both StartPageNumber and EndPageNumber are set.
        /// Printer then prints every page from start through end inclusive, and otherwise uses the
        /// range 1 to 1.
        /// </summary>
        public int? StartPageNumber
        { get; set; }

        public int? EndPageNumber
        { get; set; }

        public RFIDType RFIDType
        { get; set; }

        public RFIDPosition RFIDPosition
        { get; set; }

        /// <summary>
        /// Filled by the print thread with the current page's RFID content before each copy when
        /// WriteRFID is set.
        /// </summary>
        public byte[] RFIDData
        { get; set; }

        /// <summary>
        /// 该页是否需要写RFID
        /// </summary>
        public bool WriteRFID
        {
            get;
            set;
        }

        /// <summary>
        /// 是否切刀
        /// </summary>
        public bool IsAutoCut
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或者设置标签的打印方向
        /// </summary>
        public PrintDirection Direction
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或者设置标签跳纸类型
        /// </summary>
        public PaperGapType PagerGapType
        {
            get;
            set;
        }

        /// <summary>
        /// Speed and Density go through Printer.GetActualSpeed and GetActualDensity before
        /// printing, and the base printer returns them unchanged.
        /// </summary>
        public int Speed
        {
            get;
            set;
        }

        public int Density
        {
            get;
            set;
        }

        public PT3100PDensity PT3100PDensity
        { get; set; }

        /// <summary>
        /// Label size in millimetres, multiplied by PixelCountPerMM to get dots. Width and Height
        /// are swapped for 90 and 270 degree directions, and a Height of 70 or more sets
        /// IsHeightGreatEqualThan70 in CreatePrintTask.
        /// </summary>
        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }

        public double OffsetX
        {
            get;
            set;
        }

        public double OffsetY
        {
            get;
            set;
        }

        public double Margin
        { get; set; }

        /// <summary>
        /// 镜像打印
        /// </summary>
        public bool IsMirrorPrint
        {
            get;
            set;
        }

        /// <summary>
        /// 半切当前设置的方式
        /// </summary>
        public HalfCutMode HalfCutMode
        { get; set; }

        /// <summary>
        /// 半切刀深
        /// </summary>
        public int HalfCutDepth
        { get; set; }

        /// <summary>
        /// 耗材配置
        /// </summary>
        public Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec Material
        { get; set; }

        /// <summary>
        /// 是否处于开头页面模式
        /// </summary>
        public bool IsAtTheStart
        { get; set; }

        /// <summary>
        /// 是否处于结束页面模式
        /// </summary>
        public bool IsAtTheEnd
        { get; set; }

        /// <summary>
        /// 需要打印的文字
        /// </summary>
        public List<ParagraphInfo> Paragraphs
        { get; set; }
    }
}
