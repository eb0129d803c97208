/*
 * Presents a rectangular corner mask element for editing and drawing: it keeps a raw corner
 * radius, stroke thickness and corner style on the element and derives from them a clamped display
 * radius, a stroke outline and a clip shape. Each write path (the EditPoint handle, CornerRadius,
 * StrokeThickness, CornerType, a size change) writes to Model and then raises change notifications
 * for the derived properties, which are rebuilt on each read rather than cached. GetGeometry
 * yields only four open corner marks, while Clip yields one closed outline of the masked area,
 * both sized by DisplayCornerRadius. One top edit handle maps its X position onto the radius.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.EditPointRules;
using Avalonia.Collections;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 圆角遮罩元素的视图模型，继承自矩形视图模型。
    /// </summary>
    public class CornerMaskViewModel : RectangleViewModel
    {
        /// <summary>
        /// 初始化 <see cref="CornerMaskViewModel"/> 类的新实例。
        /// </summary>
        /// <param name="element">对应的显示元素。</param>
        /// <param name="parent">父文档视图模型。</param>
        public CornerMaskViewModel(CornerMaskElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            // Model is assigned after the base constructor has run and before SaveCurrentValues;
            // GetCurrentValues below returns null while Model is still unset.
            Model = element;
            // The starting values are captured only once Model is in place, so the snapshot reads
            // this element rather than getting null back.
            SaveCurrentValues();
        }

        /// <summary>
        /// 获取或设置对应的显示元素。
        /// </summary>
        public new CornerMaskElement Model { get; protected set; }

        /// <summary>
        /// 获取或设置编辑点的位置。
        /// </summary>
        public Point EditPoint
        {
            // The handle sits on the top edge, as far from the left edge as the displayed radius;
            // since it follows DisplayCornerRadius, a stored radius above the safe limit still
            // puts the handle at the clamped spot.
            get
            {
                // 编辑点显示在顶边上 X = DisplayCornerRadius 的位置
                return new Point(DisplayCornerRadius, 0);
            }
            // Only X of the dragged point counts and Y is ignored. Example: Width 80, Height 40
            // gives an upper limit of 20, so X = 35 stores 20, X = -3 stores 0 and X = 12 stores
            // 12.
            set
            {
                // 把X坐标作为新的半径，并限制在合理范围
                var r = value.X;
                if (r < 0) r = 0;

                // 最大不超过短边的一半
                double maxR = Math.Min(Width, Height) / 2.0;
                // This limit is half the short side and does not subtract the stroke;
                // DisplayCornerRadius applies its stroke-aware limit on read, so with a stroke of
                // 2 a stored 20 in an 80 by 40 shape shows as 40 / 2 - 1 = 19.
                if (r > maxR) r = maxR;

                // Writes Model directly rather than through the CornerRadius setter, so the
                // notifications below are raised even when the value is unchanged, and
                // DisplayCornerRadius is not among them.
                Model.CornerRadius = r;

                // Geometry and Clip are computed fresh on each read, so these notifications signal
                // that they must be read again.
                OnPropertyChanged(nameof(EditPoint));
                OnPropertyChanged(nameof(Geometry));
                OnPropertyChanged(nameof(Clip));
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        /// <summary>
        /// 获取或设置线条宽度。
        /// </summary>
        public override double StrokeThickness
        {
            get => base.StrokeThickness;
            set
            {
                // An unchanged value raises nothing; the check compares with the getter, which
                // returns the base value, while the write goes to Model.
                if (StrokeThickness != value)
                {
                    Model.StrokeThickness = value;
                    OnPropertyChanged(nameof(StrokeThickness));
                    // UpdateStrokeDash runs after the new thickness is on Model and after the
                    // StrokeThickness notification.
                    UpdateStrokeDash();

                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(EditPoint));
                    OnPropertyChanged(nameof(Clip));
                    // Thickness is part of the safe radius limit, so the displayed radius, handle
                    // position, outline and clip can all move even though the stored radius stays
                    // the same.
                    OnPropertyChanged(nameof(DisplayCornerRadius));
                }
            }
        }

        /// <summary>
        /// 获取显示用的圆角半径（保证不超出安全范围）。
        /// </summary>
        public override double DisplayCornerRadius
        {
            // Derives the radius actually drawn from the stored one. Example: Width 100, Height
            // 60, stroke 4 gives 60 / 2 - 4 / 2 = 28; a stored radius of 40 shows as 28, -5 shows
            // as 0 and 10 shows as 10.
            get
            {
                // 最大安全半径：短边的一半减去线宽的一半
                double maxSafeRadius = Math.Min(Width, Height) / 2.0 - StrokeThickness / 2;
                // The limit never drops below the stroke thickness: Width 6, Height 6 and stroke 4
                // give 3 - 2 = 1, raised to 4, which is above half the short side, so the marks of
                // adjacent corners overlap along an edge.
                if (maxSafeRadius < StrokeThickness)
                {
                    maxSafeRadius = StrokeThickness;
                }

                // Rounds the limit to one decimal, e.g. 27.37 becomes 27.4, so the limit can end
                // up slightly above the unrounded value.
                maxSafeRadius = Math.Round(maxSafeRadius, 1);

                // Only the returned value is clamped; Model keeps the raw radius, so enlarging the
                // shape later lets a previously clamped radius show in full.
                if (Model.CornerRadius > maxSafeRadius)
                {
                    return maxSafeRadius;
                }
                else if (Model.CornerRadius < 0)
                {
                    // A negative stored radius is shown as no rounding, which sends GetGeometry
                    // and Clip to their plain rectangle branches.
                    return 0;
                }
                return Model.CornerRadius;
            }
        }

        /// <summary>
        /// 获取或设置圆角半径。
        /// </summary>
        public override double CornerRadius
        {
            get => base.CornerRadius;
            set
            {
                // Compares with the raw stored value, not the displayed one, so a write can count
                // as a change even when the clamped display stays the same.
                if (Model.CornerRadius != value)
                {
                    // Stored unclamped with no range check, unlike the EditPoint setter;
                    // DisplayCornerRadius does the limiting on read.
                    Model.CornerRadius = value;
                    OnPropertyChanged(nameof(CornerRadius));
                    // Each property derived from the radius is notified, EditPoint included since
                    // the handle follows DisplayCornerRadius.
                    OnPropertyChanged(nameof(DisplayCornerRadius));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(Clip));
                    OnPropertyChanged(nameof(EditPoint));
                }
            }
        }

        /// <summary>
        /// 获取或设置圆角类型。
        /// </summary>
        public override CornerType CornerType
        {
            // The style is read from and written to Model directly, with no base involvement.
            get => Model.CornerType;
            set
            {
                if (Model.CornerType != value)
                {
                    Model.CornerType = value;
                    // A style change reshapes the outline and clip but not the radius, so
                    // EditPoint and DisplayCornerRadius are not notified.
                    OnPropertyChanged(nameof(CornerType));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(Clip));
                }
            }
        }

        /// <summary>
        /// Called on resize; the handle depends on Width and Height through DisplayCornerRadius,
        /// hence the EditPoint notification after the base work.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged(nameof(EditPoint));

            // While the shape is still being drawn, the radius follows its size: 120 by 50 gives
            // 50 / 4 = 12.5, a quarter of the short side rounded to one decimal. Once drawing
            // ends, a resize keeps the stored radius and only the display clamp reacts.
            if (IsDrawing)
            {
                // Goes through the CornerRadius setter, so notifications fire only when the
                // rounded value differs from the stored one.
                CornerRadius = Math.Round(Math.Min(Width, Height) / 4, 1);
            }
        }

        /// <summary>
        /// 获取当前值用于预览（半径、尺寸变化）。
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Returns null instead of calling the base while Model is unset.
            if (Model == null) return null;
            return base.GetCurrentValues();
        }

        /// <summary>
        /// 获取编辑点规则。
        /// </summary>
        protected override List<EditPointRule> GetEditPointRules()
        {
            // A single rule, given this view model and the EditPoint property name, so the one
            // handle reaches the radius through the EditPoint setter above.
            return new List<EditPointRule>
            {
                new TopEditPointRule(this, nameof(EditPoint))
            };
        }

        /// <summary>
        /// 构建圆角遮罩路径。
        /// </summary>
        protected override Geometry GetGeometry()
        {
            // The clamped radius is read once, so all four corners use the same value even though
            // the getter recomputes each time.
            var r = DisplayCornerRadius;
            var geo = new PathGeometry();

            // With r at 0 the corner marks would have no length, so the else branch draws the full
            // closed rectangle instead.
            if (r > 0)
            {
                // Each style builds four open figures, one per corner, each starting r along one
                // edge and ending r along the other, so only the corners are stroked and the
                // middle of each edge stays undrawn. For Normal the figure runs through the corner
                // point itself, an L bracket with arms of length r.
                if (CornerType == CornerType.Normal)
                {
                    // 左上角：向上 → 直角 → 向右
                    var figureTopLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(0, r)
                    };
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(0, 0) });
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });

                    // 右上角：向右 → 直角 → 向下
                    var figureTopRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - r, 0)
                    };
                    figureTopRight.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                    figureTopRight.Segments.Add(new LineSegment { Point = new Point(Width, r) });

                    // 右下角：向下 → 直角 → 向左
                    var figureBottomRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width, Height - r)
                    };
                    figureBottomRight.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                    figureBottomRight.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });

                    // 左下角：向左 → 直角 → 向上
                    var figureBottomLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(r, Height)
                    };
                    figureBottomLeft.Segments.Add(new LineSegment { Point = new Point(0, Height) });
                    figureBottomLeft.Segments.Add(new LineSegment { Point = new Point(0, Height - r) });

                    geo.Figures.Add(figureTopLeft);
                    geo.Figures.Add(figureTopRight);
                    geo.Figures.Add(figureBottomRight);
                    geo.Figures.Add(figureBottomLeft);
                }
                else if (CornerType == CornerType.Bevel)
                {
                    // 左上角：斜线到 (r, 0)
                    var figureTopLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(0, r)
                    };
                    // Bevel joins the two edge points with one straight cut, skipping the corner
                    // point.
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });

                    // 右上角：斜线到 (Width, r)
                    var figureTopRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - r, 0)
                    };
                    figureTopRight.Segments.Add(new LineSegment { Point = new Point(Width, r) });

                    // 右下角：斜线到 (Width - r, Height)
                    var figureBottomRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width, Height - r)
                    };
                    figureBottomRight.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });

                    // 左下角：斜线到 (0, Height - r)
                    var figureBottomLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(r, Height)
                    };
                    figureBottomLeft.Segments.Add(new LineSegment { Point = new Point(0, Height - r) });

                    geo.Figures.Add(figureTopLeft);
                    geo.Figures.Add(figureTopRight);
                    geo.Figures.Add(figureBottomRight);
                    geo.Figures.Add(figureBottomLeft);
                }
                else if (CornerType == CornerType.ContraAngle)
                {
                    // 左上角：向右 → 向上 (直角缺口)
                    var figureTopLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(0, r)
                    };
                    // ContraAngle steps inward to (r, r) and back out, a square notch with sides
                    // r; the other corners use (Width - r, r), (Width - r, Height - r) and (r,
                    // Height - r).
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, r) });
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });

                    // 右上角：向下 → 向右 (直角缺口)
                    var figureTopRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - r, 0)
                    };
                    figureTopRight.Segments.Add(new LineSegment { Point = new Point(Width - r, r) });
                    figureTopRight.Segments.Add(new LineSegment { Point = new Point(Width, r) });

                    // 右下角：向左 → 向下 (直角缺口)
                    var figureBottomRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width, Height - r)
                    };
                    figureBottomRight.Segments.Add(new LineSegment { Point = new Point(Width - r, Height - r) });
                    figureBottomRight.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });

                    // 左下角：向上 → 向左 (直角缺口)
                    var figureBottomLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(r, Height)
                    };
                    figureBottomLeft.Segments.Add(new LineSegment { Point = new Point(r, Height - r) });
                    figureBottomLeft.Segments.Add(new LineSegment { Point = new Point(0, Height - r) });

                    geo.Figures.Add(figureTopLeft);
                    geo.Figures.Add(figureTopRight);
                    geo.Figures.Add(figureBottomRight);
                    geo.Figures.Add(figureBottomLeft);
                }
                else if (CornerType == CornerType.Sunken)
                {
                    // 左上角：逆时针弧线 (凹圆角)
                    var figureTopLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(0, r)
                    };
                    // A circular arc of radius r; going from (0, r) to (r, 0) counterclockwise on
                    // the y-down canvas, the small arc is centred on the corner (0, 0), so it
                    // curves inward toward the shape.
                    figureTopLeft.Segments.Add(new ArcSegment
                    {
                        Point = new Point(r, 0),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    // 右上角：逆时针弧线 (凹圆角)
                    var figureTopRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - r, 0)
                    };
                    figureTopRight.Segments.Add(new ArcSegment
                    {
                        Point = new Point(Width, r),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    var figureBottomRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width, Height - r)
                    };
                    figureBottomRight.Segments.Add(new ArcSegment
                    {
                        Point = new Point(Width - r, Height),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    // 左下角：逆时针弧线 (凹圆角)
                    var figureBottomLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(r, Height)
                    };
                    figureBottomLeft.Segments.Add(new ArcSegment
                    {
                        Point = new Point(0, Height - r),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });


                    geo.Figures.Add(figureTopLeft);
                    geo.Figures.Add(figureTopRight);
                    geo.Figures.Add(figureBottomRight);
                    geo.Figures.Add(figureBottomLeft);
                }
                else
                {
                    // Round and any type not matched above land here: the same arcs swept
                    // clockwise, whose small arc is centred at (r, r), giving a convex corner.
                    var figureTopLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(0, r)
                    };
                    figureTopLeft.Segments.Add(new ArcSegment
                    {
                        Point = new Point(r, 0),
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    var figureTopRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - r, 0)
                    };
                    figureTopRight.Segments.Add(new ArcSegment
                    {
                        Point = new Point(Width, r),
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    var figureBottomRight = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width, Height - r)
                    };
                    figureBottomRight.Segments.Add(new ArcSegment
                    {
                        Point = new Point(Width - r, Height),
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    var figureBottomLeft = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(r, Height)
                    };
                    figureBottomLeft.Segments.Add(new ArcSegment
                    {
                        Point = new Point(0, Height - r),
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size(r, r),
                        IsLargeArc = false
                    });

                    geo.Figures.Add(figureTopLeft);
                    geo.Figures.Add(figureTopRight);
                    geo.Figures.Add(figureBottomRight);
                    geo.Figures.Add(figureBottomLeft);
                }
            }
            else
            {
                // With no radius the whole border is one closed rectangle, the same shape the Clip
                // getter returns in this case.
                var figureTopLeft = new PathFigure { IsClosed = true };
                geo.Figures.Add(figureTopLeft);
                figureTopLeft.StartPoint = new Point(0, 0);
                figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                figureTopLeft.Segments.Add(new LineSegment { Point = new Point(0, Height) });
            }

            return geo;
        }

        /// <summary>
        /// 支持的圆角类型列表。
        /// </summary>
        public override List<CornerType> CornerTypes => _conerTypes;

        /// <summary>
        /// Static, so one list is shared by every instance; it holds the five styles this mask
        /// offers, in the order callers receive them.
        /// </summary>
        private static List<CornerType> _conerTypes = new List<CornerType> { CornerType.Normal, CornerType.Round,
            CornerType.Sunken, CornerType.Bevel, CornerType.ContraAngle };

        /// <summary>
        /// 获取裁剪几何。
        /// </summary>
        public override Geometry Clip
        {
            get
            {
                // Clip uses the same clamped radius as the outline, so the clipped area lines up
                // with the drawn corners.
                var r = DisplayCornerRadius;
                var geo = new PathGeometry();

                if (r > 0)
                {
                    // Normal corners do not cut into the area, so the clip is the full rectangle
                    // whatever r is.
                    if (CornerType == CornerType.Normal)
                    {
                        var figureTopLeft = new PathFigure { IsClosed = true };
                        geo.Figures.Add(figureTopLeft);
                        figureTopLeft.StartPoint = new Point(0, 0);
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(0, Height) });
                    }
                    else if (CornerType == CornerType.Bevel)
                    {
                        var figureTopLeft = new PathFigure { IsClosed = true };
                        geo.Figures.Add(figureTopLeft);

                        // The Bevel clip is one closed octagon: starting at (0, Height - r) it
                        // goes along the bottom, right and top edges with each corner replaced by
                        // a diagonal, and closes back from (0, r).
                        figureTopLeft.StartPoint = new Point(0, Height - r);
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, Height) });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, Height - r) });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, 0) });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(0, r) });
                    }
                    else if (CornerType == CornerType.ContraAngle)
                    {
                        var figureTopLeft = new PathFigure { IsClosed = true };
                        geo.Figures.Add(figureTopLeft);
                        // The ContraAngle clip is a closed 12-point outline in the same order,
                        // each corner replaced by a square notch through (r, Height - r), (Width -
                        // r, Height - r), (Width - r, r) and (r, r).
                        figureTopLeft.StartPoint = new Point(0, Height - r);
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, Height - r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, Height) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, Height - r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, Height - r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, 0) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, r) });
                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(0, r) });
                    }
                    else if (CornerType == CornerType.Sunken)
                    {
                        var figureTopLeft = new PathFigure { IsClosed = true };
                        geo.Figures.Add(figureTopLeft);


                        // This outline runs bottom, right, top, left, the opposite way round from
                        // the corner figures in GetGeometry, so the sweep directions are swapped:
                        // Sunken uses Clockwise here, which again centres each arc on its corner
                        // to match the concave marks.
                        figureTopLeft.StartPoint = new Point(0, Height - r);
                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(r, Height),
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });

                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(Width, Height - r),
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, r) });

                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(Width - r, 0),
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });

                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(0, r),
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });
                    }
                    else
                    {
                        var figureTopLeft = new PathFigure { IsClosed = true };
                        geo.Figures.Add(figureTopLeft);


                        // Round and other types use CounterClockwise for the same reason, centring
                        // each arc r inside its corner as in the convex marks.
                        figureTopLeft.StartPoint = new Point(0, Height - r);
                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(r, Height),
                            SweepDirection = SweepDirection.CounterClockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width - r, Height) });

                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(Width, Height - r),
                            SweepDirection = SweepDirection.CounterClockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, r) });

                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(Width - r, 0),
                            SweepDirection = SweepDirection.CounterClockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });

                        figureTopLeft.Segments.Add(new LineSegment { Point = new Point(r, 0) });

                        figureTopLeft.Segments.Add(new ArcSegment
                        {
                            Point = new Point(0, r),
                            SweepDirection = SweepDirection.CounterClockwise,
                            Size = new Size(r, r),
                            IsLargeArc = false
                        });
                    }
                }
                else
                {
                    // With r at 0 the clip is the full rectangle, matching the outline branch for
                    // that case.
                    var figureTopLeft = new PathFigure { IsClosed = true };
                    geo.Figures.Add(figureTopLeft);
                    figureTopLeft.StartPoint = new Point(0, 0);
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                    figureTopLeft.Segments.Add(new LineSegment { Point = new Point(0, Height) });
                }

                return geo;
            }
        }

        public override Cursor GetCursor()
        {
            // Returns the image cursor that CursorFactory provides for the "CornerMask" name.
            return CursorFactory.GetImageCursor("CornerMask", 0, 0);
        }
    }
}
