/*
 * Base view model for drawn path shapes. It handles Width and Height coupling, stroke and fill
 * settings, the dash pattern and the geometry hook that subclasses override. The size setters
 * clamp values for tube-series documents, keep the aspect ratio or a square according to SizeType,
 * and then run the change hooks in a fixed order; _uniformResizeFlag stops the two setters from
 * calling each other back, and _isUpdatingLayout lets subclasses write sizes silently. The dash
 * pattern is rebuilt from LineType, StrokeDash, StrokeThickness and the parent document's width,
 * and is kept as a private copy exposed through StrokeDashArray.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.Carving;
using Norlenex.Documents.ViewModels.EditPointRules;
using Norlenex.Documents.Elements.TextBlocks;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class PathViewModel : DocumentElementViewModel, ICarvingViewModel
    {
        /// <summary>
        /// Example: under AspectRatio, a Height change sets Width with this flag raised, so that
        /// nested Width write does not set Height again.
        /// </summary>
        private bool _uniformResizeFlag = false;//缩放时是否是由长设置宽，true 不触发反向。
        public PathViewModel(PathElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            // Model must be set before UpdateStrokeDash reads LineType. Values are saved after
            // UpdateStrokeDash because it may write a default DashSpace into the model.
            Model = element;
            UpdateStrokeDash();
            SaveCurrentValues();
            parent.SizeChanged += Parent_SizeChanged;
        }

        public override double Height
        {
            get
            {
                return this.Model.Height;
            }
            set
            {
                // Only a real change runs the clamp and coupling; MinLineLength and Height are
                // raised on every assignment.
                if (this.Height != value)
                {
                    //限制管路信号宽度长度范围
                    if (this.Parent.GetIsTubeSeriersJudge()==true)
                    { 
                        // Under the tube-series check, a line only gets a floor of 0.3, while
                        // other shapes are kept within 2 to 50. Example: 60 becomes 50, and 1
                        // becomes 2 for shapes but stays 1 for a line.
                        if(this is LineViewModel)//连线2u
                        {
                            if(value<0.3)
                            {
                                value =0.3;
                            }
                        }
                        else
                        {
                            if (value < 2)
                            {
                                value = 2;
                            }
                            else if(value > 50)
                            {
                                value = 50;
                            }
                        }
                      
                    }
                   

                    double oldValue = this.Model.Height;

                    // The ratio comes from the size before the write, so a 100 x 50 shape set to
                    // Height 25 under AspectRatio gets Width 25 x 2 = 50. A zero side falls back
                    // to 1.0, which makes the other side equal the new one.
                    double ratio = 1.0;
                    //记录宽高比
                    if (this.Width != 0 && this.Height != 0)
                        ratio = this.Width / this.Height;
                    // The model is written even while _isUpdatingLayout is set; everything after
                    // this runs only when that flag is clear.
                    this.Model.Height = value;
                    //非布局阶段
                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => this.Height);

                        //如果不是由长度控制宽，则计算宽
                        if (!_uniformResizeFlag)
                        {
                            // The flag makes the nested Width setter store its value without
                            // coupling back to Height.
                            if (this.SizeType == SizeType.AspectRatio)
                            {
                                _uniformResizeFlag = true;
                                this.Width = this.Height * ratio;
                                _uniformResizeFlag = false;
                            }
                            else if (this.SizeType == SizeType.UniformProportional)
                            {
                                _uniformResizeFlag = true;
                                this.Width = this.Height;
                                _uniformResizeFlag = false;
                            }
                        }

                        // The hooks run after both sides are final, in this order: subclass height
                        // handling, geometry refresh through OnSizeChanged, ActualRect, then
                        // OnLayoutUpdated.
                        OnHeightChanged(oldValue, value);
                        OnSizeChanged();
                        this.OnPropertyChanged(() => this.ActualRect);
                        OnLayoutUpdated();
                    }

                }
                OnPropertyChanged("MinLineLength");
                OnPropertyChanged("Height");
            }
        }

        public override double Width
        {
            get
            {
                return this.Model.Width;
            }
            set
            {
                // Mirrors Height with ratio Height/Width, but the tube-series clamp of 2 to 50
                // applies to every shape, lines included; for example, a line length of 80 is
                // stored as 50.
                if (this.Width != value)
                {
                    //限制管路信号宽度长度范围
                    if (this.Parent.GetIsTubeSeriersJudge() == true)
                    {
                        if (value < 2)
                        {
                            value = 2;
                        }
                        else if (value > 50)
                        {
                            value = 50;
                        }
                    }

                    double oldValue = this.Model.Width;

                    double ratio = 1.0;
                    //记录宽高比
                    if (this.Width != 0 && this.Height != 0)
                        ratio = this.Height / this.Width;
                    this.Model.Width = value;
                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => this.Width);

                        //如果不是由长度控制宽，则计算宽
                        if (!_uniformResizeFlag)
                        {
                            if (this.SizeType == SizeType.AspectRatio)
                            {
                                _uniformResizeFlag = true;
                                this.Height = this.Width * ratio;
                                _uniformResizeFlag = false;
                            }
                            else if (this.SizeType == SizeType.UniformProportional)
                            {
                                _uniformResizeFlag = true;
                                this.Height = this.Width;
                                _uniformResizeFlag = false;
                            }
                        }

                        OnWidthChanged(oldValue, value);
                        OnSizeChanged();
                        this.OnPropertyChanged(() => this.ActualRect);
                        OnLayoutUpdated();
                    }
                }
                OnPropertyChanged("MinLineLength");
                OnPropertyChanged("Width");
            }
        }


        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            LineType line = this.LineType;
        }

        /// <summary>
        /// Geometry is rebuilt on each read, so raising its change after every size change makes
        /// bindings fetch the new shape.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            this.OnPropertyChanged(() => this.Geometry);
        }

        //SizeTypes
        private static List<SizeType> _sizeTypes = new List<SizeType>() { SizeType.Free, SizeType.AspectRatio, SizeType.UniformProportional };
        public List<SizeType> SizeTypes
        {
            get
            { return _sizeTypes; }
        }
        /// <summary>
        /// 得到当前对象的SizeType类型
        /// </summary>
        public override SizeType SizeType
        {
            // Base shapes only switch between Free and AspectRatio through the lock flag;
            // EllipseViewModel overrides this to add UniformProportional.
            get
            {
                if (this.IsLockAspectRatio)
                    return SizeType.AspectRatio;
                else
                    return SizeType.Free;
            }
        }

        private static List<bool> _isLockAspectRatios = new List<bool>() { false, true };
        public List<bool> IsLockAspectRatios
        {
            get
            {
                return _isLockAspectRatios;
            }
        }

        public bool IsLockAspectRatio
        {
            get
            {
                return this.Model.LockAspectRatio;
            }
            set
            {
                // Changing the lock changes SizeType, so both are raised; they are raised again on
                // every assignment, even an unchanged one.
                if (this.Model.LockAspectRatio != value)
                {
                    this.Model.LockAspectRatio = value;
                    this.OnPropertyChanged(() => this.IsLockAspectRatio);
                    this.OnPropertyChanged(() => this.SizeType);
                }
                OnPropertyChanged("SizeType");
                OnPropertyChanged("IsLockAspectRatio");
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
        /// Only LineType.Dash rebuilds its pattern when the height changes.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            this.OnPropertyChanged(() => this.MinLineLength);
            //当设置为虚线时更新显示图案
            if (LineType.Dash == this.LineType)
                UpdateStrokeDash();
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            this.OnPropertyChanged(() => this.MinLineLength);           
        }

        /// <summary>
        /// Once the shape is added, its thickness is replaced by the overridable GetBorderThickness
        /// result, and the StrokeThickness setter rebuilds the dash pattern when that value
        /// differs.
        /// </summary>
        public override void OnAddToDocument()
        {
            base.OnAddToDocument();

            //得到粗细
            StrokeThickness = GetBorderThickness();
        }

        public virtual double GetBorderThickness()
        {
            return OwnerDocument.GetElementBorderThickness();
        }

        public double MinLineLength
        {
            get
            {
                // This is the smaller of Width and Height, for example 30 for a 30 x 80 shape;
                // both size hooks raise it.
                if (this.Width <= this.Height)
                    return this.Width;
                else
                    return this.Height;
            }
        }


        private PathElement _Model;
        /// <summary>
        /// Gets the Model owned by this ViewModel.
        /// </summary>
        public PathElement Model
        {
            get { return _Model; }
            // Assigning the model raises every property that reads from it.
            private set
            {
                if (object.Equals(_Model, value))
                    return;

                _Model = value;

                OnPropertyChanged("Height");
                OnPropertyChanged("MinLineLength");
                OnPropertyChanged("Width");
                OnPropertyChanged("IsLockAspectRatio");
                OnPropertyChanged("SizeType");
                OnPropertyChanged("IsFill");
                OnPropertyChanged("Fill");
                OnPropertyChanged("StrokeThickness");
                OnPropertyChanged("LineType");
                OnPropertyChanged("StrokeDash");
                OnPropertyChanged("IsCarvingPath");
                OnPropertyChanged("IsCarvePropertyEnabled");
                OnPropertyChanged("Model");
            }
        }

        //IsFill
        public bool IsFill
        {
            get
            {
                return this.Model.IsFill;
            }
            set
            {
                // Fill is derived from IsFill, so the two are raised together.
                if (this.Model.IsFill != value)
                {
                    this.Model.IsFill = value;
                    this.OnPropertyChanged(() => this.IsFill);
                    this.OnPropertyChanged(() => this.Fill);
                }
                OnPropertyChanged("Fill");
                OnPropertyChanged("IsFill");
            }
        }
        //Fill
        public Brush Fill
        {
            get
            {
                // Filled shapes use Foreground as their fill; unfilled ones return null, so
                // nothing is painted inside.
                if (this.IsFill)
                    return Foreground;
                else
                    return null;
            }
        }

        //StrokeThickness
        public virtual double StrokeThickness
        {
            get
            {
                return this.Model.StrokeThickness;
            }
            set
            {
                // Thickness changes rebuild the dash pattern, because single-gap dash lengths are
                // divided by the thickness.
                if (StrokeThickness != value)
                {
                    this.Model.StrokeThickness = value;
                    this.OnPropertyChanged(() => this.StrokeThickness);
                    //值是否是取的当前一份比例的值
                    UpdateStrokeDash();
                }
                OnPropertyChanged("StrokeThickness");
            }
        }

        private static List<bool> _isFills = new List<bool>() { false, true };
        public List<bool> IsFills
        {
            get
            {
                return _isFills;
            }
        }

        //LineType
        public LineType LineType
        {
            get
            {
                return this.Model.LineType;
            }
        }

        //LineType
        private static List<LineType> _lineTypes = new List<LineType>() { LineType.Solid, LineType.Dash };
        private static List<LineType> _alllineTypes = null;  
        public List<LineType> LineTypes
        {          
            get
            {
                // With multi-dash styles on, every LineType value is offered from a list built
                // once and shared by all instances; otherwise only Solid and Dash are offered.
                if (this.OwnerDocument.IsMultiDashLineStyleEnabled)
                {
                    if (_alllineTypes == null)
                    {
                        _alllineTypes = new List<LineType>();
                        foreach (LineType t in Enum.GetValues(typeof(LineType)))
                        {
                            _alllineTypes.Add(t);
                        }
                    }
                    return _alllineTypes;
                }

                return _lineTypes;
            }
        }

        //更新显示图案
        protected void UpdateStrokeDash()
        {
            //实线时清除图案
            if (this.Model.LineType == LineType.Solid)
            {
                SetStrokeDashArray(null);
                return;
            }

            //当前值是否激活
            DoubleCollection dashArray;
            // Multi-dash mode takes the pattern from the LineType table. Otherwise a single gap
            // size is derived from StrokeDash, and a non-positive StrokeDash is replaced by 10 and
            // written back to the model.
            if (this.Parent.IsMultiDashLineStyleEnabled)
            {
                dashArray = GetDashArray(this.Model.LineType);
            }
            else
            {
                double space = this.StrokeDash;
                if (space <= 0)
                {
                    space = 10;
                    this.Model.DashSpace = space;
                    this.OnPropertyChanged(() => this.StrokeDash);
                }
                // Example: StrokeDash 10, document width 500 and thickness 2 give space 500 / 1000
                // x 10 = 5 and an array of 2.5, 2.5. WPF multiplies dash entries by the stroke
                // thickness, so the drawn dash and gap are 5 each.
                dashArray = GetDashArray(GetSpace(space));
            }
            SetStrokeDashArray(dashArray);
        }

        //设置图案，值为null或DoubleCollection的实例副本
        private void SetStrokeDashArray(DoubleCollection value)
        {
            // The field is cleared and announced first, so even an equal new pattern shows up as a
            // change from null. The stored collection is a fresh copy, not the caller's instance.
            _strokeDashArray = null;
            OnPropertyChanged(() => this.StrokeDashArray);

            if (value == null)
                return;
            //new一份新值赋给_strokeDashArray；
            _strokeDashArray = new DoubleCollection(value);
            OnPropertyChanged(() => this.StrokeDashArray);
        }

        //获取指定实线类型的Dash集合
        protected virtual DoubleCollection GetDashArray(LineType lineType)
        {
            //比率
            double ratio = this.StrokeDash / 10;
            // Entries are scaled by StrokeDash / 10, so a StrokeDash of 10 keeps the table values
            // and 20 turns Dash_2 into 20, 8. Solid and unlisted types get an empty collection.
            switch (lineType)
            {
                case LineType.Solid://不用绘制实线
                    return new DoubleCollection();
                case LineType.Dash:
                    return new DoubleCollection() { 1 * ratio, 1 * ratio };
                case LineType.Dash_1:
                    return new DoubleCollection() { 3 * ratio, 1 * ratio };
                case LineType.Dash_2:
                    return new DoubleCollection() { 10 * ratio, 4 * ratio };
                case LineType.Dash_3:
                    return new DoubleCollection() { 18 * ratio, 8 * ratio };
                case LineType.Dash_4:
                    return new DoubleCollection() { 10 * ratio, 4 * ratio, 2 * ratio, 4 * ratio };
                case LineType.Dash_5:
                    return new DoubleCollection() { 10 * ratio, 4 * ratio, 2 * ratio, 4 * ratio, 2 * ratio, 4 * ratio };
                default:
                    return new DoubleCollection();
            }
        }

        //生成space的虚线集合
        private DoubleCollection GetDashArray(double space)
        {
            // Dividing by the thickness turns the wanted length into WPF's thickness-relative
            // units. A non-positive thickness counts as 0.3, which avoids dividing by zero.
            DoubleCollection dash = new DoubleCollection();
            double thickness = StrokeThickness;
            if (thickness <= 0)
                thickness = 0.3;

            //因为刻字的镂空是由线条的粗度决定的
            double length = space / thickness;
            dash.Add(length);
            dash.Add(length);
            return dash;
        }

        //当Path.IsMultiDashLineStyleEnabled == false时，计算重复虚线的长度
        private double GetSpace(double spaceScale)
        {
            // The gap scales with the parent's width, with spaceScale read as thousandths of it;
            // for example, width 2000 and scale 10 give 20.
            double space = Parent.Width / 1000 * spaceScale;
            return space;
        }

        public double StrokeDash
        {
            get
            {
                return Model.DashSpace;
            }
            set
            {
                // Unlike most setters here, assigning an unchanged value raises nothing.
                if (StrokeDash != value)
                {
                    Model.DashSpace = value;
                    UpdateDashArray(value);
                    OnPropertyChanged(() => this.StrokeDash);
                    OnPropertyChanged("StrokeDash");
                }
            }
        }

        /// <summary>
        /// Uses the same branching as UpdateStrokeDash but without the fallback to 10, so a
        /// StrokeDash of 0 in single-gap mode gives a 0, 0 array.
        /// </summary>
        private void UpdateDashArray(double strokeDash)
        {
            //当为实线时
            if (this.Model.LineType == LineType.Solid)
            {
                SetStrokeDashArray(null);
                return;
            }

            //根据界面当前文档的一份值是否激活，如果激活就操作仍保存的当前一份的值，需要将此值转换为长度
            if (Parent.IsMultiDashLineStyleEnabled)
            {
                SetStrokeDashArray(GetDashArray(this.Model.LineType));
                return;
            }

            //虚线的间距按当前一份进行转换
            SetStrokeDashArray(GetDashArray(GetSpace(strokeDash)));
        }


        private DoubleCollection _strokeDashArray;
        public DoubleCollection StrokeDashArray
        {
            get
            {
                return _strokeDashArray;
            }
            set
            {
                // The stored value is a copy made by SetStrokeDashArray, not the assigned
                // instance.
                if (object.Equals(_strokeDashArray, value))
                    return;
                //new一份新值赋给_strokeDashArray；
                SetStrokeDashArray(value);
                OnPropertyChanged("StrokeDashArray");
            }
        }

        #region ICarvingViewModel Members

        public bool IsCarvingPath
        {
            get
            {
                return this.Model.IsCarvingPath;
            }
            set
            {
                // IsCarvePropertyEnabled is derived from IsCarvingPath, so both are raised on
                // every assignment.
                if (Model.IsCarvingPath != value)
                {
                    this.Model.IsCarvingPath = value;
                }
                OnPropertyChanged("IsCarvePropertyEnabled");
                OnPropertyChanged("IsCarvingPath");
            }
        }

        public override bool IsCarvePropertyEnabled
        {
            get
            {
                return IsCarvingPath;
            }
        }

        #endregion




        public virtual Geometry Geometry
        {
            // Nothing is cached: each read builds a new geometry through GetGeometry, which
            // returns null in this base class.
            get
            {
                Geometry geometry = GetGeometry();

                return geometry;
            }
        }

        protected virtual Geometry GetGeometry()
        {
            return null;
        }

        /// <summary>
        /// 获取当前保存的值
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Returns null while Model is unset. Otherwise it adds the stroke, fill, carving and
            // line-type values to the base snapshot, under keys named after the properties.
            if (Model == null)
                return null;

            Dictionary<string, object> values = base.GetCurrentValues();
            //这里的几个和Element的几个属性应该是一致的
            values["StrokeThickness"] = StrokeThickness;           
            values["StrokeDash"] = StrokeDash;
            values["IsFill"] = IsFill;
            values["IsCarvingPath"] = IsCarvingPath;
            values["LineType"] = LineType;

            return values;
        }


        public override List<System.Windows.Media.Color> GetColors()
        {
            //空心没有线的也不需要输出
            if (!IsFill && StrokeThickness <= 0)
                return new List<Color>();

            return base.GetColors();
        }

        protected virtual List<EditPointRule> GetEditPointRules() { return new List<EditPointRule>(); }
        protected List<EditPointRule> _editPointRules;
        public List<EditPointRule> EditPointRules
        {
            // Built once on first read from the overridable GetEditPointRules and then cached; the
            // base version returns an empty list.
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
