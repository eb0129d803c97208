/*
 * Base view model for one element on a document canvas: it wraps a DocumentElement model, writes
 * every edited property through to that model and raises change notifications for the view. It
 * subscribes to the parent DocumentViewModel's PropertyChanged, so that inverting the document's
 * colors refreshes the display brushes and a change to the column list re-picks an external-data
 * column. When the data binding type changes, it keeps separate copies of the last external-data
 * and auto-increase bindings, so switching back restores their settings. Undo works by snapshots:
 * GetCurrentValues builds a property dictionary, OnResizeStart and SaveCurrentValues store it as
 * the baseline, and the parameterless OnPropertyChanged compares against that baseline and records
 * an UpdatePropertysOperation with the owner document. SetCurrentValues applies a snapshot by
 * reflection. Derived element types hook in through virtual members such as OnWidthChanged,
 * OnLayoutUpdated and OnDataBindingChanged.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Operations;
using norlenex.Util;
using System.ComponentModel;
using System.Windows.Input;
using static norlenex.Util.CombinationLayout;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.DataBindings;
using Norlenex.Documents.ViewModels.Operations;
using System;
using System.Collections.Generic;

namespace Norlenex.Document.Views.ViewModels;

/// <summary>
/// Abstract; concrete element types override the virtual flags such as CanAntiWhite, HasEditMode,
/// IsCarvePropertyEnabled and SizeType to turn on behavior that this base leaves off.
/// </summary>
public abstract class DocumentElementViewModel : ObservableObject, IDataBindingTarget, IUpdatePropertysObject, IDisposable
{
    /// <summary>
    /// Cached brush returned by Foreground; it is rebuilt only when Model.Foreground no longer
    /// matches _lastForegroundValue, so repeated reads return the same instance.
    /// </summary>
    private SolidColorBrush _foregroundBrush;
    private string _lastForegroundValue;
    /// <summary>
    /// Separate copies of the last external-data and auto-increase binding settings, so that
    /// changing DataBindingType away and back restores the column or increment instead of starting
    /// from a default.
    /// </summary>
    private ExternalDataBinding _cachedExternalDataBinding;
    private AutoIncreaseDataBinding _cachedAutoIncreaseDataBinding;
    /// <summary>
    /// While true, the Left, Top, Width, Height and RotateAngle setters still write the model but
    /// return before notifications, uniform resizing and layout callbacks; derived classes set it.
    /// </summary>
    protected bool _isUpdatingLayout;

    public DocumentElementViewModel(DocumentElement element,DocumentViewModel parent)
    {
        // Model and Parent are assigned first because everything below, including
        // EnsureDefaultExternalDataColumnName through OwnerDocument, reads them.
        Model = element;
        Parent = parent;
        Parent.PropertyChanged += Parent_PropertyChanged;
        // Copied once from the element; later changes to IsPreview are not written back to the
        // model.
        IsPreview = element.IsPrintOrPreview;
        if (element.DataBinding != null)
        {
            // Assigning through the DataBinding setter also stores the view model's Model into
            // element.DataBinding and calls the virtual OnDataBindingChanged before any derived
            // constructor body has run.
            DataBinding = DataBindingFactory.GetViewModel(element.DataBinding, this);
            if (element.DataBinding is ExternalDataBinding extBinding)
            {
                // Cloned rather than referenced, so later edits to the live binding do not change
                // the cached settings.
                _cachedExternalDataBinding = CloneExternalDataBinding(extBinding);
            }
            else if (element.DataBinding is AutoIncreaseDataBinding autoBinding)
            {
                _cachedAutoIncreaseDataBinding = CloneAutoIncreaseDataBinding(autoBinding);
            }
        }

        // Sets the undo baseline to the loaded state; without it _oldValues is null and IsChanged
        // would report the first comparison as a change.
        SaveCurrentValues();

        // Runs last so that DataBindingType already reflects the binding assigned above.
        EnsureDefaultExternalDataColumnName();
    }

    private void Parent_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // IsInvertColor feeds IsDisplayAntiWhite for every element, so both display brushes are
        // re-announced and VisualChanged is raised for a redraw.
        if (e.PropertyName == nameof(DocumentViewModel.IsInvertColor))
        {
            OnPropertyChanged(nameof(DisplayBackground));
            OnPropertyChanged(nameof(DisplayForeground));
            RaiseVisualChangedEvent();
        }
        else if (e.PropertyName == nameof(DocumentViewModel.ColumnNames)
              || e.PropertyName == nameof(DocumentViewModel.ExternalData))
        {
            // A new column list may no longer contain the bound column name, so a valid one is
            // chosen again.
            EnsureDefaultExternalDataColumnName();
        }
    }

    /// <summary>
    /// 如果需要，给没有列绑定的数据源元素赋一个默认列名
    /// </summary>
    protected void EnsureDefaultExternalDataColumnName()
    {
        // Only external-data bindings have a column; for other types, and when the document has no
        // columns, nothing changes.
        if (DataBindingType != DataBindingType.ExternalData)
        {
            return;
        }

        var columns = OwnerDocument?.ColumnNames;
        if (columns == null || columns.Count == 0)
        {
            return;
        }
        // A name that still exists in the list is kept as it is.
        if (!string.IsNullOrWhiteSpace(DataBindingColumnName) && columns.Contains(DataBindingColumnName))
        {
            return;
        }

        // The stored index is the fallback when the name is gone: with columns ["Name","Qty"], a
        // binding named "Price" with index 1 becomes "Qty", while index -1 or 5 falls back to
        // "Name".
        var columnIndex = -1;
        if (DataBinding?.Model is ExternalDataBinding currentExt)
        {
            columnIndex = currentExt.ColumnIndex;
        }
        else if (_cachedExternalDataBinding != null)
        {
            columnIndex = _cachedExternalDataBinding.ColumnIndex;
        }

        if (columnIndex >= 0 && columnIndex < columns.Count)
        {
            // Assigning DataBindingColumnName rebuilds the binding view model, refreshes the
            // cached copy and pushes the current page's value through SetCurrentValue.
            DataBindingColumnName = columns[columnIndex];
        }
        else
        {
            DataBindingColumnName = columns[0];
        }
    }

    private static ExternalDataBinding CloneExternalDataBinding(ExternalDataBinding source)
    {
        // Copies ColumnName, ColumnIndex and IsPrintHeader into a new instance that shares no
        // object with the source.
        return new ExternalDataBinding
        {
            ColumnName = source.ColumnName,
            ColumnIndex = source.ColumnIndex,
            IsPrintHeader = source.IsPrintHeader,
        };
    }

    private static AutoIncreaseDataBinding CloneAutoIncreaseDataBinding(AutoIncreaseDataBinding source)
    {
        // Copies only Increment into a new instance.
        return new AutoIncreaseDataBinding
        {
            Increment = source.Increment,
        };
    }

    public virtual ICommand UpdateTextPropertyCommand
    {
        get
        {
            // A new RelayCommand is created on every read of this property.
            return new RelayCommand<string>(UpdateTextProperty);
        }
    }

    private void UpdateTextProperty(string args)
    {
        // Only the "IsAntiWhite" argument is handled, by toggling that flag; any other string is
        // ignored.
        if (args == "IsAntiWhite")
        {
            IsAntiWhite = !IsAntiWhite;
        }
    }

    #region Properties

    public virtual bool CanUpdateHeight
    {
        get
        {
            return true;
        }
    }

    public virtual bool CanUpdateWidth
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// False in the base; element types that support anti-white display override it.
    /// </summary>
    public virtual bool CanAntiWhite()
    {
        return false;
    }

    public virtual bool IsAntiWhite
    {
        get { return Model.IsAntiWhite; }
        set
        {
            if (Model.IsAntiWhite != value)
            {
                // The setter does not consult CanAntiWhite; it writes the model whenever the value
                // differs.
                Model.IsAntiWhite = value;
                OnPropertyChanged(nameof(IsAntiWhite));
                //当反白时，实际显示的背景色=Foreground=当前元素的前景色，此时要更新DisplayBackground的值
                //因为此时反白的值改变了，DisplayBackground有可能会发生变化
                OnPropertyChanged(nameof(DisplayBackground));
                // DisplayForeground also depends on the anti-white state, so it is re-announced as
                // well.
                OnPropertyChanged(nameof(DisplayForeground));
            }
        }
    }

    /// <summary>
    /// 背景色
    /// </summary>
    public virtual SolidColorBrush Background
    {
        get
        {
            try
            {
                // Empty or whitespace text means no background, and the getter returns null.
                if (!string.IsNullOrWhiteSpace(Model.Background))
                {
                    // The text is tried first as stored; if that fails, '#' is prepended, matching
                    // the setter, which stores Color.ToString() with '#' removed.
                    if (Color.TryParse(Model.Background, out var parsedColor))
                    {
                        // Builds a new brush on every read, so two reads are never the same
                        // object; IsChanged compares brushes by color for that reason.
                        return new SolidColorBrush(parsedColor);
                    }
                    // Color.Parse throws on text it cannot read; the catch below logs the
                    // exception and the getter returns null.
                    return new SolidColorBrush(Color.Parse("#" + Model.Background));
                }
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error: {ex}");
            }
            return null;
        }
        set
        {
            //不能用object.Reference(value,Background),需要比对颜色的字符串
            if (value == null ? Background != null : (Background == null || Background.Color != value.Color))
            {
                // Stored as the color's text without '#'; assigning null clears the model value.
                // The check above treats null to null as no change and brush to null as a change.
                Model.Background = value?.Color.ToString().Replace("#", "");
                OnPropertyChanged(nameof(Background));
                OnPropertyChanged(nameof(DisplayBackground));
                OnPropertyChanged(nameof(DisplayForeground));
            }
        }
    }

    /// <summary>
    /// 前景色
    /// </summary>
    public virtual SolidColorBrush Foreground
    {
        get
        {
            // When read off the UI thread, the read is posted to the UI thread and the caller
            // blocks on Result until that thread has run it.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                return Dispatcher.UIThread.InvokeAsync(() => { return Foreground; }).Result;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(Model.Foreground))
                {
                    // Parses again only when the stored text has changed or nothing is cached yet.
                    if (_lastForegroundValue != Model.Foreground || _foregroundBrush == null)
                    {
                        // Recorded before parsing, so text that fails to parse is not parsed again
                        // on the next read.
                        _lastForegroundValue = Model.Foreground;

                        if (Color.TryParse(Model.Foreground, out var parsedColor))
                        {
                            _foregroundBrush = new SolidColorBrush(parsedColor);
                        }
                        else if (Color.TryParse("#" + Model.Foreground, out parsedColor))
                        {
                            _foregroundBrush = new SolidColorBrush(parsedColor);
                        }
                        else
                        {
                            // Text that parses neither as stored nor with '#' prepended falls back
                            // to black.
                            _foregroundBrush = new SolidColorBrush(Colors.Black);
                        }
                    }
                    return _foregroundBrush;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error parsing foreground color: {ex}");
            }
            // With empty model text this returns the brush cached from an earlier value, or else a
            // new black brush that is then cached; the getter never returns null.
            return _foregroundBrush ??= new SolidColorBrush(Colors.Black);
        }
        set
        {
            //不能用object.Reference(value,Background),需要比对颜色的字符串
            if (Foreground.Color != value.Color)
            {
                Model.Foreground = value.Color.ToString().Replace("#", "");
                OnPropertyChanged(nameof(Foreground));
                OnPropertyChanged(nameof(DisplayForeground));
                OnPropertyChanged(nameof(DisplayBackground));
            }
        }
    }

    public bool IsPrintView
    {
        // A view-model flag only; it is not stored in the model.
        get => _isPrintView;
        set
        {
            if (_isPrintView != value)
            {
                _isPrintView = value;
                OnPropertyChanged(nameof(IsPrintView));
            }
        }
    }

    
    /// <summary>
    /// 获取元素所有可能包含颜色的所有颜色列表
    /// </summary>
    /// <returns></returns>
    public virtual List<Color> GetColors()
    {
        // Collects the colors as displayed, after anti-white and document inversion, skipping a
        // null DisplayBackground; the result has at most two entries.
        var colors = new List<Color>();
        if (DisplayBackground!=null) colors.Add(DisplayBackground.Color);
        if (DisplayForeground != null) colors.Add(DisplayForeground.Color);
        return colors;
    }

    /// <summary>
    /// 设置颜色，通常由文档级控制所有元素颜色时使用
    /// </summary>
    /// <param name="foreground"></param>
    public virtual void SetForeground(SolidColorBrush foreground)
    {
        // Goes through the Foreground setter, so the model text and all three brush notifications
        // are updated.
        Foreground = foreground;
    }

    public virtual SolidColorBrush DisplayBackground
    {
        get
        {
            // With anti-white in effect, the fill uses the foreground color and DisplayForeground
            // takes the background color, swapping the two.
            if (IsDisplayAntiWhite)
            {
                return Foreground;
            }
            return Background;
        }
    }

    public virtual bool HasExternalDataBinding
    {
        get
        {
            // True only for ExternalData; with no binding, DataBindingType reports Input.
            return DataBindingType == DataBindingType.ExternalData;
        }
    }

    public virtual bool HasAutoInscreseDataBinding
    {
        get
        {
            return DataBindingType == DataBindingType.AutoIncrease;
        }
    }

    public SolidColorBrush DisplayForeground
    {
        get
        {
            //反白：当前元素自己反白或者文档反白
            if (IsDisplayAntiWhite)
            {
                //背景色为空或透明时，显示白色
                if (Background == null || Background.Color == Colors.Transparent)
                {
                    // Example: with an anti-white element and no background, the fill becomes the
                    // foreground color and the content is white.
                    return new SolidColorBrush(Colors.White);
                }
                return Background;
            }
            return Foreground;
        }
    }

    protected bool IsDisplayAntiWhite
    {
        get
        {
            // XOR, so an element that is anti-white inside an inverted document displays normally:
            // true ^ true is false. A missing Parent counts as not inverted.
            return Model.IsAntiWhite ^ (Parent?.IsInvertColor ?? false);
        }
    }

    public DocumentViewModel Parent { get; private set; }

    /// <summary>
    /// Empty hook in the base for derived types.
    /// </summary>
    public virtual void OnAddToDocument()
    {
    }

    public DocumentElement Model { get; protected set; }

    /// <summary>
    /// 元素左边位置
    /// </summary>
    public double Left
    {
        get
        {
            return Model.Left;
        }
        set
        {
            if (Left != value)
            {
                // The model is written even during a layout update; only notifications and
                // OnLayoutUpdated are skipped.
                Model.Left = value;

                if (_isUpdatingLayout) return;
                OnPropertyChanged(nameof(Left));
                // ActualRect is computed from Left, so bindings to it are refreshed too.
                OnPropertyChanged(nameof(ActualRect));
                OnLayoutUpdated();
            }
        }
    }

    /// <summary>
    /// 显示用的Left:旋转时，元素的矩形范围会发生变化，比如90度旋转后，宽度和本来的高度相等（锚点都是矩形中心），导致移动范围受影响
    /// </summary>
    public virtual double DisplayLeft
    {
        get
        {
            // Read from DisplayRect, the bounding rectangle that accounts for rotation, so it can
            // differ from Left.
            return DisplayRect.Left;
        }
        set
        {
            double leftOffset = value;
            if (RotateAngle != 0)
            {
                // Moves Left by the same amount the displayed edge should move. Example: if
                // DisplayRect.Left reads 20 while Left is 10 and 25 is assigned, offset is -5 and
                // Left becomes 15.
                double offset = DisplayLeft - value;
                leftOffset = Left - offset;
            }
            // With no rotation the value is assigned to Left directly.
            Left = leftOffset;
        }
    }

    /// <summary>
    /// 元素顶部位置
    /// </summary>
    public double Top
    {
        get
        {
            return Model.Top;
        }
        set
        {
            if (Top != value)
            {
                // Same rule as Left: the model is updated even while _isUpdatingLayout skips
                // notifications.
                Model.Top = value;

                if (_isUpdatingLayout) return;

                OnPropertyChanged(nameof(Top));
                OnPropertyChanged(nameof(ActualRect));
                OnLayoutUpdated();
            }
        }
    }

    /// <summary>
    /// 显示用的Top：旋转时，元素的矩形范围会发生变化，比如90度旋转后，宽度和本来的高度相等（锚点都是矩形中心），导致移动范围受影响
    /// </summary>
    public virtual double DisplayTop
    {
        get
        {
            return DisplayRect.Top;
        }
        set
        {
            double topOffset = value;
            if (RotateAngle != 0)
            {
                // Same shift as DisplayLeft: if DisplayRect.Top reads 30 while Top is 12 and 20 is
                // assigned, offset is 10 and Top becomes 2.
                double offset = DisplayTop - value;
                topOffset = Top - offset;
            }
            Top = topOffset;
        }
    }

    public virtual bool IsDrawEnabled
    {
        // True in the base; element types that cannot be drawn override it.
        get { return true; }
    }

    /// <summary>
    /// 视图的宽度
    /// </summary>
    public virtual double DisplayWidth
    {
        // Width of the rotated bounding rectangle, not Model.Width; for a 90 degree turn it can
        // equal the element's height.
        get { return DisplayRect.Width; }
    }

    /// <summary>
    /// 视图的高度
    /// </summary>
    public virtual double DisplayHeight
    {
        get { return DisplayRect.Height; }
    }

    /// <summary>
    /// 是否正在绘制中
    /// </summary>
    public bool IsDrawing { set; get; }

    private bool _isRotating;

    /// <summary>
    /// 是否正在旋转中
    /// </summary>
    public bool IsRotating
    {
        get { return _isRotating; }
        set
        {
            if (_isRotating != value)
            {
                _isRotating = value;
                OnPropertyChanged(nameof(IsRotating));
                // Called after the field changes because tip visibility reads IsRotating; once
                // rotation ends, both tip lines hide.
                OnRotateAngleChanged();

                //旋转吸附，把旋转位置设置到有效位置
                if (!_isRotating && IsRotateAdsorptionEnabled)
                {
                    //360度的区域内吸附 ，（360*吸附的角度）是吸附的范围
                    double adsorptionAngle = RotateAdsorptionAngle;//10

                    //标准化旋转角度为0-360度范围
                    double normalizedAngle = (RotateAngle + 360) % 360;

                    //90度吸附
                    if (normalizedAngle >= 90 - adsorptionAngle && normalizedAngle <= 90 + adsorptionAngle)
                    {
                        // Snapping at the end of a turn, with the default window of 10: -85
                        // normalizes to 275 and snaps to 270, 80 snaps to 90, 355 snaps to 0, 190
                        // snaps to 180, and 45 stays. An angle below -360 keeps a negative value
                        // after %, because C# % keeps the sign of the dividend.
                        RotateAngle = 90; // 设置为精确的90度
                    }
                    //270度吸附
                    else if (normalizedAngle >= 270 - adsorptionAngle && normalizedAngle <= 270 + adsorptionAngle)
                    {
                        // Both ends of the 90 and 270 windows are inclusive, so 260 and 280 snap.
                        RotateAngle = 270; // 设置为精确的270度
                    }
                    else if (normalizedAngle <= adsorptionAngle || normalizedAngle > 360 - adsorptionAngle)
                    {
                        // The lower end of the zero window is inclusive and the upper end
                        // exclusive: 10 snaps to 0, while 350 does not.
                        RotateAngle = 0; // 无旋转
                    }
                    //180度吸附
                    else if (normalizedAngle > 180 - adsorptionAngle && normalizedAngle < 180 + adsorptionAngle)
                    {
                        // Both ends are exclusive here, so 170 and 190 are left out of the 180
                        // window; 170 stays unchanged.
                        RotateAngle = 180; // 设置为精确的180度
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
        set
        {
            // Because _isRotating is already false when the snap above assigns this property, its
            // notifications and OnRotateAngleChanged run normally.
            if (Model.RotateAngle != value)
            {
                Model.RotateAngle = value;

                if (_isUpdatingLayout) return;

                OnPropertyChanged(nameof(RotateAngle));
                //这里不要忘记了，可能是老的12元素的数据，不然切换角度的操作不能撤销
                OnPropertyChanged(nameof(ActualRect));
                OnLayoutUpdated();

                // Runs after the layout notifications so that tip visibility is computed from the
                // new angle.
                OnRotateAngleChanged();
            }
        }
    }

    /// <summary>
    /// 是否支持任意角度旋转，true,支持任意旋转，false:只支持90度旋转
    /// </summary>
    public virtual bool IsAnyAngleRotateEnabled
    {
        // Taken from the owner document; a Parent is required.
        get { return OwnerDocument.IsAnyAngleRotateEnabled; }
    }

    /// <summary>
    /// 旋转角度改变时触发
    /// </summary>
    protected virtual void OnRotateAngleChanged()
    {
        if (IsRotateAdsorptionEnabled)
        {
            // Tip visibility depends on the angle only while snapping is enabled, so otherwise it
            // is not re-announced.
            OnPropertyChanged(nameof(IsVerticalRotateTipVisible));
            OnPropertyChanged(nameof(IsHorizontalRotateTipVisible));
        }
    }

    /// <summary>
    /// Every caller receives the same list object, shared by all instances.
    /// </summary>
    private static List<double> _rotateAngles = [0, 90, 180, 270];

    /// <summary>
    /// 可选的旋转角度
    /// </summary>
    public static List<double> RotateAngles
    {
        get
        {
            return _rotateAngles;
        }
    }

    /// <summary>
    /// 元素实际的宽度：竖，90,270 - 竖 横 横
    /// </summary>
    public virtual double Width
    {
        get { return Model.Width; }
        set
        {
            if (Width != value)
            {
                // The old value is read before the model is written, for OnWidthChanged.
                var oldWidth = Model.Width;
                double whScale = 1;
                if (Width != 0 && Height != 0)
                {
                    // The ratio is taken from the old shape. Example: for 40x20 it is 0.5, so with
                    // Uniform sizing a new Width of 60 sets Height to 30. If either side is 0, the
                    // ratio stays 1 and Uniform behaves like Square.
                    whScale = Height / Width;
                }

                Model.Width = value;
                // Returning here also skips the uniform and square link, so layout updates can set
                // width and height independently.
                if (_isUpdatingLayout) return;

                OnPropertyChanged(nameof(Width));
                if (!_uniformResizeFlag)
                {
                    if (SizeType == SizeType.Uniform)
                    {
                        // The flag stops the Height setter from resizing Width back, which would
                        // otherwise bounce between the two setters.
                        _uniformResizeFlag = true;
                        Height = Width * whScale;
                        _uniformResizeFlag = false;
                    }
                    else if (SizeType == SizeType.Square)
                    {
                        _uniformResizeFlag = true;
                        Height = Width;
                        _uniformResizeFlag = false;
                    }
                }

                // The hooks run after the linked Height has been set, so both dimensions are final
                // when they run.
                OnWidthChanged(oldWidth, value);
                OnSizeChanged();
                OnPropertyChanged(nameof(ActualRect));
                OnLayoutUpdated();
            }
        }
    }

    /// <summary>
    /// 最小宽度
    /// </summary>
    public virtual double MinWidth
    {
        // 0.1 in the base; it is only applied through ActualWidth, so Width itself may still be 0
        // in the model.
        get { return 0.1; }
    }

    /// <summary>
    /// 最小高度
    /// </summary>
    public virtual double MinHeight
    {
        get { return 0.1; }
    }

    /// <summary>
    /// 实际宽度:已经考虑了最小宽度
    /// </summary>
    public virtual double ActualWidth
    {
        // Clamps for display, for example Width 0 gives 0.1; the model value is left unchanged.
        get { return Math.Max(Width, MinWidth); }
    }

    /// <summary>
    /// 实际高度：已经考虑了最小高度
    /// </summary>
    public virtual double ActualHeight
    {
        get { return Math.Max(Height, MinHeight); }
    }

    /// <summary>
    /// Empty hook, called after every width or height change that is not suppressed by
    /// _isUpdatingLayout.
    /// </summary>
    public virtual void OnSizeChanged()
    {
    }

    /// <summary>
    /// 实际渲染的矩形范围
    /// </summary>
    public Rect DisplayRect
    {
        get
        {
            // Computed from the model values on every read; nothing is cached.
            return GetDisplayRect(Left, Top, Width, Height, RotateAngle);
        }
    }

    //顺时针旋转
    private static Rect Rotate(Rect rect, double centerX, double centerY, double angle)
    {
        // The angle is negated so that a positive angle turns clockwise in y-down screen
        // coordinates.
        double degrees = -angle;
        double radians = degrees * Math.PI / 180; // 将角度转换为弧度

        double cosTheta = Math.Cos(radians);
        double sinTheta = Math.Sin(radians);
        double m12 = -Math.Sin(radians);
        double m22 = Math.Cos(radians);
        // These translation terms keep (centerX, centerY) fixed: substituting the center into x' =
        // x cos - y sin + m13 returns centerX, and likewise for y.
        double m13 = centerX * (1 - Math.Cos(radians)) + centerY * Math.Sin(radians);
        double m23 = centerY * (1 - Math.Cos(radians)) - centerX * Math.Sin(radians);

        Matrix rotationMatrix = new Matrix(cosTheta, sinTheta, m12, m22, m13, m23);

        // Returns the axis-aligned bounding box of the turned rectangle, not the turned corners.
        return rect.TransformToAABB(rotationMatrix);
    }

    public virtual Rect ActualRect
    {
        // Defaults to DisplayRect; derived types may report a different area.
        get { return DisplayRect; }
    }

    /// <summary>
    /// 元素镜像时（水平/垂直），当前元素映射后的区域
    /// </summary>
    public virtual Rect ElementMirrorRect
    {
        get
        {
            // A 180 degree turn reflects through the mirror center: Rect(10,0,20,5) about (50,50)
            // maps to Rect(70,95,20,5).
            return Rotate(ActualRect, OwnerDocument.MirrorCenterX, OwnerDocument.MirrorCenterY, 180);
        }
    }

    protected virtual void OnWidthChanged(double oldWidth, double newWidth)
    {
    }

    /// <summary>
    /// 元素实际高度
    /// </summary>
    public virtual double Height
    {
        get { return Model.Height; }
        set
        {
            if (Height != value)
            {
                var oldHeight = Model.Height;
                double whScale = 1;
                if (Width != 0 && Height != 0)
                {
                    // Inverse of the Width case: for 40x20 the ratio is 2, so with Uniform sizing
                    // a new Height of 40 sets Width to 80.
                    whScale = Width / Height;
                }
                Model.Height = value;
                if (_isUpdatingLayout) return;
                OnPropertyChanged(nameof(Height));
                if (!_uniformResizeFlag)
                {
                    if (SizeType == SizeType.Uniform)
                    {
                        _uniformResizeFlag = true;
                        // The shared flag makes the Width setter skip its own link back to Height.
                        Width = Height * whScale;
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
                OnPropertyChanged(nameof(ActualRect));
                OnLayoutUpdated();
            }
        }
    }

    public virtual Size GetDefaultSize()
    {
        //允许缩放的总比例：0.5
        var allowScale = 0.5;
        // Uses the document's shorter side. Examples: 100x40 is more than twice as wide, so 40 *
        // 0.9 gives a 36x36 default; 60x40 gives 20x20; 30x50 uses the width, 30, and gives 15x15.
        var size = OwnerDocument.Width;
        //非方型，采用短边的一半
        if (OwnerDocument.Height < OwnerDocument.Width)
        {
            size = OwnerDocument.Height;
            //横向很宽（超过长宽的2倍），则最大的比例只能占短边的90%
            if (OwnerDocument.Width > OwnerDocument.Height * 2)
            {
                allowScale = 0.9;
            }
        }

        var defWidth = size * allowScale;
        // A lower bound: an 8x8 document would give 4, which is raised to 5.
        if (defWidth < 5) defWidth = 5;
        var defHeight = defWidth;
        return new Size(defWidth, defHeight);
    }

    protected virtual void OnHeightChanged(double oldHeight, double newHeight)
    {
    }

    protected virtual void OnLayoutUpdated()
    {
    }

    /// <summary>
    /// 大小类型
    /// </summary>
    public virtual SizeType SizeType
    {
        get
        {
            // The base always reports Any and ignores assignments, so the Uniform and Square links
            // in Width and Height only apply when a derived type overrides this.
            return SizeType.Any;
        }
        set
        {
        }
    }

    /// <summary>
    /// 在Canvas中的Z轴位置
    /// </summary>
    public int ZIndex
    {
        get
        {
            return Model.ZIndex;
        }
        set
        {
            if (Model.ZIndex != value)
            {
                Model.ZIndex = value;
                OnPropertyChanged(nameof(ZIndex));
                // DisplayZIndex falls back to ZIndex when the element is not selected, so it is
                // re-announced too.
                OnPropertyChanged(nameof(DisplayZIndex));
            }
        }
    }

    /// <summary>
    /// 显示用的Displayzindez：被选中时，元素在最上层
    /// </summary>
    public int DisplayZIndex
    {
        get
        {
            if (IsSelected)
            {
                // A selected element is drawn above every other element; the stored ZIndex is
                // unchanged and returns when the element is deselected.
                return int.MaxValue;
            }
            return Model.ZIndex;
        }
    }

    public virtual bool IsLockAspectRatioPropertyEnabled
    {
        // False in the base; derived types that offer an aspect-ratio lock override it.
        get { return false; }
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
                OnPropertyChanged(nameof(IsLocked));
            }
        }
    }

    /// <summary>
    /// Every caller receives the same shared list holding true and false.
    /// </summary>
    private static List<bool> _trueOrFalse = [true, false];
    public static List<bool> TrueOrFalse
    {
        get { return _trueOrFalse; }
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
            // Writes the model only when the value differs.
            if (IsPrint != value)
            {
                Model.IsPrint = value;
                OnPropertyChanged(nameof(IsPrint));
            }
        }
    }

    private bool _isPreview;

    /// <summary>
    /// 是否在打印预览里显示
    /// </summary>
    public bool IsPreview
    {
        get { return _isPreview; }
        set
        {
            if (_isPreview != value)
            {
                _isPreview = value;
                OnPropertyChanged(nameof(IsPreview));
            }
        }
    }

    private bool _isPrintView;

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
                // Written to the model; whether an element offers this option is reported
                // separately by IsCarvePropertyEnabled.
                Model.IsCarve = value;
                OnPropertyChanged(nameof(IsCarve));
            }
        }
    }

    /// <summary>
    /// 水平镜像（元素内部）
    /// </summary>
    public bool IsHorizontalMirror
    {
        get { return Model.IsHorizontalMirror; }
        set
        {
            if (Model.IsHorizontalMirror != value)
            {
                Model.IsHorizontalMirror = value;
                OnPropertyChanged(nameof(IsHorizontalMirror));
                // ScaleX is derived from this flag, so it is re-announced.
                OnPropertyChanged(nameof(ScaleX));
            }
        }
    }

    /// <summary>
    /// 垂直镜像（元素内部）
    /// </summary>
    public bool IsVerticalMirror
    {
        get { return Model.IsVerticalMirror; }
        set
        {
            if (Model.IsVerticalMirror != value)
            {
                Model.IsVerticalMirror = value;
                OnPropertyChanged(nameof(IsVerticalMirror));
                // ScaleY is derived from this flag, so it is re-announced.
                OnPropertyChanged(nameof(ScaleY));
            }
        }
    }

    /// <summary>
    /// 可否角度翻转
    /// </summary>
    public virtual bool CanFlip
    {
        // False in the base; derived types that support flipping override it.
        get { return false; }
    }

    /// <summary>
    /// 文档镜像时，元素的镜像状态（主要针对文本）
    /// </summary>
    public bool HasElementMirror
    {
        get { return Model.HasElementMirror; }
        set
        {
            if (Model.HasElementMirror != value)
            {
                Model.HasElementMirror = value;

                // Unlike the other setters, this one raises an event as well as the notification,
                // and records no undo step itself.
                OnHasElementMirrorChanged();
            }
        }
    }

    public event EventHandler HasElementMirrorChanged;

    /// <summary>
    /// 文档镜像时，元素的镜像状态（主要针对文本）
    /// </summary>
    public virtual void OnHasElementMirrorChanged()
    {
        // Subscribers to the event run before the property notification is raised.
        HasElementMirrorChanged?.Invoke(this, new EventArgs());
        OnPropertyChanged(nameof(HasElementMirror));
    }

    private bool _isSelected;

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
            if (_isSelected != value)
            {
                _isSelected = value;

                //z轴显示顺序发生变化,放大到前面，缩小为设置的zindex
                OnPropertyChanged(nameof(DisplayZIndex));

                // DisplayZIndex is announced before IsSelected, so the drawing order is already
                // updated when selection handlers run.
                OnPropertyChanged(nameof(IsSelected));
                // Runs after the notifications; the base then ends editing on deselection.
                OnIsSelectedChanged(value);
            }
        }
    }

    public bool IsElementSelected
    {
        get
        {
            return IsSelected;
        }
        set
        {
            // Passes through to IsSelected; notifications are raised only under IsSelected and
            // DisplayZIndex.
            IsSelected = value;
        }
    }

    protected virtual void OnIsSelectedChanged(bool isSelected)
    {
        //如果不选中，则结束编辑状态
        if (!isSelected)
        {
            // Goes through the IsEditing setter, which raises its notification if editing was
            // active.
            IsEditing = false;
        }
    }

    /// <summary>
    /// 选中
    /// </summary>
    public void Select()
    {
        IsSelected = true;
    }

    public virtual void OnStartEdit(Point point)
    {
        // Only raises EditBegin with the point; IsEditing is not changed here.
        EditBegin?.Invoke(this, point);
    }

    public event EventHandler<Avalonia.Point> EditBegin;

    public virtual void SelectSelf()
    {
        // Virtual counterpart of Select for derived types that select more than themselves.
        IsSelected = true;
    }

    /// <summary>
    /// 编辑元素的命令
    /// </summary>
    public ICommand EditCommand
    {
        get
        {
            // A new RelayCommand is created on every read of this property.
            return new RelayCommand<string>(Edit);
        }
    }

    /// <summary>
    /// 编辑元素
    /// </summary>
    /// <param name="arg"></param>
    public void Edit(string arg)
    {
        // Selects the element before the owner document handles the argument.
        IsSelected = true;
        OwnerDocument.Edit(arg);
    }

    /// <summary>
    /// 字体大小列表
    /// </summary>
    public List<double> FontSizes
    {
        get
        {
            if (Parent != null)
            {
                return Parent.FontSizes;
            }
            // Without a parent, the document class's static default list is used.
            return DocumentViewModel.DefFontSizes;
        }
    }
    /// <summary>
    /// 最小字号
    /// </summary>
    public double MinFontSize
    {
        get
        {
            if (Parent != null) return Parent.ElementMinFontSize;
            // Without a parent, the minimum font size is 3.
            return 3;
        }
    }


    private DataBindingViewModel _dataBinding;

    /// <summary>
    /// 绑定的数据
    /// </summary>
    public DataBindingType DataBindingType
    {
        get
        {
            if (DataBinding != null)
            {
                return DataBinding.Model.GetBindingType();
            }
            else
            {
                // With no binding view model, the element reports Input.
                return DataBindingType.Input;
            }
        }
        set
        {
            var isChange = true;
            if (Parent != null)
            {
                // The parent may veto the change; without a parent every change is allowed.
                isChange = Parent.CanChangeDataBindingType(DataBindingType, value);
            }

            if (isChange)
            {
                // A vetoed or unchanged value skips all of the switching below.
                if (DataBindingType != value)
                {
                    //保存当前外部数据绑定的备份
                    if (DataBindingType == DataBindingType.ExternalData)
                    {
                        // 如果当前绑定是外部数据绑定，则保存
                        if (DataBinding?.Model is ExternalDataBinding currentBinding)
                        {
                            // The outgoing binding is cached before it is replaced, because the
                            // DataBinding setter disposes the old view model.
                            _cachedExternalDataBinding = CloneExternalDataBinding(currentBinding);
                        }
                    }
                    if (DataBindingType == DataBindingType.AutoIncrease)
                    {
                        if (DataBinding?.Model is AutoIncreaseDataBinding currentBinding)
                        {
                            _cachedAutoIncreaseDataBinding = CloneAutoIncreaseDataBinding(currentBinding);
                        }
                    }

                    if (value == DataBindingType.ExternalData && _cachedExternalDataBinding != null)
                    {
                        // Example: bound to column "Qty", switching to Input caches "Qty", and
                        // switching back rebuilds a binding on "Qty". The cache is cloned again so
                        // the live binding never shares the cached object.
                        DataBinding = DataBindingFactory.GetViewModel(CloneExternalDataBinding(_cachedExternalDataBinding),this);
                    }
                    else if (value == DataBindingType.AutoIncrease && _cachedAutoIncreaseDataBinding != null)
                    {
                        DataBinding = DataBindingFactory.GetViewModel(CloneAutoIncreaseDataBinding(_cachedAutoIncreaseDataBinding), this);
                    }
                    else
                    {
                        //设置默认显示的映射项
                        DataBinding = DataBindingFactory.GetViewModel(value, this);
                    }

                    OnPropertyChanged(nameof(DataBindingType));
                    // The DataBinding setter has already called OnDataBindingChanged once, so
                    // derived types receive this hook twice for one type change.
                    OnDataBindingChanged();

                    if (value == DataBindingType.ExternalData)
                    {
                        // A restored column name may no longer be in the document's list, so a
                        // valid one is chosen.
                        EnsureDefaultExternalDataColumnName();
                    }
                }
            }
            else
            {
                // Re-announcing the unchanged type after a veto lets a bound selector fall back to
                // the current value.
                OnPropertyChanged(nameof(DataBindingType));
            }
        }
    }

    protected virtual List<DataBindingType> GetDataBindingTypes()
    {
        // Taken from the owner document; derived types can narrow the list.
        return OwnerDocument.GetDataBindingTypes();
    }

    public List<DataBindingType> DataBindingTypes
    {
        get
        {
            return GetDataBindingTypes();
        }
    }

    public DataBindingViewModel DataBinding
    {
        get { return _dataBinding; }
        set
        {
            if (_dataBinding != value)
            {
                // 释放旧绑定
                if (_dataBinding != null)
                {
                    // The outgoing view model is disposed before it is replaced; the cache fields
                    // hold binding models, not view models, so they stay usable.
                    _dataBinding.Dispose();
                }

                _dataBinding = value;
                if (value != null)
                {
                    // Keeps the element model in step, so Model.DataBinding always holds the live
                    // binding's model.
                    Model.DataBinding = value.Model;
                }
                else
                {
                    Model.DataBinding = null;
                }
                OnPropertyChanged(nameof(DataBinding));
                OnDataBindingChanged();
            }
        }
    }

    /// <summary>
    /// 数据绑定发生变化时
    /// </summary>
    protected virtual void OnDataBindingChanged()
    {

    }

    /// <summary>
    /// 所属文档
    /// </summary>
    public DocumentViewModel OwnerDocument
    {
        // Another name for Parent; both return the same document view model.
        get { return Parent; }
    }

    /// <summary>
    /// 设置元素的当前值，一般用于数据绑定的打印预览再切换时，保持映射状态的值
    /// </summary>
    /// <param name="value"></param>
    public virtual void SetCurrentValue(object value)
    {

    }

    /// <summary>
    /// 将excel的数据显示到打印预览时
    /// </summary>
    /// <param name="value"></param>
    public virtual void DataBindingExcel(string value)
    {
    }

    public virtual object GetOriginalValue()
    {
        // Returns null in the base; derived types return their own value.
        return null;
    }
    //所有excel列
    public virtual List<string> TerminalColumnNames
    {
        // Returns null in the base and ignores assignments.
        get { return null; }
        set { }
    }
    private bool _isPrintColumnHeader;

    /// <summary>
    /// 是否打印列头
    /// </summary>
    public bool IsPrintColumnHeader
    {
        get { return _isPrintColumnHeader; }
        set
        {
            if (_isPrintColumnHeader != value)
            {
                _isPrintColumnHeader = value;

                if (Model is TextElement textEle)
                {
                    // A text element's model receives the flag even when it has no external-data
                    // binding.
                    textEle.IsPrintColumnHeader = IsPrintColumnHeader;
                }

                if (OwnerDocument.ColumnNames == null)
                {
                    // Returning here, and at the type check below, also skips the two
                    // notifications at the end of the setter.
                    return;
                }

                if (DataBindingType != DataBindingType.ExternalData)
                {
                    return;
                }

                // Rebuilds the binding on the same column with the new header flag; IndexOf gives
                // -1 when the name is not in the list.
                var binding = new ExternalDataBindingViewModel(new ExternalDataBinding()
                {
                    IsPrintHeader = IsPrintColumnHeader,
                    ColumnName = DataBindingColumnName,
                    ColumnIndex = OwnerDocument.ColumnNames.IndexOf(DataBindingColumnName),
                },this);
                DataBinding = binding;
                _cachedExternalDataBinding = CloneExternalDataBinding(binding.Model);

                // The header choice is applied to the whole document as well as to this element.
                OwnerDocument.IsPrintColumnHeader = IsPrintColumnHeader;
                Parent.IsPrintColumnHeader = IsPrintColumnHeader;

                OnPropertyChanged(nameof(DataBindingColumnName));
                // Refreshes the shown value from the binding for the document's current page.
                SetCurrentValue(binding.Model.GetValue(Parent, Parent.ActualPageIndex));
            }
            OnPropertyChanged(nameof(IsPrintColumnHeader));
            OnPropertyChanged(nameof(DataBindingColumnName));
        }
    }

    /// <summary>
    /// 数据绑定的列名称
    /// </summary>
    public virtual string DataBindingColumnName
    {
        get
        {
            if (DataBinding != null)
            {
                if (DataBinding is ExternalDataBindingViewModel extVm)
                {
                    // Only an external-data binding view model has a column; for any other
                    // binding, or none, the getter returns null.
                    return extVm.ColumnName;
                }
            }
            
            return null;
        }
        set
        {
            // Ignored while the document has no column list, when the value is null, or when the
            // binding type is not ExternalData.
            if (OwnerDocument.ColumnNames == null)
            {
                return;
            }
            if (value == null)
            {
                return;
            }
            if (DataBindingType == DataBindingType.ExternalData)
            {
                // A name that is not in the list gives index -1; the name is still stored as
                // given.
                var columnIndex = OwnerDocument.ColumnNames.IndexOf(value);
                var binding = new ExternalDataBindingViewModel(new ExternalDataBinding()
                {
                    IsPrintHeader = IsPrintColumnHeader,
                    ColumnName = value,
                    ColumnIndex = columnIndex,
                },this);
                // Every assignment rebuilds the binding, even with the same name; the old binding
                // view model is disposed by the DataBinding setter.
                DataBinding = binding;
                _cachedExternalDataBinding = CloneExternalDataBinding(binding.Model);
                OnPropertyChanged(nameof(DataBindingColumnName));
                // Runs after the cache is updated, so the displayed value comes from the new
                // column.
                SetCurrentValue(binding.Model.GetValue(Parent, Parent.ActualPageIndex));
            }
        }
    }

    /// <summary>
    /// 数据绑定的excel行号
    /// </summary>
    public string DataBindingROWName
    {
        get
        {
            if (DataBinding != null)
            {
                if (DataBinding is ExternalDataBindingViewModel extVm)
                {
                    // Returns the same ColumnName as DataBindingColumnName.
                    return extVm.ColumnName;
                }
            }
           
            return null;
        }
        set
        {
            // Unlike DataBindingColumnName, this setter skips an unchanged value, builds the
            // binding whatever DataBindingType is, leaves IsPrintHeader unset, and does not
            // refresh the cached copy.
            if (DataBindingColumnName != value)
            {
                if (OwnerDocument.ColumnNames == null)
                {
                    return;
                }
                // This local named Model hides the Model property inside the block, so Model.Model
                // below is the new binding view model's binding model.
                var Model = new ExternalDataBindingViewModel(new ExternalDataBinding()
                {
                    ColumnName = value,
                    ColumnIndex = OwnerDocument.ColumnNames.IndexOf(value),
                },this);
                DataBinding = Model;
                OnPropertyChanged(nameof(DataBindingColumnName));

                SetCurrentValue(Model.Model.GetValue(Parent, Parent.ActualPageIndex));
            }
        }
    }

    /// <summary>
    /// 数据绑定更新
    /// </summary>
    public virtual void OnBindingValueChanged()
    {
    }
    #endregion

    /// <summary>
    /// 开始移动/旋转/绘制等操作
    /// </summary>
    public void OnResizeStart()
    {
        // Captures the baseline when a drag starts, so the whole move, resize or turn becomes one
        // undo step.
        _oldValues = GetCurrentValues();
    }

    public void OnResizeCompleted()
    {
        // Calls the parameterless OnPropertyChanged declared below, which records an undo step,
        // not the notification overload that takes a property name.
        OnPropertyChanged();
    }

    #region undo redo

    /// <summary>
    /// 获取当前值
    /// </summary>
    public virtual Dictionary<string, object> GetCurrentValues()
    {
        //这里我们现在考虑的位置，大小，角度，反白，打印，锁定，Z轴位置（Z轴，一般在添加元素时，无法退回，后续做一个退回删除的功能）
        return new Dictionary<string, object>()
        {
            [nameof(Width)] = Width,
            [nameof(Height)] = Height,
            [nameof(Left)] = Left,
            [nameof(Top)] = Top,
            [nameof(RotateAngle)] = RotateAngle,
            [nameof(IsAntiWhite)] = IsAntiWhite,
            [nameof(IsPrint)] = IsPrint,
            [nameof(IsLocked)] = IsLocked,
            [nameof(ZIndex)] = ZIndex,
            [nameof(Background)] = Background,
            [nameof(Foreground)] = Foreground,
            [nameof(IsHorizontalMirror)] = IsHorizontalMirror,
            [nameof(IsVerticalMirror)] = IsVerticalMirror,
            [nameof(HasElementMirror)] = Model.HasElementMirror,
        };
    }

    /// <summary>
    /// 设置当前值
    /// </summary>
    public virtual void SetCurrentValues(Dictionary<string, object> values)
    {
        //设置对应的属性值即可,数据绑定暂时不支持
        var type = GetType();
        // Setters that record a change themselves (OnPropertyChanged()) record nothing while a
        // snapshot is applied: an undo recorded as a new change was undone next, for ever.
        _isApplyingValues = true;
        // The flag is cleared in finally, so an exception from a setter does not leave recording
        // switched off.
        try
        {
            foreach (var item in values)
            {
                // GetProperty returns null for a name the runtime type does not declare, and
                // calling SetValue on that throws.
                type.GetProperty(item.Key).SetValue(this, item.Value);
            }
        }
        finally
        {
            _isApplyingValues = false;
        }

        // The applied snapshot becomes the new baseline, so the next comparison starts from the
        // restored state.
        SaveCurrentValues();
    }

    /// <summary>
    /// 保存当前值
    /// </summary>
    public void SaveCurrentValues()
    {
        // Overwrites the baseline without recording anything.
        _oldValues = GetCurrentValues();
    }

    /// <summary>
    /// Snapshot of the last recorded state; null only until the constructor calls
    /// SaveCurrentValues.
    /// </summary>
    protected Dictionary<string, object> _oldValues;

    private bool _isApplyingValues;

    /// <summary>
    /// 属性变更,生成一个操作
    /// </summary>
    public IOperation OnPropertyChanged()
    {
        //生成一个属性根本操作
        // While the rotate thumb turns the element, views that edit the angle record nothing: the
        // turn is one step, recorded when it ends.
        if (_isApplyingValues || IsRotating)
        {
            return null;
        }
        // Snapshots are compared as a whole, so several properties changed since the baseline
        // become one operation.
        var newValues = GetCurrentValues();
        if (IsChanged(_oldValues, newValues))
        {
            var operate = new UpdatePropertysOperation(this, _oldValues, newValues);
            OwnerDocument.AddOperationRecord(operate);
            // Moving the baseline forward means the next change is compared with this state, not
            // the earlier one.
            _oldValues = newValues;
            return operate;
        }
        // Returns null when nothing differs, so callers can tell whether an operation was
        // recorded.
        return null;
    }

    /// <summary>
    /// 属性值改变后，生成一个全局的变化操作
    /// </summary>
    public void RaisePropertyChanged()
    {
        // Public entry point with the same effect as the parameterless OnPropertyChanged,
        // returning nothing.
        OnPropertyChanged();
    }
    #endregion

    /// <summary>
    /// 判断两组值是否有变化
    /// </summary>
    /// <param name="oldValues"></param>
    /// <param name="newValues"></param>
    /// <returns></returns>
    public virtual bool IsChanged(Dictionary<string, object> oldValues, Dictionary<string, object> newValues)
    {
        //属性统一，但是value不一样，（销毁后恢复，属性统一，值也一样，不需要记录属性变更操作）

        //一般属性移动和拖到时记录，新增和销毁时不记录属性变更的操作
        if (oldValues == null && newValues == null) { return false; }
        // Exactly one missing snapshot counts as a change.
        if (oldValues == null || newValues == null) { return true; }
        // A key present only in the new snapshot is caught by this count check, since the loop
        // below checks only old keys.
        if (oldValues.Count != newValues.Count) { return true; }
        // Boxed doubles and bools compare by value here, so Left 10.0 against 10.0 is unchanged.
        foreach (var key in oldValues.Keys)
        {
            //key不一致
            if (!newValues.ContainsKey(key)) return true;
            //value 不一致
            if (!Equals(newValues[key], oldValues[key]))
            {
                // Equals compares doubles and bools by value but brushes by reference.
                // Background builds a new brush on every read, so brushes are compared again by
                // Color and Opacity. For example, two reads of a red Background count as
                // unchanged. A brush replaced by null, or null replaced by a brush, counts as a
                // change.
                if (newValues[key] is SolidColorBrush b)
                {
                    var newColor = newValues[key] as SolidColorBrush;
                    var oldColor = oldValues[key] as SolidColorBrush;
                    // A brush that replaces null fails this check and counts as a change.
                    if (oldColor != null && newColor.Color == oldColor.Color
                        && newColor.Opacity == oldColor.Opacity)
                    {
                        continue;
                    }
                    return true;
                }
                return true;
            }
        }
        return false;
    }

    #region commands

    public ICommand SelectCommand
    {
        get
        {
            // A new RelayCommand is created on every read, as with the other commands.
            return new RelayCommand(Select);
        }
    }

    public ICommand StartEditCommand
    {
        get
        {
            return new RelayCommand(StartEdit);
        }
    }

    public void StartEdit()
    {
        // A read-only document does not enter edit mode; nothing changes and nothing is announced.
        if (!OwnerDocument.IsReadOnly)
        {
            IsEditing = true;
        }
    }

    public void EndEdit()
    {
        IsEditing = false;
    }

    #endregion

    private bool _isEditing;

    /// <summary>
    /// 是否正在编辑中
    /// </summary>
    public bool IsEditing
    {
        get
        {
            // The getter forces false for a read-only document even if editing was set earlier; it
            // writes the field but raises no notification.
            if (OwnerDocument.IsReadOnly)
            {
                _isEditing = false;
            }
            return _isEditing;
        }
        set
        {
            if (_isEditing != value)
            {
                // Setting true on a read-only document stores false, but the notification is still
                // raised because the value differed from the field.
                if (OwnerDocument.IsReadOnly)
                {
                    _isEditing = false;
                }
                else
                {
                    _isEditing = value;
                }
                OnPropertyChanged(nameof(IsEditing));
            }
        }
    }


    /// <summary>
    /// 可否进行编辑模式（双击元素可编辑）
    /// </summary>
    public virtual bool HasEditMode
    {
        get {
            // False in the base; element types that support editing on double-click override it.
            return false;
        }
    }

    /// <summary>
    /// 是否有雕刻的属性
    /// </summary>
    public virtual bool IsCarvePropertyEnabled
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// 保存元素(在文档保存之前，比如图片打印生成适配的图片,保存前先执行)
    /// </summary>
    public virtual void OnSave()
    {
    }


    /// <summary>
    /// 强制刷新布局
    /// </summary>
    public virtual void ForceUpdateLayout()
    {
    }


    /// <summary>
    /// Empty in the base; the handler added to Parent.PropertyChanged in the constructor and the
    /// current DataBinding are left as they are.
    /// </summary>
    public virtual void Dispose()
    {
    }

    /// <summary>
    /// 水平镜像比例
    /// </summary>
    public double ScaleX
    {
        get
        {
            if (IsHorizontalMirror)
            {
                // -1 while mirrored, 1 otherwise; the IsHorizontalMirror setter raises this
                // property's change.
                return -1;
            }
            return 1;
        }
    }

    /// <summary>
    /// 垂直镜像比例
    /// </summary>
    public double ScaleY
    {
        get
        {
            if (IsVerticalMirror)
            {
                // -1 while mirrored, 1 otherwise; the IsVerticalMirror setter raises this
                // property's change.
                return -1;
            }
            return 1;
        }
    }

    /// <summary>
    /// 是否可调整大小
    /// </summary>
    public virtual bool IsResizable
    {
        get { return true; }
    }

    /// <summary>
    /// 是否旋转吸附调整（可以微调到指定位置）
    /// </summary>
    public virtual bool IsRotateAdsorptionEnabled
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// 吸附角度
    /// </summary>
    public virtual double RotateAdsorptionAngle {
        get
        {
            // Half-width in degrees of each snap window used by IsRotating and the tip lines.
            return 10;
        }
    }

    /// <summary>
    /// Shared guard set by Width and Height while one of them drives the other.
    /// </summary>
    private bool _uniformResizeFlag;

    /// <summary>
    /// 水平提示线是否显示
    /// </summary>
    public virtual bool IsHorizontalRotateTipVisible
    {
        get
        {
            // Shown only during a turn, near 90 or 270, with the same inclusive bounds as the
            // snap, so the line is visible exactly when releasing would snap there.
            if (IsRotateAdsorptionEnabled && IsRotating)
            {
                double adsorptionAngle = RotateAdsorptionAngle;//10

                // 标准化旋转角度为0-360度范围
                double normalizedAngle = (RotateAngle + 360) % 360;

                // 90度吸附
                if ((normalizedAngle >= 90 - adsorptionAngle && normalizedAngle <= 90 + adsorptionAngle) ||
                    (normalizedAngle >= 270 - adsorptionAngle && normalizedAngle <= 270 + adsorptionAngle))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 垂直提示线是否显示
    /// </summary>
    public virtual bool IsVerticalRotateTipVisible
    {
        get
        {
            if (IsRotateAdsorptionEnabled && IsRotating)
            {
                double adsorptionAngle = RotateAdsorptionAngle;//10

                // 标准化旋转角度为0-360度范围
                double normalizedAngle = (RotateAngle + 360) % 360;
                // Uses the same bounds as the 0 and 180 snaps: 10 shows the line, while 350 and
                // 170 do not.
                if (normalizedAngle <= adsorptionAngle || normalizedAngle > 360 - adsorptionAngle ||
                   (normalizedAngle > 180 - adsorptionAngle && normalizedAngle < 180 + adsorptionAngle))
                {
                    return true;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// 根据元素是否选中状态，切换鼠标状态
    /// </summary>
    /// <returns></returns>
    public virtual Cursor GetCursor()
    {
        // The cursor is chosen from the element model by CursorFactory.
        return CursorFactory.GetCursor(Model);
    }

    /// <summary>
    /// 元素可视化发生变化
    /// </summary>
    public event EventHandler VisualChanged;

    /// <summary>
    /// 元素可视化改变后引发事件
    /// </summary>
    public virtual void RaiseVisualChangedEvent()
    {
        // Raised when the parent's IsInvertColor changes; derived types can call it after other
        // visual changes.
        VisualChanged?.Invoke(this, new EventArgs());
    }
}
