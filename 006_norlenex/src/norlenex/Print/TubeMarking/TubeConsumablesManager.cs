using Norlenex.WebApi.Model;

namespace norlenex.Print.TubeMarking
{
    /// <summary>
    /// 耗材管理
    /// </summary>
    public class TubeConsumablesManager
    {
        /// <summary>
        /// 贴纸规格 6mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefLabelSpec6mm => new NorlenexTubeConsumablesSpec() { id = "6", tubeConsumablesTypeId = "2", consumablesSpec = "6mm", effictivePrintHeight = 4, upLowBlankArea = 1, orderNum = 1, fontSize = 8, isDefault = 0, consumablesValue = 6 };
        /// <summary>
        /// 贴纸规格 9mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefLabelSpec9mm => new NorlenexTubeConsumablesSpec() { id = "7", tubeConsumablesTypeId = "2", consumablesSpec = "9mm", effictivePrintHeight = 7, upLowBlankArea = 1, orderNum = 2, fontSize = 14, isDefault = 0, consumablesValue = 9 };
        /// <summary>
        /// 贴纸规格 12mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefLabelSpec12mm => new NorlenexTubeConsumablesSpec() { id = "8", tubeConsumablesTypeId = "2", consumablesSpec = "12mm", effictivePrintHeight = 9, upLowBlankArea = 1.5, orderNum = 3, fontSize = 20, isDefault = 1, consumablesValue = 12 };
        /// <summary>
        /// 贴纸规格 18mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefLabelSpec18mm => new NorlenexTubeConsumablesSpec() { id = "9", tubeConsumablesTypeId = "2", consumablesSpec = "18mm", effictivePrintHeight = 15, upLowBlankArea = 1.5, orderNum = 4, fontSize = 28, isDefault = 1, consumablesValue = 18 };
        /// <summary>
        /// 贴纸规格 24mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefLabelSpec24mm => new NorlenexTubeConsumablesSpec() { id = "10", tubeConsumablesTypeId = "2", consumablesSpec = "24mm", effictivePrintHeight = 21, upLowBlankArea = 1.5, orderNum = 4, fontSize = 36, isDefault = 1, consumablesValue = 24 };
        /// <summary>
        /// 套管规格 1mm²
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefTubeSpec1q => new NorlenexTubeConsumablesSpec() { id = "1", tubeConsumablesTypeId = "1", consumablesSpec = "1²", effictivePrintHeight = 3, upLowBlankArea = 1, orderNum = 1, fontSize = 6.5, isDefault = 0, };
        /// <summary>
        /// 套管规格 2mm²
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefTubeSpec2q => new NorlenexTubeConsumablesSpec() { id = "2", tubeConsumablesTypeId = "1", consumablesSpec = "2²", effictivePrintHeight = 3.5, upLowBlankArea = 1, orderNum = 2, fontSize = 8, isDefault = 0, };
        /// <summary>
        /// 套管规格 4mm²
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefTubeSpec4q => new NorlenexTubeConsumablesSpec() { id = "3", tubeConsumablesTypeId = "1", consumablesSpec = "4²", effictivePrintHeight = 5, upLowBlankArea = 1, orderNum = 3, fontSize = 10, isDefault = 1, };
        /// <summary>
        /// 套管规格 6mm²
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefTubeSpec6q => new NorlenexTubeConsumablesSpec() { id = "4", tubeConsumablesTypeId = "1", consumablesSpec = "6²", effictivePrintHeight = 7, upLowBlankArea = 1, orderNum = 4, fontSize = 14, isDefault = 0, };
        /// <summary>
        /// 套管规格 8mm²
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefTubeSpec8q => new NorlenexTubeConsumablesSpec() { id = "5", tubeConsumablesTypeId = "1", consumablesSpec = "8²", effictivePrintHeight = 9, upLowBlankArea = 1, orderNum = 5, fontSize = 18, isDefault = 0, };
        /// <summary>
        /// 热缩管规格 2mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec2d => new NorlenexTubeConsumablesSpec() { id = "9", tubeConsumablesTypeId = "3", consumablesSpec = "Φ2", effictivePrintHeight = 3, upLowBlankArea = 0.5, orderNum = 1, fontSize = 6.5, isDefault = 0, };
        /// <summary>
        /// 热缩管规格 4mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec4d => new NorlenexTubeConsumablesSpec() { id = "10", tubeConsumablesTypeId = "3", consumablesSpec = "Φ4", effictivePrintHeight = 3.5, upLowBlankArea = 1, orderNum = 2, fontSize = 8, isDefault = 1, };
        /// <summary>
        /// 热缩管规格 6mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec6d => new NorlenexTubeConsumablesSpec() { id = "11", tubeConsumablesTypeId = "3", consumablesSpec = "Φ6", effictivePrintHeight = 6, upLowBlankArea = 1, orderNum = 3, fontSize = 12, isDefault = 0, };
        /// <summary>
        /// 热缩管规格 8mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec8d => new NorlenexTubeConsumablesSpec() { id = "12", tubeConsumablesTypeId = "3", consumablesSpec = "Φ8", effictivePrintHeight = 9, upLowBlankArea = 1.5, orderNum = 4, fontSize = 18, isDefault = 0, };
        /// <summary>
        /// 标志条规格 4mm
        /// </summary>
        public static NorlenexTubeConsumablesSpec DefDesignationStripSpec4mm => new NorlenexTubeConsumablesSpec() { id = "13", tubeConsumablesTypeId = "4", consumablesSpec = "4mm", effictivePrintHeight = 3, upLowBlankArea = 0.5, fontSize = 6.5, isDefault = 1, orderNum = 1 };
        /// <summary>
        /// 贴纸类型
        /// </summary>
        public static TubeConsumablesType DefLabelType => new TubeConsumablesType() { id = "2", consumablesType = "贴纸", orderNum = 1, paragraphLengthMin = 5, paragraphLengthMax = 300, blankAreaMin = 2, blankAreaMax = 10, };
        /// <summary>
        /// 套管类型
        /// </summary>
        public static TubeConsumablesType DefTubeType => new TubeConsumablesType() { id = "1", consumablesType = "套管", orderNum = 2, paragraphLengthMin = 5, paragraphLengthMax = 300, blankAreaMin = 2, blankAreaMax = 10, };
        /// <summary>
        /// 热缩管类型
        /// </summary>
        public static TubeConsumablesType DefHeatShrinkTubeType => new TubeConsumablesType() { id = "3", consumablesType = "热缩管", orderNum = 3, paragraphLengthMin = 5, paragraphLengthMax = 300, blankAreaMin = 2, blankAreaMax = 10, };
        /// <summary>
        /// 标志条类型
        /// </summary>
        public static TubeConsumablesType DefDesignationStripType => new TubeConsumablesType() { id = "4", consumablesType = "标志条", orderNum = 4, paragraphLengthMin = 5, paragraphLengthMax = 300, blankAreaMin = 2, blankAreaMax = 10, };
    }
}
