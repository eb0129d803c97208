/*
 * Keeps a rectangle element's corner radius and corner style in step with its size, and turns them
 * into the path geometry and clip the view draws. The CornerRadius and CornerType setters write
 * straight to the model and raise change notices for the properties derived from them. Width and
 * height changes re-raise Geometry, Clip and DisplayCornerRadius. GetGeometry reads
 * DisplayCornerRadius, which is the stored radius clamped to what fits the current size, and picks
 * an outline by CornerType. The two setters call each other: a positive radius lifts a None style
 * to Round, and choosing a style resets or seeds the radius.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class RectangleViewModel : PathViewModel
    {
        /// <summary>
        /// Model is assigned before SaveCurrentValues because GetCurrentValues returns null while
        /// Model is null, so the first snapshot would otherwise lack the corner entries.
        /// </summary>
        public RectangleViewModel(RectangleElement element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;
            SaveCurrentValues();
            this.PropertyChanged += RectangleViewModel_PropertyChanged;
        }

        /// <summary>
        /// DisplayCornerRadius is clamped by the shorter side. Any width or height change can
        /// therefore alter it without the stored radius changing, so this handler raises its notice
        /// for those cases.
        /// </summary>
        private void RectangleViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Width) ||
                e.PropertyName == nameof(Height))
            {
                OnPropertyChanged("DisplayCornerRadius");   //更改宽高，圆角也需要相应变化
            }
        }

        public RectangleElement Model { get; private set; }
        /// <summary>
        /// This is the stored, unclamped radius. Setting a positive value while the style is None
        /// switches the model to Round so the radius becomes visible. Setting 0 leaves the style
        /// alone. Geometry and Clip are re-announced because both are built from it.
        /// </summary>
        public virtual double CornerRadius
        {
            get
            {
                return Model.CornerRadius;
            }
            set
            {
                if (Model.CornerRadius != value)
                {
                    Model.CornerRadius = value;
                    if (value > 0)  //如果设置圆角则圆角类型也是圆角
                    {
                        if (CornerType == CornerType.None)
                        {
                            Model.CornerType = CornerType.Round;
                            OnPropertyChanged(nameof(CornerType));
                        }
                    }
                    OnPropertyChanged(nameof(CornerRadius));
                    OnPropertyChanged(nameof(DisplayCornerRadius));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(Clip));
                }
            }
        }

        /// <summary>
        /// This is the radius actually drawn: the stored radius kept between 0 and half the shorter
        /// side, rounded to one decimal. Example: a 100 x 30 rectangle gives a maximum of 15, so a
        /// stored radius of 20 is drawn as 15 and a stored -3 as 0.
        /// </summary>
        public virtual double DisplayCornerRadius
        {
            get
            {
                double maxCornerRadius = Math.Min(Width, Height) / 2;   //圆角矩形最大圆角半径
                maxCornerRadius = Math.Round(maxCornerRadius, 1);   //取1位小数
                if (Model.CornerRadius > maxCornerRadius)
                {
                    //实际圆角不能超出最大圆角值
                    return maxCornerRadius;
                }
                else if (Model.CornerRadius < 0)
                {
                    //不能小于0
                    return 0;
                }
                else
                {
                    return Model.CornerRadius;
                }
            }
        }

        /// <summary>
        /// While the shape is still being drawn with a non-None style, the radius follows the size
        /// at 20% of the shorter side, rounded to one decimal; a 100 x 30 drag gives 6. It goes
        /// through the CornerRadius setter, so that setter's notices fire. Once drawing ends,
        /// resizing keeps the stored radius and only the clamp in DisplayCornerRadius applies.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            if (IsDrawing && CornerType != CornerType.None)
            {
                //绘图时如果非直角则动态修改圆角大小
                CornerRadius = Math.Round(Math.Min(Width, Height) * 0.2, 1);
            }
        }

        /// <summary>
        /// Geometry and Clip are both computed from Width and Height, so each width change must
        /// re-announce them. DisplayCornerRadius is re-announced separately by the PropertyChanged
        /// handler.
        /// </summary>
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            OnPropertyChanged(nameof(Geometry));
            OnPropertyChanged(nameof(Clip));
        }

        /// <summary>
        /// Same as OnWidthChanged, for the height.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            OnPropertyChanged(nameof(Geometry));
            OnPropertyChanged(nameof(Clip));
        }

        /// <summary>
        /// Builds the outline in local coordinates from (0,0) to (Width, Height). With a positive
        /// drawn radius the shape depends on CornerType; with 0, and for Normal (square corners),
        /// it is a plain closed rectangle.
        /// </summary>
        protected override Geometry GetGeometry()
        {
            // The clamped value drives the rounded, sunken, bevel and notched outlines.
            // Neighbouring corners can therefore at most meet in the middle of the shorter side. A
            // radius of 0 falls through to the plain box in the final else.
            double cornerRadius = DisplayCornerRadius; //取得实际展示的圆角值
            PathGeometry geometry = new PathGeometry();

            // Normal is excluded here, so a square-cornered style always gets the plain rectangle
            // even when a radius is stored.
            if (cornerRadius > 0 && CornerType != CornerType.Normal)
            {
                // None draws four separate open figures, one per side, each stopping CornerRadius
                // short of both corners, so the corners themselves carry no line. These figures
                // read the CornerRadius property directly. Clip supplies the full rectangle for
                // this style.
                if (CornerType == CornerType.None)
                {
                    var pf1 = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(CornerRadius, 0),
                        Segments = {
                            new LineSegment{ Point = new Point(Width-CornerRadius,0) }
                        }
                    };

                    var pf2 = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width, CornerRadius),
                        Segments = {
                            new LineSegment{ Point = new Point(Width, Height-CornerRadius) }
                        }
                    };

                    var pf3 = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - CornerRadius, Height),
                        Segments = {
                            new LineSegment{ Point = new Point(CornerRadius, Height) }
                        }
                    };

                    var pf4 = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(0, Height-CornerRadius),
                        Segments = {
                            new LineSegment{ Point = new Point(0, CornerRadius) }
                        }
                    };
                    geometry.Figures.Add(pf1);
                    geometry.Figures.Add(pf2);
                    geometry.Figures.Add(pf3);
                    geometry.Figures.Add(pf4);
                }
                else if (CornerType == CornerType.Bevel)
                {
                    var pathFigure = new PathFigure
                    {
                        IsClosed = true
                    };
                    geometry.Figures.Add(pathFigure);

                    pathFigure.StartPoint = new Point(0, Height - cornerRadius);
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, Height),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, Height),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width, Height - cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width, cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, 0),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, 0),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(0, cornerRadius),
                    });
                }
                else if (CornerType == CornerType.ContraAngle)
                {
                    var pathFigure = new PathFigure
                    {
                        IsClosed = true
                    };
                    geometry.Figures.Add(pathFigure);

                    pathFigure.StartPoint = new Point(0, Height - cornerRadius);
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, Height - cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, Height),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, Height),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, Height - cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width, Height - cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width, cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, 0),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, 0),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, cornerRadius),
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(0, cornerRadius),
                    });
                }
                else if (CornerType == CornerType.Sunken)
                {
                    var pathFigure = new PathFigure
                    {
                        IsClosed = true
                    };
                    geometry.Figures.Add(pathFigure);

                    pathFigure.StartPoint = new Point(0, cornerRadius);
                    pathFigure.Segments.Add(new ArcSegment
                    {
                        Point = new Point(cornerRadius, 0),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width - cornerRadius, 0),
                    });
                    pathFigure.Segments.Add(new ArcSegment
                    {
                        Point = new Point(Width, cornerRadius),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(Width, Height - cornerRadius),
                    });
                    pathFigure.Segments.Add(new ArcSegment
                    {
                        Point = new Point(Width - cornerRadius, Height),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, Height),
                    });
                    pathFigure.Segments.Add(new ArcSegment
                    {
                        Point = new Point(0, Height - cornerRadius),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                }
                else
                {   //默认：Round（经测试，Avalonia中，Rectangle要画圆角必须用Path）
                    double width = this.Width,
                           height = this.Height;
                    //圆角矩形：左下弧-下-右下弧-右-右上弧-上-左上弧，最后闭合左边
                    var pathFigure = new PathFigure
                    {
                        IsClosed = true
                    };
                    geometry.Figures.Add(pathFigure);

                    // Each arc has radius cornerRadius and joins two points that lie cornerRadius
                    // from the same corner. With the counter-clockwise sweep, it is the quarter
                    // circle centred cornerRadius inside that corner.
                    pathFigure.StartPoint = new Point(0, height - cornerRadius);
                    pathFigure.Segments.Add(new ArcSegment  //左下角弧线
                    {
                        Point = new Point(cornerRadius, height),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(width - cornerRadius, height),
                    });
                    pathFigure.Segments.Add(new ArcSegment  //从下边线段画弧到右边线段
                    {
                        Point = new Point(width, height - cornerRadius),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(width, cornerRadius),
                    });
                    pathFigure.Segments.Add(new ArcSegment  //从右边线段画弧到上边线段
                    {
                        Point = new Point(width - cornerRadius, 0),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(cornerRadius, 0),
                    });
                    pathFigure.Segments.Add(new ArcSegment  //从上边线段画弧到左线段
                    {
                        Point = new Point(0, cornerRadius),
                        SweepDirection = SweepDirection.CounterClockwise,
                        Size = new Size(cornerRadius, cornerRadius),
                        IsLargeArc = false
                    });
                }
            }
            else
            {
                //无圆角的矩形，值为正方形和矩形都是0，只要构建矩形就行
                //上-右-下-左
                var pf = new PathFigure
                {
                    IsClosed = true
                };
                geometry.Figures.Add(pf);

                pf.StartPoint = new Point(0, 0);
                pf.Segments.Add(new LineSegment
                {
                    Point = new Point(Width, 0),
                });
                pf.Segments.Add(new LineSegment
                {
                    Point = new Point(Width, Height),
                });
                pf.Segments.Add(new LineSegment
                {
                    Point = new Point(0, Height),
                });
            }
            return geometry;
        }

        /// <summary>
        /// Clip follows the outline for every style except None. That style's geometry is only open
        /// side lines, so the clip falls back to the full Width x Height box.
        /// </summary>
        public virtual Geometry Clip
        {
            get
            {
                if (CornerType == CornerType.None)
                {
                    return new RectangleGeometry(new Rect(0, 0, Width, Height));
                }
                else
                {
                    return Geometry;
                }
            }
        }

        /// <summary>
        /// Model.CornerType is written before CornerRadius is touched, so the CornerRadius setter
        /// sees the new style. Choosing None zeroes the radius without it being lifted back to
        /// Round. Choosing any other style while the radius is 0 seeds 20% of the shorter side (100
        /// x 30 gives 6). A nonzero radius is kept.
        /// </summary>
        public virtual CornerType CornerType
        {
            get
            {
                return Model.CornerType;
            }
            set
            {
                if (Model.CornerType != value)
                {
                    Model.CornerType = value;
                    if (value == CornerType.None)
                    {
                        CornerRadius = 0;
                    }
                    else
                    {
                        if (CornerRadius == 0)
                        {
                            CornerRadius = Math.Round(Math.Min(Width, Height) * 0.2, 1);
                        }
                    }
                    OnPropertyChanged(nameof(CornerType));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(Clip));
                }
            }
        }

        /// <summary>
        /// This static cache is shared by every instance. It is filled on first access with all
        /// CornerType values in declaration order, and the same list is returned each time, so any
        /// change to it is seen everywhere.
        /// </summary>
        private static List<CornerType> _conerTypes;
        public virtual List<CornerType> CornerTypes
        {
            get
            {
                if (_conerTypes == null)
                {
                    _conerTypes = new List<CornerType>();
                    foreach (var item in Enum.GetValues(typeof(CornerType)))
                    {
                        _conerTypes.Add(((CornerType)item));
                    }
                }
                return _conerTypes;
            }
        }

        /// <summary>
        /// Extends the base snapshot with the two corner settings, keyed by property name. It
        /// returns null while Model is unset.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            Dictionary<string, object> dic = base.GetCurrentValues();
            dic["CornerRadius"] = CornerRadius;
            dic["CornerType"] = CornerType;
            return dic;
        }

        /// <summary>
        /// A locked aspect ratio with equal sides takes priority over the corner style. None and
        /// ContraAngle have no cursor of their own and share the plain rectangle cursor with any
        /// value outside the listed cases.
        /// </summary>
        public override Cursor GetCursor()
        {
            if (IsLockAspectRatio && Width == Height)
            {
                return CursorFactory.GetImageCursor("Square");
            }
            switch (CornerType)
            {
                case CornerType.Round:
                    return CursorFactory.GetImageCursor("Rectangle.Round");
                case CornerType.Sunken:
                    return CursorFactory.GetImageCursor("Rectangle.Sunken");
                case CornerType.Bevel:
                    return CursorFactory.GetImageCursor("Rectangle.Bevel");
                case CornerType.None:
                case CornerType.ContraAngle:
                default:
                    return CursorFactory.GetImageCursor("Rectangle");
            }
        }
    }
}
