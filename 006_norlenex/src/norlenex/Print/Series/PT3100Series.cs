/*
 * Sets the PT-3100 wide-format profile: a 100 by 12 default label, labels at least 6 mm wide, a
 * print width of 50, centred paper position and page margins from 2 to 40. It also turns on
 * content margins, auto width and document direction.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT3100Series : PrinterSeries
    {

        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-3100*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 50;
            IconPath = "avares://norlenex.Print/Images/PT3100P.png";
            PaperPosition = PrintPosition.Center;
            IsContentMarginEnabled = true;
            DefaultWidth = 100;
            DefaultHeight = 12;

            //注  宽幅机没有标签边距和方向管理, 这两个都是自动式, 用户不可控制
            //标签最小宽和高
            MinLabelWidth = 6;
            //标签最大宽高
            MaxLabelWidth = 999;
            //标签最小边距 (边距是创建控件的偏移，并没有设置，以及打印面积就有影响，必须> 0.3mm)
            MinPageMargin = 2;
            //标签最大边距
            MaxPageMargin = 40;
            IsAutoWidthEnabled = true;
            IsDocumentDirectionEnabled = true;
            PaperDirection = PaperDirection.Horizontal;
            // Replaces the base's four paper gap types with a new list that holds only None.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PrinterSeriesType = PrinterSeriesType.PT3100Series;
            ID = ((int)PrinterSeriesType.PT3100Series).ToString();//serie.id
            // Only the label width can be dragged; height dragging stays off.
            IsDragWidthEnable = true;
            IsDragHeightEnable = false;
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "PT-3100P", "PT-210E" };
        }
    }
}
