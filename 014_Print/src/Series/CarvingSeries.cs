/*
 * Configures a carving-machine series: it enables carving, multi-colour printing and several
 * layout options, sets density 0 to 18 with default 5, labels from 220 x 60 up to 260 x 1000,
 * continuous paper only and 300 DPI, and lists no printers.
 */
using Print;
using System.Collections.Generic;

namespace Print.Series
{
    //G 带雕刻机系列
    public class CarvingSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            // Base defaults are applied first so each assignment below overrides them.
            base.InitializeDefaultProperty();
            this.Name = "雕刻机系列";
            this.IsCarvingEnabled = true;
            this.IsMutilColrEnabled = true;
            this.IsAnyAngleRotateEnabled = true;
            this.IsAutoWidthEnabled = false;
            this.IsAutoHeightEnabled = true;
            this.IsDocumentDirectionEnabled = true;
            this.IsAutoCutEnabled = true;
            this.IsContentMarginEnabled = false;
            this.IsMirrorLabelEnabled = false;
            this.IsDocumentShapeEnabled = false;
            this.IsCableLabelEnabled = false;
            this.IsCombinationEnabled = true;
            this.IsRowSpaceEnabled = true;
            this.IsElementFlipEnabled = true;
            this.DefaultDensity = 5;
            this.MinDensity = 0;
            this.MaxDensity = 18;
            this.MinPageMargin = 0.0;
            this.MaxPageMargin = 100.0;
            this.MaxPrintWidth = 220; //最宽为22厘米
            this.MinLabelWidth = 220;
            this.MinLabelHeight = 60;
            this.MaxLabelWidth = 260;
            this.MaxLabelHeight = 1000;
            this.DefaultHeight = 100;
            this.DefaultWidth = 220;
            this.IconPath = string.Format("{0}{1}", "pack://application:,,,/Print;component/", Common.Apps.AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true));
            //设置打印机带有的纸张类型
            this.PaperTypes = new List<PaperGapType>();
            // The paper list is replaced by one holding only None, so gap, black-mark and hole
            // paper are not offered.
            this.PaperTypes.Add(PaperGapType.None);
            //设置雕刻机默认显示类型
            this.PrinterSeriesType = PrinterSeriesType.CarvingSeries;
            //设置雕刻机自定义设备ID, 类型

            this.ID = 9.ToString();
            this.DPI = 300.0;
        }

        /// <summary>
        /// 设置该系列下的打印机列表。
        /// </summary>
        public override List<string> GetPrinters()
        {
            // Returns a new empty list on every call.
            List<string> printers = new List<string>();
            return printers;
        }
    }
}
