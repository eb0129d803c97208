/*
 * A dialog that looks up the RFID templates for a consumable identification through TemplateApi
 * when it loads and turns the first one into a LabelInfo wrapped in a CreateLabelViewModel. That
 * view model is configured with the template's size, the printer series passed in, margins and,
 * for tube-marking series, paragraph sizing, and is then shown in previewControl. The confirm
 * handler passes the shared _labelViewModel to AppViewModel, either as a new label or through
 * OpenFirstNotCanEditProperty. The cancel handler and every failed load path close the dialog
 * without handing anything over.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Print.Series;
using Norlenex.Templates;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;
using System.Reflection;
using System.Linq;
using Avalonia.Interactivity;
using Norlenex.Document.Views.Documents;
using Norlenex.Documents;
using Log = norlenex.Util.Log;

namespace norlenex.Editor
{
    public partial class RFIDTemplateDialog : SimpleWindow
    {
        PrinterSeriesType? seriesType;
        string consumableId;
        string printName;
        /// <summary>
        /// Chooses the confirm path: true calls AppViewModel.AddLabel, false calls
        /// OpenFirstNotCanEditProperty.
        /// </summary>
        bool needCreatedNew = false;
        LabelInfo newLabel = null;
        /// <summary>
        /// Set only by the Loaded handler when a template is found, and reset to null when the tube
        /// spec prompt is declined; SurePrint_Click hands it over only when it is non-null.
        /// </summary>
        CreateLabelViewModel _labelViewModel = null;
        public RFIDTemplateDialog(PrinterSeriesType? SeriesType, string PrintName,string ConsumableId,bool NeedCreatedNew)
        {
            consumableId = DeepCopier.Copy(ConsumableId);
            seriesType = SeriesType;
            printName = PrintName;
            this.needCreatedNew = NeedCreatedNew;
            this.InitializeComponent();
        }

        /// <summary>
        /// Closes with a true result even when no view model was built, so the caller cannot tell
        /// from the result alone whether a label was handed over.
        /// </summary>
        private void SurePrint_Click(object sender, RoutedEventArgs e)
        {
            if (_labelViewModel != null)
            {
                if (needCreatedNew)
                {
                    AppViewModel.Instance.AddLabel(_labelViewModel);
                }
                else 
                {
                    AppViewModel.Instance.OpenFirstNotCanEditProperty(_labelViewModel);
                }
            }
            this.Close(true);
        }

        /// <summary>
        /// Builds the whole preview state in one pass; the IsLoaded guard skips the work if the
        /// event arrives before the window counts as loaded.
        /// </summary>
        private void SimpleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                txtPrintName.Text = printName;
                // Only the first entry of the returned list is used; any other templates are
                // ignored.
                Response<List<Template>> OutTemplate = TemplateApi.GetRFIDtemplateByConsumableIdentification(consumableId);
                // A null response, null data or an empty list closes the dialog with no result.
                if (OutTemplate != null && OutTemplate.Data != null && OutTemplate.Data.Count > 0)
                {
                    Template getTem = OutTemplate.Data[0];

                    newLabel = new LabelInfo();
                    newLabel.ClientType = ClientType.TubeMarking;
                    // These are plain C# enum casts, so a template number outside the enum's
                    // defined members is still stored rather than rejected.
                    newLabel.PaperGapTye = (PaperGapType)getTem.paper_type;
                    newLabel.PrintDirection = (PrintDirection)getTem.print_direction;
                    newLabel.OffsetX = getTem.offset_x;
                    newLabel.OffsetY = getTem.offset_y;
                    newLabel.PrintSpeed = getTem.print_speed;
                    newLabel.PrintDensity = getTem.print_concentration;
                    newLabel.MirrorType = (MirrorType)getTem.mirrorLabelType;
                    
                    // Optional JSON in templateContent overlays extra settings on top of the
                    // fields already copied above.
                    if (!string.IsNullOrWhiteSpace(getTem.templateContent))
                    {
                        try
                        {
                            TemplateExtent? getTTE = JsonUtil.Deserialize<TemplateExtent>(getTem.templateContent);
                            if (getTTE != null)
                            {
                                Type objType = typeof(LabelInfo);
                                // Copies by reflection: each readable TemplateExtent property is
                                // written to the LabelInfo property of the same name only when
                                // that property is writable and has exactly the same type. For
                                // example, a property that is int on one side and double on the
                                // other is skipped. A null value on TemplateExtent is still copied
                                // and replaces what was there.
                                foreach (PropertyInfo item in typeof(TemplateExtent).GetProperties().Where(t => t.CanRead))
                                {
                                    PropertyInfo? SelectProper = objType.GetProperty(item.Name);
                                    if (SelectProper != null && SelectProper.PropertyType == item.PropertyType && SelectProper.CanWrite)
                                    {
                                        SelectProper.SetValue(newLabel, item.GetValue(getTTE));
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    newLabel.Name = AppViewModel.Instance.GetNewTitle();
                    // The view model is built with CanEditProperty off; this is the state
                    // OpenFirstNotCanEditProperty receives on confirm.
                    _labelViewModel = new CreateLabelViewModel(newLabel) { CanEditProperty = false };
                    _labelViewModel.CreateWidth = getTem.width;
                    _labelViewModel.CreateHeight = getTem.height;
                    // With no series given, the view model keeps whatever PrinterSeries it starts
                    // with.
                    if (seriesType != null) 
                    {
                        var selSeries = AppViewModel.PrinterSeriesList.FirstOrDefault(s => s.PrinterSeriesType == seriesType.Value);
                        if (selSeries != null) 
                        {
                            _labelViewModel.PrinterSeries = selSeries;
                        }
                    }
                    bool newDocument = true;
                    // A missing template width becomes auto width where the view model allows it;
                    // otherwise it becomes the series default width. Height below follows the same
                    // rule.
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
                    // Tube-marking and TF980 series keep their margin only while it lies within
                    // the series range. With a range of 0 to 5, for example, a margin of 8 is
                    // reset to DefaultMargin. Other series always take the view model's minimum
                    // margin.
                    if (_labelViewModel.IsContentMarginEnabled)
                    {
                        if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
                        {
                            if (_labelViewModel.PageMargin > _labelViewModel.PrinterSeries.MaxPageMargin || _labelViewModel.PageMargin < _labelViewModel.PrinterSeries.MinPageMargin)
                            {
                                _labelViewModel.PageMargin = _labelViewModel.PrinterSeries.DefaultMargin;
                            }
                        }
                        else
                        {
                            _labelViewModel.PageMargin = _labelViewModel.MinPageMargin;
                        }
                    }
                    // A blank SeriesID or the string "-1" is replaced with the numeric string of
                    // FuturePrinterSeries.
                    if (string.IsNullOrWhiteSpace(_labelViewModel.Model.SeriesID) || _labelViewModel.Model.SeriesID == (-1).ToString())
                    {
                        _labelViewModel.Model.SeriesID = ((int)PrinterSeriesType.FuturePrinterSeries).ToString();
                    }

                    // These fixed margins for cn980 and t20 run after the range check above and
                    // override whatever it chose.
                    if (_labelViewModel.PrinterSeries != null && _labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.cn980)
                    {
                        //980预览边框显示
                        _labelViewModel.PageMargin = 10;
                    }
                    if (_labelViewModel.PrinterSeries != null && _labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.t20)
                    {
                        _labelViewModel.PageMargin = 5;
                    }

                    Log.Debug($"CreateLabel>PrintMode：{AppViewModel.Instance.PrintMode}");

                    if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
                    {
                        if (!newDocument)
                        {
                            _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = true;
                        }
                        // Declining here clears the label and closes the dialog with no result.
                        if (!_labelViewModel.ShowFollewMachineTubeConsumablesSpecMessageBox(true))
                        {
                            _labelViewModel = null;
                            Close();
                            return;
                        }
                        _labelViewModel.TubeMarkingInitialize(newDocument);
                        // The spec flag is cleared again once initialization is done.
                        _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = false;
                        if (newDocument)
                        {
                            // Copies the label's final sizing and margin onto each paragraph so
                            // the paragraphs match the label sizes settled above.
                            foreach (var item in _labelViewModel.Paragraphs)
                            {
                                item.IsAutoWidth = _labelViewModel.IsAutoWidth;
                                item.CreateWidth = _labelViewModel.CreateWidth;
                                item.Width = _labelViewModel.Width;
                                item.IsAutoHeight = _labelViewModel.IsAutoHeight;
                                item.CreateHeight = _labelViewModel.CreateHeight;
                                item.Height = _labelViewModel.Height;
                                item.PageMargin = _labelViewModel.PageMargin;
                            }
                        }
                        // Refreshes the selected paragraph's layout after its size properties
                        // change; it does nothing when no paragraph is selected.
                        _labelViewModel.SelectedParagraph?.UpdateLayout();
                    }
                    // The preview binds only after all settings are applied, so it first renders
                    // the finished state.
                    this.previewControl.DataContext = _labelViewModel;
                }
                else {
                    Close();
                }
            }
        }

        /// <summary>
        /// Closes without a result, and the built view model is never passed to AppViewModel.
        /// </summary>
        private void CancelPrint_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
