/*
 * Base view model for vector shape elements. It wraps a PathElement, keeps width and height in
 * step under aspect-ratio locking, and turns fill, line type, dash spacing and stroke thickness
 * into the Fill brush and StrokeDashArray that views bind to. Size setters write to the model and
 * then raise a chain of notifications that includes Geometry, so derived classes only override
 * GetGeometry. Dash spacing is stored in millimetres and rescaled by stroke thickness whenever the
 * thickness, spacing or line type changes. Derived classes supply edit-point rules through
 * GetEditPointRules, which are built once on first use.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Carving;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 基本图像（矢量图）ViewModel 类
    /// </summary>
    public class PathViewModel : DocumentElementViewModel, ICarvingViewModel
    {
        /// <summary>
        /// Model must be assigned before UpdateStrokeDash, which reads Model.LineType and
        /// Model.DashSpace. Derived constructors hide Model with their own typed property and call
        /// SaveCurrentValues again once it is set, because their GetCurrentValues returns null
        /// until then.
        /// </summary>
        public PathViewModel(PathElement element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;
            UpdateStrokeDash();
            SaveCurrentValues();
            parent.SizeChanged += Parent_SizeChanged;
        }

        /// <summary>
        /// Guards against recursion. In Uniform or Square mode the Height setter assigns Width and
        /// the Width setter assigns Height; the flag stops the second setter from resizing the
        /// first side back.
        /// </summary>
        private bool _uniformResizeFlag = false;

        /// <summary>
        /// 获取或设置元素的高度
        /// </summary>
        public override double Height
        {
            get
            {
                return Model.Height;
            }

            set
            {
                if (Height != value)
                {
                    // When the parent's GetIsTubeSeriersJudge is true, heights are clamped:
                    // LineViewModel gets a floor of 0.3, and every other shape gets a range of 2
                    // to 50.
                    if (Parent.GetIsTubeSeriersJudge())
                    {
                        if (this is LineViewModel)
                        {
                            if (value < 0.3)
                            {
                                value = 0.3;
                            }
                        }
                        else
                        {
                            if (value < 2)
                            {
                                value = 2;
                            }
                            if (value > 50)
                            {
                                value = 50;
                            }
                        }
                    }


                    // The ratio comes from the size before the model changes, so a Uniform resize
                    // keeps the old proportions; a zero side falls back to 1. For example, Width
                    // 40 and Height 20 give 2, so setting Height to 30 makes Width 60.
                    double oldHeight = Model.Height;
                    double aspectRatio = 1.0d;//宽高比
                    if (Width != 0 && Height != 0)
                    {
                        aspectRatio = Width / Height;
                    }
                    Model.Height = value;
                    // During a layout update only the model value changes. Notifications, the
                    // coupled width update and the change hooks are all skipped.
                    if (_isUpdatingLayout)
                    {
                        return;
                    }
                    OnPropertyChanged(nameof(Height));
                    // Only the setter that was called directly adjusts the other side; the setter
                    // it triggers sees the flag set and skips this block. Square mode copies the
                    // new height to the width.
                    if (!_uniformResizeFlag)
                    {
                        if (SizeType == SizeType.Uniform)
                        {
                            //使用等比缩放更改元素宽度
                            _uniformResizeFlag = true;
                            Width = Height * aspectRatio;
                            _uniformResizeFlag = false;
                        }
                        else if (SizeType == SizeType.Square)
                        {
                            //等比缩放对宽度使用Height，正方形缩放
                            _uniformResizeFlag = true;
                            Width = Height;
                            _uniformResizeFlag = false;
                        }
                    }
                    // OnSizeChanged raises Geometry, so the shape is rebuilt only after both sides
                    // hold their final values.
                    OnHeightChanged(oldHeight, value);
                    OnSizeChanged();
                    OnPropertyChanged(nameof(ActualRect));
                    OnLayoutUpdated();

                }
            }
        }

        /// <summary>
        /// 获取或设置元素的宽度
        /// </summary>
        public override double Width
        {
            get
            {
                return Model.Width;
            }

            set
            {
                if (Width != value)
                {
                    // The same 2–50 clamp applies to widths, with no exception for lines.
                    if (Parent.GetIsTubeSeriersJudge())
                    {
                        if (value < 2)
                        {
                            value = 2;
                        }
                        if (value > 50)
                        {
                            value = 50;
                        }
                    }


                    double oldWidth = Model.Width;
                    // This is the inverse of the Height setter's ratio. Width 40 and Height 20
                    // give 0.5, so setting Width to 60 makes Height 30.
                    double aspectRatio = 1.0d;//宽高比
                    if (Width != 0 && Height != 0)
                    {
                        aspectRatio = Height / Width;
                    }
                    Model.Width = value;
                    if (_isUpdatingLayout)
                    {
                        return;
                    }
                    OnPropertyChanged(nameof(Width));
                    if (!_uniformResizeFlag)
                    {
                        if (SizeType == SizeType.Uniform)
                        {
                            _uniformResizeFlag = true;
                            Height = Width * aspectRatio;
                            _uniformResizeFlag = false;
                        }
                        else if (SizeType == SizeType.Square)
                        {
                            //等比缩放对宽度使用Height，正方形缩放
                            _uniformResizeFlag = true;
                            Height = Width;
                            _uniformResizeFlag = false;
                        }
                    }
                    OnWidthChanged(oldWidth, value);
                    OnSizeChanged();
                    OnPropertyChanged(nameof(ActualRect));
                    OnLayoutUpdated();
                }
            }
        }

        /// <summary>
        /// 页面宽高改变时的处理方法
        /// </summary>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            var lineType = this.LineType;
        }

        /// <summary>
        /// Raising Geometry makes bound views call GetGeometry again with the new size.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged(nameof(Geometry));
        }

        /// <summary>
        /// Shared by all instances. Square is listed as an option, although SizeType here returns
        /// only Uniform or Any.
        /// </summary>
        private static List<SizeType> _sizeTypes = new List<SizeType>
        {
            SizeType.Any,   //可变形
            SizeType.Uniform,//等比变形
            SizeType.Square,//正方形
        };

        /// <summary>
        /// 获取尺寸类型列表
        /// </summary>
        public List<SizeType> SizeTypes
        {
            get
            {
                return _sizeTypes;
            }
        }

        /// <summary>
        /// 获取当前的尺寸类型
        /// </summary>
        public override SizeType SizeType
        {
            // Derived from the lock flag, which is why the IsLockAspectRatio setter also raises a
            // SizeType change.
            get
            {
                //锁定宽高比的图形
                if (IsLockAspectRatio)
                {
                    return SizeType.Uniform;
                }
                return SizeType.Any;
            }
        }

        private static List<bool> _isLockAspectRatios = new List<bool>
        {
            false,
            true
        };
        /// <summary>
        /// 获取是否可以锁定宽高比选项列表
        /// </summary>
        public List<bool> IsLockAspectRatios
        {
            get
            {
                return _isLockAspectRatios;
            }
        }

        /// <summary>
        /// 获取或设置是否锁定宽高比
        /// </summary>
        public bool IsLockAspectRatio
        {
            get { return Model.LockAspectRatio; }
            set
            {
                if (Model.LockAspectRatio != value)
                {
                    Model.LockAspectRatio = value;
                    OnPropertyChanged(nameof(IsLockAspectRatio));
                    OnPropertyChanged(nameof(SizeType));
                }
            }
        }

        public override bool IsLockAspectRatioPropertyEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// MinLineLength depends on both sides, so it is raised on either change. Only
        /// LineType.Dotted refreshes its dash array on a height change.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            OnPropertyChanged(nameof(MinLineLength));
            if (LineType == LineType.Dotted)
            {
                UpdateStrokeDash();
            }
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            OnPropertyChanged(nameof(MinLineLength));
        }

        /// <summary>
        /// Replaces the model's stroke thickness with the owning document's element border
        /// thickness once the element is added; the StrokeThickness setter then rescales the dash
        /// array.
        /// </summary>
        public override void OnAddToDocument()
        {
            base.OnAddToDocument();
            StrokeThickness = GetBorderThickness();
        }

        /// <summary>
        /// 获取文档的元素边框宽度
        /// </summary>
        public virtual double GetBorderThickness()
        {
            return OwnerDocument.GetElementBorderThickness();
        }

        /// <summary>
        /// 获取最小尺寸的边长
        /// </summary>
        public double MinLineLength
        {
            get
            {
                // When the sides are equal, Width is returned.
                if (Width <= Height)
                {
                    return Width;
                }
                else
                {
                    return Height;
                }
            }
        }

        /// <summary>
        /// Hides the base Model with the PathElement type. It is assigned in the constructor after
        /// the base constructor has run.
        /// </summary>
        public new PathElement Model { get; private set; }

        /// <summary>
        /// 获取或设置是否填充
        /// </summary>
        public bool IsFill
        {
            get
            {
                return Model.IsFill;
            }

            set
            {
                // Fill is computed from IsFill, so both changes are raised.
                if (Model.IsFill != value)
                {
                    Model.IsFill = value;
                    OnPropertyChanged(nameof(IsFill));
                    OnPropertyChanged(nameof(Fill));
                }
            }
        }

        private static List<bool> _isFills = new List<bool>
        {
            false,
            true
        };
        /// <summary>
        /// 获取是否填充选项列表
        /// </summary>
        public List<bool> IsFills
        {
            get
            {
                return _isFills;
            }
        }

        /// <summary>
        /// 获取填充画刷
        /// </summary>
        public Brush Fill
        {
            get
            {
                // The element's Foreground brush doubles as the fill; null means no fill.
                if (IsFill)
                {
                    return this.Foreground;
                }
                return null;
            }
        }

        /// <summary>
        /// For carving paths, a null or transparent colour turns fill off and sets the existing
        /// Foreground's colour to black, then returns without calling the base, so the brush object
        /// is kept. Any other colour turns fill on when the stroke thickness is 0, because with
        /// neither fill nor stroke nothing is drawn and GetColors reports no colours.
        /// </summary>
        public override void SetForeground(SolidColorBrush foreground)
        {
            if (IsCarvingPath)
            {
                if (foreground == null || foreground.Color == Colors.Transparent)
                {
                    IsFill = false;
                    this.Foreground.Color = Colors.Black;
                    return;
                }
                else
                {
                    if (StrokeThickness == 0)
                    {
                        IsFill = true;
                    }
                }
            }
            base.SetForeground(foreground);
            OnPropertyChanged(nameof(Fill));
        }

        /// <summary>
        /// 获取或设置轮廓宽度
        /// </summary>
        public virtual double StrokeThickness
        {
            get
            {
                return Model.StrokeThickness;
            }

            set
            {
                // GetDashArrayScale divides dash lengths by the thickness, so a new thickness
                // needs a new dash array.
                if (StrokeThickness != value)
                {
                    Model.StrokeThickness = value;
                    OnPropertyChanged(nameof(StrokeThickness));
                    UpdateStrokeDash();
                }
            }

        }

        private static List<LineType> _lineTypes = new List<LineType>
        {
            LineType.Solid,
            LineType.Dotted
        };

        /// <summary>
        /// Filled with every LineType value the first time a document with multi-dash styles asks,
        /// then shared by all instances. Otherwise only Solid and Dotted are offered.
        /// </summary>
        private static List<LineType> _alllineTypes = null;

        /// <summary>
        /// 获取线条类型选项列表
        /// </summary>
        public List<LineType> LineTypes
        {
            get
            {
                if (OwnerDocument.IsMultiDashLineStyleEnabled)
                {
                    if (_alllineTypes == null)
                    {
                        _alllineTypes = new List<LineType>();
                        foreach (LineType lineType in Enum.GetValues(typeof(LineType)))
                        {
                            _alllineTypes.Add(lineType);
                        }
                    }
                    return _alllineTypes;
                }
                return _lineTypes;
            }
        }

        /// <summary>
        /// 获取或设置线条类型
        /// </summary>
        public LineType LineType
        {
            get
            {
                return Model.LineType;
            }

            set
            {
                if (Model.LineType != value)
                {
                    Model.LineType = value;
                    // A spacing of 0 would give a dash scale of 0 and all-zero dash entries, so a
                    // newly chosen dashed type starts with a spacing of 1.
                    if (value != LineType.Solid)
                    {
                        //新选择了点划线线型
                        if (StrokeDash == 0)
                        {
                            //如果点划线间隙值为0，改为1
                            StrokeDash = 1;
                        }
                    }
                    UpdateStrokeDash();

                    OnPropertyChanged(nameof(LineType));
                }
            }
        }

        /// <summary>
        /// Solid sets an empty array, and the getter then reports null. In multi-dash mode the
        /// pattern comes from the line type. Otherwise, assigning StrokeDash to itself rebuilds the
        /// two-entry array through the StrokeDash setter, after raising a non-positive spacing to
        /// 1.
        /// </summary>
        protected void UpdateStrokeDash()
        {
            if (Model.LineType == LineType.Solid)
            {
                //use solid line, no dash
                StrokeDashArray = new AvaloniaList<double>();
                return;
            }
            else
            {
                //use dotted line

                if (this.Parent.IsMultiDashLineStyleEnabled)
                {
                    //use multi dash
                    StrokeDashArray = GetDashArray(Model.LineType);
                }
                else
                {
                    //double dash
                    double strokeDash = StrokeDash;
                    if (strokeDash <= 0)
                    {
                        strokeDash = 1;
                    }
                    StrokeDash = strokeDash;
                }
            }
        }

        /// <summary>
        /// Multiplies the pattern units in the type name by the spacing measured in stroke
        /// thicknesses. For example, StrokeDash 2 and StrokeThickness 0.5 give a scale of 4, so
        /// Dotted3_1 becomes {12, 4}. Types not listed get an empty array.
        /// </summary>
        protected virtual AvaloniaList<double> GetDashArray(LineType lineType)
        {
            var dashScale = GetDashArrayScale(StrokeDash);
            switch (lineType)
            {
                case LineType.Solid:
                    {
                        return new AvaloniaList<double>();
                    }
                case LineType.Dotted:
                    {
                        AvaloniaList<double> dashArray = new AvaloniaList<double>();
                        dashArray.Add(1 * dashScale);
                        dashArray.Add(1 * dashScale);
                        return dashArray;
                    }
                case LineType.Dotted3_1:
                    {
                        AvaloniaList<double> dashArray = new AvaloniaList<double>();
                        dashArray.Add(3 * dashScale);
                        dashArray.Add(1 * dashScale);
                        return dashArray;
                    }
                case LineType.Dotted10_4:
                    {
                        AvaloniaList<double> dashArray = new AvaloniaList<double>();
                        dashArray.Add(10 * dashScale);
                        dashArray.Add(4 * dashScale);
                        return dashArray;
                    }
                case LineType.Dotted18_8:
                    {
                        AvaloniaList<double> dashArray = new AvaloniaList<double>();
                        dashArray.Add(18 * dashScale);
                        dashArray.Add(8 * dashScale);
                        return dashArray;
                    }
                case LineType.Dotted10_4_2_4:
                    {
                        AvaloniaList<double> dashArray = new AvaloniaList<double>();
                        dashArray.Add(10 * dashScale);
                        dashArray.Add(4 * dashScale);
                        dashArray.Add(2 * dashScale);
                        dashArray.Add(4 * dashScale);
                        return dashArray;
                    }
                case LineType.Dotted10_4_2_4_2_4:
                    {
                        AvaloniaList<double> dashArray = new AvaloniaList<double>();
                        dashArray.Add(10 * dashScale);
                        dashArray.Add(4 * dashScale);
                        dashArray.Add(2 * dashScale);
                        dashArray.Add(4 * dashScale);
                        dashArray.Add(2 * dashScale);
                        dashArray.Add(4 * dashScale);
                        return dashArray;
                    }
                default:
                    return new AvaloniaList<double>();
            }
        }

        /// <summary>
        /// A single-spacing pattern with equal dash and gap. StrokeDash 1 and thickness 0.2 give
        /// {5, 5}.
        /// </summary>
        private AvaloniaList<double> GetDashArray(double spaceMm)
        {

            var dashScale = GetDashArrayScale(spaceMm);
            return new AvaloniaList<double>
            {
                dashScale,
                dashScale
            };
        }

        /// <summary>
        /// 根据间隔毫米值计算间隔比例值，用作折线刻度比例
        /// </summary>
        /// <param name="spaceMm"></param>
        /// <returns></returns>
        private double GetDashArrayScale(double spaceMm)
        {
            // With no positive thickness the millimetre value is used as is, which avoids dividing
            // by zero.
            var strokeThickness = StrokeThickness;
            if (strokeThickness <= 0)
            {
                return spaceMm;
            }
            return spaceMm / strokeThickness;
        }

        /// <summary>
        /// 获取或设置点划线线条间隔（mm），一个点或一个划线绘制完成后，下一次绘制该线条之前，路径偏移量将前进的长度。
        /// </summary>
        public double StrokeDash
        {
            get
            {
                return Model.DashSpace;
            }
            // There is no equality check, so every assignment rebuilds the dash array and raises a
            // change. UpdateStrokeDash relies on this when it assigns the value to itself.
            set
            {
                Model.DashSpace = value;
                UpdateDashArray(value);
                OnPropertyChanged(nameof(StrokeDash));
            }
        }

        private void UpdateDashArray(double strokeDash)
        {
            if (this.Parent.IsMultiDashLineStyleEnabled)
            {
                //use multi dash
                StrokeDashArray = GetDashArray(Model.LineType);
            }
            else
            {
                //double dash
                StrokeDashArray = GetDashArray(strokeDash);
            }
        }

        private AvaloniaList<double> _strokeDashArray;

        /// <summary>
        /// 获取或设置点划线数组
        /// </summary>
        public AvaloniaList<double> StrokeDashArray
        {
            // Reports null for solid lines, whatever array is stored.
            get
            {
                if (LineType == LineType.Solid)
                {
                    return null;
                }
                return _strokeDashArray;
            }
            set
            {
                // This is a reference comparison, and each rebuild creates a new list, so every
                // rebuild notifies.
                if (_strokeDashArray != value)
                {
                    _strokeDashArray = value;
                    OnPropertyChanged(nameof(StrokeDashArray));
                }
            }
        }

        /// <summary>
        /// 获取或设置是否作为雕刻或者切割路径
        /// </summary>
        public bool IsCarvingPath
        {
            get
            {
                return Model.IsCarvingPath;
            }

            set
            {
                if (Model.IsCarvingPath != value)
                {
                    Model.IsCarvingPath = value;
                }
            }
        }

        /// <summary>
        /// 获取线条类型属性是否可用（刻印类型）
        /// </summary>
        public override bool IsCarvePropertyEnabled => IsCarvingPath;

        /// <summary>
        /// Built afresh on each read. The base GetGeometry returns null, so shapes come from
        /// derived overrides.
        /// </summary>
        public virtual Geometry Geometry
        {
            get
            {
                return GetGeometry();
            }
        }

        /// <summary>
        /// 获取当前图形的几何结构。一般在子类中重写.
        /// </summary>
        /// <returns></returns>
        protected virtual Geometry GetGeometry()
        {
            return null;
        }

        /// <summary>
        /// Adds the path-specific values to the base snapshot under their property names. Returns
        /// null while Model is unassigned.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            var prop = base.GetCurrentValues();
            prop["StrokeThickness"] = StrokeThickness;
            prop["StrokeDash"] = StrokeDash;
            prop["IsFill"] = IsFill;
            prop["IsCarvingPath"] = IsCarvingPath;
            prop["LineType"] = LineType;
            return prop;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the change through the base class and then through this class's own
        /// PropertyChanged event, so listeners on either see it. CallerMemberName supplies the
        /// calling property's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override List<Color> GetColors()
        {
            // Neither fill nor stroke means nothing is drawn, so no colours are reported.
            if (!IsFill && StrokeThickness <= 0)
            {
                return new List<Color>();
            }
            return base.GetColors();
        }

        protected virtual List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>();
        }

        protected List<EditPointRule> _editPointRules;

        /// <summary>
        /// Created on first access from the virtual GetEditPointRules and then cached; later
        /// changes to the shape do not rebuild the list.
        /// </summary>
        public List<EditPointRule> EditPointRules
        {
            get
            {
                if (_editPointRules == null)
                {
                    _editPointRules = GetEditPointRules();
                }
                return _editPointRules;
            }
        }
    }
}
