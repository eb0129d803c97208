/*
 * Tube-marking printer that allows negative half-cut depths and shifts the printed image per
 * consumable. SetHalfCutDepth packs the depth into one byte at the end of a command and writes it
 * to the USB device. GetImageTopFix and GetImageLeftFix pick an offset by comparing the current
 * task's material id against the TubeConsumablesManager defaults; the top offset applies only in
 * half-cut mode. Any material not matched gets 0.
 */
using Norlenex.WebApi.Model;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.TubeMarking;

namespace norlenex.Print.Printers
{
    /// <summary>
    /// 机械偏移已优化（需要重写GetTop,GetLeft方法增加坐标补偿）
    /// 当切刀深度为0时(注意,-1是补偿1mm，0是关闭)
    /// 切刀位置会稍微偏右边，但不一定会切到图片，看见情况重写GetImagerLeft方法增加补偿
    /// </summary>
    public class MachineryOffsetOptimizeP800 : TubeMarkingPrinter
    {
        public MachineryOffsetOptimizeP800(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
			// Lowers the minimum depth to -10 and starts the default at 0.
			MinHalfCutDepth = -10;
			DefaultHalfCutDepth = 0;
        }

        protected override void SetHalfCutDepth(int halfCutDepth)
        {
            byte value;
            // Negative depths are sent as their two's-complement byte, 256 + depth, so -1 becomes
            // 255 and -10 becomes 246.
            if (halfCutDepth<0)
            {
                value = (byte)(256 + halfCutDepth);
            }
            else
            {
                // Non-negative depths go as-is, so 0 to 255 map directly onto the byte.
                value = (byte)halfCutDepth;
            }
            var cutDepthCmd = CustomCommandBytes.SetHalfCutDepth;
            //最后一个参数为切刀深度值
            cutDepthCmd[cutDepthCmd.Length - 1] = value;
            // Sends the whole command with the depth byte in place, using a 10000 timeout.
            UsbDevice.Write(cutDepthCmd, 10000);
        }

        /// <summary>
        /// Reads the material from CurrentPrintTask rather than from the material argument; outside
        /// half-cut mode the result is always 0.
        /// </summary>
        protected override double GetImageTopFix(NorlenexTubeConsumablesSpec material)
        {
            double fix = 0;
            if (CurrentPrintTask.PrintItem.HalfCutMode == HalfCutMode.HalfCut)
            {
                // The three label specs shift by -2 and the 1q, 4q and 6q tube specs by -0.8 × 2 =
                // -1.6; any other material stays at 0.
                if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
                {
                    fix = -2;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
                {
                    fix = -2;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
                {
                    fix = -2;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
                {
                    fix = -0.8 * 2;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
                {
                    fix = -0.8 * 2;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
                {
                    fix = -0.8 * 2;
                }
                //热缩管右边窄，所以不补偿
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
                {
                    fix = 0;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
                {
                    fix = 0;
                }
                else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
                {
                    fix = 0;
                }
            }
            return fix;
        }

        /// <summary>
        /// Applies in every half-cut mode and also reads the current task's material rather than
        /// the argument. Matched branches with empty bodies, and any unmatched material, leave 0.
        /// For example, DefLabelSpec9mm and DefTubeSpec4q both give 0.4, while DefTubeSpec6q gives
        /// 0.6.
        /// </summary>
        protected override double GetImageLeftFix(NorlenexTubeConsumablesSpec material)
        {
            double fix = 0;
            if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
            {
                fix = 0.3;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
            {
                fix = 0.4;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
            {
                fix = 0.2;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
            {
                fix = 0.4;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
            {
                fix = 0.6;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
            {
                fix = 0.2;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
            {
            }
            return fix;
        }
    }
}
