/*
 * Supplies the default consumable catalogue for tube printers: sticker, tube, heat-shrink tube and
 * designation strip types, and their size specs. Each spec gives a print height, blank margin,
 * font size, default flag and order. Every property builds a new object on each read.
 * DefTubeConsumablesTypesFactory.MakeTypes picks the types for the P800 or P900 series, sets their
 * concentration range and fills each type's spec list from
 * DefTypesConsumablesSpecListFactory.MakeList. MakeList stamps every spec with a series-specific
 * instruct index. Specs and types are linked by id strings, not by object identity.
 */
using System.Collections.Generic;

using Norlenex.WebApi.Model;

// 套管常量
namespace Print.TubeMarking
{
    /** 所有相关尺寸均按照P800设定        
     * 通过下面三个consumablesSpec得到一个有效的QPEN标定               
     * 有效区域的标签纸高度	effictivePrintHeight
     * 上下各1mm的空白区域		onLowBlankArea
     * QPEN设置对应的文字高度	fontSize     
     **/
    public class TubeConsumablesManager
    {
        //标签纸  6mm
        public static NorlenexTubeConsumablesSpec DefLabelSpec6mm
        {
            // Each read returns a fresh instance, so MakeList can set instruct on it without
            // changing what the next read returns.
            get
            {
                // Label specs carry tubeConsumablesTypeId "2", matching DefLabelType.id, and use
                // ids "6" to "8".
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "6",
                    tubeConsumablesTypeId = "2",
                    consumablesSpec = "6mm",
                    effictivePrintHeight = 4,
                    upLowBlankArea = 1,
                    fontSize = 8,
                    isDefault = 0,
                    orderNum = 1
                };
            }
        }

