/*
 * Presents a straight line with optional caps at each end, editable either through its box (Left,
 * Top, Width, RotateAngle) or directly through its two end points. The line lies along the
 * horizontal middle of the box. StartPoint and EndPoint are the box's left-middle and right-middle
 * turned about the centre by the rotation. Their setters convert the other way, rebuilding the box
 * and angle from the pair of points. Cap types are read from and written to the
 * LineWithCapsElement, and each change raises Geometry so GetGeometry redraws the shaft and caps.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlenex.Documents.Elements.Paths;
    using Norlenex.Documents.ViewModels;
    using System;

    public class LineWithCapsViewModel : PathViewModel, ILineViewModel
    {
        /// <summary>
        /// Typed reference to the same element passed to the base, kept so cap types can be read
        /// without casting.
        /// </summary>
        private LineWithCapsElement model;

        public LineWithCapsViewModel(LineWithCapsElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            this.Model = element;
        }

        public LineWithCapsElement Model
        {
            get
            {
                return this.model;
            }

            // Raises the cap type names as well as Model, because both cap getters read through
            // the new element.
            protected set
            {
                if (object.Equals(this.model, value))
                {
                    return;
                }

                this.model = value;
                
                this.OnPropertyChanged("StartCapType");
                this.OnPropertyChanged("EndCapType");
                this.OnPropertyChanged("Model");
            }
        }

        public CapType StartCapType
        {
            get
            {
                return this.Model.StartCapType;
            }

            // Writes through to the element and raises Geometry too, since the cap shapes depend
            // on the cap type.
            set
            {
                if (this.Model.StartCapType != value)
                {
                    this.Model.StartCapType = value;
                    this.OnPropertyChanged(() => this.StartCapType);
                    this.OnPropertyChanged(() => this.Geometry);
                }

                
                this.OnPropertyChanged("StartCapType");
            }
        }

        public CapType EndCapType
        {
            get
            {
                return this.Model.EndCapType;
            }

            // Same pattern as StartCapType, applied to the right-hand end.
            set
            {
                if (this.Model.EndCapType != value)
                {
                    this.Model.EndCapType = value;
                    this.OnPropertyChanged(() => this.EndCapType);
                    this.OnPropertyChanged(() => this.Geometry);
                }

                
                this.OnPropertyChanged("EndCapType");
            }
        }

        /// <summary>
        /// Allows any angle, matching the StartPoint and EndPoint setters, which set RotateAngle to
        /// whatever direction the two points give.
        /// </summary>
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
        /// Adds both cap types to the base snapshot; returns null while Model is unset.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }

            var r = base.GetCurrentValues();
            r["StartCapType"] = this.StartCapType;
            r["EndCapType"] = this.EndCapType;
            return r;
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry g = new PathGeometry();
            if (this.StartCapType == CapType.None &&
                this.EndCapType == CapType.None)
            {
                return new LineGeometry()
                {
                    StartPoint = new Point(
                        0, this.Height / 2),
                    EndPoint = new Point(
                        this.Width, this.Height / 2),
                };
            }

            // Cap length is half the width or the full height, whichever is smaller, so two caps
            // never overlap. With Width 200 and Height 20 it is 20; with Width 30 it is 15.
            double len = Math.Min(this.Width / 2, this.Height);

            // The shaft starts at the left edge unless a Round start cap moves it in to the cap's
            // base.
            Point edit1 = new Point(0, this.Height / 2);
            // A Square cap is an open chevron: two strokes meeting at the left-middle point and
            // spanning the full height.
            if (this.StartCapType == CapType.Square)
            {
                PathFigure f = new PathFigure()
                {
                    IsClosed = false,
                    StartPoint = new Point(
                        len,
                        0),
                };
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                        0,
                        this.Height / 2),
                });
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                        len,
                        this.Height),
                });
                g.Figures.Add(f);
            }
            else if (this.StartCapType == CapType.Round)
            {
                // A Round cap is a closed triangle from its base at x = len to the tip at the left
                // edge, so it can be filled; for a 200 by 20 box its corners are (20,10), (20,0),
                // (0,10), (20,20).
                var f = new PathFigure()
                {
                    IsClosed = true,
                    StartPoint = new Point(
                      len,
                      this.Height / 2),
                };
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                      len,
                      0),
                });
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                      0,
                      this.Height / 2),
                });
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                      len,
                      this.Height),
                });

                // Starting the shaft at the triangle's base keeps it from running through the
                // filled cap to the tip.
                edit1 = new Point(
                      len,
                      this.Height / 2);
                g.Figures.Add(f);
            }

            // End caps mirror the start caps about x = Width / 2, using Width - len in place of
            // len.
            var edit2 = new Point(
                    this.Width,
                    this.Height / 2);
            if (this.EndCapType == CapType.Square)
            {
                PathFigure f = new PathFigure()
                {
                    IsClosed = false,
                    StartPoint = new Point(
                        this.Width - len,
                        0),
                };
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                        this.Width,
                        this.Height / 2),
                });
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                        this.Width - len,
                        this.Height),
                });
                g.Figures.Add(f);
            }
            else if (this.EndCapType == CapType.Round)
            {
                var f = new PathFigure()
                {
                    IsClosed = true,
                    StartPoint = new Point(
                       this.Width - len,
                       this.Height / 2),
                };
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                       this.Width - len,
                       0),
                });
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                       this.Width,
                       this.Height / 2),
                });
                f.Segments.Add(new LineSegment()
                {
                    Point = new Point(
                       this.Width - len,
                       this.Height),
                });


                edit2 = new Point(
                    this.Width - len,
                    this.Height / 2);
                g.Figures.Add(f);
            }

            // The shaft is added last as its own open figure from edit1 to edit2; for a 200 by 20
            // box with two Round caps it runs from (20,10) to (180,10).
            var figure = new PathFigure()
            {
                IsClosed = false,
                StartPoint = edit1,
            };
            figure.Segments.Add(new LineSegment()
            {
                Point = edit2,
            });

            g.Figures.Add(figure);
            return g;
        }

        /// <summary>
        /// Takes the left-middle of the box and turns it about the box centre by -RotateAngle
        /// through PointUtil.Rotate; EndPoint does the same with the right-middle.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                Point p = new Point(
                    this.Left,
                    this.Top + this.Height / 2);

                Point c = new Point(
                    this.Left + this.Width / 2,
                    this.Top + this.Height / 2);

                p = Geometrys.PointUtil.Rotate(p, c, -this.RotateAngle);
                return p;
            }
            
            set
            {
                // Compares exactly; an unchanged point returns before any property is touched or
                // any notification is raised.
                if (Point.Equals(this.StartPoint, value))
                {
                    return;
                }

                // The flag is held while Left, Top, Width and RotateAngle are assigned one by one,
                // and is cleared before the notifications go out.
                this._isUpdatingLayout = true;
                var p1 = value;
                // EndPoint is read before anything changes, because its getter depends on Left,
                // Width and RotateAngle, which the following lines overwrite.
                var p2 = this.EndPoint;
                var old = this.ActualRect.BottomRight;
                // Width becomes the distance between the points, and the box is centred on their
                // midpoint with its Height unchanged. For p1 (0,0) and p2 (0,100) the width is
                // 100, the centre is (0,50) and Left is -50.
                var w = (p2 - p1).Length;
                var cen = new Point(
                    (p1.X + p2.X) / 2,
                    (p1.Y + p2.Y) / 2);
                var curleft = cen.X - w / 2;
                var curtop = cen.Y - this.Height / 2;

                this.Left = curleft;
                this.Top = curtop;
                this.Width = w;

                // Vector.AngleBetween gives the signed angle in degrees from the line's direction
                // to the x-axis; negating it and wrapping with +360 and % 360 puts the result in
                // [0, 360). For the vertical example AngleBetween returns -90, so RotateAngle
                // becomes 90.
                double angle = (
                    -Vector.AngleBetween(p2 - p1, new Vector(1, 0))
                    + 360) % 360;

                this.RotateAngle = angle;
                this._isUpdatingLayout = false;
                
                // Raised after the flag is cleared, for each value the setter changed and for
                // Geometry and ActualRect.
                this.OnPropertyChanged(() => this.Left);
                this.OnPropertyChanged(() => this.Top);
                this.OnPropertyChanged(() => this.Width);
                this.OnPropertyChanged(() => this.RotateAngle);
                this.OnPropertyChanged(() => this.Geometry);
                this.OnPropertyChanged(() => this.ActualRect);

                this.OnPropertyChanged("StartPoint");
            }
        }

        public Point EndPoint
        {
            get
            {
                Point p = new Point(
                    this.Left + this.Width,
                    this.Top + this.Height / 2);

                Point c = new Point(
                    this.Left + this.Width / 2,
                    this.Top + this.Height / 2);

                p = Geometrys.PointUtil.Rotate(p, c, -this.RotateAngle);
                return p;
            }

            set
            {
                if (Point.Equals(this.EndPoint, value))
                {
                    return;
                }

                this._isUpdatingLayout = true;
                
                // StartPoint is read first, so the fixed end is taken from the current box before
                // the box is rebuilt around the new pair of points.
                var p1 = this.StartPoint;
                var p2 = value;
                var w = (p2 - p1).Length;
                var cen = new Point(
                    (p1.X + p2.X) / 2,
                    (p1.Y + p2.Y) / 2);
                var curleft = cen.X - w / 2;
                var curtop = cen.Y - this.Height / 2;

                this.Left = curleft;
                this.Top = curtop;
                this.Width = w;

                // Uses the same angle rule as the StartPoint setter; a direction from start to end
                // of (1,1) yields 45 degrees.
                double angle =
                    (-Vector.AngleBetween(p2 - p1, new Vector(1, 0)) + 360) %
                    360;

                this.RotateAngle = angle;

                this._isUpdatingLayout = false;

                this.OnPropertyChanged(() => this.Left);
                this.OnPropertyChanged(() => this.Top);
                this.OnPropertyChanged(() => this.Width);
                this.OnPropertyChanged(() => this.RotateAngle);
                this.OnPropertyChanged(() => this.Geometry);
                this.OnPropertyChanged(() => this.ActualRect);

                this.OnPropertyChanged("EndPoint");
            }
        }

        /// <summary>
        /// Picks a cursor image for each cap combination, for example "LineWithCaps.Square_None";
        /// the enum names go straight into the key.
        /// </summary>
        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("LineWithCaps." +
                                             this.StartCapType.ToString() +
                                             "_" +
                                             this.EndCapType.ToString());
        }
    }
}
