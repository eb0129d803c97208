/*
 * Standard P800 tube-marking printer. InitializeDefaultProperty sets the name, icon and P800
 * series on top of the base defaults. GetImageLeftFix supplies a left correction looked up by the
 * current print task's material. SetHalfCutDepth clamps the requested depth and sends it to the
 * device as one byte inside a USB command.
 */
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using System.IO.Ports;
using norlenex.Util;
using norlenex.Print.Printers.Categorys;

namespace norlenex.Print.Printers {
    /// <summary>
    /// 扫管机P800
    /// </summary>
    public class P800 : TubeMarkingPrinter {
        public P800(string vid, string pid)
            : base(vid, pid) {
        }

        /// <summary>
        /// Base defaults are applied first, so the values set here override them.
        /// </summary>
        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "P800";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
            TubePrinterSeries = TubePrinterSeries.P800;
        }

        /// <summary>
        /// This lookup is keyed on CurrentPrintTask's material, not the argument, so a task must be
        /// current. The values differ from the offset-tuned class: a 6mm label gets 0.5 here and a
        /// 1q tube gets 0.2, while unlisted materials get 0.
        /// </summary>
        protected override double GetImageLeftFix(NorlenexTubeConsumablesSpec material) {
            double result = 0;
            if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
                result = 0.5;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
                result = 0.6;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
                result = 0.8;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
                result = 0.2;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
                result = 0.4;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
                result = 0.6;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
                result = 0.2;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
                result = 0;
            }
            return result;
        }

        protected override void SetHalfCutDepth(int halfCutDepth) {
            byte depth;

            // Unlike the offset-tuned class, depths are clamped to the range 0 to 9 instead of
            // being encoded as negatives. For example, -3 sends 0, 12 sends 9 and 5 sends 5.
            if (halfCutDepth < 0) {
                depth = 0;
            } else if (halfCutDepth > 9) {
                depth = 9;
            } else {
                depth = (byte)halfCutDepth;
            }

            // The clamped depth replaces the last byte of the command template before the write.
            byte[] buffer = CustomCommandBytes.SetHalfCutDepth;
            buffer[buffer.Length - 1] = depth;

            UsbDevice.Write(buffer, 10000);
        }

    }
}
