/*
 * Base for shapes with a hole or inner part sized by one scale factor held in the element. XRadius
 * and YRadius are half the box, and the inner radii are those halves times the clamped scale, with
 * a small floor. EditPoint places one ring handle where the inner part begins on the horizontal
 * centre line. Subclasses draw from these radii in GetGeometry and may narrow the clamp or move
 * the handle. InnerScale writes back to the element and raises EditPoint and Geometry so both
 * follow.
 */
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.ViewModels.Paths
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using Norlenex.Documents.ViewModels.EditPointRules;

    public abstract class PathWithInnerPartViewModel : PathViewModel
    {
        private PathWithInnerPart model;

        public PathWithInnerPartViewModel(
            PathWithInnerPart pathWithInnerPart,
            DocumentViewModel parent) :
            base(pathWithInnerPart, parent)
        {
            // Model must be set before SaveCurrentValues, since GetCurrentValues returns null
            // while Model is null.
            this.Model = pathWithInnerPart;
            this.SaveCurrentValues();
        }
        
        public PathWithInnerPart Model
        {
            get
            {
                return this.model;
            }

            protected set
            {
                if (object.Equals(this.model, value))
                {
                    return;
                }

                // Every inner-part property reads through the element, so each is raised for the
                // new one.
                this.model = value;
                this.OnPropertyChanged("ActualInnerScale");
                this.OnPropertyChanged("XInnerRadius");
                this.OnPropertyChanged("EditPoint");
                this.OnPropertyChanged("YInnerRadius");
                this.OnPropertyChanged("InnerScale");
                this.OnPropertyChanged("Model");
            }
        }

        public virtual double XRadius
        {
            get
            {
                return this.Width / 2;
            }
        }

        public virtual double YRadius
        {
            get
            {
                return this.Height / 2;
            }
        }

        public virtual double XInnerRadius
        {
            get
            {
                // Half the width times the clamped scale, never below MinRadius; Width 100 at
                // scale 0.3 gives 15, and at scale 0 gives 0.1.
                double r = this.XRadius * this.ActualInnerScale;
                if (r < MinRadius)
                {
                    return MinRadius;
                }

                return r;
            }
        }

        public virtual double YInnerRadius
        {
            get
            {
                // Same rule along the height, using YRadius.
                double r = this.YRadius * this.ActualInnerScale;
                if (r < MinRadius)
                {
                    return MinRadius;
                }

                return r;
            }
        }

        /// <summary>
        /// Keeps the stored scale within [0, 1]; subclasses may override this with a narrower
        /// range.
        /// </summary>
        public virtual double ActualInnerScale
        {
            get
            {
                if (this.Model.InnerScale < 0)
                {
                    return 0;
                }

                if (this.Model.InnerScale > 1)
                {
                    return 1;
                }
                return this.Model.InnerScale;
            }
        }

        /// <summary>
        /// Left edge of the inner part on the horizontal centre line; Width 100 and scale 0.3 put
        /// it at 50 - 15 = 35.
        /// </summary>
        public virtual Point EditPoint
        {
            get
            {
                return new Point(
                    this.XRadius - this.XInnerRadius,
                    this.ActualHeight / 2);
            }
        }

        public override System.Collections.Generic.Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }

            var r = base.GetCurrentValues();
            // Stores the raw scale rather than the clamped one, so a value outside [0, 1] is
            // recorded as is.
            r["InnerScale"] = this.Model.InnerScale;
            return r;
        }

        public double InnerScale
        {
            get
            {
                return this.Model.InnerScale;
            }

            set
            {
                // Compares the raw value; a new scale is written to the element, and EditPoint and
                // Geometry are raised because both derive from it.
                if (this.Model.InnerScale != value)
                {
                    this.Model.InnerScale = value;
                    this.OnPropertyChanged(() => this.InnerScale);
                    this.OnPropertyChanged(() => this.EditPoint);
                    this.OnPropertyChanged(() => this.Geometry);
                }

                this.OnPropertyChanged("InnerScale");
            }
        }

        /// <summary>
        /// EditPoint depends on the box size, so it is raised after every size change.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            this.OnPropertyChanged(() => this.EditPoint);
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>()
            {
                new RingEditPointRule(this, "EditPoint"),
            };
        }

        /// <summary>
        /// Floor for both inner radii, so they stay positive even at a scale of 0.
        /// </summary>
        protected const double MinRadius = 0.1;
    }
}
