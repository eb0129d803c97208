/*
 * Paragraph view model that sits inside a parent label view model and stores most shared state on
 * that parent. The external data table and its file name, the printer series, the printer list and
 * selection, and the tube consumable type and spec are all read from and written to Parent, and a
 * change notification is raised locally. The paragraph works out its page count from bound
 * external data, the auto-increase count or a serial number element. It sizes each newly drawn
 * element with per-type defaults and adds it as an undoable operation. It recomputes auto width
 * and height from element bounds, and derives content bounds from margins, scaled border padding
 * and the series' maximum label width.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using norlenex.Print.Series;
using norlenex.Print;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Norlenex.WebApi;

using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Operations;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Document.Views.ViewModels.Tables;
using Norlenex.Document.Views.ViewModels;

using Norlenex.Templates;
using ReactiveUI;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;

using Norlenex.Document.Views.ViewModels.Codes;
using System.Collections.Generic;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.ViewModels;


namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// 单条文本文档
    /// </summary>
    public class ParagraphViewModel : LabelViewModel
    {
        /// <summary>
        /// 段落序号
        /// </summary>
        private int _serialIndex;

        /// <summary>
        /// 默认最大打印预览宽度(单位mm)
        /// </summary>
        private const double DefaultMaxAutoWidth = 300d;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="labelInfo"></param>
        /// <param name="info"></param>
        /// <param name="parent"></param>
        public ParagraphViewModel(LabelInfo labelInfo,SimpleTemplateInfo info, LabelViewModel parent)
            : base(labelInfo,info, parent)
        {
            // The delegating properties below all read Parent. Without a parent their getters
            // return null and their setters skip the write.
            this.Parent = parent;

            // Notifies listeners of PageNumber once construction has finished, so bound views read
            // its current value.
            this.OnPropertyChanged(nameof(PageNumber));
            
        }

        /// <summary>
        /// 选中页数
        /// </summary>
        public virtual int SetectedPagesCount
        {
            // Starts at one page. The inclusive start-to-end range replaces that only when the
            // external table has rows and an element is bound to it. AutoIncreaseCount then acts
            // as a floor, and a serial number element overrides everything with its own PageCount.
            get
            {
                var sCount = 1;
                if(this.ExternalData != null && this.ExternalData.Rows != null && this.ExternalData.Rows.Count > 0 )
                {
                    if( this.HasExternalDataBindingElement() )
                    {
                        // The range is inclusive, so start 3 and end 7 give 5 pages. If end is
                        // start minus 2, the result is -1, which is clamped to 0 below.
                        sCount = this.PageEndNumber - this.PageStartNumber + 1;
                        if(sCount < 0)
                        {
                            sCount = 0;
                        }
                    }
                }

                // The auto-increase count acts as a floor. For example, with no data and
                // AutoIncreaseCount 4, the count becomes 4 instead of 1.
                if (sCount < this.AutoIncreaseCount)
                    sCount = this.AutoIncreaseCount;

                // A serial number element takes precedence, and its PageCount is returned
                // regardless of the data range or auto-increase count computed above.
                var serial = First<SerialNumberViewModel>();
                if(serial != null)
                {
                    return serial.PageCount;
                }
                return sCount;
            }
        }


        /// <summary>
        /// Fixed scale used by RecommendPadding to compare the content border bitmap with the
        /// content height and to divide the nine-patch padding back down.
        /// </summary>
        protected override double GetVisualScale()
        {
            return 11.8;
        }

        /// <summary>
        /// 获取绑定值
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public override object? GetExternalDataBindingValue(int pageIndex, string columnName)
        {
            // The page index is used directly as the row index. Null is returned when there is no
            // table or column name, when the index is not below the row count, or when the column
            // is missing.
            if (this.ExternalData != null && columnName != null && this.ExternalData.Rows.Count > pageIndex && this.ExternalData.Columns.Contains(columnName))
            {
                return this.ExternalData.Rows[pageIndex][columnName];
            }
            return null;
        }


        public override string FilePath { get; set; }

        /// <summary>
        /// Tube marking initialization does nothing for a paragraph.
        /// </summary>
        public override void TubeMarkingInitialize(bool canInit = true)
        {

        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="labelSaveType"></param>
        public override void Save(LabelSaveType labelSaveType = LabelSaveType.FromData)
        {
            // Reentry guard: a call made while a save is running returns at once. The flag is
            // cleared at the end and also in the catch, so a failed save does not block later
            // ones.
            try
            {
                if(this._isSaving)
                {
                    return;
                }
                this._isSaving = true;

                // When the printer series does not allow choosing document direction, the document
                // is forced to horizontal before it is saved.
                if (this.PrinterSeries != null && !this.PrinterSeries.IsDocumentDirectionEnabled)
                {
                    this.DocumentDirection = Norlenex.Documents.DocumentDirection.Horizontal;
                }

                this.Model.UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var imageFilePath = this.PreviewImagePath;
                // For cloud, cloud-folder and copy saves, the current preview path is treated as a
                // cloud image and downloaded. The existing path is kept unless no local file
                // appears, in which case a new preview is built. Every other save type always
                // rebuilds the preview.
                if(labelSaveType == LabelSaveType.FromCloud || labelSaveType == LabelSaveType.FromCloudFolder || labelSaveType == LabelSaveType.SaveCopy)
                {
                    var exFile = new CloudImage(imageFilePath, AppViewModel.Instance.GetCurrentUserId());
                    // Blocks the calling thread until the download task finishes.
                    exFile.DownloadAsync().GetAwaiter().GetResult();
                    if (!File.Exists(exFile.LocalPath))
                    {
                        imageFilePath = this.BuildPreviewImage(); 
                    }
                }
                else
                {
                    imageFilePath = this.BuildPreviewImage();
                }
                this.PreviewImagePath = imageFilePath;
                // IsChanged is cleared only after the preview path is stored. An exception before
                // this point leaves it as it was.
                this.IsChanged = false;
                this._isSaving = false;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, and the guard flag is reset so the next
                // Save can run.
                Log.Error($"Error:{ex}");
                _isSaving = false;
            }
        }


        public override void Open()
        {
            
        }

        /// <summary>
        /// 文档属性更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void LabelViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
 	        // Base handling runs first. If this paragraph is then marked changed, the parent is
 	        // marked changed too, so the change state rolls up to the containing label.
 	        base.LabelViewModel_PropertyChanged(sender, e);
            if(this.IsChanged && this.Parent != null)
            {
                this.Parent.IsChanged = true;
            }
        }




        /// <summary>
        /// 判断是否可插入序号
        /// </summary>
        /// <returns></returns>
        public override bool CanInsertSerialNumber()
        {
            // Without a parent only the base rule applies. With a parent, insertion is refused
            // when any of the parent's paragraphs already has an external data binding or a serial
            // number element. This keeps serial numbers from being mixed with external data, or
            // added twice, across the label.
            if(this.Parent == null)
            {
                return base.CanInsertSerialNumber();
            }
            if(this.Parent.Paragraphs.Any(p=> p.HasExternalDataBindingElement() || p.First<SerialNumberViewModel>() != null))
            {
                return false;
            }
            return base.CanInsertSerialNumber();
        }

        /// <summary>
        /// Mirrors CanInsertSerialNumber from the other side: switching to external data is refused
        /// while any paragraph of the parent holds a serial number element. Other target types and
        /// parentless paragraphs fall through to the base rule.
        /// </summary>
        public override bool CanChangeDataBindingType(DataBindingType oldValue, DataBindingType newValue)
        {
            if(this.Parent == null)
            {
                return base.CanChangeDataBindingType(oldValue, newValue);
            }
            if(newValue == DataBindingType.ExternalData)
            {
                if(this.Parent.Paragraphs.Any(p => p.First<SerialNumberViewModel>() != null))
                {
                    return false;
                }
                return base.CanChangeDataBindingType(oldValue, newValue);
            }
            return base.CanChangeDataBindingType(oldValue, newValue);
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int SerialIndex
        {
            get { return _serialIndex; }
            set
            {
                // Only a real change does anything. PageNumber is recomputed as PageStartNumber
                // plus the index, so start 1 and index 2 give page 3, and then the SerialIndex
                // change is raised.
                if(this._serialIndex != value)
                {
                    this._serialIndex = value;
                    this.PageNumber = this.PageStartNumber + value;
                    this.OnPropertyChanged(nameof(SerialIndex));
                }
            }
        }




        /// <summary>
        /// 外部数据
        /// </summary>
        public override DataTable? ExternalData
        {
            get
            {
                // The table lives on the parent, so all paragraphs of a label see the same one.
                // With no parent the getter yields null.
                return this.Parent?.ExternalData;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.ExternalData = value;

                // The notification and OnExternalDataChanged run even without a parent, so
                // PageEndNumber is refreshed from whatever the getter now returns.
                this.OnPropertyChanged(nameof(ExternalData));
                this.OnExternalDataChanged();
            }
        }

        /// <summary>
        /// 外部数据文件名
        /// </summary>
        public override string ExternalDataFileName
        {
            get
            {
                // The file name is kept on the parent alongside the table it describes.
                return this.Parent?.ExternalDataFileName;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.ExternalDataFileName = value;

                this.OnPropertyChanged(nameof(ExternalDataFileName));
            }
        }



        public override List<double> FontSizes
        {
            get
            {
                // A new list is built on every read from the document's default sizes, keeping
                // only sizes inside the element minimum and maximum, both inclusive. For example,
                // with limits 6 and 72, a default of 5 is dropped and 72 is kept.
                _fontSizes = new List<double>();
                foreach (var fontSize in DocumentViewModel.DefFontSizes)
                {
                    if (fontSize >= ElementMinFontSize && fontSize <= ElementMaxFontSize)
                        _fontSizes.Add(fontSize);
                }
                return _fontSizes;
            }
        }

        /// <summary>
        /// 完成创建元素回调
        /// </summary>
        /// <param name="rect"></param>
        public override void DrawCompleted(Rect rect)
        {
            // Returns at once unless an element is being drawn. The element is placed at the drawn
            // rectangle and then sized in stages, before it is clamped, recorded for undo and
            // selected. The stages are: the larger of drawn and own size, per-type defaults for a
            // click, text measurement for fixed or fill text, and auto-width defaults for
            // barcodes.
            if (this.DrawingElement == null)
                return;

            // Clears the existing selection so that only the new element ends up selected.
            this.CancelSelect();

            this.DrawingElement.Left = rect.X;
            this.DrawingElement.Top = rect.Y;

            var originalWidth = rect.Width;
            var originalHeight = rect.Height;

            // The element is never shrunk below its current size; the drawn rectangle can only
            // enlarge it.
            if (this.DrawingElement.Width > originalWidth)
                originalWidth = this.DrawingElement.Width;
            if (this.DrawingElement.Height > originalHeight)
                originalHeight = this.DrawingElement.Height;

            double newWidth = originalWidth, newHeight = originalHeight;

            // Both sides under 3 is treated as a click, not a drag, so a default size is chosen.
            // Height is the paragraph height minus the top and bottom content margins, and width
            // is derived from it by type. With height 10, an ellipse is 12 wide, a square
            // rectangle 10, and a barcode 16 capped at the content area width.
            if(originalWidth < 3 && originalHeight < 3)
            {
                // The larger paragraph side is used for date-time elements (60 percent) and text
                // elements (40 percent).
                var size = Width > Height ? Width : Height;
                newHeight = Height - this.ContentMargin.Top - this.ContentMargin.Bottom;

                //使用默认大小
                if (this.DrawingElement is LineViewModel)
                {
                    // Lines span 30 percent of the paragraph width and are as thick as the element
                    // border.
                    newWidth = Width * 0.3;
                    newHeight = this.GetElementBorderThickness();
                }
                else if(this.DrawingElement is EllipseViewModel)
                {
                    var ellipse = this.DrawingElement as EllipseViewModel;
                    if (ellipse.EllipseType == Norlenex.Documents.Elements.Paths.EllipseType.Ellipse)
                        newWidth = newHeight * 1.2;
                    else
                        newWidth = newHeight;
                }
                else if (this.DrawingElement is RectangleViewModel)
                {
                    if (this.DrawingElement.SizeType == Norlenex.Documents.Elements.SizeType.Square)
                        newWidth = newHeight;
                    else
                        newWidth = newHeight * 1.2;
                }
                else if (this.DrawingElement is RegularPolygonViewModel)
                {
                    newWidth = newHeight;
                }
                else if (this.DrawingElement is TableViewModel)
                {
                    newWidth = newHeight * 1.2;
                }
                else if (this.DrawingElement is DateTimeElementViewModel)
                {
                    newWidth = size * 0.6;
                }
                else if (this.DrawingElement is BarCodeViewModel)
                {
                    newWidth = newHeight * 1.6;
                    var newMaxWidth = this.GetContentAreaWidth();
                    if (newWidth > newMaxWidth)
                        newWidth = newMaxWidth;
                }
                else if (this.DrawingElement is TextElementViewModel)
                {
                    newWidth = size * 0.4;
                }
                else if(this.DrawingElement is ImageViewModel)
                {
                    var image = this.DrawingElement as ImageViewModel;
                    if(image.ImageSource != null)
                    {
                        if(image.ImageSource.Size.Width > 0)
                        {
                            // Keeps the image aspect ratio: a 200 by 100 image gives scale 0.5, so
                            // height 10 gives width 20. An image with no source, or with zero
                            // width, keeps the drawn width.
                            var scale = image.ImageSource.Size.Height * 1.0 / image.ImageSource.Size.Width;
                            newWidth = newHeight / scale;
                        }
                    }
                }
                else
                {
                    newWidth = newHeight;
                }
            }

            // Vertical text that cannot grow in width, or that fills its box, takes its width from
            // measuring its text.
            if (this.DrawingElement is TextElementViewModel)
            {
                var textElement = this.DrawingElement as TextElementViewModel;
                if(!textElement.CanUpdateWidth || textElement.IsFill)
                {
                    if(textElement.TextDirection == norlenex.Util.TextDirection.Vertical && textElement.Text != null)
                    {
                        newWidth = this.GetTextElementWidth(textElement);
                    }
                }
            }
            // Width is written here and again below. For horizontal text that cannot grow in
            // height, or that fills its box, the second write uses the measured value.
            this.DrawingElement.Width = newWidth;

            if (this.DrawingElement is TextElementViewModel)
            {
                var textElement = this.DrawingElement as TextElementViewModel;
                if (!textElement.CanUpdateHeight || textElement.IsFill)
                {
                    // Horizontal text, including the 180-degree form, is measured in two ways.
                    // Width is measured by passing 0 and the vertical direction to
                    // GetTextElementWidth, and height is measured with no height limit.
                    if (textElement.TextDirection == norlenex.Util.TextDirection.Horizontal || textElement.TextDirection == norlenex.Util.TextDirection.Horizontal180)
                    {
                        if (textElement.Text != null)
                        {
                            newWidth = this.GetTextElementWidth(textElement, 0, norlenex.Util.TextDirection.Vertical);
                            newHeight = this.GetTextElementHeight(textElement, double.MaxValue);
                        }
                    }
                }
            }

            if (this.DrawingElement is BarCodeViewModel)
            {
                var barCode = this.DrawingElement;
                // When the paragraph auto-sizes its width, a barcode gets half by a quarter of
                // DefaultAutoWidth, each capped to the content area. If DefaultAutoWidth were 40,
                // that would be 20 by 10. This replaces any size computed above.
                if (this.IsAutoWidth)
                {
                    var def = DefaultAutoWidth;
                    newWidth = def * 0.5;
                    newHeight = def * 0.25;
                    var maxWidth = this.GetContentAreaWidth();
                    var maxHeight = this.GetContentAreaHeight();
                    if (newWidth > maxWidth)
                        newWidth = maxWidth;
                    if (newHeight > maxHeight)
                        newHeight = maxHeight;
                }
            }

            this.DrawingElement.Width = newWidth;
            this.DrawingElement.Height = newHeight;

            // Pulls the element back inside the content area after its final size is known.
            this.ClampElementToContentArea(this.DrawingElement);

            // Adding the element is recorded as a collection operation so it can be undone.
            var operation = new UpdateCollectionOperation(this);
            operation.NewItems.Add(this.DrawingElement);
            this.AddOperationRecord(operation);

            // Places the new element above every existing element before it is announced as added
            // and selected.
            this.DrawingElement.ZIndex = this.GetMaxZindex();
            this.DrawingElement.OnAddToDocument();
            this.DrawingElement.IsSelected = true;
            // Clearing DrawingElement ends the drawing; a later call without a new element returns
            // at the top.
            this.DrawingElement = null;
        }




        /// <summary>
        /// 更新布局发生
        /// </summary>
        public override void UpdateLayout()
        {
            // Only auto-sized paragraphs resize; the content notifications at the end are raised
            // in every case. Elements bound to external data that are empty text in print view or
            // preview are skipped unless they are width-based, so blank fields do not enlarge the
            // label.
            if (this.IsAutoHeight || this.IsAutoWidth)
            {

                // Extremes start at opposite ends so the first element sets them. Only right and
                // bottom are used in the sizing below.
                var visualLeft = Double.MaxValue;
                var visualRight = 0.0;
                var visualTop = Double.MaxValue;
                var visualBottom = 0.0;
                // ToList copies the collection first, so the loop is unaffected if the element
                // collection changes while it runs.
                foreach (var item in this.Elements.ToList())
                {
                    if (item is TextElementViewModel)
                    {
                        var textElement = item as TextElementViewModel;
                        if (textElement.HasExternalDataBinding)
                        {
                            if (!textElement.IsWidthBase)
                            {
                                if ((string.IsNullOrEmpty(textElement.Text)) && (this.IsPrintView || this.IsPreview))
                                    continue;
                            }
                        }
                    }
                    var rect = item.ActualRect;
                    if (rect.Right > visualRight)
                        visualRight = rect.Right;
                    if (rect.Bottom > visualBottom)
                        visualBottom = rect.Bottom;
                    if (rect.Left < visualLeft)
                        visualLeft = rect.Left;
                    if (rect.Top < visualTop)
                        visualTop = rect.Top;
                    
                }

                // Negative extremes are clamped to zero.
                if (visualLeft < 0)
                    visualLeft = 0.0;
                if (visualRight < 0)
                    visualRight = 0.0;
                if (visualTop < 0)
                    visualTop = 0.0;
                if (visualBottom < 0)
                    visualBottom = 0.0;


                // The recommended size is the leading content margin plus the far edge of the
                // elements plus the trailing recommended padding. For example, margin 2, right
                // edge 30 and padding 3 give width 35.
                double recWidth = this.ContentMargin.Left + visualRight + RecommendPadding.Right;
                double recHeight = this.ContentMargin.Top + visualBottom + RecommendPadding.Bottom;
                // When paper and document direction disagree (landscape paper with a vertical
                // document, or portrait paper with a horizontal one), the recommended width and
                // height are swapped.
                if ((PaperDirection == norlenex.Print.PaperDirection.Landscape && DocumentDirection == Norlenex.Documents.DocumentDirection.Vertical)||(PaperDirection == norlenex.Print.PaperDirection.Portrait && DocumentDirection == Norlenex.Documents.DocumentDirection.Horizontal))
                {
                    var tw = recWidth;
                    recWidth = recHeight;
                    recHeight = tw;
                }

                if (this.IsAutoWidth)
                {
                    // An empty paragraph falls back to the default width. Otherwise the
                    // recommended width is clamped to the min and max auto width, so 350 with a
                    // max of 300 becomes 300.
                    if (this.Elements.Count == 0)
                    {
                        this.Width = DefaultAutoWidth;
                    }
                    else
                    {
                        if (recWidth < this.MinAutoWidth)
                            recWidth = this.MinAutoWidth;
                        if (recWidth > this.MaxAutoWidth)
                            recWidth = this.MaxAutoWidth;

                        this.Width = recWidth;
                    }
                }
                if (this.IsAutoHeight)
                {
                    // Height follows the same rule, with its own default and limits.
                    if (this.Elements.Count == 0)
                    {
                        this.Height = DefaultAutoHeight;
                    }
                    else
                    {
                        if (recHeight < this.MinAutoHeight)
                            recHeight = this.MinAutoHeight;
                        if (recHeight > this.MaxAutoHeight)
                            recHeight = this.MaxAutoHeight;

                        this.Height = recHeight;
                    }
                }
                // Render and edit sizes are re-announced after a resize so views pick up the new
                // Width and Height.
                this.OnPropertyChanged(nameof(RenderWidth));
                this.OnPropertyChanged(nameof(RenderHeight));
                this.OnPropertyChanged(nameof(EditWidth));
                this.OnPropertyChanged(nameof(EditHeight));
            }

            this.OnPropertyChanged(nameof(ContentBounds));
            this.OnPropertyChanged(nameof(ContentMargin));
            this.OnPropertyChanged(nameof(BorderMargin));
            this.OnPropertyChanged(nameof(VisualContentHeight));
            this.OnPropertyChanged(nameof(VisualContentWidth));
        }

        /// <summary>
        /// 最小打印预览宽度(单位mm)
        /// </summary>
        public override double MinAutoWidth
        {
            get
            {
                // Uses the series' minimum label width, or 5 when there is no series.
                if (this.PrinterSeries != null)
                    return this.PrinterSeries.MinLabelWidth;
                return 5;
            }
        }


        /// <summary>
        /// 当外部数据有变化
        /// </summary>
        public override void OnExternalDataChanged()
        {
            base.OnExternalDataChanged();

            // The page end follows the row count, so 12 rows set PageEndNumber to 12. With no
            // table it keeps its previous value.
            if(this.ExternalData != null && this.ExternalData.Rows != null)
            {
                this.PageEndNumber = this.ExternalData.Rows.Count;
            }
        }

        /// <summary>
        /// 打印系列(密封管、胶箱、密封带)
        /// </summary>
        public override PrinterSeries PrinterSeries
        {
            get
            {
                // Shared with the parent, like the printer and consumable properties below. A
                // parentless paragraph reads null and drops writes, but the change notification is
                // still raised.
                if (this.Parent != null)
                    return this.Parent.PrinterSeries;
                return null;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.PrinterSeries = value;
                
                this.OnPropertyChanged(nameof(PrinterSeries));
            }
        }

        /// <summary>
        /// 重新加载打印机
        /// </summary>
        protected override void ReloadPrinters()
        {

        }







        /// <summary>
        /// 巻の打印设备集合
        /// </summary>
        public override ObservableCollection<PrinterInfo> PrintersInfo
        {
            get
            {
                // The printer list and the selected printer belong to the parent label, so every
                // paragraph shows the same ones.
                if (this.Parent != null)
                    return this.Parent.PrintersInfo;
                return null;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.PrintersInfo = value;
                this.OnPropertyChanged(nameof(PrintersInfo));
            }
        }

        /// <summary>
        /// 巻の选定的打印设备
        /// </summary>
        public override PrinterInfo SelectedPrinterInfo
        {
            get
            {
                if (this.Parent != null)
                    return this.Parent.SelectedPrinterInfo;
                return null;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.SelectedPrinterInfo = value;
                this.OnPropertyChanged(nameof(SelectedPrinterInfo));
            }
        }


        /// <summary>
        /// 选择的管子消耗品型号
        /// </summary>
        public override TubeConsumablesType SelectedTubeConsumablesType
        {
            get
            {
                if (this.Parent != null)
                    return this.Parent.SelectedTubeConsumablesType;
                return null;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.SelectedTubeConsumablesType = value;

                this.OnPropertyChanged(nameof(SelectedTubeConsumablesType));
            }
        }

        /// <summary>
        /// 管子消耗品规格
        /// </summary>
        public override NorlenexTubeConsumablesSpec SelectedTubeConsumablesSpec
        {
            get
            {
                if (this.Parent != null)
                    return this.Parent.SelectedTubeConsumablesSpec;
                return null;
            }
            set
            {
                if (this.Parent != null)
                    this.Parent.SelectedTubeConsumablesSpec = value;

                this.OnPropertyChanged(nameof(SelectedTubeConsumablesSpec));
            }
        }

        /// <summary>
        /// 最大打印预览宽度(单位mm)
        /// </summary>
        public override double MaxAutoWidth
        {
            get
            {
                // Uses the series' maximum label width, or DefaultMaxAutoWidth (300) when there is
                // no series.
                if (this.PrinterSeries != null)
                    return this.PrinterSeries.MaxLabelWidth;
                return DefaultMaxAutoWidth;
            }
        }

        /// <summary>
        /// 建议的安全区域
        /// </summary>
        public override Thickness RecommendPadding
        {
            get
            {
                // Starts with zero padding and a ratio of one; only a content border adds padding.
                Thickness contentPadding = new Thickness();
                var contentRatio = 1.0;
                if (this.ContentBorder != null)
                {
                    var ninePatchPadding = this.ContentBorder.NinePatchPadding;
                    contentPadding = this.ContentBorder.NinePatchPadding;
                    // If the border bitmap is taller than the content height times the visual
                    // scale, its padding is scaled down by that ratio. For example, content height
                    // 40 gives 472, so a 944-high bitmap halves the padding.
                    if (this.ContentBorder.OriginalBitmap != null)
                    {
                        var contentMaxHeight = (this.EditHeight - this.GetContentMarginTop() - this.GetContentMarginBottom()) * this.GetVisualScale();
                        if (this.ContentBorder.OriginalBitmap.Size.Height > contentMaxHeight)
                        {
                            contentRatio = contentMaxHeight / this.ContentBorder.OriginalBitmap.Size.Height;
                        }
                    }
                }

                // Each side is the content margin plus the border padding, multiplied by the ratio
                // and divided by GetVisualScale.
                var left = this.GetContentMarginLeft() + contentPadding.Left * contentRatio / GetVisualScale();
                var top = this.GetContentMarginTop() + contentPadding.Top * contentRatio / GetVisualScale();
                var right = this.GetContentMarginRight() + contentPadding.Right * contentRatio / GetVisualScale();
                var bottom = this.GetContentMarginBottom() + contentPadding.Bottom * contentRatio / GetVisualScale();
                // For a vertical document the sides are rotated: left takes the bottom value, top
                // takes left, right takes top, and bottom takes right.
                if (this.IsDocumentDirectionEnabled && this.DocumentDirection == Norlenex.Documents.DocumentDirection.Vertical)
                {
                    return new Thickness(bottom, left, top, right);
                }
                return new Thickness(left, top, right, bottom);
            }
        }

        /// <summary>
        /// 内容空间偏移
        /// </summary>
        public override Thickness BorderMargin
        {
            get
            {
                // Returns the base class ContentMargin.
                return base.ContentMargin;
            }
        }

        /// <summary>
        /// 内容打印区域
        /// </summary>
        public override Geometry ContentBounds
        {
            get
            {
                // With a printer series, the area is the render size inset by the recommended
                // padding. When direction is enabled, horizontal documents cap height and vertical
                // ones cap width at the series' maximum label width, centred. For example, render
                // height 40 and max 24 give height 24 at top 8. Negative sizes become zero, and
                // without a series the base bounds are used.
                if (this.PrinterSeries != null)
                {
                    var contentMargin = RecommendPadding;
                    var left = contentMargin.Left;
                    var top = contentMargin.Top;
                    var right = this.RenderWidth - contentMargin.Right;
                    var bottom = this.RenderHeight - contentMargin.Bottom;
                    var recWidth = right - left;
                    var recHeight = bottom - top;
                    int maxPintWidth = this.PrinterSeries.MaxLabelWidth;
                    if (this.IsDocumentDirectionEnabled)
                    {
                        if (this.DocumentDirection == Norlenex.Documents.DocumentDirection.Horizontal)
                        {
                            if (recHeight > maxPintWidth)
                            {
                                recHeight = maxPintWidth;
                                top = (this.RenderHeight - recHeight) / 2;
                            }
                        }
                        else
                        {
                            if (recWidth > maxPintWidth)
                            {
                                recWidth = maxPintWidth;
                                left = (this.RenderWidth - recWidth) / 2;
                            }
                        }
                    }
                    if (recWidth < 0)
                        recWidth = 0;
                    if (recHeight < 0)
                        recHeight = 0;
                    return new RectangleGeometry() { Rect = new Rect(left, top, recWidth, recHeight) };
                }
                return base.ContentBounds;
            }
        }

        public override PrinterSeriesType GetPrinterSeriesType()
        {
            // Asks the parent; this needs Parent to be set.
            return this.Parent.GetPrinterSeriesType();
        }
    }
}
