/*
 * Presents a line element with an optional cap at each end as a box whose width is the line length
 * and whose RotateAngle gives its direction. StartPoint and EndPoint convert between that box and
 * document-space endpoints in the same way as the plain line. Each cap type is stored on the
 * element and added to the saved value set. It also changes both the drawn geometry and the cursor
 * name.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using Norlenex.Document.Views.Elements.Paths;
using Geometrys;
using norlenex.util;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 带理头的直线
    /// </summary>
    public class LineWithCapsViewModel : PathViewModel, ILineViewModel
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parent"></param>
        public LineWithCapsViewModel(LineWithCapsElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Keeps the typed element so the cap properties can read and write it directly.
            Model = element;
        }
        /// <summary>
        /// 获取数据模型
        /// </summary>
        public LineWithCapsElement Model { get; protected set; }


        public CapType StartCapType
        {
            get
            {
                return Model.StartCapType;
            }
            set
            {
                // Only a real change writes the element and raises notices. Geometry is
                // re-announced because the cap shapes are built from this value.
                if (Model.StartCapType != value)
                {
                    Model.StartCapType = value;
                    OnPropertyChanged(nameof(StartCapType));
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        public CapType EndCapType
        {
            get
            {
                return Model.EndCapType;
            }
            set
            {
                if (Model.EndCapType != value)
                {
                    Model.EndCapType = value;
                    OnPropertyChanged(nameof(EndCapType));
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }
        public override bool IsAnyAngleRotateEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool IsLockAspectRatioPropertyEnabled
        {
            get
            {
                return false;
            }
        }

        public bool ShowResizeBorder
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// 获取要图形参数
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Without a model there is nothing to record, so the caller gets null rather than a
            // dictionary.
            if (Model == null) return null;

            var values = base.GetCurrentValues();

            // The cap types are written into the base dictionary under their property names,
            // replacing any entry already under those keys.
            values[nameof(StartCapType)] = StartCapType;
            values[nameof(EndCapType)] = EndCapType;

            return values;
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry pg = new PathGeometry();
            // With both ends Normal, a single straight line through the middle of the box is
            // returned directly.
            if (StartCapType == CapType.Normal && EndCapType == CapType.Normal)
            {
                return new LineGeometry()
                {
                    StartPoint = new Point(0, Height / 2),
                    EndPoint = new Point(Width, Height / 2)
                };
            }
            else
            {
                // The cap length along the line is the smaller of half the width and the height. A
                // 100 by 10 line gives 10, while a 12 by 10 line gives 6, so the two caps together
                // never exceed the width.
                double capWidth = Math.Min(Width/2, Height);

                var startPoint = new Point(0, Height / 2);
                // An Arrow cap is an open chevron from the top edge to the line's left end and
                // down to the bottom edge. The shaft still starts at x 0, so it meets the tip.
                if (StartCapType == CapType.Arrow)
                {

                    var startCap = new PathFigure()
                    {
                        IsClosed = false,
                        StartPoint = new Point(capWidth, 0)
                    };

                    startCap.Segments.Add(new LineSegment() { Point = new Point(0, Height / 2) });
                    startCap.Segments.Add(new LineSegment() { Point = new Point(capWidth, Height) });

                    pg.Figures.Add(startCap);
                    
                }
                else if (StartCapType == CapType.SolidArrow)
                {

                    // A SolidArrow cap is a closed triangle whose base lies at x = capWidth. The
                    // shaft is moved to start at that base instead of at the tip.
                    var startCap = new PathFigure()
                    {
                        IsClosed = true,
                        StartPoint = new Point(capWidth, Height / 2)
                    };

                    startCap.Segments.Add(new LineSegment() { Point = new Point(capWidth, 0) });
                    startCap.Segments.Add(new LineSegment() { Point = new Point(0, Height / 2) });
                    startCap.Segments.Add(new LineSegment() { Point = new Point(capWidth, Height) });

                    startPoint = new Point(capWidth, Height / 2);

                    pg.Figures.Add(startCap);
                }

                // A start cap type other than Arrow or SolidArrow adds no cap figure and leaves
                // the shaft starting at the box edge.
                var endPoint = new Point(Width, Height / 2);
                // The end caps mirror the start caps about the right edge, using Width - capWidth
                // in place of capWidth.
                if (EndCapType == CapType.Arrow)
                {

                    var endCap = new PathFigure()
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - capWidth, 0)
                    };

                    endCap.Segments.Add(new LineSegment() { Point = new Point(Width, Height / 2) });
                    endCap.Segments.Add(new LineSegment() { Point = new Point(Width - capWidth, Height) });

                    pg.Figures.Add(endCap);
                }
                else if (EndCapType == CapType.SolidArrow)
                {

                    var endCap = new PathFigure()
                    {
                        IsClosed = true,
                        StartPoint = new Point(Width - capWidth, Height / 2)
                    };

                    endCap.Segments.Add(new LineSegment() { Point = new Point(Width - capWidth, 0) });
                    endCap.Segments.Add(new LineSegment() { Point = new Point(Width, Height / 2) });
                    endCap.Segments.Add(new LineSegment() { Point = new Point(Width - capWidth, Height) });
                    // The shaft is shortened here as at the start, so it ends at the solid
                    // triangle's base.
                    endPoint = new Point(Width - capWidth, Height / 2);
                    pg.Figures.Add(endCap);
                }

                // The shaft is a separate open figure added after the caps, running between the
                // ends as they may have been shortened.
                var figure = new PathFigure()
                {
                    IsClosed = false,
                    StartPoint = startPoint,
                };

                figure.Segments.Add(new LineSegment() { Point = endPoint });

                pg.Figures.Add(figure);

                return pg;
            }
        }


        /// <summary>
        /// Reads the mid-left point of the box and rotates it about the box centre by -RotateAngle.
        /// At RotateAngle 0 with Left 0, Top 0, Width 50 and Height 10, this is (0, 5).
        /// </summary>
        public Point StartPoint
        {
            get
            {
                Point startPoint = new Point(Left, Top + Height / 2);
                Point center = new Point(Left + Width / 2, Top + Height / 2);
                return Geometrys.PointUtil.Rotate(startPoint, center, -RotateAngle);
            }
            set
            {
                // The flag is set for the whole rebuild and cleared before the notices, which go
                // out only once every property holds its new value.
                _isUpdatingLayout = true;
                Point startPoint = value;
                Point endPoint = EndPoint;
                Point bottomRight = ActualRect.BottomRight;

                // The length becomes the new Width, and the midpoint of the two ends becomes the
                // box centre while Height is kept. Example: start (0, 0) and end (60, 80) give
                // length 100, centre (30, 40), Left -20 and Top 40 - Height/2.
                double length = ((Vector)(endPoint - startPoint)).Length;

                Point center = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                double left = center.X - (length / 2);
                double top = center.Y - Height / 2;
                Left = left;
                Top = top;
                Width = length;

                double angle = - MathHelper.AngleBetween(endPoint - startPoint, new Vector(1, 0));
                // The angle is folded into the 0 to 360 range before it is stored, so -90 is saved
                // as 270.
                double angle1 = (angle + 360) % 360;
                RotateAngle = angle1;
                _isUpdatingLayout = false;
                OnPropertyChanged(nameof(Left));
                OnPropertyChanged(nameof(Top));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(RotateAngle));
                OnPropertyChanged(nameof(Geometry));
                OnPropertyChanged(nameof(ActualRect));
            }
        }

        public Point EndPoint
        {
            get
            {
                Point endPoint = new Point(Left + Width, Top + Height / 2);
                Point center = new Point(Left + Width / 2, Top + Height / 2);
                return Geometrys.PointUtil.Rotate(endPoint, center, -RotateAngle);
            }
            set
            {
                _isUpdatingLayout = true;
                // The start point is read from the current layout before anything changes, so only
                // the end moves. The rest matches the StartPoint setter.
                Point startPoint = StartPoint;
                Point endPoint = value;
                double length = ((Vector)(endPoint - startPoint)).Length;

                Point center = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                double left = center.X - (length / 2);
                double top = center.Y - Height / 2;
                Left = left;
                Top = top;
                Width = length;

                double angle = - MathHelper.AngleBetween(endPoint - startPoint, new Vector(1, 0));
                double angle1 = (angle + 360) % 360;
                RotateAngle = angle1;
                _isUpdatingLayout = false;
                OnPropertyChanged(nameof(Left));
                OnPropertyChanged(nameof(Top));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(RotateAngle));
                OnPropertyChanged(nameof(Geometry));
                OnPropertyChanged(nameof(ActualRect));
                
            }
        }

        public override Cursor GetCursor()
        {
            // Cursor image names combine both cap types; a start of Arrow with an end of Normal
            // gives "LineWithCaps.Arrow_Normal", so each pairing is looked up under its own name.
            return CursorFactory.GetImageCursor("LineWithCaps." + StartCapType.ToString() + "_" + EndCapType.ToString(), 0, 0);
        }
    }

}
