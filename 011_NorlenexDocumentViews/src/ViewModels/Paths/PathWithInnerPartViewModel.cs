/*
 * Base for shapes with an inner ellipse inside an outer one. The outer radii are half the element
 * size, and the inner radii scale them by InnerScale clamped to 0–1, with a floor of MinRadius. A
 * single edit point on the left edge of the inner ellipse lets the user drag that scale. Changing
 * InnerScale raises EditPoint and Geometry, and resizing raises EditPoint so the handle follows
 * the new radii.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Styling;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using System.Collections.Generic;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 有一个内圈形状的ViewModel类（如“禁止”图形）
    /// </summary>
    public abstract class PathWithInnerPartViewModel : PathViewModel
    {
        /// <summary>
        /// Lower bound for both inner radii, so tiny or zero sizes still give an inner ellipse with
        /// a positive size.
        /// </summary>
        protected const double MinRadius = 0.1;
        public PathWithInnerPartViewModel(PathWithInnerPart pathWithInnerPart, DocumentViewModel parent) : base(pathWithInnerPart, parent)
        {
            Model = pathWithInnerPart;

            SaveCurrentValues();
        }

        /// <summary>
        /// 获取数据元素
        /// </summary>
        public new PathWithInnerPart Model { get; protected set; }

        /// <summary>
        /// 获取根据元素宽度计算出的外圈X轴半径
        /// </summary>
        public virtual double XRadius
        {
            get
            {
                return Width / 2;
            }
        }

        /// <summary>
        /// 获取根据元素高度计算出的外圈Y轴半径
        /// </summary>
        public virtual double YRadius
        {
            get
            {
                return Height / 2;
            }
        }

        /// <summary>
        /// 获取内圈椭圆的X轴半径
        /// </summary>
        public virtual double XInnerRadius
        {
            // For example, Width 100 and an actual scale of 0.8 give 40. Width 0.2 gives 0.08,
            // which is raised to 0.1.
            get
            {
                var innerRadius = XRadius * ActualInnerScale;
                if (innerRadius < MinRadius)
                {
                    return MinRadius;
                }
                return innerRadius;
            }
        }

        /// <summary>
        /// 获取内圈椭圆的Y轴半径
        /// </summary>
        public virtual double YInnerRadius
        {
            get
            {
                var innerRadius = YRadius * ActualInnerScale;
                if (innerRadius < MinRadius)
                {
                    return MinRadius;
                }
                return innerRadius;
            }
        }

        /// <summary>
        /// 获取内圈椭圆的半径比例
        /// </summary>
        public virtual double ActualInnerScale
        {
            // Clamped to 0–1 on read; the stored value is left unchanged.
            get
            {
                if (Model.InnerScale < 0)
                {
                    return 0;
                }
                if (Model.InnerScale > 1)
                {
                    return 1;
                }
                return Model.InnerScale;
            }
        }

        /// <summary>
        /// 获取内圈编辑点
        /// </summary>
        /// <value></value>
        public virtual Point EditPoint
        {
            // The handle sits where the inner ellipse meets the horizontal midline on the left, at
            // X = XRadius − XInnerRadius. The setter inverts this and ignores Y: XRadius 50 and X
            // 10 set InnerScale 0.8, which reads back as X 10. An X past the centre or the left
            // edge stores a value outside 0–1, which is clamped on read.
            get { return new Point(XRadius - XInnerRadius, ActualHeight / 2); }
            set { InnerScale = (XRadius - value.X) / XRadius; }
        }

        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            var prop = base.GetCurrentValues();
            // Saves the raw model value, not the clamped one.
            prop["InnerScale"] = Model.InnerScale;
            return prop;
        }

        /// <summary>
        /// 获取或设置内圈缩放比例（0~1）
        /// </summary>
        public double InnerScale
        {
            get
            {
                return Model.InnerScale;
            }
            set
            {
                // EditPoint and Geometry are both derived from the scale, so both are raised.
                if (Model.InnerScale != value)
                {
                    Model.InnerScale = value;
                    OnPropertyChanged(nameof(InnerScale));
                    OnPropertyChanged(nameof(EditPoint));
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged(nameof(EditPoint));

        }

        /// <summary>
        /// The ring rule is tied to the edit point by its property name.
        /// </summary>
        protected override List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>
            {
                new RingEditPointRule(this, nameof(EditPoint))
            };
        }
    }
}
