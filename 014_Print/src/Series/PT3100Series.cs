/*
 * Configures the PT-3100 series for horizontally fed paper. PaperGapType.None is the only sensor
 * type. Auto width, document direction and content margins are switched on, and width can be
 * dragged while height cannot. Label width runs from 6 to 999 and page margins from 2 to 40. The
 * series lists PT-3100P and PT-210E; PT210Series also lists PT-210E.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT3100Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-3100*";
            DefaultMarginLeft = 10;//防止打印内容显示不完整
            DefaultMarginTop = 10;//防止打印内容显示不完整
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT3100P.png";
            PaperPosition = PrintPosition.Center;

            IsContentMarginEnabled = true;
            DefaultWidth = 100;
            DefaultHeight = 12;
            MinLabelWidth = 6;
            MaxLabelWidth = 999;//标签宽度最大999mm
            MinPageMargin = 2;//页边距的取值范围
            MaxPageMargin = 40;

            IsAutoWidthEnabled = true;

            IsDocumentDirectionEnabled = true;

            PaperDirection = PaperDirection.Horizontal;

            // Replaces the base list instead of adding to it, so None is the only sensor type
            // offered for this series.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);

            PrinterSeriesType = PrinterSeriesType.PT3100Series;
            ID = ((int)PrinterSeriesType).ToString();


            // Set after the base call, which turns both drag options off.
            IsDragWidthEnable = true;
            IsDragHeightEnable = false;
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "PT-3100P",
                "PT-210E",
            };
            return printers;
        }


    }

}
