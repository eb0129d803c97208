/*
 * Presents a DocumentElement to a WPF editing surface as a bindable object. The geometry and flag
 * properties read and write straight through to Model, and their setters raise PropertyChanged for
 * the display values that depend on them. Geometry flows from Left, Top, Width, Height and
 * RotateAngle into DisplayRect, the axis-aligned bounds after rotating about the element's centre,
 * and from there through ActualRect into ElementMirrorRect, a 180-degree turn about the document's
 * mirror centre. Operation history relies on the _oldValues snapshot: the constructor,
 * SaveCurrentValues and OnResizeStart take it, OnPropertyChanged() compares it with
 * GetCurrentValues and hands an UpdatePropertysOperation to OwnerDocument when they differ, and
 * SetCurrentValues restores a snapshot with recording suppressed. The data binding is held as a
 * DataBindingViewModel whose model is mirrored into Model.DataBinding, and subclasses adjust
 * behaviour through the virtual capability flags and On... hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.DataBindings;
using Norlenex.Documents.ViewModels.Operations;
using Utils.MVVM;
using Utils;
using System.Reflection;
using Norlenex.Documents.DataBindings;

namespace Norlenex.Documents.ViewModels
{
	/// <summary>
	/// 文档元素视图模型
	/// </summary>
	public abstract partial class DocumentElementViewModel : ObservableObject, IDataBindingTarget, IUpdatePropertysObject, IDisposable
    {
        /// <summary>
        /// Model and Parent are assigned first because the binding factory receives this instance
        /// and the DataBinding setter writes into Model.DataBinding. The closing SaveCurrentValues
        /// snapshot becomes the baseline that the first recorded operation is compared against.
        /// Virtual members reached from here, such as OnDataBindingChanged and GetCurrentValues,
        /// run their overrides before any derived constructor body has executed.
        /// </summary>
        public DocumentElementViewModel(DocumentElement element, DocumentViewModel parent)
        {
            Model = element;
            Parent = parent;

            if (element.DataBinding != null)
            {
                // Only an existing model binding is wrapped; an element without one keeps
                // DataBinding null, which DataBindingType reports as None.
                DataBinding = DataBindingFactory.GetViewModel(element.DataBinding, this);
            }

            SaveCurrentValues();
        }

        #region 命令

        /// <summary>
        /// 更新文本属性命令
        /// </summary>
        public virtual ICommand UpdateTextPropertyCommand
        {
            get
            {
                // A fresh RelayCommand is built on every read, so raising a change notification
                // for this property makes bindings fetch a new command instance.
                return new RelayCommand<string>(UpdateTextProperty);
            }
        }

        private void UpdateTextProperty(string args)
        {
            // Only the "IsAntiWhite" argument has an effect: it toggles anti-white display. Any
            // other string, including null, is ignored.
            if (args == "IsAntiWhite")
            {
                IsAntiWhite = !IsAntiWhite;
            }
        }
        #endregion

        #region 属性

        /// <summary>
        /// 是否可以更新高度
        /// </summary>
        public virtual bool CanUpdateHeight
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 是否可以更新宽度
        /// </summary>
        public virtual bool CanUpdateWidth
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 是否可以反白显示
        /// </summary>
        /// <returns></returns>
        public virtual bool CanAntiWhite()
        {
            return false;
        }

        /// <summary>
        /// 是否反白显示
        /// </summary>
        public virtual bool IsAntiWhite
        {
            get
            {
                return Model.IsAntiWhite;
            }
            // Flipping the flag swaps the roles of the two colours, so DisplayBackground and
            // DisplayForeground are announced with it. The trailing notifications fire even when
            // the value is unchanged, so bound controls re-read the current state after every
            // write.
            set
            {
                if (Model.IsAntiWhite != value)
                {
                    Model.IsAntiWhite = value;
                    OnPropertyChanged(() => IsAntiWhite);
                    OnPropertyChanged(() => DisplayBackground);
                    OnPropertyChanged(() => DisplayForeground);
                }

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("IsAntiWhite");
            }
        }



        /// <summary>
        /// 背景色
        /// </summary>
        public virtual SolidColorBrush Background
        {
            get
            {
                // Model.Background holds a hex colour without the leading '#'; for example
                // "FFFF0000" becomes "#FFFF0000" and parses to opaque red. An empty or whitespace
                // value, or one ColorConverter cannot parse (the exception is logged), yields
                // null, meaning no background. Each read builds a new brush, so compare colours
                // rather than brush references.
                try
                {
                    if (!String.IsNullOrWhiteSpace(Model.Background))
                    {
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Model.Background));
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
                return null;
            }
        }

        /// <summary>
        /// 前景色
        /// </summary>
        public virtual SolidColorBrush Foreground
        {
            get
            {
                // Parsed the same way as Background, but an empty or unparseable value falls back
                // to Brushes.Black instead of null. As a result DisplayForeground is never null
                // while this base getter is in use.
                try
                {
                    if (!String.IsNullOrWhiteSpace(Model.Foreground))
                    {
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Model.Foreground));
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }

                return Brushes.Black;
            }
        }

        /// <summary>
        /// 获取颜色
        /// </summary>
        /// <returns></returns>
        public virtual List<Color> GetColors()
        {
            // DisplayForeground is never null with the base Foreground, so the list holds one or
            // two colours. The background entry is missing when no background is set and
            // anti-white is off.
            List<Color> colors = new List<Color>();
            if (DisplayBackground != null)
            {
                colors.Add(DisplayBackground.Color);
            }

            if (DisplayForeground != null)
            {
                colors.Add(DisplayForeground.Color);
            }

            return colors;
        }

        /// <summary>
        /// 设置前景色
        /// </summary>
        /// <param name="foreground"></param>
        public virtual void SetForeground(SolidColorBrush foreground)
        {
            // Stores the colour in the hex form that Background and Foreground parse:
            // Color.ToString() gives "#AARRGGBB" and the '#' is stripped. A null brush clears the
            // model value, after which Foreground reads as black. No change notification is raised
            // here; SetCurrentValues raises the colour notifications after calling it.
            Model.Foreground = foreground == null ? null : foreground.Color.ToString().TrimStart('#');
        }

        /// <summary>
        /// 显示底色
        /// </summary>
        public virtual SolidColorBrush DisplayBackground
        {
            get
            {
                // In anti-white mode the foreground colour fills the background; for example black
                // text with no background shows as a black block.
                if (Model.IsAntiWhite)
                {
                    return Foreground;
                }
                return Background;
            }
        }

        /// <summary>
        /// 是否有外部数据绑定
        /// </summary>
        public virtual bool HasExternalDataBinding
        {
            get
            {
                // Both binding flags derive from DataBindingType, so the DataBinding and
                // DataBindingType setters re-announce them whenever the binding changes.
                return DataBindingType == Norlenex.Documents.DataBindings.DataBindingType.External;
            }
        }

        /// <summary>
        /// 是否有自增数据绑定
        /// </summary>
        public virtual bool HasAutoInscreseDataBinding
        {
            get
            {
                return DataBindingType == Norlenex.Documents.DataBindings.DataBindingType.AutoIncresement;
            }
        }

        /// <summary>
        /// 显示前景色
        /// </summary>
        public SolidColorBrush DisplayForeground
        {
            get
            {
                // When anti-white, the text takes the background colour. A missing or fully
                // transparent background falls back to white, because transparent text on the
                // swapped fill would not show. For example, Foreground black and Background null
                // give white text on black.
                if (Model.IsAntiWhite)
                {
                    if (Background == null || Background.Color == Colors.Transparent)
                    {
                        return Brushes.White;
                    }

                    return Background;
                }

                return Foreground;
            }
        }

        /// <summary>
        /// Assigned in the constructor through the private setter. That setter re-announces the
        /// members derived from the parent document, such as FontSizes, IsEditing and
        /// ElementMirrorRect.
        /// </summary>
        private DocumentViewModel _parent;

        /// <summary>
        /// 父视图
        /// </summary>
        public DocumentViewModel Parent
        {
            get
            {
                return _parent;
            }
            private set
            {
                if (!Object.Equals(_parent, value))
                {
                    _parent = value;
                    OnPropertyChanged("FontSizes");
                    OnPropertyChanged("MinFontSize");
                    OnPropertyChanged("OwnerDocument");
                    OnPropertyChanged("IsAnyAngleRotateEnabled");
                    OnPropertyChanged("ElementMirrorRect");
                    OnPropertyChanged("EditCommand");
                    OnPropertyChanged("DataBindingTypes");
                    OnPropertyChanged("StartEditCommand");
                    OnPropertyChanged("IsEditing");
                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// 在文档中添加时被调用
        /// </summary>
        public virtual void OnAddToDocument()
        {

        }

        /// <summary>
        /// Replacing the model through the protected setter invalidates the model-backed values,
        /// which is why the list of notifications is long. It does not re-wrap DataBinding and does
        /// not retake the _oldValues snapshot.
        /// </summary>
        private DocumentElement _model;

        /// <summary>
        /// 数据模型
        /// </summary>
        public DocumentElement Model
        {
            get
            {
                return _model;
            }
            protected set
            {
                if (!Object.Equals(_model, value))
                {
                    _model = value;
                    OnPropertyChanged("IsAntiWhite");
                    OnPropertyChanged("UpdateTextPropertyCommand");
                    OnPropertyChanged("Background");
                    OnPropertyChanged("DisplayBackground");
                    OnPropertyChanged("DisplayForeground");
                    OnPropertyChanged("Foreground");
                    OnPropertyChanged("Left");
                    OnPropertyChanged("DisplayRect");
                    OnPropertyChanged("DisplayLeft");
                    OnPropertyChanged("DisplayTop");
                    OnPropertyChanged("DisplayWidth");
                    OnPropertyChanged("DisplayHeight");
                    OnPropertyChanged("ActualRect");
                    OnPropertyChanged("ElementMirrorRect");
                    OnPropertyChanged("Top");
                    OnPropertyChanged("RotateAngle");
                    OnPropertyChanged("IsHorizontalRotateTipVisible");
                    OnPropertyChanged("IsVerticalRotateTipVisible");
                    OnPropertyChanged("Width");
                    OnPropertyChanged("ActualWidth");
                    OnPropertyChanged("Height");
                    OnPropertyChanged("ActualHeight");
                    OnPropertyChanged("ZIndex");
                    OnPropertyChanged("DisplayZIndex");
                    OnPropertyChanged("IsLocked");
                    OnPropertyChanged("IsPrint");
                    OnPropertyChanged("IsCarve");
                    OnPropertyChanged("IsHorizontalMirror");
                    OnPropertyChanged("ScaleX");
                    OnPropertyChanged("IsVerticalMirror");
                    OnPropertyChanged("ScaleY");
                    OnPropertyChanged("HasElementMirror");
                    OnPropertyChanged("Model");
                }
            }
        }

        /// <summary>
        /// 是否正在更新布局
        /// </summary>
        protected bool _isUpdatingLayout;

        /// <summary>
        /// 左侧距离
        /// </summary>
        public double Left
        {
            get
            {
                return Model.Left;
            }
            // While _isUpdatingLayout is set, the model still changes but the Left and ActualRect
            // notifications and OnLayoutUpdated are skipped, so writes made during a layout update
            // do not re-enter that hook. The display-geometry notifications below fire on every
            // write.
            set
            {
                if (Left != value)
                {
                    Model.Left = value;
                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => Left);
                        OnPropertyChanged(() => ActualRect);
                        OnLayoutUpdated();
                    }
                }

                OnPropertyChanged("DisplayRect");
                OnPropertyChanged("DisplayLeft");
                OnPropertyChanged("DisplayTop");
                OnPropertyChanged("DisplayWidth");
                OnPropertyChanged("DisplayHeight");
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("ElementMirrorRect");
                OnPropertyChanged("Left");
            }
        }

        /// <summary>
        /// 显示时的左侧距离
        /// </summary>
        public virtual double DisplayLeft
        {
            // This is the left edge of the rotated bounding box, not the element's own Left. For
            // example, a 40×20 element at (10,20) rotated 90 degrees has its centre at (30,30) and
            // DisplayLeft 20.
            get
            {
                return DisplayRect.Left;
            }
        }

        /// <summary>
        /// 顶部距离
        /// </summary>
        public double Top
        {
            get
            {
                return Model.Top;
            }
            // Follows the Left pattern: the model is written first, the hooks run only outside a
            // layout update, and the display notifications always fire.
            set
            {
                if (Top != value)
                {
                    Model.Top = value;

                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => Top);
                        OnPropertyChanged(() => ActualRect);
                        OnLayoutUpdated();
                    }
                }

                OnPropertyChanged("DisplayRect");
                OnPropertyChanged("DisplayLeft");
                OnPropertyChanged("DisplayTop");
                OnPropertyChanged("DisplayWidth");
                OnPropertyChanged("DisplayHeight");
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("ElementMirrorRect");
                OnPropertyChanged("Top");
            }
        }

        /// <summary>
        /// 显示时的顶部距离
        /// </summary>
        public virtual double DisplayTop
        {
            get
            {
                // For the same 90-degree example DisplayTop is 10, since the 40-long side now
                // stands upright and reaches 20 above the centre at y = 30.
                return DisplayRect.Top;
            }
        }



        /// <summary>
        /// 是否启用在文档上绘制功能
        /// </summary>
        public virtual bool IsDrawEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 显示宽度
        /// </summary>
        public virtual double DisplayWidth
        {
            get
            {
                // For the 40×20 element the box is 20 wide and 40 high at 90 degrees. At 45
                // degrees both sides are about 42.4, that is |40·cos| + |20·sin|.
                return DisplayRect.Width;
            }
        }

        /// <summary>
        /// 显示高度
        /// </summary>
        public virtual double DisplayHeight
        {
            get
            {
                return DisplayRect.Height;
            }
        }

        /// <summary>
        /// Interaction state only: it is not stored in Model and is not part of the
        /// GetCurrentValues snapshot.
        /// </summary>
        bool _isDrawing;

        /// <summary>
        /// 是否绘制中
        /// </summary>
        public bool IsDrawing
        {
            get
            {
                return _isDrawing;
            }
            set
            {
                if (_isDrawing == value)
                {
                    return;
                }

                _isDrawing = value;
                OnPropertyChanged("IsDrawing");
            }
        }

        /// <summary>
        /// Also interaction state and not persisted, but ending a rotation triggers the snap in the
        /// setter.
        /// </summary>
        bool _isRotating;

        /// <summary>
        /// 是否正在旋转
        /// </summary>
        public bool IsRotating
        {
            get
            {
                return _isRotating;
            }
            set
            {
                // Starting or ending a rotation changes whether the tip properties can be true, so
                // they are re-announced before OnRotateAngleChanged runs.
                if (_isRotating != value)
                {
                    _isRotating = value;
                    OnPropertyChanged("IsHorizontalRotateTipVisible");
                    OnPropertyChanged("IsVerticalRotateTipVisible");
                    OnPropertyChanged("IsRotating");
                    OnPropertyChanged(() => IsRotating);
                    OnRotateAngleChanged();

                    // On release the angle is folded into 0–360 (valid for inputs from -360
                    // upward) and pulled to a right angle when it lies within
                    // RotateAdsorptionAngle of it. With the default 10, -85 becomes 275 and snaps
                    // to 270, 355 snaps to 0, 175 snaps to 180, and 135 stays. The 90 and 270
                    // bands include their edges, while the 180 band excludes them, so 80 snaps to
                    // 90 but 170 stays. Each snap goes through the RotateAngle setter, so its
                    // notifications and hooks run.
                    if (!_isRotating && IsRotateAdsorptionEnabled)
                    {
                        double adjustAngle = RotateAdsorptionAngle;
                        double angle = (RotateAngle + 360) % 360;
                        if (angle >= 90 - adjustAngle && angle <= 90 + adjustAngle)
                        {
                            RotateAngle = 90;
                        }
                        else if (angle >= 270 - adjustAngle && angle <= 270 + adjustAngle)
                        {
                            RotateAngle = 270;
                        }
                        else if (angle <= 0 + adjustAngle || angle > 360 - adjustAngle)
                        {
                            RotateAngle = 0;
                        }
                        else if (angle > 180 - adjustAngle && angle < 180 + adjustAngle)
                        {
                            RotateAngle = 180;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public double RotateAngle
        {
            get
            {
                return Model.RotateAngle;
            }
            // The raw value is stored without normalising, so -85 or 450 stay as written; only the
            // snap and tip checks fold the angle into 0–360. Outside a layout update a change also
            // raises OnLayoutUpdated and OnRotateAngleChanged.
            set
            {
                if (Model.RotateAngle != value)
                {
                    Model.RotateAngle = value;

                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => RotateAngle);
                        OnPropertyChanged(() => ActualRect);
                        OnLayoutUpdated();
                        OnRotateAngleChanged();
                    }
                }

                OnPropertyChanged("DisplayRect");
                OnPropertyChanged("DisplayLeft");
                OnPropertyChanged("DisplayTop");
                OnPropertyChanged("DisplayWidth");
                OnPropertyChanged("DisplayHeight");
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("ElementMirrorRect");
                OnPropertyChanged("IsHorizontalRotateTipVisible");
                OnPropertyChanged("IsVerticalRotateTipVisible");
                OnPropertyChanged("RotateAngle");
            }
        }

        /// <summary>
        /// 是否可以旋转任意角度
        /// </summary>
        public virtual bool IsAnyAngleRotateEnabled
        {
            get
            {
                // Requires a parent document, because OwnerDocument is simply Parent.
                return OwnerDocument.IsAnyAngleRotateEnabled;
            }
        }

        /// <summary>
        /// 当角度变化后被调用
        /// </summary>
        protected virtual void OnRotateAngleChanged()
        {
            // Only refreshes the snap tips, so overrides should call the base to keep them
            // current.
            if (IsRotateAdsorptionEnabled)
            {
                OnPropertyChanged(() => IsVerticalRotateTipVisible);
                OnPropertyChanged(() => IsHorizontalRotateTipVisible);
            }
        }

        /// <summary>
        /// A single static list shared by all instances. Because it is a mutable List, any change
        /// made through RotateAngles is seen everywhere.
        /// </summary>
        private static List<double> _rotateAngles = new List<double>() { 0, 90, 180, 270 };
        /// <summary>
        ///  0,90,180,270
        /// </summary>
        public static List<double> RotateAngles
        {
            get
            {
                return _rotateAngles;
            }
        }

        /// <summary>
        /// 是否正在按比例调整尺寸
        /// </summary>
        private bool _uniformResizeFlag;

        /// <summary>
        /// 宽度
        /// </summary>
        public virtual double Width
        {
            get
            {
                return Model.Width;
            }
            set
            {
                // wh is the height-to-width ratio taken before the model changes, or 1.0 when
                // either side is 0. Under LockAspect, widening a 40×20 element to 60 gives wh 0.5
                // and Height 30; under Square the height copies the width. _uniformResizeFlag
                // keeps the Height setter from coupling back into Width. Without it, that setter
                // would compute its own ratio 60/20 = 3 and push Width to 90.
                if (Width != value)
                {
                    double originalWidth = Model.Width;

                    double wh = 1.0;
                    if (Width != 0 && Height != 0)
                    {
                        wh = Height / Width;
                    }
                    Model.Width = value;

                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => Width);

                        if (!_uniformResizeFlag)
                        {
                            if (SizeType == SizeType.LockAspect)
                            {
                                _uniformResizeFlag = true;
                                Height = Width * wh;
                                _uniformResizeFlag = false;
                            }
                            else if (SizeType == SizeType.Square)
                            {
                                _uniformResizeFlag = true;
                                Height = Width;
                                _uniformResizeFlag = false;
                            }
                        }

                        // These hooks run after the coupled side has been adjusted, so
                        // OnWidthChanged and OnSizeChanged see both final dimensions.
                        OnWidthChanged(originalWidth, value);
                        OnSizeChanged();
                        OnPropertyChanged(() => ActualRect);
                        OnLayoutUpdated();
                    }
                }

                OnPropertyChanged("ActualWidth");
                OnPropertyChanged("DisplayRect");
                OnPropertyChanged("DisplayLeft");
                OnPropertyChanged("DisplayTop");
                OnPropertyChanged("DisplayWidth");
                OnPropertyChanged("DisplayHeight");
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("ElementMirrorRect");
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// 最小宽度
        /// </summary>
        public virtual double MinWidth
        {
            get
            {
                return 0.1;
            }
        }

        /// <summary>
        /// 最小高度
        /// </summary>
        public virtual double MinHeight
        {
            get
            {
                return 0.1;
            }
        }

        /// <summary>
        /// 实际要显示的宽度
        /// </summary>
        public virtual double ActualWidth
        {
            get
            {
                // Only the displayed size is clamped; the model keeps its value. For example,
                // Width 0 gives 0.1 and Width 3 stays 3.
                return Math.Max(Width, MinWidth);
            }
        }

        /// <summary>
        /// 实际要显示的高度
        /// </summary>
        public virtual double ActualHeight
        {
            get
            {
                return Math.Max(Height, MinHeight);
            }
        }

        /// <summary>
        /// 尺寸改变后被调用
        /// </summary>
        public virtual void OnSizeChanged()
        {

        }

        /// <summary>
        /// 正常显示时的矩形范围
        /// </summary>
        public Rect DisplayRect
        {
            get
            {
                // Builds the unrotated rectangle from the raw size, then rotates it about its
                // centre. The centre uses the size with NaN or infinity replaced by 0, so the
                // rotation origin stays finite.
                Rect rect = new Rect(Left, Top, Width, Height);

                double width = Width;
                double height = Height;

                if (Double.IsInfinity(width) || Double.IsNaN(width))
                {
                    width = 0;
                }
                if (Double.IsInfinity(height) || Double.IsNaN(height))
                {
                    height = 0;
                }

                double centerX = Left + width / 2;
                double centerY = Top + height / 2;

                // Rect.Transform returns the axis-aligned box that encloses the rotated corners.
                // At 0 degrees the result equals (Left, Top, Width, Height), and at 90 or 270
                // degrees width and height swap about the same centre.
                return Rotate(rect, centerX, centerY, RotateAngle);
            }
        }



        private static Rect Rotate(Rect rect, double centerX, double centerY, double angle)
        {
            // Builds a rotation by -angle about (centerX, centerY). WPF's Matrix maps x' = x·cos −
            // y·sin + offsetX and y' = x·sin + y·cos + offsetY, and the offsets computed here keep
            // the centre fixed. The sign of the angle does not change a bounding box rotated about
            // the rectangle's own centre, and a 180-degree turn is the same in either direction.
            double sAngle = -angle * Math.PI / 180.0;

            double cos = Math.Cos(sAngle);
            double sin = Math.Sin(sAngle);
            double sinN = -Math.Sin(sAngle);
            double cosN = Math.Cos(sAngle);
            double cValueX = (centerX * (1 - Math.Cos(sAngle)) + centerY * Math.Sin(sAngle));
            double cValueY = (centerY * (1 - Math.Cos(sAngle)) - centerX * Math.Sin(sAngle));

            // Rect is a struct, so transforming this parameter leaves the caller's value
            // untouched.
            rect.Transform(new Matrix(cos, sin, sinN, cosN, cValueX, cValueY));
            return rect;
        }

        /// <summary>
        /// 显示范围
        /// </summary>
        public virtual Rect ActualRect
        {
            get
            {
                // Overridable source for the bounds that ElementMirrorRect mirrors and that
                // setters announce; the base reuses DisplayRect.
                return DisplayRect;
            }
        }

        /// <summary>
        /// 转置后的显示范围
        /// </summary>
        public virtual Rect ElementMirrorRect
        {
            get
            {
                // A 180-degree turn maps each point (x, y) to (2·cx − x, 2·cy − y), a point
                // reflection through the document's mirror centre. For example, ActualRect
                // (10,20,40,20) with centre (100,50) becomes (150,60,40,20). Requires an owner
                // document.
                return Rotate(ActualRect, OwnerDocument.MirrorCenterX, OwnerDocument.MirrorCenterY, 180);
            }
        }

        /// <summary>
        /// 宽度变化后被调用，子类可以覆盖
        /// </summary>
        protected virtual void OnWidthChanged(double oldWidth, double newWidth)
        {

        }

        /// <summary>
        /// 高度
        /// </summary>
        public virtual double Height
        {
            get
            {
                return Model.Height;
            }
            set
            {
                // Mirrors the Width setter with the ratio inverted: wh is width over height, taken
                // before the change. For the 40×20 LockAspect element, setting Height to 30 gives
                // wh 2 and Width 60.
                if (Height != value)
                {
                    double oldHeight = Model.Height;

                    double wh = 1.0;
                    if (Width != 0 && Height != 0)
                    {
                        wh = Width / Height;
                    }
                    Model.Height = value;

                    if (!_isUpdatingLayout)
                    {
                        OnPropertyChanged(() => Height);

                        if (!_uniformResizeFlag)
                        {
                            if (SizeType == SizeType.LockAspect)
                            {
                                _uniformResizeFlag = true;
                                Width = Height * wh;
                                _uniformResizeFlag = false;
                            }
                            else if (SizeType == SizeType.Square)
                            {
                                _uniformResizeFlag = true;
                                Width = Height;
                                _uniformResizeFlag = false;
                            }
                        }

                        OnHeightChanged(oldHeight, value);
                        OnSizeChanged();
                        OnPropertyChanged(() => ActualRect);
                        OnLayoutUpdated();
                    }
                }

                OnPropertyChanged("ActualHeight");
                OnPropertyChanged("DisplayRect");
                OnPropertyChanged("DisplayLeft");
                OnPropertyChanged("DisplayTop");
                OnPropertyChanged("DisplayWidth");
                OnPropertyChanged("DisplayHeight");
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("ElementMirrorRect");
                OnPropertyChanged("Height");

            }
        }

        /// <summary>
        /// 获取默认大小
        /// </summary>
        /// <returns></returns>
        public virtual Size GetDefaultSize()
        {
            // Returns a square sized from the document's shorter side: half of it normally, or 90%
            // when the document is more than twice as wide as tall, and never below 5. For
            // example, 100×40 gives 36×36, 100×200 gives 50×50, and 8×8 gives 4, raised to 5. A
            // document more than twice as tall as wide still uses one half.
            double proportion = 0.5;
            double minSize = OwnerDocument.Width;
            if (OwnerDocument.Height < OwnerDocument.Width)
            {
                minSize = OwnerDocument.Height;
                if (OwnerDocument.Width > OwnerDocument.Height * 2)
                {
                    proportion = 0.9;
                }
            }

            double width = minSize * proportion;
            if (width < 5)
            {
                width = 5;
            }
            double height = width;

            return new Size(width, height);
        }

        /// <summary>
        /// 高度变化后被调用，子类可以覆盖
        /// </summary>
        protected virtual void OnHeightChanged(double oldHeight, double newHeight)
        {

        }

        /// <summary>
        /// 当更新布局后被调用
        /// </summary>
        protected virtual void OnLayoutUpdated()
        {

        }

        /// <summary>
        /// 尺寸类型
        /// </summary>
        public virtual SizeType SizeType
        {
            get
            {
                // Free means neither size setter adjusts the other dimension. Subclasses return
                // LockAspect or Square to turn on the coupling in Width and Height.
                return SizeType.Free;
            }
        }

        /// <summary>
        /// 层顺序
        /// </summary>
        public int ZIndex
        {
            get
            {
                return Model.ZIndex;
            }
            set
            {
                // Only the stored order changes. DisplayZIndex is announced too because it shows
                // this value whenever the element is not selected.
                if (Model.ZIndex != value)
                {
                    Model.ZIndex = value;
                    OnPropertyChanged(() => ZIndex);
                    OnPropertyChanged(() => DisplayZIndex);
                }
                OnPropertyChanged("ZIndex");
            }
        }

        /// <summary>
        /// 显示时的文档层顺序
        /// </summary>
        public int DisplayZIndex
        {
            get
            {
                // A selected element is lifted to int.MaxValue so it draws above unselected ones,
                // while Model.ZIndex stays untouched. IsSelected re-announces this value when the
                // selection changes.
                if (IsSelected)
                {
                    return int.MaxValue;
                }
                return Model.ZIndex;
            }
        }

        /// <summary>
        /// 锁定纵横比属性是否启用
        /// </summary>
        public virtual bool IsLockAspectRatioPropertyEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 是否锁定
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return Model.IsLocked;
            }
            set
            {
                if (Model.IsLocked != value)
                {
                    Model.IsLocked = value;
                    OnPropertyChanged(() => IsLocked);
                }

                OnPropertyChanged("IsLocked");
            }
        }

        /// <summary>
        /// Shared static list of both boolean values; like RotateAngles it is mutable and seen by
        /// all instances.
        /// </summary>
        private static List<bool> _trueOrFalse = new List<bool>() { true, false };

        /// <summary>
        /// true false
        /// </summary>
        public static List<bool> TrueOrFalse
        {
            get
            {
                return _trueOrFalse;
            }
        }

        /// <summary>
        /// 是否打印
        /// </summary>
        public bool IsPrint
        {
            get
            {
                return Model.IsPrint;
            }
            set
            {
                if (IsPrint != value)
                {
                    Model.IsPrint = value;
                    OnPropertyChanged(() => IsPrint);
                }

                OnPropertyChanged("IsPrint");
            }
        }

        /// <summary>
        /// 是否雕刻
        /// </summary>
        public bool IsCarve
        {
            get
            {
                return Model.IsCarve;
            }
            set
            {
                if (IsCarve != value)
                {
                    Model.IsCarve = value;
                    OnPropertyChanged(() => IsCarve);
                }

                OnPropertyChanged("IsCarve");
            }
        }

        /// <summary>
        /// 是否水平镜像
        /// </summary>
        public bool IsHorizontalMirror
        {
            get
            {
                return Model.IsHorizontalMirror;
            }
            set
            {
                // ScaleX derives from this flag, so the two are announced together, and the
                // trailing pair fires on every write.
                if (Model.IsHorizontalMirror != value)
                {
                    Model.IsHorizontalMirror = value;
                    OnPropertyChanged(() => IsHorizontalMirror);
                    OnPropertyChanged(() => ScaleX);
                }

                OnPropertyChanged("ScaleX");
                OnPropertyChanged("IsHorizontalMirror");
            }
        }

        /// <summary>
        /// 是否垂直镜像
        /// </summary>
        public bool IsVerticalMirror
        {
            get
            {
                return Model.IsVerticalMirror;
            }
            set
            {
                if (Model.IsVerticalMirror != value)
                {
                    Model.IsVerticalMirror = value;
                    OnPropertyChanged(() => IsVerticalMirror);
                    OnPropertyChanged(() => ScaleY);
                }

                OnPropertyChanged("ScaleY");
                OnPropertyChanged("IsVerticalMirror");
            }
        }

        /// <summary>
        /// 是否可以翻转
        /// </summary>
        public virtual bool CanFlip
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 是否启用逻辑翻转
        /// </summary>
        public bool HasElementMirror
        {
            get
            {
                return Model.HasElementMirror;
            }
            set
            {
                // Unlike the other flags, a change goes through OnHasElementMirrorChanged, which
                // raises HasElementMirrorChanged before the property notification.
                // GetCurrentValues records this flag straight from Model.
                if (Model.HasElementMirror != value)
                {
                    Model.HasElementMirror = value;
                    OnHasElementMirrorChanged();
                }

                OnPropertyChanged("HasElementMirror");
            }
        }

        /// <summary>
        /// 当逻辑翻转值变化后
        /// </summary>
        public event EventHandler HasElementMirrorChanged;

        /// <summary>
        /// 当逻辑翻转值变化后
        /// </summary>
        public virtual void OnHasElementMirrorChanged()
        {
            if (HasElementMirrorChanged != null)
            {
                HasElementMirrorChanged(this, new EventArgs());
            }

            OnPropertyChanged(() => HasElementMirror);
        }

        bool _isSelected;

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Selection is view state and is not stored in Model. Deselecting also ends
                // editing through OnIsSelectedChanged.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("DisplayZIndex");
                    OnPropertyChanged("IsElementSelected");
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged(() => DisplayZIndex);
                    OnPropertyChanged(() => IsSelected);
                    OnIsSelectedChanged(value);
                }
            }
        }

        /// <summary>
        /// 是否选中（绑定到元素选中）
        /// </summary>
        public bool IsElementSelected
        {
            get
            {
                return IsSelected;
            }
            set
            {
                // Alias of IsSelected for bindings. IsSelected already announces IsElementSelected
                // when it changes, and the early return skips writes that change nothing.
                if (IsElementSelected == value)
                {
                    return;
                }
                IsSelected = value;
                OnPropertyChanged("IsElementSelected");
            }
        }

        /// <summary>
        /// 当选择状态变化后被调用，子类可以覆盖此方法
        /// </summary>
        /// <param name="isSelected"></param>
        protected virtual void OnIsSelectedChanged(bool isSelected)
        {
            // Leaving edit mode on deselection stops an unselected element from staying in edit
            // mode, so overrides should call the base.
            if (!isSelected)
            {
                IsEditing = false;
            }
        }

        /// <summary>
        /// 选中此元素
        /// </summary>
        public void Select()
        {
            // Selection goes through the IsSelected setter, so DisplayZIndex and the selection
            // hooks update as usual.
            IsSelected = true;
        }

        /// <summary>
        /// 当开始编辑后被调用
        /// </summary>
        public virtual void OnStartEdit(MouseButtonEventArgs e)
        {
            // EditBegin subscribers run first. The toast appears only for SerialNumberViewModel
            // instances when the routed event is MouseDoubleClick; it uses a resource string and
            // passes 60 as its last argument.
            if (EditBegin != null)
            {
                EditBegin(this, e);
            }
            if (this is SerialNumberViewModel)
            {
                if (e.RoutedEvent.Name == "MouseDoubleClick")
                {
                    ToastUtil.ShowInformation(ResourceUtil.GetString("SerialNumber.Toast.TipSerialNumberAttributes"), null, 60);
                }
            }
        }

        /// <summary>
        /// EditBegin
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> EditBegin;

        /// <summary>
        /// 当选择自己后被调用
        /// </summary>
        public virtual void SelectSelf()
        {
            // Same effect as Select in the base; it is virtual so subclasses can change what
            // selecting themselves means.
            IsSelected = true;
        }

        #endregion

        #region 命令

        /// <summary>
        /// 编辑命令
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                // As with the other commands, each read creates a new RelayCommand.
                return new RelayCommand<string>(Edit);
            }
        }

        /// <summary>
        /// 编辑操作
        /// </summary>
        /// <param name="arg"></param>
        public void Edit(string arg)
        {
            // The element is selected before OwnerDocument.Edit runs with arg, so it is part of
            // the selection when the document acts. Requires an owner document.
            IsSelected = true;
            OwnerDocument.Edit(arg);
        }

        /// <summary>
        /// 字体大小实例
        /// </summary>
        public List<double> FontSizes
        {
            get
            {
                // Without a parent the static DocumentViewModel.DefFontSizes list is returned.
                if (Parent != null)
                {
                    return Parent.FontSizes;
                }

                return DocumentViewModel.DefFontSizes;
            }
        }

        /// <summary>
        /// 最小字体
        /// </summary>
        public double MinFontSize
        {
            get
            {
                // Falls back to 3 when there is no parent document.
                if (Parent != null)
                {
                    return Parent.ElementMinFontSize;
                }

                return 3;
            }
        }

        /// <summary>
        /// 数据绑定类型
        /// </summary>
        public Norlenex.Documents.DataBindings.DataBindingType DataBindingType
        {
            get
            {
                // Derived from the current binding's model on every read rather than cached; no
                // binding means None.
                if (DataBinding != null)
                {
                    return DataBinding.Model.GetBindingType();
                }
                return Norlenex.Documents.DataBindings.DataBindingType.None;
            }
            set
            {
                if (DataBindingType == value)
                {
                    return;
                }

                // The parent document may refuse the switch; without a parent every change is
                // allowed.
                bool allow = true;
                if (Parent != null)
                {
                    allow = Parent.CanChangeDataBindingType(DataBindingType, value);
                }

                if (allow)
                {
                    // On approval, DataBindingFactory supplies a binding view model for the
                    // requested type. The DataBinding setter then disposes the old binding and
                    // writes the new model into Model.DataBinding.
                    if (DataBindingType != value)
                    {
                        DataBinding = DataBindingFactory.GetViewModel(value, this);
                        OnPropertyChanged(() => DataBindingType);
                        OnDataBindingChanged();
                    }
                }
                else
                {
                    // On refusal the property is re-announced with its unchanged value, so a bound
                    // selector reverts to the current type.
                    OnPropertyChanged(() => DataBindingType);
                }

                OnPropertyChanged("HasExternalDataBinding");
                OnPropertyChanged("HasAutoInscreseDataBinding");
                OnPropertyChanged("DataBindingType");
            }
        }

        /// <summary>
        /// 获取数据绑定类型列表
        /// </summary>
        /// <returns></returns>
        protected virtual List<Norlenex.Documents.DataBindings.DataBindingType> GetDataBindingTypes()
        {
            // Requires an owner document; subclasses can override this to supply a different list.
            return OwnerDocument.GetDataBindingTypes();
        }

        /// <summary>
        /// 数据绑定类型列表
        /// </summary>
        public List<Norlenex.Documents.DataBindings.DataBindingType> DataBindingTypes
        {
            get
            {
                return GetDataBindingTypes();
            }
        }

        private DataBindingViewModel _dataBinding;

        /// <summary>
        /// 数据绑定
        /// </summary>
        public DataBindingViewModel DataBinding
        {
            get
            {
                return _dataBinding;
            }
            set
            {
                // This element owns its binding view model: the previous one is disposed when
                // replaced, so an instance should not be shared between elements or reused after
                // removal.
                if (_dataBinding != value)
                {
                    if (_dataBinding != null)
                    {
                        _dataBinding.Dispose();
                    }
                    _dataBinding = value;
                    OnPropertyChanged("DataBindingType");
                    OnPropertyChanged("HasExternalDataBinding");
                    OnPropertyChanged("HasAutoInscreseDataBinding");
                    OnPropertyChanged("DataBindingColumnName");
                    OnPropertyChanged("DataBindingROWName");
                    OnPropertyChanged("DataBinding");

                    // Keeps Model.DataBinding in step with the active binding, or null when the
                    // binding is removed.
                    if (value != null)
                    {
                        Model.DataBinding = value.Model;
                    }
                    else
                    {
                        Model.DataBinding = null;
                    }

                    OnPropertyChanged(() => DataBinding);
                    OnDataBindingChanged();
                }
            }
        }

        /// <summary>
        /// 当数据绑定值变化后被调用
        /// </summary>
        protected virtual void OnDataBindingChanged()
        {
        }

        /// <summary>
        /// 所属文档
        /// </summary>
        public DocumentViewModel OwnerDocument
        {
            get
            {
                // The same object as Parent; the members that use it assume a parent is set.
                return Parent;
            }
        }

        /// <summary>
        /// 设置当前值，用于模板预览
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetCurrentValue(object value)
        {
        }

      

        /// <summary>
        /// 根据excel的列名称来绑定
        /// </summary>
        /// <param name="value"></param>
        public virtual void DataBindingExcel(string value)
        {
        }

        /// <summary>
        /// 获取数据源的原始值（EXCEL单元格中）
        /// </summary>
        /// <returns></returns>
        public virtual object GetOriginalValue()
        {
            // Base elements have no source value and return null.
            return null;
        }

        /// <summary>
        /// 终端栏列名称
        /// </summary>
        public virtual List<String> TerminalColumnNames
        {
            get
            {
                return null;
            }
        }

        bool _isPrintColumnHeader;

        /// <summary>
        /// 是否打印列名称
        /// </summary>
        public bool IsPrintColumnHeader
        {
            get
            {
                return _isPrintColumnHeader;
            }
            set
            {
                // The flag is stored and announced first. If the document has no column names, the
                // rest is skipped, including the trailing notifications.
                if (_isPrintColumnHeader != value)
                {
                    _isPrintColumnHeader = value;
                    OnPropertyChanged("IsPrintColumnHeader");

                    if (OwnerDocument.ColumnNames == null)
                    {
                        return;
                    }

                    // A new external binding replaces whatever binding exists, keeping the current
                    // column name and looking up its index in the document's column list. Toggling
                    // this flag therefore also turns a non-external or absent binding into an
                    // external one, with a null column name in that case.
                    ExternalDataBinding binding = new ExternalDataBinding() { IsPrintHeader = IsPrintColumnHeader, ColumnName = DataBindingColumnName, ColumnIndex = OwnerDocument.ColumnNames.IndexOf(DataBindingColumnName) };
                    ExternalDataBindingViewModel viewModel = new ExternalDataBindingViewModel(binding, this);
                    DataBinding = viewModel;

                    // The setting is pushed to the document and, when the model is a TextElement,
                    // to that model as well.
                    OwnerDocument.IsPrintColumnHeader = IsPrintColumnHeader;
                    Parent.IsPrintColumnHeader = IsPrintColumnHeader;
                    if (Model is TextElement)
                    {
                        ((TextElement)Model).IsPrintColumnHeader = IsPrintColumnHeader;
                    }

                    OnPropertyChanged(() => DataBindingColumnName);

                    // Refreshes the previewed value from the new binding for the page given by
                    // Parent.ActualPageIndex.
                    SetCurrentValue(viewModel.Model.GetValue(Parent, Parent.ActualPageIndex));
                }

                OnPropertyChanged(() => IsPrintColumnHeader);
                OnPropertyChanged(() => DataBindingColumnName);
            }
        }

        /// <summary>
        /// 绑定的数据列名称
        /// </summary>
        public virtual string DataBindingColumnName
        {
            get
            {
                // Only an external binding has a column name; other binding kinds, or no binding,
                // give null.
                if (DataBinding != null)
                {
                    var extVm = DataBinding as ExternalDataBindingViewModel;
                    if (extVm != null)
                    {
                        return extVm.ColumnName;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 绑定的数据列名称
        /// </summary>
        public string DataBindingROWName
        {
            get
            {
                // Reads the same column name as DataBindingColumnName; the setter is what adds
                // behaviour by rebinding to a column by name.
                if (DataBinding != null)
                {
                    var extVm = DataBinding as ExternalDataBindingViewModel;
                    if (extVm != null)
                    {
                        return extVm.ColumnName;
                    }
                }
                return null;
            }
            set
            {
                // When the document has column names, a new external binding is built for the
                // chosen name with its index in that list, and the preview value is refreshed.
                // Unlike IsPrintColumnHeader, this path does not set IsPrintHeader on the new
                // binding.
                if (DataBindingColumnName != value)
                {

                    if (OwnerDocument.ColumnNames != null)
                    {
                        ExternalDataBindingViewModel binding = new ExternalDataBindingViewModel(new ExternalDataBinding() { ColumnName = value, ColumnIndex = OwnerDocument.ColumnNames.IndexOf(value) }, this);
                        DataBinding = binding;
                        OnPropertyChanged(() => DataBindingColumnName);
                        SetCurrentValue(binding.Model.GetValue(Parent, Parent.ActualPageIndex));
                    }
                }
                OnPropertyChanged("DataBindingROWName");
            }
        }
        /// <summary>
        /// 当数据绑定值变化后被调用
        /// </summary>
        public virtual void OnBindingValueChanged()
        {
        }

        #endregion

        #region IUpdatePropertysObject 成员

        /// <summary>
        /// 当开始调整大小、旋转、移动时调用
        /// </summary>
        public void OnResizeStart()
        {
            // Retaking the snapshot here makes an interactive move, resize or rotation one
            // recorded operation that spans until OnResizeCompleted, however many setter calls
            // happen in between.
            _oldValues = GetCurrentValues();
        }

        /// <summary>
        /// 当调整大小、旋转、移动完成时调用
        /// </summary>
        public void OnResizeCompleted()
        {
            // Compares the current values with the snapshot taken by OnResizeStart and records one
            // operation if anything differs.
            OnPropertyChanged();
        }

        /// <summary>
        /// 获取当前所有相关属性值
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, object> GetCurrentValues()
        {
            // Keys must match public property names, because SetCurrentValues restores them by
            // reflection. Background and Foreground are stored as brushes built from the model,
            // and HasElementMirror is read from Model. Overrides can add entries for their own
            // properties under the same naming rule.
            return new Dictionary<string, object>()
                        {
                            {"Width", Width},
                            {"Height", Height},
                            {"Left", Left},
                            {"Top", Top},
                            {"RotateAngle", RotateAngle},
                            {"IsAntiWhite", IsAntiWhite},
                            {"IsPrint", IsPrint},
                            {"IsLocked", IsLocked},
                            {"ZIndex", ZIndex},
                            {"Background", Background},
                            {"Foreground", Foreground},
                            {"IsHorizontalMirror", IsHorizontalMirror},
                            {"IsVerticalMirror", IsVerticalMirror},
                            {"HasElementMirror", Model.HasElementMirror},
                        };
        }

        /// <summary>
        /// 设置当前值，用于恢复属性值
        /// </summary>
        public virtual void SetCurrentValues(Dictionary<string, object> values)
        {
            // Recording is suppressed while values are applied, so restoring a snapshot does not
            // create a new operation. The finally block clears the flag even if a setter throws.
            _suppressOperationRecord = true;
            try
            {
                Type type = GetType();
                foreach (var item in values)
                {
                    // Each entry goes through the public setter, so aspect coupling, notifications
                    // and layout hooks run as in normal editing.
                    PropertyInfo property = type.GetProperty(item.Key);
                    // A read-only key other than the two colours is skipped, though the colour
                    // notifications still fire for it.
                    if (!property.CanWrite)
                    {
                        // Colours have no setter; they are written back through the model.
                        if (item.Key == "Foreground")
                        {
                            SetForeground(item.Value as SolidColorBrush);
                        }
                        else if (item.Key == "Background")
                        {
                            SolidColorBrush brush = item.Value as SolidColorBrush;
                            // Background has no setter, so the brush is written in the same
                            // '#'-less hex form that SetForeground uses.
                            Model.Background = brush == null ? null : brush.Color.ToString().TrimStart('#');
                        }
                        OnPropertyChanged("Background");
                        OnPropertyChanged("Foreground");
                        OnPropertyChanged("DisplayBackground");
                        OnPropertyChanged("DisplayForeground");
                        continue;
                    }
                    property.SetValue(this, item.Value, null);
                }

                // Re-baselines the snapshot on the restored values, so the next recorded change is
                // measured from them.
                SaveCurrentValues();
            }
            finally
            {
                _suppressOperationRecord = false;
            }
        }

        /// <summary>
        /// 操作前相关属性名称和值
        /// </summary>
        protected Dictionary<string, object> _oldValues;

        /// <summary>
        /// 是否暂停记录操作
        /// </summary>
        protected bool _suppressOperationRecord;

        /// <summary>
        /// 保存当前值
        /// </summary>
        public void SaveCurrentValues()
        {
            _oldValues = GetCurrentValues();
        }

        /// <summary>
        /// 生成属性改变操作并记录到文档的操作集合栈中
        /// </summary>
        /// <returns></returns>
        public IOperation OnPropertyChanged()
        {
            // While recording is suppressed the snapshot simply follows the current values, so
            // nothing applied during a restore is included in the next operation.
            if (_suppressOperationRecord)
            {
                SaveCurrentValues();
                return null;
            }

            Dictionary<string, object> newValues = GetCurrentValues();
            // When something changed, the operation carries the old and new dictionaries and goes
            // to the document's operation record, and the new values become the baseline.
            // Unchanged values return null and leave the baseline as it was.
            if (IsChanged(_oldValues, newValues))
            {
                UpdatePropertysOperation operation = new UpdatePropertysOperation(this, _oldValues, newValues);
                OwnerDocument.AddOperationRecord(operation);
                _oldValues = newValues;
                return operation;
            }

            return null;
        }

        /// <summary>
        /// 生成属性改变操作并记录
        /// </summary>
        public void RaisePropertyChanged()
        {
            // Same as the parameterless OnPropertyChanged, but the returned operation is
            // discarded.
            OnPropertyChanged();
        }

        #endregion

        #region 编辑

        /// <summary>
        /// 开始编辑
        /// </summary>
        public ICommand StartEditCommand
        {
            get
            {
                return new RelayCommand(StartEdit);
            }
        }

        /// <summary>
        /// 开始编辑
        /// </summary>
        public void StartEdit()
        {
            // In a read-only document the request is ignored and the element does not enter edit
            // mode.
            if (!OwnerDocument.IsReadOnly)
            {
                IsEditing = true;
            }
        }

        /// <summary>
        /// 结束编辑
        /// </summary>
        public void EndEdit()
        {
            IsEditing = false;
        }

        bool _isEditing;

        /// <summary>
        /// 是否编辑中
        /// </summary>
        public bool IsEditing
        {
            get
            {
                // The getter also clears the stored flag while the document is read-only, so
                // editing stays off even after the document becomes writable again.
                if (OwnerDocument.IsReadOnly)
                {
                    _isEditing = false;
                }
                return _isEditing;
            }
            set
            {
                // In a read-only document any request, including true, stores false. The
                // notification still fires so a bound control resets.
                if (_isEditing != value)
                {
                    if (OwnerDocument.IsReadOnly)
                    {
                        _isEditing = false;
                        OnPropertyChanged("IsEditing");
                    }
                    else
                    {
                        _isEditing = value;
                        OnPropertyChanged("IsEditing");
                    }
                    OnPropertyChanged(() => IsEditing);
                }
            }
        }

        #endregion

        #region 外观编辑

        /// <summary>
        /// 是否允许编辑外观（例如，图片，点阵的字符）
        /// </summary>
        public virtual bool HasEditMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 是否可以设置雕刻属性
        /// </summary>
        public virtual bool IsCarvePropertyEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 保存时被调用
        /// </summary>
        public virtual void OnSave()
        {

        }

        #endregion

        #region 布局

        /// <summary>
        /// 强制更新布局
        /// </summary>
        public virtual void ForceUpdateLayout()
        {

        }

        /// <summary>
        /// 清理资源
        /// </summary>
        public virtual void Dispose()
        {

        }

        #endregion

        #region 属性

        /// <summary>
        /// X轴缩放值
        /// </summary>
        public double ScaleX
        {
            get
            {
                // Used as a scale factor, -1 flips the X axis and 1 leaves it; the value comes
                // only from IsHorizontalMirror.
                if (IsHorizontalMirror)
                {
                    return -1;
                }
                return 1;
            }
        }

        /// <summary>
        /// Y轴缩放值
        /// </summary>
        public double ScaleY
        {
            get
            {
                // Same rule for the Y axis, driven by IsVerticalMirror.
                if (IsVerticalMirror)
                {
                    return -1;
                }
                return 1;
            }
        }

        /// <summary>
        /// 是否支持调整大小
        /// </summary>
        public virtual bool IsResizable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 是否启用旋转吸附功能
        /// </summary>
        public virtual bool IsRotateAdsorptionEnabled
        {
            get
            {
                // Turns on both the snap applied when IsRotating ends and the two tip properties.
                return true;
            }
        }

        /// <summary>
        /// 旋转吸附调整角度
        /// </summary>
        public virtual double RotateAdsorptionAngle
        {
            get
            {
                // Half-width in degrees of each snap band around 0, 90, 180 and 270; with 10, for
                // example, angles from 80 to 100 snap to 90.
                return 10;
            }
        }

        /// <summary>
        /// 水平方向旋转提示是否可见
        /// </summary>
        public virtual bool IsHorizontalRotateTipVisible
        {
            get
            {
                // True only during a rotation with snapping enabled, while the angle lies in the
                // 90 or 270 band where releasing would snap. For example, 95 shows the tip and 120
                // does not.
                if (IsRotateAdsorptionEnabled && IsRotating)
                {
                    double adjustAngle = RotateAdsorptionAngle;
                    double angle = (RotateAngle + 360) % 360;
                    if (angle >= 90 - adjustAngle && angle <= 90 + adjustAngle || (angle >= 270 - adjustAngle && angle <= 270 + adjustAngle))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 垂直方向旋转提示是否可见
        /// </summary>
        public virtual bool IsVerticalRotateTipVisible
        {
            get
            {
                // Covers the 0 and 180 bands with the same edge comparisons as the snap, so 355 or
                // 185 shows the tip but exactly 170 does not.
                if (IsRotateAdsorptionEnabled && IsRotating)
                {
                    double adjustAngle = RotateAdsorptionAngle;
                    double angle = (RotateAngle + 360) % 360;
                    if (angle <= 0 + adjustAngle || (angle > 180 - adjustAngle && angle < 180 + adjustAngle) || angle > 360 - adjustAngle)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 获取鼠标指针
        /// </summary>
        /// <returns></returns>
        public virtual Cursor GetCursor()
        {
            // The cursor is chosen by CursorFactory from the element model.
            return CursorFactory.GetCursor(Model);
        }

        #endregion

        #region 事件

        /// <summary>
        /// 当外观变化后
        /// </summary>
        public event EventHandler VisualChanged;

        /// <summary>
        /// 当外观变化后被调用
        /// </summary>
        public virtual void RaiseVisualChangedEvent()
        {
            // Raised only when a caller invokes this method; no setter in this class calls it.
            if (VisualChanged != null)
            {
                VisualChanged(this, new EventArgs());
            }
        }

        #endregion
    }
}
