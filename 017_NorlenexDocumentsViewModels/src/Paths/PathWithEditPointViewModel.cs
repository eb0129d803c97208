/*
 * Base for shapes with one handle on the top edge, whose horizontal position is stored in the
 * element as a fraction of the width. EditPoint turns that fraction into a point, and subclasses
 * read ActualEditPointPercent in GetGeometry. Size changes raise EditPoint and edit point changes
 * raise Geometry, so the handle and outline follow.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using System;
    using System.Collections.Generic;
    using Norlenex.Documents.ViewModels.EditPointRules;
    using Norlenex.Documents.Elements.Paths;
    using System.Windows;
    using System.Windows.Media;
    using Norlenex.Documents.ViewModels;

    public abstract class PathWithEditPointViewModel: PathViewModel
    {
        private PathWithEditPoint model;

        public PathWithEditPointViewModel(
            PathWithEditPoint element,
            DocumentViewModel parent) :
            base(element, parent)
        {
            // Model is set before SaveCurrentValues because GetCurrentValues returns null while
            // Model is null.
            this.Model = element;
            this.SaveCurrentValues();
        }
      
        public PathWithEditPoint Model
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

                // Both the clamped percent and EditPoint read through the element, so they are
                // raised for the new one.
                this.model = value;
                this.OnPropertyChanged("ActualEditPointPercent");
                this.OnPropertyChanged("EditPoint");
                this.OnPropertyChanged("Model");
            }
        }

        /// <summary>
        /// With ActualWidth 200 and a percent of 0.25 the handle sits at (50, 0).
        /// </summary>
        public virtual Point EditPoint
        {
            get
            {
                return new Point(
                    this.ActualWidth * this.ActualEditPointPercent, 0);
            }
        }

        /// <summary>
        /// Clamps to [-0.99, 1.99], letting the handle sit up to almost one width beyond either
        /// side of the box.
        /// </summary>
        public virtual double ActualEditPointPercent
        {
            get
            {
                if (this.Model.EditPointPercent < -0.99)
                {
                    return -0.99;
                }

                if (this.Model.EditPointPercent > 1.99)
                {
                    return 1.99;
                }
                return this.Model.EditPointPercent;
            }
        }

        /// <summary>
        /// EditPoint scales with ActualWidth, so it is raised whenever the size changes.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            this.OnPropertyChanged(() => this.EditPoint);
        }

        public virtual void OnEditPointChanged()
        {
            this.OnPropertyChanged(() => this.Geometry);
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            TopEditPointRule ep = new TopEditPointRule(this, "EditPoint");
            // Lets the handle go outside the box, matching the range that ActualEditPointPercent
            // accepts.
            ep.CanOutOfBounds = true;
            return new List<EditPointRule>()
            {
                ep
            };
        }

        public override System.Collections.Generic.Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }

            var r = base.GetCurrentValues();
            // Stores the computed handle point rather than the raw percentage.
            r["EditPoint"] = this.EditPoint;
            return r;
        }
    }
}
