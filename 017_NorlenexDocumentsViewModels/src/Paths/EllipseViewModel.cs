/*
 * Exposes an ellipse or circle element to the editor, and its geometry, sizing mode and cursor all
 * follow the element's EllipseType. When it is built as a circle with unequal sides, it shrinks
 * the box to a centered square and saves that as the current state. Switching to Circle later
 * grows the box to the larger side instead. The SizeType it reports drives the base Width and
 * Height setters, which keep Circle shapes square.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.Carving;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class EllipseViewModel : PathViewModel, ICarvingViewModel
    {
        public EllipseViewModel(EllipseElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            Model = element;

            // Example: a 40 x 20 circle at (0,0) gets size 20, left 10 and top 0, so the square
            // stays centered in the old box. Writing to Model directly bypasses the Width and
            // Height setters, so no coupling or change hooks run here.
            if (this.EllipseType == EllipseType.Circle && this.Width != this.Height)
            {
                double size = Math.Min(this.Width, this.Height);
                double left = this.Left + (this.Width - size) / 2;
                double top = this.Top + (this.Height - size) / 2;

                this.Model.Left = left;
                this.Model.Top = top;
                this.Model.Width = size;
                this.Model.Height = size;

                // The base constructor already saved values before this correction, so the
                // corrected bounds are saved again.
                SaveCurrentValues();

            }
        }

        private EllipseElement _Model;
        /// <summary>
        /// Hides the base Model with the typed element; the base constructor stored the same object
        /// in its own field.
        /// </summary>
        public EllipseElement Model
        {
            get { return _Model; }
            private set
            {
                if (object.Equals(_Model, value))
                    return;
                _Model = value;

                OnPropertyChanged("EllipseType");
                OnPropertyChanged("SizeType");
                OnPropertyChanged("Model");
            }
        }

        public EllipseType EllipseType
        {
            get
            {
                return this.Model.EllipseType;
            }
            set
            {
                // Only a real change resizes the box. SizeType and EllipseType are raised on every
                // assignment, so bound controls re-sync even when the value is unchanged.
                if (this.Model.EllipseType != value)
                {

                    this.Model.EllipseType = value;
                    if (value == EllipseType.Circle)
                    {
                        // Example: 40 x 20 keeps Width 40, so the Width setter does nothing and
                        // the next line lifts Height to 40. For 20 x 40 the Width setter itself
                        // copies 40 into Height, because SizeType is already UniformProportional.
                        this.Width = Math.Max(this.Width, this.Height);

                        this.Height = this.Width;
                    }
                    this.OnPropertyChanged(() => this.EllipseType);
                    //需要通知Geometry更新
                    this.OnPropertyChanged(() => this.Geometry);
                    this.OnPropertyChanged(() => this.SizeType);
                }
                OnPropertyChanged("SizeType");
                OnPropertyChanged("EllipseType");
            }
        }


        /// <summary>
        /// Static and shared by all instances; it lists the choices offered for EllipseType, Circle
        /// first.
        /// </summary>
        private static List<EllipseType> _ellipseTypes = new List<EllipseType>(){ EllipseType.Circle, EllipseType.Ellipse};
        public static List<EllipseType> EllipseTypes
        {
            get { return _ellipseTypes; }
        }


        /// <summary>
        /// Geometry uses local coordinates centered on (Width/2, Height/2). A circle takes the
        /// smaller half-side as its radius so it fits while the box is not square; for example, 40
        /// x 20 gives radius 10. Freezing makes the returned geometry read-only.
        /// </summary>
        protected override Geometry GetGeometry()
        {
            Geometry geometry = null;
            if (EllipseType == EllipseType.Circle)
            {
                double radius = Math.Min(this.Width, this.Height) / 2;
                geometry = new EllipseGeometry(new Point(this.Width / 2, this.Height / 2),
                    radius,
                    radius);
            }
            else
            {
                geometry = new EllipseGeometry(new Point(this.Width / 2, this.Height / 2),
                    this.Width / 2,
                    this.Height / 2);
            }

            geometry.Freeze();
            return geometry;
        }

        public override SizeType SizeType
        {
            get
            {
                // Circle reports UniformProportional whatever the lock flag says; otherwise
                // IsLockAspectRatio picks AspectRatio or Free.
                if (this.EllipseType == EllipseType.Circle)
                    return SizeType.UniformProportional;
                else
                {
                    if (this.IsLockAspectRatio)
                        return SizeType.AspectRatio;
                    else
                        return SizeType.Free;
                }
            }
        }
        public override Cursor GetCursor()
        {
            if (this.EllipseType == EllipseType.Circle)
                return CursorFactory.GetImageCursor("Circle");
            return CursorFactory.GetImageCursor("Ellipse");
        }
    }
}