        //标签纸  9mm
        public static NorlenexTubeConsumablesSpec DefLabelSpec9mm
        {
            get
            {
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "7",
                    tubeConsumablesTypeId = "2",
                    consumablesSpec = "9mm",
                    effictivePrintHeight = 7,
                    upLowBlankArea = 1,
                    fontSize = 14,
                    isDefault = 0,
                    orderNum = 2
                };
            }
        }

        //标签纸  12mm
        public static NorlenexTubeConsumablesSpec DefLabelSpec12mm
        {
            // The 12mm label is the default label size and has the widest blank area, 1.5.
            get
            {
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "8",
                    tubeConsumablesTypeId = "2",
                    consumablesSpec = "12mm",
                    effictivePrintHeight = 9,
                    upLowBlankArea = 1.5,
                    fontSize = 18,
                    isDefault = 1,
                    orderNum = 3
                };
            }
        }

        //套管材质 1²
        public static NorlenexTubeConsumablesSpec DefTubeSpec1q
        {
            get
            {
                // Tube specs carry tubeConsumablesTypeId "1", matching DefTubeType.id, with ids
                // "1" to "5" rising with cross-section.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "1",
                    tubeConsumablesTypeId = "1",
                    consumablesSpec = "1²",     //1²
                    effictivePrintHeight = 3,
                    upLowBlankArea = 1,
                    fontSize = 6.5,
                    isDefault = 0,
                    orderNum = 1
                };
            }
        }

        //套管材质 2²
        public static NorlenexTubeConsumablesSpec DefTubeSpec2q
        {
            get
            {
                // 2² appears only in the P900 lists; MakeList leaves it out for P800.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "2",
                    tubeConsumablesTypeId = "1",
                    consumablesSpec = "2²",     //2²
                    effictivePrintHeight = 3.5,
                    upLowBlankArea = 1,
                    fontSize = 8,
                    isDefault = 0,
                    orderNum = 2
                };
            }
        }

        //套管材质 4²
        public static NorlenexTubeConsumablesSpec DefTubeSpec4q
        {
            get
            {
                // 4² is the default tube size in both series.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "3",
                    tubeConsumablesTypeId = "1",
                    consumablesSpec = "4²",    //4²
                    effictivePrintHeight = 5,
                    upLowBlankArea = 1,
                    fontSize = 10,
                    isDefault = 1,
                    orderNum = 3
                };
            }
        }

        //套管材质  6²
        public static NorlenexTubeConsumablesSpec DefTubeSpec6q
        {
            get
            {
                // 6² shares its 7 print height and 14 font with the 9mm label.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "4",
                    tubeConsumablesTypeId = "1",
                    consumablesSpec = "6²",      //6²
                    effictivePrintHeight = 7,
                    upLowBlankArea = 1,
                    fontSize = 14,
                    isDefault = 0,
                    orderNum = 4
                };
            }
        }

        //套管材质  8²
        public static NorlenexTubeConsumablesSpec DefTubeSpec8q
        {
            get
            {
                // 8², like 2², appears only for P900.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "5",
                    tubeConsumablesTypeId = "1",
                    consumablesSpec = "8²",     //8²
                    effictivePrintHeight = 9,
                    upLowBlankArea = 1,
                    fontSize = 18,
                    isDefault = 0,
                    orderNum = 5
                };
            }
        }

        //热缩套管 2d
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec2d
        {
            get
            {

                // Heat-shrink specs use type id "3" and ids "9" to "12". Φ2 has the smallest blank
                // area, 0.5.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "9",
                    tubeConsumablesTypeId = "3",
                    consumablesSpec = "Φ2",
                    effictivePrintHeight = 3,
                    upLowBlankArea = 0.5,
                    fontSize = 6.5,
                    isDefault = 0,
                    orderNum = 1
                };
            }
        }

        //热缩套管 4d
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec4d
        {
            get
            {

                // Φ4 is the default heat-shrink size.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "10",
                    tubeConsumablesTypeId = "3",
                    consumablesSpec = "Φ4",     //Φ
                    effictivePrintHeight = 3.5,
                    upLowBlankArea = 1,
                    fontSize = 8,
                    isDefault = 1,
                    orderNum = 2
                };
            }
        }

        //热缩套管 6d
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec6d
        {
            get
            {

                // Φ6 has a print height of 6 and font 12, between Φ4 and Φ8.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "11",
                    tubeConsumablesTypeId = "3",
                    consumablesSpec = "Φ6",   //Φ
                    effictivePrintHeight = 6,
                    upLowBlankArea = 1,
                    fontSize = 12,
                    isDefault = 0,
                    orderNum = 3
                };
            }
        }

        //热缩套管 8d
        public static NorlenexTubeConsumablesSpec DefHeatShrinkTubeSpec8d
        {
            get
            {

                // Φ8 appears only for P900. Its height of 9 and font of 18 match the 12mm label
                // and the 8² tube.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "12",
                    tubeConsumablesTypeId = "3",
                    consumablesSpec = "Φ8",      //Φ
                    effictivePrintHeight = 9,
                    upLowBlankArea = 1.5,
                    fontSize = 18,
                    isDefault = 0,
                    orderNum = 4
                };
            }
        }

        //标志条 4mm
        public static NorlenexTubeConsumablesSpec DefDesignationStripSpec4mm
        {
            get
            {

                // This is the only designation-strip spec, with type id "4", and it is flagged as
                // default. MakeList offers it only for P900.
                return new NorlenexTubeConsumablesSpec()
                {
                    id = "13",
                    tubeConsumablesTypeId = "4",
                    consumablesSpec = "4mm",
                    effictivePrintHeight = 3,
                    upLowBlankArea = 0.5,
                    fontSize = 6.5,
                    isDefault = 1,
                    orderNum = 1
                };
            }
        }

        // TubeConsumablesType    套管常量
        //标签 类型
        public static TubeConsumablesType DefLabelType
        {
            get
            {
                // Every type allows paragraph lengths from 5 to 300 and blank areas from 2 to 10.
                // The four types differ only in id, display text and orderNum.
                return new TubeConsumablesType()
                {
                    id = "2",
                    consumablesType = "贴纸",
                    orderNum = 1,
                    paragraphLengthMin = 5,
                    paragraphLengthMax = 300,
                    blankAreaMin = 2,
                    blankAreaMax = 10
                };
            }
        }

        //套管 类型
        public static TubeConsumablesType DefTubeType
        {
            get
            {
                return new TubeConsumablesType()
                {
                    id = "1",
                    consumablesType = "套管",
                    orderNum = 2,
                    paragraphLengthMin = 5,
                    paragraphLengthMax = 300,
                    blankAreaMin = 2,
                    blankAreaMax = 10
                };
            }
        }

        //热缩套管 类型
        public static TubeConsumablesType DefHeatShrinkTubeType
        {
            get
            {
                return new TubeConsumablesType()
                {
                    id = "3",
                    consumablesType = "热缩管",
                    orderNum = 3,
                    paragraphLengthMin = 5,
                    paragraphLengthMax = 300,
                    blankAreaMin = 2,
                    blankAreaMax = 10
                };
            }
        }

        //标志条 类型
        public static TubeConsumablesType DefDesignationStripType
        {
            get
            {
                return new TubeConsumablesType()
                {
                    id = "4",
                    consumablesType = "标志条",
                    orderNum = 4,
                    paragraphLengthMin = 5,
                    paragraphLengthMax = 300,
                    blankAreaMin = 2,
                    blankAreaMax = 10
                };
            }
        }
    }





    /// <summary>
    /// Builds the type list for a printer series. MakeTypes returns null for any series other than
    /// P800 or P900.
    /// </summary>
    public class DefTubeConsumablesTypesFactory
    {
        /// <summary>
        /// The minimum concentration is 1 for every series, whatever the type id.
        /// </summary>
        protected static int GetDefTypesMinConcentration(string tubeConsumablesTypeId, TubePrinterSeries printerSeries)
        {
            if (printerSeries == TubePrinterSeries.P800)
            {
                return 1;   //默认设置为1
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                return 1;   //默认设置为1
            }
            return 1;
        }

        /// <summary>
        /// The maximum concentration is 5 for P800, 7 for P900 and 5 for any other series, whatever
        /// the type id.
        /// </summary>
        protected static int GetDefTypesMaxConcentration(string tubeConsumablesTypeId, TubePrinterSeries printerSeries)
        {
            //BUG17897-PCR硬件fix高温底色和彩带冲突问题_pc端浓度等级显示不正确
            //浓度等级向已上一级:p800默认5.0，p900默认7.0
            if (printerSeries == TubePrinterSeries.P800)
            {
                return 5;
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                return 7;
            }
            return 5;
        }

        public static List<TubeConsumablesType> MakeTypes(TubePrinterSeries printerSeries)
        {
            List<TubeConsumablesType> tubeConsumablesTypeList = null;
            // P800 gets three types, and P900 adds the designation strip as a fourth. The list
            // order matches orderNum 1 to 4.
            if (printerSeries == TubePrinterSeries.P800)
            {
                tubeConsumablesTypeList = new List<TubeConsumablesType>
                    { TubeConsumablesManager.DefLabelType,
                        TubeConsumablesManager.DefTubeType,
                        TubeConsumablesManager.DefHeatShrinkTubeType,
                    };
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                tubeConsumablesTypeList = new List<TubeConsumablesType>
                    { TubeConsumablesManager.DefLabelType,
                        TubeConsumablesManager.DefTubeType,
                        TubeConsumablesManager.DefHeatShrinkTubeType,
                        TubeConsumablesManager.DefDesignationStripType,
                    };
            }
            // Fields are set on the new instances the properties just built, so later reads of the
            // defaults are unaffected.
            if (tubeConsumablesTypeList != null)
            {
                foreach (var t in tubeConsumablesTypeList)
                {
                    t.minConcentration = GetDefTypesMinConcentration(t.id, printerSeries);
                    t.maxConcentration = GetDefTypesMaxConcentration(t.id, printerSeries);
                    // The spec list is looked up by the type's id string under the same series.
                    t.norlenexTubeConsumablesSpecList = DefTypesConsumablesSpecListFactory.MakeList(t.id, printerSeries);
                }
            }
            return tubeConsumablesTypeList;
        }
    }


    /// <summary>
    /// 管码纸规格列表工厂
    /// </summary>
    public class DefTypesConsumablesSpecListFactory
    {
        // 选中 当前spec 那个 以上的spec的 tubeConsumablesSpecId
        protected static int GetDefSpecsInstruct(string tubeConsumablesSpecId, TubePrinterSeries printerSeries)
        {
            // Each .id read builds a new spec object just to compare its id string.
            if (TubePrinterSeries.P800 == printerSeries)
            {
                // The index follows each series' own spec order, so one spec can get different
                // values. For example, 4² is 4 on P800, where 2² is absent, but 5 on P900.
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec6mm.id) return 0;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec9mm.id) return 1;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec12mm.id) return 2;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec1q.id) return 3;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec4q.id) return 4;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec6q.id) return 5;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) return 6;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) return 7;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) return 8;
            }
            else if (TubePrinterSeries.P900 == printerSeries)
            {
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec6mm.id) return 0;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec9mm.id) return 1;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec12mm.id) return 2;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec1q.id) return 3;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec2q.id) return 4;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec4q.id) return 5;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec6q.id) return 6;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec8q.id) return 7;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) return 8;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) return 9;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) return 10;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) return 11;
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefDesignationStripSpec4mm.id) return 12;
            }
            // Unmatched ids and other series fall back to 0, the same value as the 6mm label.
            return 0;
        }

        /// <summary>
        /// Returns the spec list for one type id under one series. Returns null when the pair has
        /// no list, such as the designation strip type on P800.
        /// </summary>
        public static List<NorlenexTubeConsumablesSpec> MakeList(string tubeConsumablesTypeId, TubePrinterSeries printerSeries)
        {
            List<NorlenexTubeConsumablesSpec> tubeConsumablesSpecList = null;
            if (printerSeries == TubePrinterSeries.P800)
            {
                // Types are matched by comparing the id string with the id of a freshly built
                // default type.
                if (tubeConsumablesTypeId == TubeConsumablesManager.DefLabelType.id)
                {
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>
                    { TubeConsumablesManager.DefLabelSpec6mm,
                        TubeConsumablesManager.DefLabelSpec9mm,
                        TubeConsumablesManager.DefLabelSpec12mm,
                    };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefTubeType.id)
                {
                    // P800 tubes leave out 2² and 8².
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>
                    {
                        TubeConsumablesManager.DefTubeSpec1q,
                        TubeConsumablesManager.DefTubeSpec4q,
                        TubeConsumablesManager.DefTubeSpec6q
                    };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefHeatShrinkTubeType.id)
                {
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>
                    {
                        TubeConsumablesManager.DefHeatShrinkTubeSpec2d,
                        TubeConsumablesManager.DefHeatShrinkTubeSpec4d,
                        TubeConsumablesManager.DefHeatShrinkTubeSpec6d
                    };
                }
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                if (tubeConsumablesTypeId == TubeConsumablesManager.DefLabelType.id)
                {
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>
                    { TubeConsumablesManager.DefLabelSpec6mm,
                        TubeConsumablesManager.DefLabelSpec9mm,
                        TubeConsumablesManager.DefLabelSpec12mm,
                    };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefTubeType.id)
                {
                    // P900 offers all five tube sizes in ascending order.
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>
                    {
                        TubeConsumablesManager.DefTubeSpec1q,
                        TubeConsumablesManager.DefTubeSpec2q,
                        TubeConsumablesManager.DefTubeSpec4q,
                        TubeConsumablesManager.DefTubeSpec6q,
                        TubeConsumablesManager.DefTubeSpec8q
                    };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefHeatShrinkTubeType.id)
                {
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>
                    {
                        TubeConsumablesManager.DefHeatShrinkTubeSpec2d,
                        TubeConsumablesManager.DefHeatShrinkTubeSpec4d,
                        TubeConsumablesManager.DefHeatShrinkTubeSpec6d,
                        TubeConsumablesManager.DefHeatShrinkTubeSpec8d
                    };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefDesignationStripType.id)
                {
                    tubeConsumablesSpecList = new List<NorlenexTubeConsumablesSpec>{ TubeConsumablesManager.DefDesignationStripSpec4mm };
                }
            }
            // Every spec in the list gets its instruct index here, before the list reaches
            // MakeTypes.
            if (tubeConsumablesSpecList != null)
            {
                foreach (var t in tubeConsumablesSpecList)
                {
                    t.instruct = GetDefSpecsInstruct(t.id, printerSeries);
                }
            }
            // Null when no branch matched; in that case the stamping loop above is skipped.
            return tubeConsumablesSpecList;
        }
    }

}
