using System.Collections.Generic;

namespace Norlenex.WebApi.Model
{
    /// <summary>
    /// A tube-marker consumable type with the length, blank-area and concentration ranges used to
    /// check paragraph settings.
    /// </summary>
    public class TubeConsumablesType
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string consumablesType { get; set; }

        /// <summary>
        /// 显示顺序
        /// </summary>
        public int orderNum { get; set; }

        /// <summary>
        /// 文字高度的长度范围（除平面码外）1，最小
        /// </summary>
        public double paragraphLengthMin { get; set; }

        /// <summary>
        /// 文字高度的长度范围（除平面码外）1，最大
        /// </summary>
        public double paragraphLengthMax { get; set; }

        /// <summary>
        /// 文字留白范围（除平面码外）1，最小
        /// </summary>
        public double blankAreaMin { get; set; }

        /// <summary>
        /// 文字留白范围（除平面码外）1，最大
        /// </summary>
        public double blankAreaMax { get; set; }
        /// <summary>
        /// 浓度
        /// </summary>
        public double maxConcentration { get; set; }
        /// <summary>
        /// 浓度
        /// </summary>
        public double minConcentration { get; set; }
        /// <summary>
        /// 耗材系列
        /// </summary>
        public List<NorlenexTubeConsumablesSpec> norlenexTubeConsumablesSpecList { get; set; }
    }
    /// <summary>
    /// 管码机耗材规格
    /// </summary>
    public class NorlenexTubeConsumablesSpec
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updateTime { get; set; }
        /// <summary>
        /// 耗材类型编码（格式：数字）
        /// </summary>
        public string consumablesType { get; set; }
        /// <summary>
        /// 所属耗材系列表ID
        /// </summary>
        public string tubeConsumablesTypeId { get; set; }
        /// <summary>
        /// 耗材规格
        /// </summary>
        public string consumablesSpec { get; set; }
        /// <summary>
        /// 真实耗材规格值：如2~3mm是2，3.3~5mm是3.3
        /// </summary>
        public int consumablesValue { get; set; }

        /// <summary>
        /// 有效打印高度（重要）
        /// </summary>
        public double effictivePrintHeight { get; set; }

        /// <summary>
        /// 上下留白
        /// </summary>
        public double upLowBlankArea { get; set; }

        /// <summary>
        /// 版本（操作指引）
        /// </summary>
        public int instruct { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        public double fontSize { get; set; }
        /// <summary>
        /// 是否为默认
        /// 1是0否
        /// </summary>
        public int isDefault { get; set; }
        /// <summary>
        /// 显示顺序
        /// </summary>
        public int orderNum { get; set; }
    }

    /// <summary>
    /// Left and right margin choices. The display name is text shown in the interface, and
    /// MaginValue is the number sent to the printer, for example 1.5.
    /// </summary>
    public class UsbNet980SLeftRightMagin
    {
        public string id { get; set; }
        /// <summary>
        /// 界面显示的规格（如：最小留白1.5mm）
        /// </summary>
        public string DisplayMaginName { get; set; }
        /// <summary>
        /// 实际要传给打印机的留白值（如：最小留白1.5mm，则需传输1.5）
        /// </summary>
        public double MaginValue { get; set; }
    }

    /// <summary>
    /// The spec shown in the interface paired with the numeric value sent to the printer, for
    /// example 3.
    /// </summary>
    public class NetTubeMarkConsumableSpec
    {
        public string id { get; set; }
        /// <summary>
        /// 界面显示的规格（如：最小规格3mm）
        /// </summary>
        public string DisplaySpecName { get; set; }
        /// <summary>
        /// 实际要传给打印机的规格（如：最小规格3mm，则需传输3）
        /// </summary>
        public double SpecValue { get; set; }
    }
}
