/*
 * Material shortcut codes for P800 printers, each carrying its display text as a Description
 * attribute.
 */
using System.ComponentModel;

namespace Print.TubeMarking
{
    /// <summary>
    /// P800打印机材料快捷指令枚举
    /// </summary>
    public enum P800Material
    {
        /// <summary>
        /// No explicit values, so codes run 0 to 8 in declaration order; inserting or reordering
        /// members shifts them.
        /// </summary>
        [Description("标签纸 6mm")] 
        Label6,
        [Description("标签纸 9mm")] 
        Label9,
        [Description("标签纸 12mm")] 
        Label12,
        [Description("热缩管 1mm")] 
        Tube1,
        [Description("热缩管 4mm")] 
        Tube4,
        [Description("热缩管 6mm")] 
        Tube6,
        [Description("热缩管 2mm")] 
        HeatShrinkTube2,
        [Description("热缩管 4mm")] 
        HeatShrinkTube4,
        [Description("热缩管 6mm")] 
        HeatShrinkTube6
    }
}
