using System.Collections.Generic;

namespace Norlenex.WebApi.Model
{
    /// <summary>
    /// 条码机信息
    /// </summary>
    public class PrinterInfo
    {
        /// <summary>
        /// 标识符
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 色带宽度
        /// </summary>
        public string mRibbonWidth { get; set; }
        /// <summary>
        /// 打印精度
        /// </summary>
        public string mPrintAccuracy { get; set; }
        /// <summary>
        /// 打印像素
        /// </summary>
        public string mPrintWidth { get; set; }
        /// <summary>
        /// 打印模式
        /// </summary>
        public string mPrintMode { get; set; }
        /// <summary>
        /// 支持所有的材料类型-ribbonType字段
        /// </summary>
        public string mSupportPaperSize { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string mType { get; set; }
        
        /// <summary>
        /// 设备型号
        /// </summary>
        public string mModel { get; set; }
        /// <summary>
        /// 设备规格描述
        /// </summary>
        public string mDescribe { get; set; }
        /// <summary>
        /// 系列
        /// </summary>
        public string series { get; set; }
        /// <summary>
        /// tenant
        /// </summary>
        public string tenant { get; set; }
        /// <summary>
        /// Most numeric limits on this model are strings, so callers must parse them and handle
        /// values that are empty or not numbers.
        /// </summary>
        public string bluetoothName { get; set; }
        /// <summary>
        /// 可打印材料———最大宽度
        /// </summary>
        public string maxWidth { get; set; }
        /// <summary>
        /// 可打印材料———最小宽度
        /// </summary>
        public string minWidth { get; set; }
        /// <summary>
        /// 可打印材料———最大高度
        /// </summary>
        public string maxHeight { get; set; }
        /// <summary>
        /// This and the other unannotated min fields pair with the max field just above them.
        /// </summary>
        public string minHeight { get; set; }
        /// <summary>
        /// 可打印材料———最大浓度
        /// </summary>
        public string maxConcentration { get; set; }
        public string minConcentration { get; set; }
        /// <summary>
        /// 可打印材料———最大速度
        /// </summary>
        public string maxSpeed { get; set; }
        public string minSpeed { get; set; }
        /// <summary>
        /// 机器图片的云地址
        /// </summary>
        public string imgUrl { get; set; }
        /// <summary>
        /// An int flag, in the same style as isDefault's 1/0.
        /// </summary>
        public int isShow { get; set; }

        public string printWidth { get; set; }
        public string printHeadX { get; set; }
        public string printHeadY { get; set; }
        public string paperType { get; set; }
        public string defaultWidth { get; set; }
        public string defaultHeight { get; set; }
        public string agreementType { get; set; }

        /// <summary>
        /// 厂商ID
        /// </summary>
        public string vId { get; set; }
        /// <summary>
        /// 机器类型ID
        /// </summary>
        public string pId { get; set; }
        /// <summary>
        /// 机器样式
        /// </summary>
        public int mSType { get; set; }
        public string xSkewing { get; set; }
        public string ySkewing { get; set; }
        /// <summary>
        /// 靠当什么切边，codesoft切边/自定义切边/设备自适应切边
        /// </summary>
        public string cutMode { get; set; }
        /// <summary>
        /// 模板高度
        /// </summary>
        public string templateHeight { get; set; }


        /// <summary>
        /// 管码机耗材类型
        /// </summary>
        public List<TubeConsumablesType> TubeConsumablesTypes { get; set; }


        /// <summary>
        /// 980S左右留白
        /// </summary>
        public List<UsbNet980SLeftRightMagin> UsbNet980SLeftRightMagin { get; set; }
    }


    /// <summary>
    /// A printer series; the constructor makes machineList non-null until deserialization replaces
    /// it.
    /// </summary>
    public class PrinterSeriesInfo
    {
        public PrinterSeriesInfo()
        {
            machineList = new List<PrinterInfo>();
        }

        public string id { get; set; }
        public string seriesName { get; set; }
        public int orderNum { get; set; }
        public string seriesImgUrl { get; set; }
        public int colourType { get; set; }
        public int clientType { get; set; }

        public List<PrinterInfo> machineList { get; set; }
    }
}
