/*
 * Builds an RFID label from a server template and shows it in a preview; on confirmation, the
 * label is handed to the application view model. The constructor only stores the caller's
 * arguments. The Loaded handler then fetches the first template for the consumable identifier and
 * maps its settings into a new LabelInfo. It also applies printer series size and margin rules and
 * keeps the resulting CreateLabelViewModel in a field. SurePrint_Click reads that field, so it
 * depends on Loaded having run first. If the server returns no template, the window closes before
 * any view model exists.
 */
using DeepCopy;
using Print.Series;
using Norlenex.Cloud;
using Norlenex.Documents;
using Norlenex.Templates;
using Norlenex.ViewModels;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Utils;
using WPF.Windows;

namespace Norlenex.Views.Dialog
{
    /// <summary>
    /// RFIDTemplateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RFIDTemplateDialog : SimpleWindow
    {
        /// <summary>
        /// When this is null, or names a series missing from AppViewModel.PrinterSeriesList, the
        /// printer series chosen by CreateLabelViewModel is kept.
        /// </summary>
        private PrinterSeriesType? seriesType;
        private string consumableId;
        private string printName;
        /// <summary>
        /// Chooses what SurePrint_Click does with the built label: true adds it through AddLabel,
        /// false opens it through OpenFirstNotCanEditProperty.
        /// </summary>
        private bool needCreatedNew;
        /// <summary>
        /// Stays null until the Loaded handler finds a template; while null, confirming just closes
        /// the dialog with a true result.
        /// </summary>
        private CreateLabelViewModel _labelViewModel;
        private LabelInfo newLabel;


        /// <summary>
        /// 创建一个默认的RFIDTemplateDialog
        /// </summary>
        public RFIDTemplateDialog(PrinterSeriesType? SeriesType, string PrintName, string ConsumableId, bool NeedCreatedNew)
        {
            consumableId = DeepCopier.Copy(ConsumableId);
            seriesType = SeriesType;
            printName = PrintName;
            needCreatedNew = NeedCreatedNew;
            // The fields are assigned before the XAML is initialised, so they are available when
            // the Loaded handler reads them.
            InitializeComponent();
        }
        private void SurePrint_Click(object sender, RoutedEventArgs e)
        {
            if (_labelViewModel != null)
            {
                if (needCreatedNew)
                {
                    AppViewModel.Instance.AddLabel(_labelViewModel, false);
                }
                else
                {
                    AppViewModel.Instance.OpenFirstNotCanEditProperty(_labelViewModel);
                }
            }
            // DialogResult can only be set on a window opened with ShowDialog; true tells that
            // caller the label was accepted.
            DialogResult = true;
            Close();
        }

        private void SimpleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler only does its work when the window reports itself as loaded.
            if (IsLoaded)
            {
                #region 设置打印名称和打印预览的控件数据上下文
                txtPrintName.Text = printName;
                #endregion
                #region 设置打印预览的打印模板或默认
                // Only the first entry of the returned list is used, even if several templates
                // match the identifier.
                var result = TemplateApi.GetRFIDtemplateByConsumableIdentification(consumableId);
                // A null result, null data or an empty list all close the window, so no preview or
                // view model is created.
                if (result != null && result.Data != null && result.Data.Count > 0)
                {
                    Template template = result.Data[0];
                    newLabel = new LabelInfo();
                    newLabel.ClientType = ClientType.Web;
                    // These numeric template fields are cast directly to enums, so any value the
                    // server sends passes through unchecked.
                    newLabel.PaperGapTye = (global::Print.PaperGapType)template.paper_type;
                    newLabel.PrintDirection = (global::Print.PrintDirection)template.print_direction;
                    newLabel.OffsetX = template.offset_x;
                    newLabel.OffsetY = template.offset_y;
                    //速度、浓度、镜像
                    newLabel.PrintSpeed = template.print_speed;
                    newLabel.PrintDensity = template.print_concentration;
                    newLabel.MirrorType = (Norlenex.Documents.MirrorType)template.mirrorLabelType;


                    #region 设置格式和内容
                    if (!string.IsNullOrWhiteSpace(template.templateContent))
                    {
                        // Any failure while deserialising or copying is swallowed, and newLabel
                        // keeps only the fields already set above.
                        try
                        {
                            TemplateExtent data = JsonUtil.Deserialize<TemplateExtent>(template.templateContent);
                            if (data != null)
                            {
                                Type labelInfoType = typeof(LabelInfo);
                                // Copies each readable TemplateExtent property onto a LabelInfo
                                // property with the same name. A property is skipped unless the
                                // target exists, is writable and has exactly the same type. For
                                // example, an int source paired with an int? target is skipped.
                                foreach (var sourceProperty in typeof(TemplateExtent).GetProperties().Where(t => t.CanRead))
                                {
                                    var targetProperty = labelInfoType.GetProperty(sourceProperty.Name);
                                    if (targetProperty != null && targetProperty.PropertyType == sourceProperty.PropertyType && targetProperty.CanWrite)
                                    {
                                        targetProperty.SetValue(newLabel, sourceProperty.GetValue(data, null), null);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    #endregion
                    // The name is set after the reflection copy, so any Name carried in the
                    // template content is replaced by a fresh title.
                    newLabel.Name = AppViewModel.Instance.GetNewTitle();
                    // CanEditProperty is false, so the label is created with its properties
                    // locked.
                    _labelViewModel = new CreateLabelViewModel(newLabel, null) { CanEditProperty = false };
                    #region 设置打印机的型号
                    {
                        // The template size may be null; the checks below then fall back to auto
                        // sizing or the series default.
                        _labelViewModel.CreateWidth = template.width;
                        _labelViewModel.CreateHeight = template.height;
                        var curSeriesType = seriesType;
                        if (curSeriesType.HasValue)
                        {
                            var series = AppViewModel.PrinterSeriesList.FirstOrDefault(s => s.PrinterSeriesType == curSeriesType.Value);
                            if (series != null)
                            {
                                _labelViewModel.PrinterSeries = series;
                            }
                        }
                        bool needReset = true;
                        // A missing width becomes auto width when the view model allows it;
                        // otherwise it takes the printer series default width. The height below
                        // follows the same rule.
                        if (!_labelViewModel.CreateWidth.HasValue)
                        {
                            if (_labelViewModel.IsAutoWidthEnabled)
                            {
                                _labelViewModel.IsAutoWidth = true;
                            }
                            else
                            {
                                _labelViewModel.CreateWidth = _labelViewModel.PrinterSeries.DefaultWidth;
                            }
                        }
                        if (!_labelViewModel.CreateHeight.HasValue)
                        {
                            if (_labelViewModel.IsAutoHeightEnabled)
                            {
                                _labelViewModel.IsAutoHeight = true;
                            }
                            else
                            {
                                _labelViewModel.CreateHeight = _labelViewModel.PrinterSeries.DefaultHeight;
                            }
                        }
                        // For tube marking and TF980 series, an out-of-range margin is reset to
                        // the series default; for example, with min 0, max 5 and a margin of 8,
                        // the margin becomes DefaultMargin. Every other series is set to the view
                        // model's MinPageMargin.
                        if (_labelViewModel.IsContentMarginEnabled)
                        {
                            if (_labelViewModel.IsTubeMarkingSeries|| _labelViewModel.IsUsbNetTF980Series)
                            {
                                if (_labelViewModel.PageMargin > _labelViewModel.PrinterSeries.MaxPageMargin ||
                                    _labelViewModel.PageMargin < _labelViewModel.PrinterSeries.MinPageMargin)
                                {
                                    _labelViewModel.PageMargin = _labelViewModel.PrinterSeries.DefaultMargin;
                                }
                            }
                            else
                            {
                                _labelViewModel.PageMargin = _labelViewModel.MinPageMargin;
                            }
                        }

                    #endregion

                    #region 目前只有一个版本 初始化SeriesID，如果是-1，则初始化成1
                    // An empty SeriesID or the value "-1" is normalised to "1".
                    if (string.IsNullOrWhiteSpace(_labelViewModel.Model.SeriesID) || _labelViewModel.Model.SeriesID == (-1).ToString())
                        _labelViewModel.Model.SeriesID = 1.ToString();
                    #endregion

                    #region pnb220特殊处理，默认边距是10
                    // These fixed margins run after the range logic above, so PNB220 always ends
                    // with 10 and PNB250 with 5.
                    if (_labelViewModel.PrinterSeries != null && _labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.PNB220)
                    {
                        _labelViewModel.PageMargin = 10;
                    }
                    #endregion

                    #region PNB-250
                    if (_labelViewModel.PrinterSeries != null && _labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.PNB250)
                    {
                        _labelViewModel.PageMargin = 5;
                    }
                    #endregion

                    LogUtil.Debug($"CreateLabel>PrintMode：{AppViewModel.Instance.PrintMode}");
                    #region 联网标签机跟管式标拓
                    if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
                    {
                        if (!needReset)
                        {
                            _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = true;
                        }
                        // If the message box returns false, the handler returns before the
                        // preview's DataContext is set, and the window stays open without a bound
                        // preview.
                        if (!_labelViewModel.ShowFollewMachineTubeConsumablesSpecMessageBox(true))
                        {
                            return;
                        }
                        _labelViewModel.TubeMarkingInitialize(needReset);
                        _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = false;
                        if (needReset)
                        {
                            // Pushes the label-level size, auto flags and margin into every
                            // paragraph so that each paragraph matches the label.
                            foreach (ParagraphViewModel p in _labelViewModel.Paragraphs)
                            {
                                p.IsAutoWidth = _labelViewModel.IsAutoWidth;
                                p.CreateWidth = _labelViewModel.CreateWidth;
                                p.Width = _labelViewModel.Width;
                                p.IsAutoHeight = _labelViewModel.IsAutoHeight;
                                p.CreateHeight = _labelViewModel.CreateHeight;
                                p.Height = _labelViewModel.Height;
                                p.PageMargin = _labelViewModel.PageMargin;
                            }
                        }


                        // SelectedParagraph can be null, and then no layout update is made.
                        _labelViewModel.SelectedParagraph?.UpdateLayout();
                    }
                    #endregion
                    }
                    // Binding the preview here is what lets the label appear in the dialog.
                    previewControl.DataContext = _labelViewModel;
                }
                else
                    this.Close();
                #endregion
            }
        }

        private void CancelPrint_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult means a ShowDialog caller receives false, and
            // the built view model is not added or opened.
            this.Close();
        }
    }
}
