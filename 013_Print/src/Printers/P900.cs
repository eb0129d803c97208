/*
 * Model for the P900 tube-marking printer, which prints rotated images and can report its loaded
 * material. InitializeDefaultProperty sets density, timing, half-cut range and width limits of 300
 * over the base defaults. The per-material fix methods and PixelCountPerMM feed
 * GetActualPrintImage, which rotates the item image, pads it with a blank tail sized by material,
 * and turns user and calibration offsets into pixel offsets. SetHalfCutDepth and
 * GetMaterialInstruct talk to the USB device directly. Most lookups read the material of
 * CurrentPrintTask, so a task must be set before they run.
 */
using System;
using System.Collections.Generic;
using norlenex.Print.Printers.Categorys;
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using norlenex.Util;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print.Printers {
    /// <summary>
    /// 扫管机P900
    /// </summary>
    public class P900 : TubeMarkingPrinter, IGetMaterialInstructEnabledPrinter {
        /// <summary>
        /// 半切转全切需要走的距离
        /// </summary>
        protected readonly byte HalfCutToFullCutLength = 118;
        public P900(string vid, string pid)
            : base(vid, pid) {
        }

        /// <summary>
        /// The base call comes first so that these P900 values override it. P990 and PT1020 inherit
        /// all of these values and change only the name and icon.
        /// </summary>
        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            MaxDensity = 7;
            DefaultDensity = 3;
            ReadTimeSpan = 150;
            MinHalfCutDepth = -10;
            DefaultHalfCutDepth = 0;

            DefaultName = "P900";
            IconPath = "pack://application:,,,/Print;component/Images/P900.png";
            TubePrinterSeries = TubePrinterSeries.P900;

            MaxPrintWidth = 300;
            MaxLabelWidth = 300;
        }

        /// <summary>
        /// Appends to a command list that the caller is building: the Forward command bytes,
        /// followed by a single byte holding HalfCutToFullCutLength (118), which gives the forward
        /// distance.
        /// </summary>
        protected virtual void HalfCutToFullCut(List<byte> command) {
            command.AddRange(CustomCommandBytes.Forward);
            command.Add(HalfCutToFullCutLength);
        }


        /// <summary>
        /// 打印机固件版本的另外一套指令版本
        /// (即，左对齐送上去直接打印还是在指定地方打印)
        /// 电脑端通过该变量到内存中读取当前打印机的指令版本，
        /// 然后决定是直接打印还是走图片打印
        /// 固件版本大于等于该变量，就直接发送走行指令打印，
        /// 反之就走图片打印
        /// </summary>
        public override string VersionMaxForSendLineCommand {
            get {
                // 约定，版本只有一位
                return "00.45.01";
            }
        }

        /// <summary>
        /// Pixels per millimetre is DPI divided by 25.4 millimetres per inch, for every material
        /// and also when no task is current. For example, a DPI of 300 gives about 11.81, and
        /// GetActualPrintImage uses this value to turn millimetre offsets into pixels.
        /// </summary>
        public override double PixelCountPerMM {
            get {
                double result = DPI;
                if (CurrentPrintTask != null) {
                    if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
                    }
                    else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
                    }
                    else {
                    }
                }
                return result / 25.4d;
            }
            // The setter forwards to the base property, but the getter above recomputes the value
            // from DPI each time.
            protected set {
                base.PixelCountPerMM = value;
            }
        }
        /// <summary>
        /// 设置半切深度
        /// </summary>
        /// <param name="halfCutDepth"></param>
        protected override void SetHalfCutDepth(int halfCutDepth) {
            byte depth;

            // Negative depths are sent as two's-complement bytes, so -10 becomes 246 and -1
            // becomes 255, while non-negative values are sent as they are. P800 clamps to the
            // range 0 to 9 instead.
            if (halfCutDepth < 0) {
                depth = (byte)(256 + halfCutDepth);
            }
            else {
                depth = (byte)halfCutDepth;
            }

            // Only the last byte of the template is replaced with the depth before the template is
            // written to the USB device.
            byte[] buffer = CustomCommandBytes.SetHalfCutDepth;
            buffer[buffer.Length - 1] = depth;

            UsbDevice.Write(buffer, 10000);
        }

        /// <summary>
        /// The cut position returned is 21.4 whatever the material.
        /// </summary>
        protected override double GetCutRelativePosition(NorlenexTubeConsumablesSpec material) {
            if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
            } else {
            }
            return 21.4;
        }

        /// <summary>
        /// 获取指令
        /// 为null就用默认材料
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public override byte? GetMaterial(NorlenexTubeConsumablesSpec material) {
            // A null material falls back to the 4q tube spec's instruct value, so this method
            // always returns a byte. Otherwise the material's own instruct value is cast to a
            // byte.
            if (material == null)
                return (byte)TubeConsumablesManager.DefTubeSpec4q.instruct;
            else
                return (byte)material.instruct;
        }

        /// <summary>
        /// P900 reports that no ribbon check is needed.
        /// </summary>
        protected override bool NeedCheckRibbon() {
            return false;
        }

        public virtual int? GetMaterialInstruct() {
            try {
                // Pending input is cleared first so that the bytes read back belong to this query
                // and not to an earlier reply.
                UsbDevice.ClearReadChannel();
                byte[] buffer = CustomCommandBytes.GetMataril;
                byte[] result = UsbDevice.WriteAndRead(buffer, 2000);
                // No reply, an empty reply or any exception (which is logged) gives null, so
                // callers must handle a null result.
                if (result == null || result.Length == 0) {
                    return null;
                }
                // A one-byte reply is the value itself. With two or more bytes, the second byte is
                // used; for example, a reply of {7, 3} returns 3.
                if (result.Length == 1) {
                    return result[0];
                } else {
                    return result[1];
                }
            } catch (Exception err) {
                Utils.LogUtil.Log(err, "");
                return null;
            }
        }

        /// <summary>
        /// Passes the inverse of NeedSendPrintLineAboutData to the two-argument overload, with the
        /// same timeout: a true result from that check sends false, and a false result sends true.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000) {
            bool is500mm = NeedSendPrintLineAboutData();
            if (is500mm) {
                return WaitForPrinterReady(false, timeOut);
            } else {
                return WaitForPrinterReady(true, timeOut);
            }

        }


        /// <summary>
        /// The top correction is 0 for every material on this model, so in GetActualPrintImage only
        /// the user's OffsetX moves the image along OffsetY.
        /// </summary>
        protected override double GetImageTopFix(NorlenexTubeConsumablesSpec material) {
            double result = 0;
            if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
            } else {
            }
            return result;
        }

        /// <summary>
        /// The left correction is keyed on CurrentPrintTask's material, not the argument. It is 0.5
        /// for 12mm labels, 0.4 for 6q tubes and 4mm strips, 0.25 for 8q tubes and 0 otherwise.
        /// GetActualPrintImage scales it by PixelCountPerMM, so the value is in millimetres.
        /// </summary>
        protected override double GetImageLeftFix(NorlenexTubeConsumablesSpec material) {
            double result = 0;
            if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
                result = 0.5;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
                result = 0.4;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
                result = 0.25;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
                result = 0;
            } else if (this.CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
                result = 0.4;
            }
            return result;
        }

        public override IImage GetActualPrintImage(PrintItem printItem) {
            // The wrapper starts with width and height swapped because the image is rotated by 270
            // degrees. For example, a 400 by 120 item image gives a 120 by 400 transform before
            // padding.
            TransformImage transform = new TransformImage(printItem.Image);
            transform.Width = printItem.Image.Height;
            transform.Height = printItem.Image.Width;

            transform.Direction = ImageDirection.Rotate270;

            // 因为是反向送出打印，所以需要把左偏移对应成右偏移进行一些处理
            double slitFix = 0;
            // slitLength is a blank tail in pixels that is added to the rotated width. It is the
            // material's millimetre value multiplied by PixelCountPerMM.
            double slitLength = 0;
            double otherFix = 0;
            if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id) {
                slitLength = 4.2 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) {
                slitLength = 1.2 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id) {
                slitLength = 0 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) {
                slitLength = 5.2 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) {
                slitLength = 4.7 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) {
                slitLength = 3.2 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) {
                slitLength = 1.2 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) {
                slitLength = 0 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) {
                slitLength = 6.2 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) {
                slitLength = 4 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) {
                slitLength = 1.6 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id) {
                slitLength = 0 * this.PixelCountPerMM;
            } else if (printItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id) {
                slitLength = 6.2 * this.PixelCountPerMM;
            } else {
                // 其他材料多留12mm的空白区域
                slitLength = 12 * this.PixelCountPerMM;
            }

            // At about 11.81 pixels per millimetre, a 6mm label adds 4.2 × 11.81 ≈ 49.6 pixels, so
            // a rotated width of 120 becomes 169.6, which is rounded up to 170. Ceiling keeps the
            // padding from being cut short.
            double length = transform.Width + slitFix + slitLength;
            transform.Width = (int)Math.Ceiling(length);

            // 前空白距离
            transform.OffsetX = (int)Math.Round((0 + slitFix), 0, MidpointRounding.AwayFromZero);
            // Both fix lookups read CurrentPrintTask's material, not printItem's. When both user
            // offsets and both fixes are zero, the transform is returned with only rotation and
            // padding applied.
            double imageLeftOffsetFix = GetImageLeftFix(printItem.Material);
            double imageTopOffsetFix = GetImageTopFix(printItem.Material);
            if (printItem.OffsetY == 0 && printItem.OffsetX == 0 && imageLeftOffsetFix == 0 && imageTopOffsetFix == 0) {
                return transform;
            }
            // 上下方向移动量，图像合成里，图片越往下，数值越小，打印方向为图像Y坐标逆向，参考GetActualImage，图片往里移动，距离为正，所以跟移动方向相反
            int y = 0;
            // The user's OffsetY and the left fix are negated, scaled to pixels, rounded away from
            // zero and added to OffsetX because of the rotation. For example, an OffsetY of 1 and
            // a fix of 0.5 at 11.81 pixels per millimetre give -17.7, which rounds to -18.
            int defOffsetY = (int)Math.Round(y + ((-printItem.OffsetY + -imageLeftOffsetFix) * this.PixelCountPerMM), 0, MidpointRounding.AwayFromZero);
            transform.OffsetX += defOffsetY;

            // x方向，打印方向为图像X坐标正向，往左为正
            int x = 0;
            // The user's OffsetX plus the top fix is scaled and rounded the same way but not
            // negated, and it moves the image along OffsetY. For example, 0.5 at 11.81 pixels per
            // millimetre gives 5.9, which rounds to 6.
            int defOffsetX = (int)Math.Round(x + ((printItem.OffsetX + imageTopOffsetFix) * this.PixelCountPerMM), 0, MidpointRounding.AwayFromZero);
            transform.OffsetY += defOffsetX;

            return transform;
        }
    }
}
