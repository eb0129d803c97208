/*
 * Printer model for the P800 family that changes only calibration: it lets the half-cut depth go
 * negative and adds per-material image corrections. InitializeDefaultProperty applies the base
 * defaults first and then widens the depth range. SetHalfCutDepth turns the chosen depth into one
 * command byte and writes it to the USB device. The two fix methods look up offset values by the
 * material of CurrentPrintTask, so a task must be current before either is called.
 */
using norlenex.Print.Printers.Categorys;
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using norlenex.Util;


namespace norlenex.Print.Printers {
    /// <summary>
    /// 专门用来偏移的P800
    /// </summary>
    public class OffsetOptimizeP800 : TubeMarkingPrinter {
        public OffsetOptimizeP800(string vid, string pid)
            : base(vid, pid) {
        }

        /// <summary>
        /// The base call runs first so that the half-cut limits set here override its defaults;
        /// this class sets no name, icon or series of its own.
        /// </summary>
        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            MinHalfCutDepth = -10;
            DefaultHalfCutDepth = 0;
        }
        protected override void SetHalfCutDepth(int halfCutDepth) {
            byte depth;

            // Negative depths are stored as their two's-complement byte, so the minimum of -10
            // becomes 246 and -1 becomes 255, while 0 and positive depths are sent unchanged.
            if (halfCutDepth < 0) {
                depth = (byte)(256 + halfCutDepth);
            }
            else {
                depth = (byte)halfCutDepth;
            }

            // The depth replaces the last byte of the SetHalfCutDepth command template, and the
            // other bytes of the template are sent as they are.
            byte[] buffer = CustomCommandBytes.SetHalfCutDepth;
            buffer[buffer.Length - 1] = depth;

            UsbDevice.Write(buffer, 10000);
        }



        /// <summary>
        /// The top correction applies only in HalfCut mode, and every other mode gets 0. The lookup
        /// reads the current task's material, not the argument. For example, a 12mm label in
        /// HalfCut mode gets -1.4 and a 6d heat-shrink tube gets 0.8; unlisted materials get 0.
        /// </summary>
        protected override double GetImageTopFix(NorlenexTubeConsumablesSpec material) {
            double result = 0;
            if (this.CurrentPrintTask.PrintItem.HalfCutMode == HalfCutMode.HalfCut) {
                if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
                    result = -1.4;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
                    result = -1.4;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
                    result = -1.4;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
                    result = -1.2;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
                    result = -0.5;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
                    result = 0;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
                    result = 0.4;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
                    result = 0.4;
                } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
                    result = 0.8;
                }
            }
            return result;
        }

        /// <summary>
        /// The left correction applies in every cut mode and is keyed on the current task's
        /// material, not the argument. Labels get 0.6 to 0.9, the 1q, 4q and 6q tubes get 0.6 to
        /// 0.8, and all other listed or unlisted materials get 0.
        /// </summary>
        protected override double GetImageLeftFix(NorlenexTubeConsumablesSpec material) {
            double result = 0;
            if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
                result = 0.6;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
                result = 0.6;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
                result = 0.9;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
                result = 0.8;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
                result = 0.6;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
                result = 0.8;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
                result = 0;
            }
            return result;
        }
    }
}
