/*
 * Converts label templates between three shapes: the editor's LabelInfo model with its
 * DocumentElement objects, the flat Mobile.Template whose elements are TemplateElement records
 * held as JSON strings, and the web API Template model. ToTemplate(LabelInfo) packs page settings
 * into an ExtentInfo JSON string and turns each element through ConvertToElement, and each tube
 * paragraph through ToParagraphInfo. ToLabelInfo reverses this through ConvertToDocumentElement,
 * ConvertToTableElement and ConvertToPathElement. For printer series outside the any-angle list,
 * elements rotated by 90 or 270 degrees are stored as their rotated bounding box and turned back
 * on load. The two API conversions copy fields one to one, and several conversions log failures
 * and return null or a partial result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Avalonia;
using Avalonia.Media;
using Codes;
using Codes.TwoDimensionalCodes;
using Norlenex.Documents;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.DateTimes;
using Norlenex.Documents.Elements.Image;
using Norlenex.Documents.Elements.Paths;
using Norlenex.WebApi;
using Utils;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.DateTimes;
using norlenex.Util;
using norlenex.util;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Image;
using Norlenex.Document.Views.Elements.Codes;
namespace Norlenex.Templates
{
    /// <summary>
    /// Every member is static; the series list below is the only field and nothing here writes to
    /// it, so conversions share no state between calls.
    /// </summary>
    public static class TemplateConvert
    {
        /// <summary>
        /// Series IDs are compared as strings, so a LabelInfo.SeriesID must equal "9" or "10"
        /// exactly to count as a member. Members keep 90 and 270 degree elements as they are
        /// instead of swapping width and height through Rotate.
        /// </summary>
        private static List<string> _enabledAnyAngleRotatePrinterSeriesList = new List<string> { 9.ToString(), 10.ToString() };

        #region 协议转换
        /// <summary>
        /// 模板转换，模板文件转协议模板
        /// </summary>
        /// <param name="labelInfo">模板文件</param>
        public static Norlenex.Templates.Mobile.Template ToTemplate(LabelInfo labelInfo)
        {
            // Fills the Base64 copy from the image path only when none is cached yet. This writes
            // back into the caller's LabelInfo, so the conversion changes its input as a side
            // effect.
            if (string.IsNullOrWhiteSpace(labelInfo.BackgroundImageBase64) && !string.IsNullOrWhiteSpace(labelInfo.BackgroundImage))
            {
                labelInfo.BackgroundImageBase64 = ImageUtil.ImageToBase64(labelInfo.BackgroundImage);
            }

            // Page-layout settings that the flat template has no columns for travel as one JSON
            // string in ExtentInfo. ToLabelInfo deserializes the same TemplateExtent and copies
            // each property back, so a property added here must also be read there.
            string extentInfoJsonString = JsonUtil.ToJsonString_IgnoreNull(new TemplateExtent()
            {
                IsAutoWidth = labelInfo.IsAutoWidth,
                IsAutoHeight = labelInfo.IsAutoHeight,
                PageMargin = labelInfo.PageMargin,
                MarginLeft = labelInfo.MarginLeft,
                MarginTop = labelInfo.MarginTop,
                MarginRight = labelInfo.MarginRight,
                MarginBottom = labelInfo.MarginBottom,
                DocumentDirection = labelInfo.DocumentDirection,
                DocumentShape = labelInfo.DocumentShape,
                PrintAndCarvingState = labelInfo.PrintAndCarvingState,
                IsAutoCut = labelInfo.IsAutoCut,
                DriverName = labelInfo.DriverName,
                RowCount = labelInfo.RowCount,
                ColumnCount = labelInfo.ColumnCount,
                RowSpace = labelInfo.RowSpace,
                ColumnSpace = labelInfo.ColumnSpace,
                RowColumnCombination = labelInfo.RowColumnCombination,
            });
            // Enums are stored as their int values, and density and speed pass through GetDensity
            // and GetSpeed, which rescale values above 20 and 5. tExcelState is 1 whenever
            // ExternalData is non-null, even if DataTableToString fails and yields an empty
            // string.
            Norlenex.Templates.Mobile.Template appTemplate = new Norlenex.Templates.Mobile.Template()
            {
                id = labelInfo.Guid,
                tName = labelInfo.Name,
                tBackgroundImage = labelInfo.BackgroundImage,
                tBackgroundImageBase64 = labelInfo.BackgroundImageBase64,
                tWidth = labelInfo.Width,
                tHeight = labelInfo.Height,
                tOffsetX = labelInfo.OffsetX,
                tOffsetY = labelInfo.OffsetY,
                tPreviewImage = labelInfo.PreviewImage,
                tPrintDirection = (int)labelInfo.PrintDirection,
                tPrintConcentration = GetDensity(labelInfo.PrintDensity),
                tPrintSpeed = GetSpeed(labelInfo.PrintSpeed),
                tPaperType = (int)labelInfo.PaperGapTye,
                tClientType = (int)labelInfo.ClientType,
                tailDirection = (int)labelInfo.TailDirection,
                tailLength = labelInfo.TailLength,
                cableLabel = BoolToInt(labelInfo.IsCable),
                tExcelContent = DataTableToString(labelInfo.ExternalData),
                tExcelState = labelInfo.ExternalData != null ? 1 : 0,
                tExcelName = labelInfo.ExternalDataFileName,
                ExtentInfo = extentInfoJsonString,
                mirrorLabelType = (int)labelInfo.MirrorType,
                series = labelInfo.SeriesID,
                updateTime = labelInfo.UpdateTime,
                orderNum = labelInfo.OrderIndex,
                createTime = labelInfo.CreateTime,
                tAutoIncreaseCount = labelInfo.AutoIncreaseCount,
                FilePath = labelInfo.FilePath,
                adaptationModel = labelInfo.AdaptationModel,
                arrayModel = labelInfo.ArrayModel,
                consumablesSpecId = labelInfo.TubeConsumablesSpecId,
                repeatNum = labelInfo.ParagraphRepeatCount,
                upLowBlankArea = labelInfo.UpLowBlankArea,
                templateVersion = labelInfo.Version
            };

            // For tube series the width mode is also written as fixedLength, with 0 for auto width
            // and 1 for fixed; ToLabelInfo lets this value override the IsAutoWidth read from
            // ExtentInfo.
            if (TemplateApi.IsTubeSeries(labelInfo.SeriesID))
            {
                appTemplate.fixedLength = labelInfo.IsAutoWidth ? 0 : 1;
            }

            // The content border, when present, is always the first entry and is converted without
            // the rotation swap, since a frame covering the page is not treated as a rotated
            // element.
            List<Norlenex.Templates.Mobile.TemplateElement> els = new List<Mobile.TemplateElement>();
            if (labelInfo.ContentBorder != null)
            {
                els.Add(ConvertToElement(labelInfo.ContentBorder, false));
            }

            // tContents is left unset when Elements is null, even if a content border was added to
            // els above, so the border is then not written.
            if (labelInfo.Elements != null)
            {
                foreach (Norlenex.Document.Views.DocumentElement item in labelInfo.Elements)
                {
                    // The rotation swap is turned off for series in the any-angle list; elements
                    // that fail to convert to a template record are dropped.
                    Norlenex.Templates.Mobile.TemplateElement element = ConvertToElement(item, !IsEnabledAnyAngleRotate(labelInfo.SeriesID));
                    if (element != null)
                    {
                        els.Add(element);
                    }
                }
                appTemplate.tContents = JsonUtil.ToJsonString_IgnoreNull(els);
            }

            // Each paragraph is itself a LabelInfo and is flattened with the page margin as left
            // offset and the top and bottom blank area as top offset, which ToLabelInfo subtracts
            // again on load.
            if (labelInfo.Paragraphs != null && labelInfo.Paragraphs.Count > 0)
            {
                List<Norlenex.WebApi.Model.ParagraphInfo> paragraphInfos = new List<Norlenex.WebApi.Model.ParagraphInfo>();
                foreach (var item in labelInfo.Paragraphs)
                {
                    // ToParagraphInfo adds these two margins to every element position, so
                    // positions in the stored paragraph content are relative to the full tube page
                    // rather than to the paragraph.
                    paragraphInfos.Add(ToParagraphInfo(item, labelInfo.PageMargin, labelInfo.UpLowBlankArea));
                }
                appTemplate.templateTubeParagraph = paragraphInfos;
                // Casting truncates toward zero, so a width of 45.7 is stored as 45 and a margin
                // of 2.9 as 2; the fractional part is lost in both fields.
                appTemplate.fullParagraphLength = (int)labelInfo.Width;
                appTemplate.fullParagraphBlankArea = (int)labelInfo.PageMargin;
            }
            return appTemplate;
        }

        /// <summary>
        /// Builds one paragraph LabelInfo from its stored content, shifting each element back by
        /// the margins that ToParagraphInfo added. The loop retries the JSON parse after cleaning
        /// the string, and gives up after the third failure.
        /// </summary>
        private static LabelInfo ToLabelInfo(Norlenex.WebApi.Model.ParagraphInfo paragraphInfo, double marginLeft, double marginTop, double parentHeight = 0)
        {
            // Counts retries, not recursion depth: the while loop parses at most three times in
            // total.
            int recursionCount = 0;
            while (true)
            {
                try
                {
                    // paragraphType 1 means auto width and any other value fixed width, matching
                    // ToParagraphInfo, which writes 1 or 2. Height takes the parent template
                    // height when positive and otherwise 0.
                    LabelInfo labelInfo = new LabelInfo()
                    {
                        BackgroundImage = paragraphInfo.backgroundImage,
                        BackgroundImageBase64 = paragraphInfo.backgroundImageBase64,
                        PageMargin = paragraphInfo.blankArea,

                        PreviewImage = paragraphInfo.previewImage,
                        PreviewImageBase64 = paragraphInfo.previewImageBase64,
                        IsAutoWidth = paragraphInfo.paragraphType == 1,
                        Width = paragraphInfo.paragraphLength,
                        Height = parentHeight > 0 ? parentHeight : 0,
                        ParagraphRepeatCount = paragraphInfo.repeatNum,
                        PageStartIndex = paragraphInfo.pageNumStart,
                        PageEndIndex = paragraphInfo.pageNumEnd,
                    };

                    labelInfo.Elements = new List<DocumentElement>();
                    // Paragraph elements are always converted with the rotation swap, whatever the
                    // series; a null or unparsable content string throws and leads to the retry
                    // below.
                    foreach (var item in JsonUtil.Deserialize<List<Norlenex.Templates.Mobile.TemplateElement>>(paragraphInfo.content))
                    {
                        var documentElement = ConvertToDocumentElement(item, true);
                        if (documentElement != null)
                        {
                            // A content border is kept as the paragraph's frame and is not shifted
                            // by the margins, matching ToParagraphInfo, which adds no margins to
                            // it.
                            if (documentElement is ContentBorder)
                            {
                                labelInfo.ContentBorder = documentElement as ContentBorder;
                            }
                            else
                            {
                                // Undoes the offset added by ToParagraphInfo, so an element stored
                                // at left 18 with a left margin of 3 comes back at 15.
                                documentElement.Left -= marginLeft;
                                documentElement.Top -= marginTop;
                                labelInfo.Elements.Add(documentElement);
                            }
                        }
                    }

                    return labelInfo;
                }
                catch (Exception ex)
                {
                    // On failure the content is treated as JSON that was encoded a second time as
                    // a string, and the escaping is stripped before the next attempt.
                    if (recursionCount < 2)
                    {
                        // For example "[{\"type\":1}]" wrapped in quotes becomes "[{"type":1}]"
                        // once backslashes go, and then [{"type":1}] once the quote before the
                        // opening bracket and after the closing one are removed.
                        paragraphInfo.content = paragraphInfo.content.Replace("\\", "");
                        paragraphInfo.content = paragraphInfo.content.Replace("\"[", "[").Replace("]\"", "]");
                        recursionCount++;
                    }
                    else
                    {
                        // After two cleanup attempts the original exception is replaced by a
                        // generic one without the inner exception, so callers only see this
                        // message.
                        throw new Exception("ToLabelInfo方法出错");
                    }
                }
            }
        }

        /// <summary>
        /// Flattens one paragraph LabelInfo into the API paragraph record, adding the given margins
        /// to every element position so the stored coordinates are page-absolute. Elements must be
        /// non-null, because the serial-number scan reads it before any null check.
        /// </summary>
        private static Norlenex.WebApi.Model.ParagraphInfo ToParagraphInfo(LabelInfo labelInfo, double marginLeft, double marginTop)
        {
            // blankArea is truncated to int, alignment is always written as 0, and tSerialNumber
            // is 1 when at least one element is a SerialNumber.
            Norlenex.WebApi.Model.ParagraphInfo paragraphInfo = new WebApi.Model.ParagraphInfo()
            {
                backgroundImage = labelInfo.BackgroundImage,
                backgroundImageBase64 = labelInfo.BackgroundImageBase64,
                blankArea = (int)labelInfo.PageMargin,
                previewImage = labelInfo.PreviewImage,
                previewImageBase64 = labelInfo.PreviewImageBase64,
                paragraphType = labelInfo.IsAutoWidth ? 1 : 2,
                paragraphLength = labelInfo.Width,
                repeatNum = labelInfo.ParagraphRepeatCount,
                pageNumStart = labelInfo.PageStartIndex,
                pageNumEnd = labelInfo.PageEndIndex,
                alignment = 0,
                tSerialNumber = labelInfo.Elements.FirstOrDefault(e => e is Norlenex.Document.Views.Elements.SerialNumber) != null ? 1 : 0// 1：含有序列条码；0或者null：不含有序列条码

            };

            // Same ordering as in ToTemplate: the content border first and unrotated, then the
            // other elements.
            List<Norlenex.Templates.Mobile.TemplateElement> els = new List<Mobile.TemplateElement>();
            if (labelInfo.ContentBorder != null)
            {
                els.Add(ConvertToElement(labelInfo.ContentBorder, false));
            }

            if (labelInfo.Elements != null)
            {
                foreach (Norlenex.Document.Views.DocumentElement item in labelInfo.Elements)
                {
                    // The any-angle check uses this paragraph's own SeriesID, which can differ
                    // from the series of the whole template.
                    Norlenex.Templates.Mobile.TemplateElement element = ConvertToElement(item, !IsEnabledAnyAngleRotate(labelInfo.SeriesID));
                    if (element != null)
                    {
                        // Only elements are shifted; the content border above keeps its own
                        // coordinates.
                        element.left += marginLeft;
                        element.top += marginTop;
                        els.Add(element);
                    }
                }
                paragraphInfo.content = JsonUtil.ToJsonString_IgnoreNull(els);
            }

            return paragraphInfo;
        }
        /// <summary>
        /// 模板转换，协议模板文件转模板
        /// </summary>
        /// <param name="appTemplate">协议模板文件</param>
        public static LabelInfo ToLabelInfo(Norlenex.Templates.Mobile.Template appTemplate, bool isOld = false)
        {
            // A null template gives null, and any exception outside the two inner try blocks is
            // logged and also gives null rather than a partial label.
            if (appTemplate != null)
            {
                try
                {
                    // Integers are cast straight to enums, so an out-of-range number becomes an
                    // unnamed enum value rather than an error. Density and speed go through the
                    // same GetDensity and GetSpeed used on save, so a stored 60 would load as 9.
                    LabelInfo labelInfo = new LabelInfo()
                    {
                        Guid = appTemplate.id,
                        Name = appTemplate.tName,
                        BackgroundImage = appTemplate.tBackgroundImage,
                        BackgroundImageBase64 = appTemplate.tBackgroundImageBase64,
                        Width = appTemplate.tWidth,
                        Height = appTemplate.tHeight,
                        OffsetX = appTemplate.tOffsetX,
                        OffsetY = appTemplate.tOffsetY,

                        PreviewImage = appTemplate.tPreviewImage,
                        PrintDirection = (norlenex.Print.PrintDirection)appTemplate.tPrintDirection,
                        PrintDensity = GetDensity(appTemplate.tPrintConcentration),
                        PrintSpeed = GetSpeed(appTemplate.tPrintSpeed),
                        PaperGapTye = (norlenex.Print.PaperGapType)appTemplate.tPaperType,
                        ClientType = (Norlenex.WebApi.Model.ClientType)appTemplate.tClientType,
                        TailDirection = (TailDirection)appTemplate.tailDirection,
                        TailLength = appTemplate.tailLength,
                        IsCable = IntToBool(appTemplate.cableLabel),
                        ExternalData = StringToDataTable(appTemplate.tExcelContent),
                        ExternalDataFileName = appTemplate.tExcelName,
                        MirrorType = (MirrorType)appTemplate.mirrorLabelType,
                        SeriesID = appTemplate.series,
                        UpdateTime = appTemplate.updateTime,
                        OrderIndex = appTemplate.orderNum,
                        CreateTime = appTemplate.createTime,
                        AutoIncreaseCount = appTemplate.tAutoIncreaseCount,
                        FilePath = appTemplate.FilePath,
                        AdaptationModel = appTemplate.adaptationModel,
                        ArrayModel = appTemplate.arrayModel,
                        TubeConsumablesSpecId = appTemplate.consumablesSpecId,
                        ParagraphRepeatCount = appTemplate.repeatNum,
                        UpLowBlankArea = appTemplate.upLowBlankArea,
                        Version = appTemplate.templateVersion
                    };

                    // ExtentInfo values replace the defaults for these layout properties only when
                    // the JSON parses to a non-null object; a blank string keeps the defaults.
                    if (!string.IsNullOrWhiteSpace(appTemplate.ExtentInfo))
                    {
                        TemplateExtent templateExtent = JsonUtil.Deserialize<TemplateExtent>(appTemplate.ExtentInfo);
                        if (templateExtent != null)
                        {
                            labelInfo.IsAutoWidth = templateExtent.IsAutoWidth;
                            labelInfo.IsAutoHeight = templateExtent.IsAutoHeight;
                            labelInfo.PageMargin = templateExtent.PageMargin;
                            labelInfo.MarginLeft = templateExtent.MarginLeft;
                            labelInfo.MarginTop = templateExtent.MarginTop;
                            labelInfo.MarginRight = templateExtent.MarginRight;
                            labelInfo.MarginBottom = templateExtent.MarginBottom;
                            labelInfo.DocumentDirection = templateExtent.DocumentDirection;
                            labelInfo.DocumentShape = templateExtent.DocumentShape;
                            labelInfo.PrintAndCarvingState = templateExtent.PrintAndCarvingState;
                            labelInfo.IsAutoCut = templateExtent.IsAutoCut;
                            labelInfo.DriverName = templateExtent.DriverName;
                            labelInfo.RowCount = templateExtent.RowCount;
                            labelInfo.ColumnCount = templateExtent.ColumnCount;
                            labelInfo.RowSpace = templateExtent.RowSpace;
                            labelInfo.ColumnSpace = templateExtent.ColumnSpace;
                            labelInfo.RowColumnCombination = templateExtent.RowColumnCombination;
                        }
                    }

                    // Placed after the ExtentInfo copy on purpose: for tube series fixedLength
                    // wins, and 0 means auto width.
                    if (TemplateApi.IsTubeSeries(labelInfo.SeriesID))
                    {
                        labelInfo.IsAutoWidth = appTemplate.fixedLength == 0;
                    }

                    // Errors while reading elements are logged and the label is still returned
                    // with whatever elements were added before the failure.
                    if (!string.IsNullOrWhiteSpace(appTemplate.tContents))
                    {
                        try
                        {
                            List<Norlenex.Templates.Mobile.TemplateElement> templateElements = JsonUtil.Deserialize<List<Norlenex.Templates.Mobile.TemplateElement>>(appTemplate.tContents);
                            // The rotation swap runs only for templates not flagged as old and for
                            // series outside the any-angle list, matching the flag ToTemplate used
                            // when saving.
                            bool reTransfrom = !isOld;
                            if (reTransfrom && IsEnabledAnyAngleRotate(labelInfo.SeriesID))
                            {
                                reTransfrom = false;
                            }
                            foreach (var item in templateElements)
                            {
                                var documentElement = ConvertToDocumentElement(item, reTransfrom);
                                if (documentElement != null)
                                {
                                    // If several border records exist, the last one read becomes
                                    // the label's content border.
                                    if (documentElement is ContentBorder)
                                    {
                                        labelInfo.ContentBorder = documentElement as ContentBorder;
                                    }
                                    else
                                    {
                                        labelInfo.Elements.Add(documentElement);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }

                    // Paragraph errors are logged without failing the whole conversion; paragraphs
                    // read before the error stay in the list.
                    if (appTemplate.templateTubeParagraph != null)
                    {
                        try
                        {
                            var paragraphInfos = appTemplate.templateTubeParagraph;
                            labelInfo.Paragraphs = new List<LabelInfo>();
                            foreach (var paragraphInfo in paragraphInfos)
                            {
                                // The label's page margin from ExtentInfo, which ToParagraphInfo
                                // added, is used as the left margin (a template without ExtentInfo
                                // keeps the paragraph's own blankArea) and the template-wide
                                // upLowBlankArea as the top margin. The template height is passed
                                // so the paragraph gets the same height.
                                labelInfo.Paragraphs.Add(ToLabelInfo(paragraphInfo, string.IsNullOrWhiteSpace(appTemplate.ExtentInfo) ? paragraphInfo.blankArea : labelInfo.PageMargin, appTemplate.upLowBlankArea, appTemplate.tHeight));
                            }

                            // Tube templates store the full page length separately; when present
                            // it replaces the width taken from tWidth, and the page margin is
                            // replaced the same way below.
                            if (appTemplate.fullParagraphLength != null)
                            {
                                labelInfo.Width = appTemplate.fullParagraphLength.Value;
                            }

                            if (appTemplate.fullParagraphBlankArea != null)
                            {
                                labelInfo.PageMargin = appTemplate.fullParagraphBlankArea.Value;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }

                    return labelInfo;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            }

            return null;
        }

        #endregion

        #region WebAPI 转换
        /// <summary>
        /// 模板转换，API模板文件转协议模板
        /// </summary>
        /// <param name="apiTemplate">API模板文件</param>
        public static Norlenex.Templates.Mobile.Template ToTemplate(Norlenex.WebApi.Model.Template apiTemplate)
        {
            // Copies the API record field by field; element content, ExtentInfo, Excel data and
            // paragraphs stay as the strings and lists they already are. Only arrayModel changes
            // form, from a list of ints to a comma string through GetArrayString, so [3,5] becomes
            // "3,5,".
            Norlenex.Templates.Mobile.Template appTemplate = new Norlenex.Templates.Mobile.Template()
            {
                id = apiTemplate.template_id,
                tContents = apiTemplate.content,
                tName = apiTemplate.template_name,
                tBackgroundImage = apiTemplate.background_image,
                tBackgroundImageBase64 = apiTemplate.tempBitmap,
                tWidth = apiTemplate.width,
                tHeight = apiTemplate.height,
                tOffsetX = apiTemplate.offset_x,
                tOffsetY = apiTemplate.offset_y,

                tPreviewImage = apiTemplate.preview_image,
                tPrintDirection = apiTemplate.print_direction,
                tPrintConcentration = apiTemplate.print_concentration,
                tPrintSpeed = apiTemplate.print_speed,
                tPaperType = apiTemplate.paper_type,
                tGapLength = apiTemplate.gap_length,
                tClassificationId = apiTemplate.classification_id,
                tClientType = apiTemplate.client_type,
                tDownloadNum = apiTemplate.download_num,
                paperDirection = apiTemplate.paperDirection,
                tailDirection = apiTemplate.tailDirection,
                tailLength = apiTemplate.tailLength,
                proportion = apiTemplate.proportion,
                adaptationModel = apiTemplate.adaptationModel,
                arrayModel = GetArrayString(apiTemplate.arrayModel),
                cableLabel = apiTemplate.cableLabel,
                specificationType = apiTemplate.tSpecificationType,
                tTemplateIdentification = apiTemplate.tTemplateIdentification,
                tExcelContent = apiTemplate.tExcelContent,
                tExcelState = apiTemplate.tExcelState,
                tExcelName = apiTemplate.tExcelName,
                wdfcab = apiTemplate.wdfcab,
                ExtentInfo = apiTemplate.templateContent,
                mirrorLabelType = apiTemplate.mirrorLabelType,
                rfidMode = apiTemplate.rfidMode,
                rfidDataMode = apiTemplate.rfidDataMode,
                rfidDataStep = apiTemplate.rfidDataStep,
                rfidContent = apiTemplate.rfidContent,
                rfidDataSourceColIndex = apiTemplate.rfidDataSourceColIndex,
                rfidDataSourceColName = apiTemplate.rfidDataSourceColName,
                series = apiTemplate.series,
                fixedLength = apiTemplate.fixedLength,
                updateTime = apiTemplate.updateTime,
                alignment = apiTemplate.alignment,
                blankArea = apiTemplate.blankArea,
                orderNum = apiTemplate.order_num,
                tLanguageId = apiTemplate.tLanguageId,
                consumablesSpecId = apiTemplate.consumablesSpecId,
                repeatNum = apiTemplate.repeatNum,
                fullParagraphBlankArea = apiTemplate.fullParagraphBlankArea,
                fullParagraphLength = apiTemplate.fullParagraphLength,
                upLowBlankArea = apiTemplate.upLowBlankArea,
                templateVersion = apiTemplate.templateVersion,
                templateTubeParagraph = apiTemplate.templateTubeParagraph
            };
            // No validation or defaulting takes place; null fields in the API record stay null in
            // the result.
            return appTemplate;
        }
        /// <summary>
        /// 模板转换，协议模板文件转API模板
        /// </summary>
        /// <param name="appTemplate">协议模板文件</param>
        public static Norlenex.WebApi.Model.Template ToTemplate(Norlenex.Templates.Mobile.Template appTemplate)
        {
            // Inverse of the API-to-template copy: arrayModel is split back into ints with
            // GetIntList, and classification_id becomes a string, staying null when the nullable
            // ID has no value.
            Norlenex.WebApi.Model.Template apiTemplate = new Norlenex.WebApi.Model.Template()
            {
                template_id = appTemplate.id,
                content = appTemplate.tContents,
                template_name = appTemplate.tName,
                background_image = appTemplate.tBackgroundImage,
                tempBitmap = appTemplate.tBackgroundImageBase64,
                width = appTemplate.tWidth,
                height = appTemplate.tHeight,
                offset_x = appTemplate.tOffsetX,
                offset_y = appTemplate.tOffsetY,

                preview_image = appTemplate.tPreviewImage,
                print_direction = appTemplate.tPrintDirection,
                print_concentration = appTemplate.tPrintConcentration,
                print_speed = appTemplate.tPrintSpeed,
                paper_type = appTemplate.tPaperType,
                gap_length = appTemplate.tGapLength,
                classification_id = appTemplate.tClassificationId?.ToString(),
                client_type = appTemplate.tClientType,
                download_num = appTemplate.tDownloadNum,
                paperDirection = appTemplate.paperDirection,
                tailDirection = appTemplate.tailDirection,
                tailLength = appTemplate.tailLength,
                proportion = appTemplate.proportion,
                adaptationModel = appTemplate.adaptationModel,
                arrayModel = GetIntList(appTemplate.arrayModel),
                cableLabel = appTemplate.cableLabel,
                tSpecificationType = appTemplate.specificationType,
                tTemplateIdentification = appTemplate.tTemplateIdentification,
                tExcelContent = appTemplate.tExcelContent,
                tExcelState = appTemplate.tExcelState,
                tExcelName = appTemplate.tExcelName,
                wdfcab = appTemplate.wdfcab,
                templateContent = appTemplate.ExtentInfo,
                mirrorLabelType = appTemplate.mirrorLabelType,
                rfidMode = appTemplate.rfidMode,
                rfidDataMode = appTemplate.rfidDataMode,
                rfidDataStep = appTemplate.rfidDataStep,
                rfidContent = appTemplate.rfidContent,
                rfidDataSourceColIndex = appTemplate.rfidDataSourceColIndex,
                rfidDataSourceColName = appTemplate.rfidDataSourceColName,
                series = appTemplate.series,
                fixedLength = appTemplate.fixedLength,
                updateTime = appTemplate.updateTime,
                alignment = appTemplate.alignment,
                blankArea = appTemplate.blankArea,
                order_num = appTemplate.orderNum,
                tLanguageId = appTemplate.tLanguageId,
                consumablesSpecId = appTemplate.consumablesSpecId,
                repeatNum = appTemplate.repeatNum,
                fullParagraphBlankArea = appTemplate.fullParagraphBlankArea,
                fullParagraphLength = appTemplate.fullParagraphLength,
                upLowBlankArea = appTemplate.upLowBlankArea,
                templateVersion = appTemplate.templateVersion,
                templateTubeParagraph = appTemplate.templateTubeParagraph
            };
            return apiTemplate;
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// Membership test against the fixed series list; a null seriesID is simply not found.
        /// </summary>
        private static bool IsEnabledAnyAngleRotate(string seriesID)
        {
            return _enabledAnyAngleRotatePrinterSeriesList.Contains(seriesID);
        }

        /// <summary>
        /// Values above 20 are treated as a 0 to 100 scale and mapped onto 0 to 15; values of 20 or
        /// less pass through unchanged. The same function runs on save and on load.
        /// </summary>
        private static int GetDensity(int density)
        {
            if (density > 20)
            {
                // Math.Round rounds half to even by default, so 60 gives 9, 30 gives 4.5 and
                // rounds to 4, and 21 gives 3.15 and rounds to 3.
                return (int)Math.Round((double)density * 15 / 100);
            }
            return density;
        }

        /// <summary>
        /// Values above 5 are halved and rounded; values of 5 or less pass through. The same
        /// function runs on save and on load.
        /// </summary>
        private static int GetSpeed(int speed)
        {
            if (speed > 5)
            {
                // Half-to-even rounding gives 10 → 5, 7 → 3.5 → 4 and 9 → 4.5 → 4.
                return (int)Math.Round((double)speed * 5 / 10);
            }
            return speed;
        }

        /// <summary>
        /// Parses a comma-separated list into ints; a null or blank string gives an empty list, not
        /// null.
        /// </summary>
        private static List<int> GetIntList(string arrayString)
        {
            List<int> array = new List<int>();
            if (!string.IsNullOrWhiteSpace(arrayString))
            {
                // Empty entries are skipped and entries that fail int.TryParse are dropped, so
                // "1,,2,x" gives [1, 2] and the trailing comma written by GetArrayString does no
                // harm.
                string[] strs = arrayString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in strs)
                {
                    int num = 0;
                    if (int.TryParse(item, out num))
                    {
                        array.Add(num);
                    }
                }
            }
            return array;
        }
        /// <summary>
        /// Joins the ints with a comma after every item, so [1, 2] becomes "1,2,"; a null or empty
        /// list gives an empty string.
        /// </summary>
        private static string GetArrayString(List<int> array)
        {
            if (array == null || array.Count == 0)
            {
                return string.Empty;
            }
            var arrayString = string.Empty;
            foreach (var item in array)
            {
                // Plain string concatenation builds a new string on every item, which is fine for
                // the short lists this handles.
                arrayString += item.ToString() + ",";
            }
            return arrayString;
        }

        /// <summary>
        /// Serializes a DataTable as a JSON list of string lists: the first list holds column names
        /// and each later list one row's cells. StringToDataTable reads this layout back.
        /// </summary>
        private static string DataTableToString(System.Data.DataTable dataTable)
        {
            try
            {
                if (dataTable == null)
                {
                    return string.Empty;
                }

                List<List<string>> rows = new List<List<string>>();
                List<string> columns = new List<string>();
                // The header list is added before it is filled; the loop below appends to the same
                // list object, so it ends up holding the names.
                rows.Add(columns);
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    columns.Add(dataTable.Columns[i].ColumnName);
                }
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var cells = new List<string>();
                    var row = dataTable.Rows[i];
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        var value = row[j];
                        // Each cell is stored through ToString, so numbers and dates lose their
                        // type and come back as strings.
                        if (value != null)
                        {
                            cells.Add(value.ToString());
                        }
                        else
                        {
                            cells.Add(string.Empty);
                        }
                    }
                    rows.Add(cells);
                }
                // A table with columns Name and Qty and one row (A, 3) becomes
                // [["Name","Qty"],["A","3"]].
                return JsonUtil.ToJsonString(rows);
            }
            catch (Exception ex)
            {
                // A failure is logged and yields an empty string, the same result as a null table.
                LogUtil.Log(ex, "");
            }
            return string.Empty;
        }
        /// <summary>
        /// Rebuilds a DataTable from the list-of-lists JSON written by DataTableToString. Null or
        /// empty input, and JSON with no lists at all, give null; a header alone gives a table with
        /// columns and no rows.
        /// </summary>
        private static System.Data.DataTable StringToDataTable(string content)
        {
            try
            {
                if (string.IsNullOrEmpty(content))
                {
                    return null;
                }
                List<List<string>> rows = JsonUtil.Deserialize<List<List<string>>>(content);
                if (rows == null || rows.Count < 1)
                {
                    return null;
                }
                var dataTable = new System.Data.DataTable();
                // Every column is added by name with the default string type, so duplicate names
                // throw and the table is lost through the catch below.
                foreach (var item in rows.FirstOrDefault())
                {
                    dataTable.Columns.Add(item);
                }
                for (int i = 1; i < rows.Count; i++)
                {
                    var row = rows[i];

                    var dataRow = dataTable.NewRow();

                    // A row longer than the header throws on the extra index and the whole table
                    // becomes null; a shorter row leaves its remaining cells at their defaults.
                    for (int j = 0; j < row.Count; j++)
                    {
                        dataRow[j] = row[j];
                    }

                    dataTable.Rows.Add(dataRow);
                }
                return dataTable;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }


        /// <summary>
        /// Joins row heights with commas, so heights 10 and 12.5 give "10,12.5"; GetRows splits the
        /// same string on load.
        /// </summary>
        private static string GetRowsHegith(Norlenex.Document.Views.Elements.Tables.TableElement table)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(",");
                }
                builder.Append(table.Rows[i].Height);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Rebuilds one TableRow per comma-separated height; a null or blank string gives an empty
        /// list.
        /// </summary>
        private static List<Norlenex.Document.Views.Elements.Tables.TableRow> GetRows(Norlenex.Templates.Mobile.TemplateElement template)
        {
            List<Norlenex.Document.Views.Elements.Tables.TableRow> rows = new List<Norlenex.Document.Views.Elements.Tables.TableRow>();
            if (!string.IsNullOrWhiteSpace(template.rowsHeight))
            {
                // Empty entries are kept by this split, so every entry must parse as a double; a
                // malformed value throws out of the element conversion.
                string[] strs = template.rowsHeight.Split(new char[] { ',' });
                foreach (var str in strs)
                {
                    rows.Add(new Norlenex.Document.Views.Elements.Tables.TableRow() { Height = double.Parse(str) });
                }
            }
            return rows;
        }

        /// <summary>
        /// A terminal strip always gets exactly one row, whose height is the element's cellHeight.
        /// </summary>
        private static List<Norlenex.Document.Views.Elements.Tables.TableRow> GetRowsTerminal(Norlenex.Templates.Mobile.TemplateElement template)
        {
            List<Norlenex.Document.Views.Elements.Tables.TableRow> rows = new List<Norlenex.Document.Views.Elements.Tables.TableRow>();
            rows.Add(new Norlenex.Document.Views.Elements.Tables.TableRow() { Height = template.cellHeight });

            return rows;
        }

        /// <summary>
        /// Joins column widths with commas in column order, the format GetColumns reads back.
        /// </summary>
        private static string GetColumnsWidth(Norlenex.Document.Views.Elements.Tables.TableElement table)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(",");
                }
                builder.Append(table.Columns[i].Width);
            }

            return builder.ToString();
        }
        /// <summary>
        /// One TableColumn per comma-separated width; as with rows, a malformed entry throws from
        /// double.Parse.
        /// </summary>
        private static List<Norlenex.Document.Views.Elements.Tables.TableColumn> GetColumns(Norlenex.Templates.Mobile.TemplateElement template)
        {
            List<Norlenex.Document.Views.Elements.Tables.TableColumn> rows = new List<Norlenex.Document.Views.Elements.Tables.TableColumn>();
            if (!string.IsNullOrWhiteSpace(template.cellWidth))
            {
                string[] strs = template.cellWidth.Split(new char[] { ',' });
                foreach (var str in strs)
                {
                    rows.Add(new Norlenex.Document.Views.Elements.Tables.TableColumn() { Width = double.Parse(str) });
                }
            }
            return rows;
        }
        /// <summary>
        /// Terminal strips keep one column per stored terminal cell, using that cell's width; no
        /// cells give no columns.
        /// </summary>
        private static List<Norlenex.Document.Views.Elements.Tables.TableColumn> GetColumnsTerminal(Norlenex.Templates.Mobile.TemplateElement template)
        {
            List<Norlenex.Document.Views.Elements.Tables.TableColumn> columns = new List<Norlenex.Document.Views.Elements.Tables.TableColumn>();

            if (template.terminalCellBeans != null)
            {
                foreach (var item in template.terminalCellBeans)
                {
                    columns.Add(new Norlenex.Document.Views.Elements.Tables.TableColumn() { Width = item.width });
                }
            }

            return columns;
        }
        /// <summary>
        /// Maps the code system onto the template numbers 0 to 3; any other system is written as 0
        /// and so loads back as QR.
        /// </summary>
        private static int GetTwoDimensionalCodeSystem(TwoDimensionalCodeSystem codeSystem)
        {
            //2048:QR,
            //1024:Data Matrix,
            //32:PDF417,
            //3072:Maxi Code

            switch (codeSystem)
            {
                case TwoDimensionalCodeSystem.QR_CODE:
                    return 0;
                case TwoDimensionalCodeSystem.DATA_MATRIX:
                    return 1;
                case TwoDimensionalCodeSystem.PDF_417:
                    return 2;
                case TwoDimensionalCodeSystem.HanXin:
                    return 3;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// An unknown number reads as QR.
        /// </summary>
        private static TwoDimensionalCodeSystem GetTwoDimensionalCodeSystem(int codeSystem)
        {
            // Inverse of the mapping above, so systems 0 to 3 round-trip unchanged.
            switch (codeSystem)
            {
                case 0:
                    return TwoDimensionalCodeSystem.QR_CODE;
                case 1:
                    return TwoDimensionalCodeSystem.DATA_MATRIX;
                case 2:
                    return TwoDimensionalCodeSystem.PDF_417;
                case 3:
                    return TwoDimensionalCodeSystem.HanXin;
                default:
                    return TwoDimensionalCodeSystem.QR_CODE;
            }
        }


        /// <summary>
        /// Turns one editor element into a TemplateElement: common geometry and flags first, then
        /// type-specific fields chosen by type checks. Tables and terminal strips are flattened
        /// into cell lists, panels into child JSON, and with reTransfrom set, 90 and 270 degree
        /// elements are stored as their rotated bounding box.
        /// </summary>
        public static Norlenex.Templates.Mobile.TemplateElement ConvertToElement(Norlenex.Document.Views.DocumentElement element, bool reTransfrom)
        {
            // GetType picks the numeric kind from the runtime class name; booleans are stored as 1
            // and 0.
            Norlenex.Templates.Mobile.TemplateElement templateElement = new Norlenex.Templates.Mobile.TemplateElement()
            {
                width = element.Width,
                height = element.Height,
                left = element.Left,
                top = element.Top,
                isLock = BoolToInt(element.IsLocked),
                isPrint = BoolToInt(element.IsPrint),
                rate = element.RotateAngle,
                zIndex = element.ZIndex,
                type = GetType(element),
                Guid = element.Guid,
                background = element.Background,
                foreground = element.Foreground,
                isCarve = BoolToInt(element.IsCarve),
                isHorizontalMirror = BoolToInt(element.IsHorizontalMirror),
                isVerticalMirror = BoolToInt(element.IsVerticalMirror),
                hasElementMirror = BoolToInt(element.HasElementMirror),
            };
            // With the swap on, the stored box is the footprint of the rotated element: width and
            // height trade places, and the new top-left corner is the old bottom-left corner
            // turned a quarter turn about the element's center.
            if (reTransfrom)
            {
                //90度、270度元素进行位置转换
                if (templateElement.rate == 90 || templateElement.rate == 270)
                {
                    templateElement.width = element.Height;
                    templateElement.height = element.Width;
                    // For Left 10, Top 20, Width 40 and Height 10 the corner (10, 30) is turned
                    // about the center (30, 25) into (25, 5), so the record holds left 25, top 5,
                    // width 10 and height 40.
                    Point oldPoint = new Point(element.Left, element.Top + element.Height);
                    Point rotateCenter = new Point(element.Left + element.Width / 2, element.Top + element.Height / 2);
                    Point newPoint = Rotate(oldPoint, rotateCenter, -Math.PI / 2);
                    templateElement.left = newPoint.X;
                    templateElement.top = newPoint.Y;
                }
            }
            // Set after the rotation step; the image branch below overwrites it with
            // IsInverseColors for image elements.
            templateElement.isAntiWhite = BoolToInt(element.IsAntiWhite);
            // Writes the datamode, ddStep and data column fields for every element, clearing them
            // when there is no binding.
            SetDataBinding(templateElement, element.DataBinding);
            // Text formatting maps straight onto the template's font fields; textMode uses
            // GetTextMode's numbers, 0 for left, 1 for center, 2 for right and 3 for justify.
            if (element is Norlenex.Document.Views.Elements.TextElement)
            {
                Norlenex.Document.Views.Elements.TextElement tElement = element as Norlenex.Document.Views.Elements.TextElement;
                templateElement._content = tElement.Text;
                templateElement.fontBlod = BoolToInt(tElement.IsBold);
                templateElement.fontIndex = tElement.FontSize;
                templateElement.familyName = tElement.FontFamily;
                templateElement.fontUnderline = BoolToInt(tElement.IsUnderline);
                templateElement.fontItalic = BoolToInt(tElement.IsItalics);
                templateElement.fontDelete = BoolToInt(tElement.IsStrikethrough);
                templateElement.textMode = GetTextMode(tElement.TextAlignment);
                templateElement.textRowSpace = tElement.LineSpacing;
                templateElement.textCellSpace = tElement.CharacterSpacing;
                templateElement.VerticalAlignment = (int)tElement.VerticalAlignment;
                templateElement.fillRect = BoolToInt(tElement.IsFill);
                templateElement.textDirection = (int)tElement.TextDirection;
                templateElement.IsPrintColumnHeader = BoolToInt(tElement.IsPrintColumnHeader);
            }
            if (element is Norlenex.Document.Views.Elements.TextPathElement)
            {
                Norlenex.Document.Views.Elements.TextPathElement tElement = element as Norlenex.Document.Views.Elements.TextPathElement;
                templateElement.textOutlineOffset = tElement.WidenThickness;
            }
            // isblack repeats in a second field what ImageMode already says; on load a non-null
            // isblack overrides ImageMode.
            if (element is Norlenex.Document.Views.Image.ImageElement)
            {
                Norlenex.Document.Views.Image.ImageElement imageElement = element as Norlenex.Document.Views.Image.ImageElement;
                templateElement.grayYZ = imageElement.Threshold;
                templateElement.ImageMode = (int)imageElement.ImageType;
                templateElement.tempBitmap = imageElement.Base64String;
                templateElement.isblack = imageElement.ImageType == ImageType.BlackWhite ? 1 : 0;
                templateElement.imageUrlString = imageElement.Source;
                templateElement.isAntiWhite = BoolToInt(imageElement.IsInverseColors);
                templateElement.lockAspectRatio = BoolToInt(imageElement.LockAspectRatio);
            }
            // A barcode stores its system number in encoding, while a two-dimensional code stores
            // its character encoding there and the system separately in codeSystem.
            if (element is Documents.Elements.Codes.BarCodeElement)
            {
                Documents.Elements.Codes.BarCodeElement barcodeElement = element as Documents.Elements.Codes.BarCodeElement;
                templateElement.encoding = GetBarCodeSystem(barcodeElement.System);
                templateElement.textPlace = (int)barcodeElement.TextPosition;
            }
            else if (element is Norlenex.Document.Views.Elements.Codes.TwoDimensionalCodeElement)
            {
                Norlenex.Document.Views.Elements.Codes.TwoDimensionalCodeElement twoDementionalCodeElement = element as Norlenex.Document.Views.Elements.Codes.TwoDimensionalCodeElement;
                templateElement.encoding = (int)twoDementionalCodeElement.Code.Encoding;
                templateElement._content = twoDementionalCodeElement.Code.Text;
                templateElement.errorCorrectionLevel = twoDementionalCodeElement.Code.Level;
                templateElement.codeSystem = GetTwoDimensionalCodeSystem(twoDementionalCodeElement.Code.System);

            }
            // Lines store their dash style in lineType, while other paths store the dash style in
            // lineStyle and the shape kind in lineType; the load side reads each field back the
            // same way.
            if (element is LineElement)
            {
                LineElement lineElement = element as LineElement;
                templateElement.lineWidth = lineElement.StrokeThickness;
                templateElement.lineSpace = lineElement.DashSpace;
                templateElement.lineType = (int)lineElement.LineType;
            }
            else if (element is PathElement)
            {
                PathElement pathElement = element as PathElement;
                templateElement.lineWidth = pathElement.StrokeThickness;
                templateElement.fillRect = BoolToInt(pathElement.IsFill);
                templateElement.lineStyle = (int)pathElement.LineType; ;
                templateElement.lineSpace = pathElement.DashSpace;
                // Each shape subtype below may replace or add fields after this general path data.
                templateElement.lineType = GetPathType(pathElement);
                templateElement.isCarvingPath = BoolToInt(pathElement.IsCarvingPath);
                templateElement.lockAspectRatio = BoolToInt(pathElement.LockAspectRatio);
                if (element is RectangleElement)
                {
                    RectangleElement rectElement = element as RectangleElement;
                    templateElement.cornerType = (int)rectElement.CornerType;
                    // Rectangle radii are stored eight times larger, so a radius of 1.5 is saved
                    // as 12; ConvertToPathElement divides by 8 on load.
                    templateElement.rectRound = rectElement.CornerRadius * 8d;
                }
                else if (element is SVGElement)
                {
                    SVGElement svgElement = element as SVGElement;
                    templateElement._content = svgElement.Data;
                }
                else if (element is EllipseElement)
                {
                    EllipseElement ellipseElement = element as EllipseElement;
                    // Ellipses override the path type: 3 (PathType.Circle) means a circle and 2
                    // (PathType.Ellipse) an ellipse.
                    templateElement.lineType = (ellipseElement.EllipseType == EllipseType.Circle ? 3 : 2);
                }
                else if (element is RegularPolygonElement)
                {
                    RegularPolygonElement pathRegularPolygon = element as RegularPolygonElement;
                    templateElement.numberEdges = pathRegularPolygon.PointCount;
                }
                else if (element is ArrowElement)
                {
                    ArrowElement arrowElement = element as ArrowElement;
                    templateElement.ArrowDirection = (int)arrowElement.Direction;
                    templateElement.arrowHeaderPercent = arrowElement.HeaderHeightPercent;
                    templateElement.arrowBodyWidthPercent = arrowElement.BodyWidthPercent;
                }
                else if (element is TriangleElement)
                {
                    TriangleElement triangleElement = element as TriangleElement;
                    // Triangles store their corner radius without the factor of eight used for
                    // rectangles.
                    templateElement.rectRound = triangleElement.CornerRadius;
                }
                else if (element is StarElement)
                {
                    StarElement starElement = element as StarElement;
                    templateElement.pointCount = starElement.PointCount;
                }
                else if (element is LineWithCapsElement)
                {
                    LineWithCapsElement lineWithCapsElement = element as LineWithCapsElement;
                    templateElement.startCapType = (int)lineWithCapsElement.StartCapType;
                    templateElement.endCapType = (int)lineWithCapsElement.EndCapType;
                }
                // These checks are not exclusive, so one element can pick up several of the blocks
                // that follow.
                if (element is PathWithInnerPart)
                {
                    PathWithInnerPart pathWithInnerPart = element as PathWithInnerPart;
                    templateElement.innerScale = pathWithInnerPart.InnerScale;
                }
                if (element is PathWithEditPoint)
                {
                    PathWithEditPoint pathWithEditPoint = element as PathWithEditPoint;
                    templateElement.editPointPercent = pathWithEditPoint.EditPointPercent;
                }
                // Arcs keep their start and end angles as given, with no conversion.
                if (element is ArcElement)
                {
                    ArcElement arcElemet = element as ArcElement;
                    templateElement.startAngle = arcElemet.StartAngle;
                    templateElement.endAngle = arcElemet.EndAngle;
                }
                // Arch elements write innerScale here as well as through any earlier interface
                // check, and both write the same property.
                if (element is ArchElement)
                {
                    ArchElement archElement = element as ArchElement;
                    templateElement.innerScale = archElement.InnerScale;
                }
                // A shape with two edit points stores its first point in the same editPointPercent
                // field that one-point shapes use.
                if (element is PathWithTwoEditPoint)
                {
                    PathWithTwoEditPoint pathWithTwoEditPoint = element as PathWithTwoEditPoint;
                    templateElement.editPointPercent = pathWithTwoEditPoint.EditPoint1Percent;
                    templateElement.editPoint2Percent = pathWithTwoEditPoint.EditPoint2Percent;
                }
            }
            // Serial-number settings map onto the orderNumber fields; the format enum is written
            // as its text pattern through GetSerialNumberFormat.
            if (element is Norlenex.Document.Views.Elements.SerialNumber)
            {
                Norlenex.Document.Views.Elements.SerialNumber serialNumber = element as Norlenex.Document.Views.Elements.SerialNumber;
                templateElement.tSerialNumber = 1;//模板是1才是序列条码，其他情况都是普通模板
                templateElement.orderNumberStyle = GetSerialNumberFormat(serialNumber.Format);
                templateElement.orderNumberPrefix = serialNumber.Prefix;
                templateElement.orderNumberSuffix = serialNumber.Suffix;
                templateElement.orderNumberStarting = serialNumber.StartNumber;
                templateElement.orderNumberEnd = serialNumber.EndNumber;
                // The interval is written as a string; on load it is read back with int.TryParse.
                templateElement.orderNumberInterval = serialNumber.Interval + "";
            }
            // A panel's children are stored as a nested JSON list in _content, each converted
            // recursively.
            if (element is IElementsPanel)
            {
                var panel = element as IElementsPanel;
                List<Templates.Mobile.TemplateElement> childs = new List<Mobile.TemplateElement>();
                foreach (var child in panel.Elements)
                {
                    // Children are converted without the rotation swap, so their coordinates are
                    // written as they stand.
                    childs.Add(ConvertToElement(child, false));
                }
                templateElement._content = JsonUtil.ToJsonString_IgnoreNull(childs);
            }

            // Date and time elements keep their format enums as ints and their offsets as strings
            // in datedeviation and timedeviation.
            if (element is DateTimeElement)
            {
                DateTimeElement dateTimeElement = element as DateTimeElement;
                templateElement.date_format = (int)dateTimeElement.DateFormat;
                templateElement.time_format = (int)dateTimeElement.TimeFormat;
                templateElement.timedeviation = dateTimeElement.Time;

                // A Now element always writes "0" for both offsets, which is exactly the condition
                // the loader uses to choose Now again.
                if (dateTimeElement.DateTimeType == DateTimeType.Now)
                {
                    templateElement.timedeviation = "0";
                    templateElement.datedeviation = "0";
                }
                else
                {
                    // For a custom time a blank offset is stored as "0". If both offsets end up
                    // "0", the element loads back as Now.
                    if (string.IsNullOrWhiteSpace(dateTimeElement.Time))
                    {
                        templateElement.timedeviation = "0";
                    }
                    else
                    {
                        templateElement.timedeviation = dateTimeElement.Time;
                    }
                    if (string.IsNullOrWhiteSpace(dateTimeElement.Date))
                    {
                        templateElement.datedeviation = "0";
                    }
                    else
                    {
                        templateElement.datedeviation = dateTimeElement.Date;
                    }
                }
                // The displayed text is not kept, since the loader rebuilds it from the formats
                // and offsets.
                templateElement._content = string.Empty;
            }

            // Checked before the general table branch because a terminal panel is also a
            // TableElement, as ConvertToTerminalElement shows by taking one as a table; the else
            // keeps it out of the table path.
            if (element is Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement)
            {
                //端子排元素
                Norlenex.Document.Views.Elements.Tables.TableElement tableElement = element as Norlenex.Document.Views.Elements.Tables.TableElement;
                Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement terminalPanelElement = element as Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement;
                templateElement.rows = tableElement.Rows.Count;
                templateElement.cols = tableElement.Columns.Count;
                templateElement.lineWidth = tableElement.BorderThickness;
                templateElement.rowsHeight = GetRowsHegith(tableElement);
                templateElement.cellHeight = tableElement.Height;
                // Terminal strips keep one width string rather than a per-column list; per-column
                // widths go into the cell records instead.
                templateElement.cellWidth = terminalPanelElement.TerminalWidth + "";
                templateElement.terminalCellBeans = new List<Mobile.TableCell>();
                List<Mobile.TableCell> saveChilds = new List<Mobile.TableCell>();
                for (int i = 0; i < tableElement.Rows.Count; i++)
                {
                    for (int j = 0; j < tableElement.Columns.Count; j++)
                    {
                        // Missing grid positions get 1×1 placeholder cells so every row and column
                        // pair is written.
                        Norlenex.Document.Views.Elements.Tables.TableCell cell = tableElement.Cells.FirstOrDefault(c => c.Row == i && c.Column == j);
                        if (cell == null)
                        {
                            cell = new Norlenex.Document.Views.Elements.Tables.TableCell() { Row = i, Column = j, RowSpan = 1, ColumnSpan = 1 };
                        }

                        // The column width is copied onto the cell so the saved terminal record
                        // carries it.
                        var w = tableElement.Columns[j].Width;
                        cell.Width = w;
                        saveChilds.Add(ConvertToTerminalCell(cell));
                        // The font fields belong to the whole element and are assigned for every
                        // cell, so the values of the last cell visited are the ones saved.
                        templateElement.fontBlod = BoolToInt(cell.IsBold);
                        templateElement.fontIndex = cell.FontSize;
                        templateElement.familyName = cell.FontFamily;
                        templateElement.fontItalic = BoolToInt(cell.IsItalics);
                        templateElement.fontUnderline = BoolToInt(cell.IsUnderline);
                        templateElement.fontDelete = BoolToInt(cell.IsStrikethrough);
                        templateElement.textMode = GetTextMode(cell.TextAlignment);
                        templateElement.textCellSpace = cell.CharacterSpacing;
                        templateElement.textRowSpace = cell.LineSpacing;
                        // Bindings are copied the same way; when several cells are bound, the last
                        // bound cell decides the element's data column or step.
                        if (cell.DataBinding is Norlenex.Document.Views.DataBindings.ExternalDataBinding)
                        {
                            var binding = cell.DataBinding as Norlenex.Document.Views.DataBindings.ExternalDataBinding;
                            templateElement.dataSourceColName = binding.ColumnName;
                            templateElement.dataSourceColIndex = binding.ColumnIndex;
                            templateElement.datamode = 1;
                        }
                        else if (cell.DataBinding is Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding)
                        {
                            var binding = cell.DataBinding as Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding;
                            templateElement.ddStep = binding.Increment;
                        }
                    }
                }
                // Replaces the empty list assigned above with the collected cell records.
                templateElement.terminalCellBeans = saveChilds;
                var terminalPanel = element as Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement;
                templateElement.isCheek = BoolToInt(terminalPanel.ShowOuterFrame);  //边线开关，1为开，0为关
                templateElement.terminalorientation = (int)terminalPanel.TerminalDirection;
                // The border type is shifted up by one, so None, written as -1, becomes 0; the
                // loader subtracts one again.
                templateElement.lineType = GetBorderType(terminalPanel) + 1;
            }
            else if (element is Norlenex.Document.Views.Elements.Tables.TableElement)
            {
                // A regular table stores its row heights, its column widths, one record per grid
                // position, and a separate list of merged ranges.
                Norlenex.Document.Views.Elements.Tables.TableElement table = element as Norlenex.Document.Views.Elements.Tables.TableElement;

                templateElement.rows = table.Rows.Count;
                templateElement.cols = table.Columns.Count;
                templateElement.lineWidth = table.BorderThickness;
                templateElement.rowsHeight = GetRowsHegith(table);
                templateElement.cellWidth = GetColumnsWidth(table);
                templateElement.saveChildsStr = new List<Mobile.TableCell>();
                List<Mobile.TableCell> saveChilds = new List<Mobile.TableCell>();
                List<Mobile.MergeInfo> merges = new List<Mobile.MergeInfo>();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        // Placeholders stand in for positions covered by merged cells, which
                        // ConvertToTableElement removes on load.
                        Norlenex.Document.Views.Elements.Tables.TableCell cell = table.Cells.FirstOrDefault(c => c.Row == i && c.Column == j);
                        if (cell == null)
                        {
                            cell = new Norlenex.Document.Views.Elements.Tables.TableCell() { Row = i, Column = j, RowSpan = 1, ColumnSpan = 1 };
                        }
                        else if (cell.RowSpan > 1 || cell.ColumnSpan > 1)
                        {
                            // x is the row and y the column: a cell at row 1, column 0 spanning 3
                            // rows gives xMin 1, xMax 3, yMin 0 and yMax 0.
                            var m = new Mobile.MergeInfo() { yMin = cell.Column, xMin = cell.Row, yMax = cell.Column, xMax = cell.Row };
                            if (cell.RowSpan > 1)
                            {
                                m.xMax = cell.Row + cell.RowSpan - 1;
                            }
                            if (cell.ColumnSpan > 1)
                            {
                                m.yMax = cell.Column + cell.ColumnSpan - 1;
                            }
                            merges.Add(m);
                        }
                        saveChilds.Add(ConvertToTableCell(cell));
                    }
                }
                // Replaces the empty list assigned above with the collected cell records.
                templateElement.saveChildsStr = saveChilds;
                templateElement.mergeArrStr = merges;
            }
            return templateElement;
        }

        /// <summary>
        /// Chooses the template kind from the runtime class name, ignoring namespaces. Unnamed
        /// classes derived from a path become 7, and anything else falls back to 1, the text kind.
        /// </summary>
        static int GetType(Norlenex.Document.Views.DocumentElement element)
        {
            int templateType = 1;
            // Matching on the exact name means a subclass with its own name does not inherit its
            // base's case.
            var elementType = element.GetType().Name;
            switch (elementType)
            {
                case "TextElement":
                    templateType = 1;
                    break;
                case "ImageElement":
                    templateType = 4;
                    break;
                case "LineElement":
                    templateType = 6;
                    break;
                case "BarCodeElement":
                    templateType = 2;
                    break;
                case "TwoDimensionalCodeElement":
                    templateType = 3;
                    break;
                case "TableElement":
                    templateType = 5;
                    break;
                case "DateTimeElement":
                    templateType = 9;
                    break;
                case "TextPathElement":
                    templateType = 1;
                    break;
                case "CombinationElement":
                    templateType = 11;
                    break;
                case "SerialNumber":
                    templateType = 15;
                    break;
                case "ContentBorder":
                    templateType = 16;
                    break;
                case "TerminalPanelElement":
                    templateType = 14;
                    break;
                // This branch is the route for every shape class except LineElement, which has its
                // own case.
                default:
                    if (element is Documents.Elements.Paths.PathElement)
                    {
                        templateType = 7;
                    }
                    break;
            }
            return templateType;
        }
        /// <summary>
        /// Maps template barcode numbers to systems. Both 0 and 3 and every unlisted number load as
        /// Code 39, and 23 loads as EAN-13, so 23 is saved back as 1.
        /// </summary>
        static Norlenex.BarCodes.BarCodeSystem GetBarCodeSystem(int codeSystem)
        {
            switch (codeSystem)
            {
                case 0:
                    return Norlenex.BarCodes.BarCodeSystem.Code_39;
                case 1:
                    return Norlenex.BarCodes.BarCodeSystem.EAN_13;
                case 2:
                    return Norlenex.BarCodes.BarCodeSystem.Code_128;
                case 3:
                    return Norlenex.BarCodes.BarCodeSystem.Code_39;
                case 4:
                    return Norlenex.BarCodes.BarCodeSystem.UPC_A;
                case 5:
                    return Norlenex.BarCodes.BarCodeSystem.UPC_E;
                case 6:
                    return Norlenex.BarCodes.BarCodeSystem.ITF;
                case 7:
                    return Norlenex.BarCodes.BarCodeSystem.ITF14;
                case 8:
                    return Norlenex.BarCodes.BarCodeSystem.EAN_8;
                case 9:
                    return Norlenex.BarCodes.BarCodeSystem.Codabar;
                case 10:
                    return Norlenex.BarCodes.BarCodeSystem.Code_128A;
                case 11:
                    return Norlenex.BarCodes.BarCodeSystem.Code_128C;
                case 13:
                    return Norlenex.BarCodes.BarCodeSystem.Code_128B;
                case 15:
                    return Norlenex.BarCodes.BarCodeSystem.Code_93;
                case 16:
                    return Norlenex.BarCodes.BarCodeSystem.EAN_128;
                case 23:
                    return Norlenex.BarCodes.BarCodeSystem.EAN_13;
                default:
                    return Norlenex.BarCodes.BarCodeSystem.Code_39;
            }
        }

        /// <summary>
        /// Reverse mapping used on save; Code 39 is written as 3, never as 0, and unlisted systems
        /// are written as 0.
        /// </summary>
        static int GetBarCodeSystem(Norlenex.BarCodes.BarCodeSystem codeSystem)
        {
            switch (codeSystem)
            {
                case Norlenex.BarCodes.BarCodeSystem.EAN_13:
                    return 1;
                case Norlenex.BarCodes.BarCodeSystem.Code_128:
                    return 2;
                case Norlenex.BarCodes.BarCodeSystem.Code_39:
                    return 3;
                case Norlenex.BarCodes.BarCodeSystem.UPC_A:
                    return 4;
                case Norlenex.BarCodes.BarCodeSystem.UPC_E:
                    return 5;
                case Norlenex.BarCodes.BarCodeSystem.ITF:
                    return 6;
                case Norlenex.BarCodes.BarCodeSystem.ITF14:
                    return 7;
                case Norlenex.BarCodes.BarCodeSystem.EAN_8:
                    return 8;
                case Norlenex.BarCodes.BarCodeSystem.Codabar:
                    return 9;
                case Norlenex.BarCodes.BarCodeSystem.Code_128A:
                    return 10;
                case Norlenex.BarCodes.BarCodeSystem.Code_128C:
                    return 11;
                case Norlenex.BarCodes.BarCodeSystem.Code_128B:
                    return 13;
                case Norlenex.BarCodes.BarCodeSystem.Code_93:
                    return 15;
                case Norlenex.BarCodes.BarCodeSystem.EAN_128:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Two specific family names are replaced with 黑体 on load; every other name passes through.
        /// Nothing reverses this on save.
        /// </summary>
        static string GetFontFamily(string fontFamily)
        {
            if (fontFamily == "阿里普惠体-常规" || fontFamily == "默认字体")
                return "黑体";

            return fontFamily;
        }
        #region 元素属性转换
        /// <summary>
        /// 模板转换，协议元素转换为模板元素
        /// </summary>
        public static Norlenex.Document.Views.DocumentElement ConvertToDocumentElement(Norlenex.Templates.Mobile.TemplateElement templateElement, bool reTransfrom)
        {
            // The int is cast to the kind enum; a kind with no case below leaves element null, and
            // callers then drop the record.
            Norlenex.Templates.Mobile.TemplateElementType type = (Templates.Mobile.TemplateElementType)templateElement.type;
            Norlenex.Document.Views.DocumentElement element = null;

            switch (type)
            {
                case Templates.Mobile.TemplateElementType.Text:
                    if (templateElement.textOutlineOffset != null)//描边属性不为空，转换为描边文本
                    {
                        element = new Norlenex.Document.Views.Elements.TextPathElement() { Text = templateElement._content, WidenThickness = templateElement.textOutlineOffset.Value };
                    }
                    else
                    {
                        element = new Norlenex.Document.Views.Elements.TextElement() { Text = templateElement._content };
                    }
                    break;
                case Templates.Mobile.TemplateElementType.BarCode:
                    // Missing encoding and text-position values default to 0, which
                    // GetBarCodeSystem reads as Code 39.
                    element = new Norlenex.Documents.Elements.Codes.BarCodeElement() { Text = templateElement._content, System = GetBarCodeSystem(templateElement.encoding.GetValueOrDefault()), TextPosition = (Norlenex.BarCodes.TextPosition)templateElement.textPlace.GetValueOrDefault() };
                    break;
                case Templates.Mobile.TemplateElementType.TwoDimensionalCode:
                    // A missing codeSystem defaults to 0 and so to QR, and a missing error level
                    // to 0.
                    element = new Norlenex.Document.Views.Elements.Codes.TwoDimensionalCodeElement()
                    {
                        Code = new Codes.TwoDimensionalCodes.TwoDimensionalCode()
                        {
                            Text = templateElement._content,
                            Encoding = (Codes.TwoDimensionalCodes.TwoDimensionalCodeEncoding)templateElement.encoding.GetValueOrDefault(),
                            System = GetTwoDimensionalCodeSystem(templateElement.codeSystem.GetValueOrDefault()),
                            Level = templateElement.errorCorrectionLevel.GetValueOrDefault()

                        }
                    };
                    break;
                case Templates.Mobile.TemplateElementType.Image:
                    var image = new Norlenex.Document.Views.Image.ImageElement() { Threshold = templateElement.grayYZ.GetValueOrDefault(), ImageType = (ImageType)templateElement.ImageMode.GetValueOrDefault(), Base64String = templateElement.tempBitmap, Source = templateElement.imageUrlString, IsInverseColors = IntToBool(templateElement.isAntiWhite, false), LockAspectRatio = IntToBool(templateElement.lockAspectRatio, false) };
                    element = image;
                    // When present, isblack decides between black-and-white and default and
                    // overrides the ImageMode value set above.
                    if (templateElement.isblack != null)
                    {
                        if (templateElement.isblack.Value == 1)
                        {
                            image.ImageType = Documents.Elements.Image.ImageType.BlackWhite;
                        }
                        else
                        {
                            image.ImageType = Documents.Elements.Image.ImageType.Default;
                        }
                    }
                    break;
                // The content border is built like an image element and takes the same isblack
                // override.
                case Templates.Mobile.TemplateElementType.Border:
                    var borderElement = new Norlenex.Document.Views.Documents.ContentBorder() { Threshold = templateElement.grayYZ.GetValueOrDefault(), ImageType = (ImageType)templateElement.ImageMode.GetValueOrDefault(), Base64String = templateElement.tempBitmap, Source = templateElement.imageUrlString, IsInverseColors = IntToBool(templateElement.isAntiWhite, false), LockAspectRatio = IntToBool(templateElement.lockAspectRatio, false) };
                    element = borderElement;
                    if (templateElement.isblack != null)
                    {
                        if (templateElement.isblack.Value == 1)
                        {
                            borderElement.ImageType = Documents.Elements.Image.ImageType.BlackWhite;
                        }
                        else
                        {
                            borderElement.ImageType = Documents.Elements.Image.ImageType.Default;
                        }
                    }
                    break;
                // Table cells, merges, row heights and column widths are rebuilt by
                // ConvertToTableElement.
                case Templates.Mobile.TemplateElementType.Table:
                    element = ConvertToTableElement(new Norlenex.Document.Views.Elements.Tables.TableElement(), templateElement);
                    break;
                // Only a bare line is created here; dash style and stroke are filled in by the
                // path and line blocks further down.
                case Templates.Mobile.TemplateElementType.Line:
                    element = new Norlenex.Documents.Elements.Paths.LineElement();
                    break;
                case Templates.Mobile.TemplateElementType.Path:
                    element = ConvertToPathElement(templateElement);
                    break;
                // Logo and symbol records become ordinary image elements; they do not apply the
                // isblack override.
                case Templates.Mobile.TemplateElementType.Logo:
                case Templates.Mobile.TemplateElementType.Symbol:
                    element = new Norlenex.Document.Views.Image.ImageElement() { Threshold = templateElement.grayYZ.GetValueOrDefault(), ImageType = (ImageType)templateElement.ImageMode.GetValueOrDefault(), Base64String = templateElement.tempBitmap, Source = templateElement.imageUrlString, IsInverseColors = IntToBool(templateElement.isAntiWhite, false), LockAspectRatio = IntToBool(templateElement.lockAspectRatio, false) };
                    break;
                // The element is Now only when both offsets are empty or "0"; a date offset of "1"
                // with an empty time gives Custom.
                case Templates.Mobile.TemplateElementType.Time:
                    element = new Norlenex.Document.Views.DateTimes.DateTimeElement()
                    {
                        Text = templateElement._content,
                        DateFormat = (Documents.Elements.DateTimes.DateFormat)templateElement.date_format,
                        TimeFormat = (Documents.Elements.DateTimes.TimeFormat)templateElement.time_format,
                        DateTimeType = (string.IsNullOrEmpty(templateElement.datedeviation) || templateElement.datedeviation == "0") && (string.IsNullOrEmpty(templateElement.timedeviation) || templateElement.timedeviation == "0") ? Documents.Elements.DateTimes.DateTimeType.Now : Documents.Elements.DateTimes.DateTimeType.Custom,
                        Date = templateElement.datedeviation,
                        Time = templateElement.timedeviation
                    };
                    break;
                // Creates a combination element only when _content parses to a non-empty list;
                // parse errors are swallowed and leave element null.
                case Templates.Mobile.TemplateElementType.RFID:
                    if (!string.IsNullOrWhiteSpace(templateElement._content))
                    {
                        try
                        {
                            List<Norlenex.Templates.Mobile.TemplateElement> elements = JsonUtil.Deserialize<List<Norlenex.Templates.Mobile.TemplateElement>>(templateElement._content);
                            if (elements.Count > 0)
                            {
                                element = new CombinationElement() { };
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    break;
                case Templates.Mobile.TemplateElementType.Combination:
                    element = new CombinationElement();
                    break;
                case Templates.Mobile.TemplateElementType.SerialNumber:
                    //序列条码，serialNumberFormat；0-999/00-999/000-999/A-Z/a-z  
                    //其中，若能识别出数字，则显示数字从0开始增长；若能识别出字母，则显示字母从A开始增长；
                    //orderNumberInterval 步长 order_number_end 结束号码    order_number_prefix 前缀（允许为空）（最大5）  
                    //order_number_fps 份数 order_number_start 开始  order_number_suffix 后缀（允许为空）（最大5）
                    element = new SerialNumber();
                    break;
                // The terminal panel is built through the table-shaped helper, with cells taken
                // from terminalCellBeans.
                case Mobile.TemplateElementType.TerminalStrip:
                    //端子排
                    element = ConvertToTerminalElement(new Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement(), templateElement);
                    break;
            }

            // Geometry, flags, binding and colors are shared by every element kind and applied
            // before the type-specific steps below.
            if (element != null)
            {
                element.Width = templateElement.width;
                element.Height = templateElement.height;
                element.RotateAngle = templateElement.rate;
                element.Left = templateElement.left;
                element.Top = templateElement.top;
                // Booleans read as true only for 1; a missing flag reads as false.
                element.IsAntiWhite = IntToBool(templateElement.isAntiWhite, false);
                element.IsLocked = IntToBool(templateElement.isLock);
                element.IsPrint = IntToBool(templateElement.isPrint);
                element.ZIndex = templateElement.zIndex.GetValueOrDefault();
                element.DataBinding = GetDataBinding(templateElement);
                element.Foreground = templateElement.foreground;
                element.Background = templateElement.background;
                element.IsHorizontalMirror = IntToBool(templateElement.isHorizontalMirror);
                element.IsVerticalMirror = IntToBool(templateElement.isVerticalMirror);
                element.HasElementMirror = IntToBool(templateElement.hasElementMirror);
                // IsCarve is only assigned when the record has the field, so elements from older
                // records keep their own default.
                if (templateElement.isCarve != null)
                {
                    element.IsCarve = IntToBool(templateElement.isCarve.Value);
                }

                // A blank Guid keeps whatever identifier the new element was created with.
                if (!string.IsNullOrWhiteSpace(templateElement.Guid))
                    element.Guid = templateElement.Guid;
            }


            // Text fields are copied back with the inverse of ConvertToElement's mapping; missing
            // numbers default to 0 and the font name passes through GetFontFamily.
            if (element is Norlenex.Document.Views.Elements.TextElement)
            {
                (element as Norlenex.Document.Views.Elements.TextElement).Text = templateElement._content;
                (element as Norlenex.Document.Views.Elements.TextElement).IsBold = IntToBool(templateElement.fontBlod, false);
                (element as Norlenex.Document.Views.Elements.TextElement).FontSize = templateElement.fontIndex.GetValueOrDefault();
                (element as Norlenex.Document.Views.Elements.TextElement).FontFamily = GetFontFamily(templateElement.familyName); ;
                (element as Norlenex.Document.Views.Elements.TextElement).IsItalics = IntToBool(templateElement.fontItalic, false);
                (element as Norlenex.Document.Views.Elements.TextElement).IsUnderline = IntToBool(templateElement.fontUnderline, false);
                (element as Norlenex.Document.Views.Elements.TextElement).IsStrikethrough = IntToBool(templateElement.fontDelete, false);
                (element as Norlenex.Document.Views.Elements.TextElement).TextAlignment = GetTextAlignment(templateElement.textMode.GetValueOrDefault());
                (element as Norlenex.Document.Views.Elements.TextElement).CharacterSpacing = templateElement.textCellSpace.GetValueOrDefault();
                (element as Norlenex.Document.Views.Elements.TextElement).LineSpacing = templateElement.textRowSpace.GetValueOrDefault();
                (element as Norlenex.Document.Views.Elements.TextElement).VerticalAlignment = (Avalonia.Layout.VerticalAlignment)templateElement.VerticalAlignment.GetValueOrDefault();
                (element as Norlenex.Document.Views.Elements.TextElement).IsFill = IntToBool(templateElement.fillRect, false);
                (element as Norlenex.Document.Views.Elements.TextElement).TextDirection = (norlenex.Util.TextDirection)templateElement.textDirection;
                (element as Norlenex.Document.Views.Elements.TextElement).IsPrintColumnHeader = IntToBool(templateElement.IsPrintColumnHeader, false);
            }

            // For shapes the dash style is read from lineStyle; a solid style forces the dash
            // space to 0.
            if (element is Norlenex.Documents.Elements.Paths.PathElement)
            {
                var path = element as Norlenex.Documents.Elements.Paths.PathElement;
                path.IsCarvingPath = IntToBool(templateElement.isCarvingPath, false);
                path.IsFill = IntToBool(templateElement.fillRect, false);
                path.DashSpace = templateElement.lineSpace.GetValueOrDefault();
                path.StrokeThickness = templateElement.lineWidth.GetValueOrDefault();
                path.LineType = (Norlenex.Documents.Elements.Paths.LineType)templateElement.lineStyle.GetValueOrDefault();
                if (path.LineType == Documents.Elements.Paths.LineType.Solid)
                {
                    path.DashSpace = 0;
                }
            }

            // Children are read from the nested JSON and converted without the rotation swap,
            // matching how they were saved.
            if (element is Norlenex.Documents.Elements.IElementsPanel)
            {
                Norlenex.Documents.Elements.IElementsPanel panel = element as Norlenex.Documents.Elements.IElementsPanel;
                if (!string.IsNullOrWhiteSpace(templateElement._content))
                {
                    List<Norlenex.Templates.Mobile.TemplateElement> templateElements = JsonUtil.Deserialize<List<Norlenex.Templates.Mobile.TemplateElement>>(templateElement._content);
                    foreach (var childTemplateElement in templateElements)
                    {
                        var childElement = ConvertToDocumentElement(childTemplateElement, false);
                        if (childElement != null)
                        {
                            panel.Elements.Add(childElement);
                        }
                    }
                }
            }

            // Lines read their dash style from lineType. With no stored lineWidth the element's
            // height serves as the stroke thickness.
            if (element is Norlenex.Documents.Elements.Paths.LineElement)
            {
                LineElement lineElement = element as LineElement;
                lineElement.DashSpace = templateElement.lineSpace.GetValueOrDefault();
                if (templateElement.lineWidth == null)
                {
                    lineElement.StrokeThickness = templateElement.height;
                }
                lineElement.LineType = (Norlenex.Documents.Elements.Paths.LineType)templateElement.lineType.GetValueOrDefault();
                if (lineElement.LineType == Documents.Elements.Paths.LineType.Solid)
                {
                    lineElement.DashSpace = 0;
                }
            }

            // A table with no stored zIndex gets -1 instead of the 0 assigned above.
            if (element is Norlenex.Document.Views.Elements.Tables.TableElement)
            {
                if (templateElement.zIndex == null)
                {
                    element.ZIndex = -1;
                }
            }

            // Panel border, direction and outer frame are read back here, after the cells were
            // built.
            if (element is Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement)
            {
                Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement panel = element as Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement;
                // Undoes the +1 from saving: a stored 0 becomes -1, and a missing value also
                // becomes -1.
                panel.BorderType = (Documents.Elements.Tables.BorderType)(templateElement.lineType.GetValueOrDefault() - 1);
                // A missing or non-positive line width falls back to a 0.3 thickness instead of
                // the 0 set by ConvertToTerminalElement.
                if (templateElement.lineWidth == null || templateElement.lineWidth.Value <= 0)
                    panel.BorderThickness = 0.3;
                panel.TerminalDirection = (Documents.Elements.Terminals.TerminalDirection)templateElement.terminalorientation;
                panel.ShowOuterFrame = IntToBool(templateElement.isCheek);
            }

            // Serial-number fields are copied back; an unknown format string loads as Number.
            if (element is Norlenex.Document.Views.Elements.SerialNumber)
            {
                (element as Norlenex.Document.Views.Elements.SerialNumber).Format = GetSerialNumberFormat(templateElement.orderNumberStyle);
                (element as Norlenex.Document.Views.Elements.SerialNumber).StartNumber = templateElement.orderNumberStarting;
                (element as Norlenex.Document.Views.Elements.SerialNumber).EndNumber = templateElement.orderNumberEnd;
                (element as Norlenex.Document.Views.Elements.SerialNumber).Prefix = templateElement.orderNumberPrefix;
                (element as Norlenex.Document.Views.Elements.SerialNumber).Suffix = templateElement.orderNumberSuffix;
                int num = 1;
                // int.TryParse writes 0 on failure, so a null or non-numeric interval gives 0, not
                // the 1 set just above.
                int.TryParse(templateElement.orderNumberInterval, out num);
                (element as Norlenex.Document.Views.Elements.SerialNumber).Interval = num;
            }

            // Inverse of the save-time swap: width and height trade back and the stored top-left
            // corner is turned a quarter turn the other way about the stored center.
            if (reTransfrom && element != null)
            {
                if (templateElement.rate == 90 || templateElement.rate == 270)
                {
                    element.Width = templateElement.height;
                    element.Height = templateElement.width;
                    // For stored left 25, top 5, width 10 and height 40, the corner (25, 5) turns
                    // about (30, 25) into (10, 30); subtracting the stored width gives Top 20, so
                    // the element returns to Left 10, Top 20, Width 40 and Height 10.
                    Point oldPoint = new Point(templateElement.left, templateElement.top);
                    Point rotateCenter = new Point(templateElement.left + templateElement.width / 2, templateElement.top + templateElement.height / 2);
                    Point newPoint = Rotate(oldPoint, rotateCenter, Math.PI / 2);
                    element.Left = newPoint.X;
                    element.Top = newPoint.Y - templateElement.width;
                }
            }

            return element;
        }

        /// <summary>
        /// Reads a border type from a record: null gives Solid, 2 gives None, and any other number
        /// is cast straight to the enum.
        /// </summary>
        static Documents.Elements.Tables.BorderType GetBorderType(Templates.Mobile.TemplateElement element)
        {
            if (element.lineType == null) return Documents.Elements.Tables.BorderType.Solid;
            if (element.lineType.Value == 2)
            {
                return Documents.Elements.Tables.BorderType.None;
            }
            else
            {
                return (Documents.Elements.Tables.BorderType)element.lineType.Value;
            }
        }

        /// <summary>
        /// None is written as -1 and every other type as its enum value; the caller adds one before
        /// storing.
        /// </summary>
        static int GetBorderType(Norlenex.Document.Views.Elements.Terminals.TerminalPanelElement terminalPanel)
        {
            if (terminalPanel.BorderType == Documents.Elements.Tables.BorderType.None)
            {
                return -1;
            }
            else
            {
                return (int)terminalPanel.BorderType;
            }

        }
        /// <summary>
        /// Unknown or null format strings fall back to Number, so the empty string written for
        /// unmapped formats loads as Number.
        /// </summary>
        static Documents.Elements.SerialNumberFormat GetSerialNumberFormat(string format)
        {

            switch (format)
            {
                case "0-999":
                    return Documents.Elements.SerialNumberFormat.Number;
                case "00-999":
                    return Documents.Elements.SerialNumberFormat.FixedDigits_2;
                case "000-999":
                    return Documents.Elements.SerialNumberFormat.FixedDigits_3;
                case "a-z":
                    return Documents.Elements.SerialNumberFormat.LowerCaseLetter;
                case "A-Z":
                    return Documents.Elements.SerialNumberFormat.UpperCaseLetter;
                default:
                    return Documents.Elements.SerialNumberFormat.Number;
            }
        }

        /// <summary>
        /// Inverse of the mapping above; formats with no text pattern are written as an empty
        /// string.
        /// </summary>
        static string GetSerialNumberFormat(Documents.Elements.SerialNumberFormat format)
        {
            switch (format)
            {
                case Documents.Elements.SerialNumberFormat.Number:
                    return "0-999";
                case Documents.Elements.SerialNumberFormat.FixedDigits_2:
                    return "00-999";
                case Documents.Elements.SerialNumberFormat.FixedDigits_3:
                    return "000-999";
                case Documents.Elements.SerialNumberFormat.UpperCaseLetter:
                    return "A-Z";
                case Documents.Elements.SerialNumberFormat.LowerCaseLetter:
                    return "a-z";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Rotates a point about a center by angle radians. With a quarter turn the offset (dx, dy)
        /// becomes (dy, -dx), and with a negative quarter turn it becomes (-dy, dx).
        /// </summary>
        static Point Rotate(Point p1, Point center, double angle)
        {
            // Math.Cos of a quarter turn is not exactly zero, so results can differ from whole
            // numbers by a tiny amount.
            double x = (p1.X - center.X) * Math.Cos(angle) + (p1.Y - center.Y) * Math.Sin(angle) + center.X;
            double y = -(p1.X - center.X) * Math.Sin(angle) + (p1.Y - center.Y) * Math.Cos(angle) + center.Y;

            return new Point(x, y);
        }

        /// <summary>
        /// 0 is left, 1 center, 2 right and 3 justify; any other value reads as left.
        /// </summary>
        static TextAlignment GetTextAlignment(int value)
        {
            switch (value)
            {
                case 0: return TextAlignment.Left;
                case 1: return TextAlignment.Center;
                case 2: return TextAlignment.Right;
                case 3: return TextAlignment.Justify;
                default: return TextAlignment.Left;
            }
        }


        /// <summary>
        /// Inverse of GetTextAlignment; alignments it does not list are written as 0, left.
        /// </summary>
        static int GetTextMode(TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Left: return 0;
                case TextAlignment.Right: return 2;
                case TextAlignment.Center: return 1;
                case TextAlignment.Justify: return 3;
                default: return 0;
            }
        }
        #endregion

        #region 表格元素属性转换
        /// <summary>
        /// 模板转换，从模板表格元素转换为程序表格元素
        /// </summary>
        private static Norlenex.Document.Views.Elements.Tables.TableElement ConvertToTerminalElement(Norlenex.Document.Views.Elements.Tables.TableElement tableElement, Norlenex.Templates.Mobile.TemplateElement templateElement)
        {
            // Builds terminal cells from terminalCellBeans, laying cells with no span data out row
            // by row. Rows and columns are then replaced with one row of cellHeight and one column
            // per stored cell width.
            tableElement.BorderThickness = templateElement.lineWidth.GetValueOrDefault();
            if (templateElement.terminalCellBeans != null)
            {
                int row = 0;
                int col = 0;
                // Cells are placed in row-major order by a running counter: with cols 3, five
                // cells land at (0,0), (0,1), (0,2), (1,0) and (1,1).
                foreach (var cell in templateElement.terminalCellBeans)
                {
                    var tCell = ConvertToTerminalCell(tableElement.NewCell(), cell, templateElement);
                    if (tCell != null)
                    {
                        if (cell.cellColumnCount == 0 || cell.cellRowCount == 0)
                        {
                            tCell.Row = row;
                            tCell.Column = col;
                            tCell.RowSpan = 1;
                            tCell.ColumnSpan = 1;
                        }
                        col++;
                        // cols must hold a value whenever there are cells, because .Value on a
                        // null int? throws.
                        if (col >= templateElement.cols.Value)
                        {
                            row++;
                            col = 0;
                        }
                        tableElement.Cells.Add(tCell);
                    }
                }
            }
            // Assigned after the cells, so these lists replace any rows and columns the table had
            // before.
            tableElement.Rows = GetRowsTerminal(templateElement);
            tableElement.Columns = GetColumnsTerminal(templateElement);
            return tableElement;
        }
        /// <summary>
        /// Rebuilds a regular table: cells come from saveChildsStr, merged ranges from mergeArrStr
        /// set spans and delete the covered cells, and rows and columns are rebuilt from the
        /// comma-separated sizes.
        /// </summary>
        private static Norlenex.Document.Views.Elements.Tables.TableElement ConvertToTableElement(Norlenex.Document.Views.Elements.Tables.TableElement tableElement, Norlenex.Templates.Mobile.TemplateElement templateElement)
        {
            tableElement.BorderThickness = templateElement.lineWidth.GetValueOrDefault();

            if (templateElement.saveChildsStr != null)
            {
                int row = 0;
                int col = 0;
                // Cells with a zero span count are placed by the running counter; others keep the
                // row and column from their record, while the counter still advances past them.
                foreach (var cell in templateElement.saveChildsStr)
                {
                    var tCell = ConvertToTableCell(tableElement.NewCell(), cell);
                    if (tCell != null)
                    {
                        if (cell.cellColumnCount == 0 || cell.cellRowCount == 0)
                        {
                            tCell.Row = row;
                            tCell.Column = col;
                            tCell.RowSpan = 1;
                            tCell.ColumnSpan = 1;
                        }
                        col++;
                        if (col >= templateElement.cols.Value)
                        {
                            row++;
                            col = 0;
                        }
                        tableElement.Cells.Add(tCell);
                    }
                }
            }
            // Each merge sets its top-left cell's span and removes every other cell in its
            // rectangle; merges whose anchor cell is missing are ignored.
            if (templateElement.mergeArrStr != null)
            {
                foreach (var mergeInfo in templateElement.mergeArrStr)
                {
                    var cell = tableElement.Cells.FirstOrDefault(c => c.Row == mergeInfo.xMin && c.Column == mergeInfo.yMin);
                    if (cell != null)
                    {
                        cell.RowSpan = mergeInfo.xMax - mergeInfo.xMin + 1;
                        cell.ColumnSpan = mergeInfo.yMax - mergeInfo.yMin + 1;

                        // The outer loop walks columns (y) and the inner loop rows (x). A merge of
                        // rows 0 to 1 and columns 1 to 2 keeps the cell at (0,1) with span 2×2 and
                        // removes (0,2), (1,1) and (1,2).
                        for (int i = mergeInfo.yMin; i <= mergeInfo.yMax; i++)
                        {
                            for (int j = mergeInfo.xMin; j <= mergeInfo.xMax; j++)
                            {
                                if (i == mergeInfo.yMin && j == mergeInfo.xMin)
                                {
                                    continue;
                                }
                                var tempCell = tableElement.Cells.FirstOrDefault(c => c.Row == j && c.Column == i);
                                if (tempCell != null)
                                {
                                    tableElement.Cells.Remove(tempCell);
                                }
                            }
                        }
                    }
                }
            }
            // Row and column sizes come from the comma strings; a malformed number throws out of
            // the conversion.
            tableElement.Rows = GetRows(templateElement);
            tableElement.Columns = GetColumns(templateElement);
            return tableElement;
        }

        /// <summary>
        /// 模板转换，提取模板元素中excel信息
        /// </summary>
        public static System.Data.DataTable GetDataTable(Norlenex.Templates.Mobile.TemplateElement templateElement)
        {
            // Rebuilds a DataTable from an element's Excel content. It needs a header list plus at
            // least one row, otherwise it returns null, and the table is named "dataTable" when no
            // name is stored.
            if (string.IsNullOrWhiteSpace(templateElement.tExcelContent))
            {
                return null;
            }
            var name = templateElement.tExelName;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "dataTable";
            }
            System.Data.DataTable dataTable = new System.Data.DataTable(name);
            List<List<string>> rows = JsonUtil.Deserialize<List<List<string>>>(templateElement.tExcelContent);
            // Unlike StringToDataTable, a header with no rows also gives null here.
            if (rows == null || rows.Count < 2)
            {
                return null;
            }
            foreach (var item in rows[0])
            {
                dataTable.Columns.Add(new System.Data.DataColumn(item));
            }
            for (int i = 1; i < rows.Count; i++)
            {
                var row = rows[i];

                // Adds the row with its first value and then fills the rest, so every data row
                // must have at least one entry and no more entries than there are columns.
                var dataRow = dataTable.Rows.Add(row[0]);

                for (int j = 1; j < row.Count; j++)
                {
                    dataRow[j] = row[j];
                }
            }

            return dataTable;
        }
        /// <summary>
        /// Builds the list-of-lists JSON with only the header list; no data rows are written, and a
        /// null table gives null.
        /// </summary>
        public static string GetDataString(System.Data.DataTable dataTable)
        {
            if (dataTable == null)
            {
                return null;
            }
            List<List<string>> rows = new List<List<string>>();
            List<string> columns = new List<string>();
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                columns.Add(dataTable.Columns[i].ColumnName);
            }
            rows.Add(columns);
            return JsonUtil.ToJsonString(rows);
        }
        /// <summary>
        /// Copies a stored table cell onto an editor cell, including its position and spans; spans
        /// of 0 are later reset to 1 by ConvertToTableElement.
        /// </summary>
        private static Norlenex.Document.Views.Elements.Tables.TableCell ConvertToTableCell(Norlenex.Document.Views.Elements.Tables.TableCell target, Mobile.TableCell cell)
        {
            target.Row = cell.cellCurrentRow;
            target.Column = cell.cellCurrentColumn;
            target.RowSpan = cell.cellRowCount;
            target.ColumnSpan = cell.cellColumnCount;
            target.Text = cell._content;
            target.IsBold = IntToBool(cell.fontBlod);
            target.FontSize = cell.fontIndex;
            target.FontFamily = GetFontFamily(cell.familyName);
            target.IsItalics = IntToBool(cell.fontItalic);
            target.IsUnderline = IntToBool(cell.fontUnderline);
            target.IsStrikethrough = IntToBool(cell.fontDelete);
            target.TextAlignment = GetTextAlignment(cell.textMode);
            target.DataBinding = GetDataBinding(cell);
            target.CharacterSpacing = cell.textCellSpace.GetValueOrDefault();
            target.LineSpacing = cell.textRowSpace.GetValueOrDefault();
            target.IsAntiWhite = IntToBool(cell.isAntiWhite, false);
            target.TextDirection = (norlenex.Util.TextDirection)cell.textDirection;
            return target;
        }
        /// <summary>
        /// Terminal cells keep only text, width, alignment and binding of their own; font and
        /// spacing come from the element, since the save side keeps one set per strip.
        /// </summary>
        private static Norlenex.Document.Views.Elements.Tables.TableCell ConvertToTerminalCell(Norlenex.Document.Views.Elements.Tables.TableCell target, Mobile.TableCell cell, Mobile.TemplateElement templateElement)
        {
            target.Text = cell.content;
            target.Width = cell.width;
            target.IsBold = IntToBool(templateElement.fontBlod, false);
            target.FontSize = templateElement.fontIndex.GetValueOrDefault();
            target.FontFamily = GetFontFamily(templateElement.familyName); ;
            target.IsItalics = IntToBool(templateElement.fontItalic, false);
            target.IsUnderline = IntToBool(templateElement.fontUnderline, false);
            target.IsStrikethrough = IntToBool(templateElement.fontDelete, false);
            target.TextAlignment = GetTextAlignment(cell.textMode);
            target.DataBinding = GetDataBinding(cell);
            target.CharacterSpacing = templateElement.textCellSpace.GetValueOrDefault();
            target.LineSpacing = templateElement.textRowSpace.GetValueOrDefault();
            target.IsAntiWhite = IntToBool(templateElement.isAntiWhite, false);
            return target;
        }

        /// <summary>
        /// Only text and width are saved per terminal cell; spans stay unset, so on load the cells
        /// are placed by the running counter.
        /// </summary>
        private static Mobile.TableCell ConvertToTerminalCell(Norlenex.Document.Views.Elements.Tables.TableCell cell)
        {

            return new Mobile.TableCell()
            {
                content = cell.Text,
                width = cell.Width
            };
        }
        /// <summary>
        /// Saves position, spans, text and formatting of a table cell, then adds its binding
        /// fields.
        /// </summary>
        private static Mobile.TableCell ConvertToTableCell(Norlenex.Document.Views.Elements.Tables.TableCell cell)
        {
            Mobile.TableCell target = new Mobile.TableCell()
            {
                cellCurrentRow = cell.Row,
                cellCurrentColumn = cell.Column,
                cellRowCount = cell.RowSpan,
                cellColumnCount = cell.ColumnSpan,
                _content = cell.Text,
                isAntiWhite = BoolToInt(cell.IsAntiWhite),
                fontBlod = BoolToInt(cell.IsBold),
                fontIndex = cell.FontSize,
                familyName = cell.FontFamily,
                fontUnderline = BoolToInt(cell.IsUnderline),
                fontItalic = BoolToInt(cell.IsItalics),
                fontDelete = BoolToInt(cell.IsStrikethrough),
                textMode = GetTextMode(cell.TextAlignment),
                textRowSpace = cell.LineSpacing,
                textCellSpace = cell.CharacterSpacing,
                textDirection = (int)cell.TextDirection
            };
            // External-data bindings set datamode 1 and the column; auto-increase bindings store
            // their step in ddStep.
            if (cell.DataBinding is Norlenex.Document.Views.DataBindings.ExternalDataBinding)
            {
                var binding = cell.DataBinding as Norlenex.Document.Views.DataBindings.ExternalDataBinding;
                target.dataSourceColName = binding.ColumnName;
                target.dataSourceColIndex = binding.ColumnIndex;
                target.datamode = 1;
            }
            else if (cell.DataBinding is Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding)
            {
                var binding = cell.DataBinding as Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding;
                target.ddStep = binding.Increment;
            }
            return target;
        }
        /// <summary>
        /// Decides the binding from the record: datamode 1 means external data, otherwise a
        /// non-zero ddStep means auto-increase, and anything else means plain input, returned as
        /// null.
        /// </summary>
        private static Norlenex.Document.Views.DataBindings.DataBinding GetDataBinding(Templates.Mobile.TemplateElement templateElement)
        {
            Documents.DataBindings.DataBindingType bindingType = Norlenex.Documents.DataBindings.DataBindingType.Input;
            // datamode is checked first, so a record holding both datamode 1 and a step loads as
            // external data.
            if (templateElement.datamode.GetValueOrDefault() == 1)
            {
                bindingType = Documents.DataBindings.DataBindingType.ExternalData;
            }
            else if (templateElement.ddStep != null)
            {
                // A step of 0 means no binding, which matches the 0 that SetDataBinding writes for
                // input and external data.
                if (templateElement.ddStep.Value != 0)
                {
                    bindingType = Documents.DataBindings.DataBindingType.AutoIncrease;
                }
            }
            switch (bindingType)
            {
                case Norlenex.Documents.DataBindings.DataBindingType.Input:
                    return null;
                case Documents.DataBindings.DataBindingType.AutoIncrease:
                    return new Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding() { Increment = templateElement.ddStep.GetValueOrDefault() };
                case Documents.DataBindings.DataBindingType.ExternalData:
                    return new Norlenex.Document.Views.DataBindings.ExternalDataBinding() { IsPrintHeader = templateElement.IsPrintColumnHeader.GetValueOrDefault() == 1, ColumnName = templateElement.dataSourceColName, ColumnIndex = templateElement.dataSourceColIndex.GetValueOrDefault() };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes all four binding fields for every kind, so values left over from an earlier
        /// binding are always replaced.
        /// </summary>
        private static void SetDataBinding(Templates.Mobile.TemplateElement templateElement, Norlenex.Document.Views.DataBindings.DataBinding binding)
        {

            Documents.DataBindings.DataBindingType bindingType = Norlenex.Documents.DataBindings.DataBindingType.Input;
            if (binding != null)
            {
                bindingType = binding.GetBindingType();
            }
            switch (bindingType)
            {
                // Plain input writes datamode 0 and step 0, which GetDataBinding reads back as no
                // binding.
                case Norlenex.Documents.DataBindings.DataBindingType.Input:
                    templateElement.datamode = BoolToInt(false);
                    templateElement.ddStep = 0;
                    templateElement.dataSourceColName = string.Empty;
                    templateElement.dataSourceColIndex = 0;
                    break;
                case Documents.DataBindings.DataBindingType.AutoIncrease:
                    templateElement.datamode = BoolToInt(false);
                    templateElement.ddStep = (binding as Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding).Increment;
                    templateElement.dataSourceColName = string.Empty;
                    templateElement.dataSourceColIndex = 0;
                    break;
                case Documents.DataBindings.DataBindingType.ExternalData:
                    templateElement.ddStep = 0;
                    templateElement.datamode = 1;
                    var edb = binding as Norlenex.Document.Views.DataBindings.ExternalDataBinding;
                    templateElement.dataSourceColName = edb.ColumnName;
                    templateElement.dataSourceColIndex = edb.ColumnIndex;
                    break;
                default:
                    break;
            }

        }
        private static Norlenex.Document.Views.DataBindings.DataBinding GetDataBinding(Mobile.TableCell cell)
        {
            Documents.DataBindings.DataBindingType bindingType = Norlenex.Documents.DataBindings.DataBindingType.Input;
            // Unlike the element version, a cell needs a positive step, so a negative ddStep on a
            // cell loads as plain input.
            if (cell.datamode == 1)
            {
                bindingType = Documents.DataBindings.DataBindingType.ExternalData;
            }
            else if (cell.ddStep > 0)
            {
                bindingType = Documents.DataBindings.DataBindingType.AutoIncrease;
            }
            switch (bindingType)
            {
                case Norlenex.Documents.DataBindings.DataBindingType.Input:
                    return null;
                case Documents.DataBindings.DataBindingType.AutoIncrease:
                    return new Norlenex.Document.Views.DataBindings.AutoIncreaseDataBinding() { Increment = cell.ddStep };
                case Documents.DataBindings.DataBindingType.ExternalData:
                    return new Norlenex.Document.Views.DataBindings.ExternalDataBinding() { ColumnName = cell.dataSourceColName, ColumnIndex = cell.dataSourceColIndex };
                default:
                    return null;
            }
        }

        #endregion
        #region 图形元素转换
        /// <summary>
        /// Rectangles become RoundedRectangle when their radius is positive and Rectangle
        /// otherwise; other shapes are looked up by class name.
        /// </summary>
        static int GetPathType(Documents.Elements.Paths.PathElement element)
        {
            string elementType = element.GetType().Name;

            if (elementType == "RectangleElement")
            {
                if ((element as RectangleElement).CornerRadius > 0)
                {
                    return (int)Documents.Elements.Paths.PathType.RoundedRectangle;
                }
                else
                {
                    return (int)Documents.Elements.Paths.PathType.Rectangle;
                }
            }
            else
            {
                var type = Documents.Elements.Paths.PathType.Rectangle;
                // The class name minus "Element" is parsed as a PathType, so StarElement gives
                // Star. On failure TryParse resets type to the enum's zero value, not to the
                // Rectangle preset.
                Enum.TryParse<Documents.Elements.Paths.PathType>(elementType.Replace("Element", ""), out type);
                return (int)type;
            }

        }

        /// <summary>
        /// Creates the shape named by lineType and then copies the fields that fit it. Shapes with
        /// no case here are created by class name through reflection, and the result is null when
        /// no such class exists.
        /// </summary>
        static Documents.Elements.Paths.PathElement ConvertToPathElement(Templates.Mobile.TemplateElement templateElement)
        {
            // lineType must hold a value, since the explicit cast from a nullable unwraps it.
            var pathType = (Documents.Elements.Paths.PathType)templateElement.lineType;
            Documents.Elements.Paths.PathElement pathElement = null;

            switch (pathType)
            {

                case Documents.Elements.Paths.PathType.Rectangle:
                    pathElement = new Documents.Elements.Paths.RectangleElement();
                    break;
                case Documents.Elements.Paths.PathType.RoundedRectangle:
                    // The stored radius is divided by 8, reversing the factor applied on save.
                    pathElement = new Documents.Elements.Paths.RectangleElement() { CornerRadius = templateElement.rectRound.GetValueOrDefault() / 8 };
                    break;

                case Documents.Elements.Paths.PathType.Ellipse:
                    pathElement = new Documents.Elements.Paths.EllipseElement() { EllipseType = EllipseType.Ellipse };
                    break;
                case Documents.Elements.Paths.PathType.Circle:
                    pathElement = new Documents.Elements.Paths.EllipseElement() { EllipseType = EllipseType.Circle };
                    break;
                case Documents.Elements.Paths.PathType.RegularPolygon:
                    pathElement = new Documents.Elements.Paths.RegularPolygonElement() { PointCount = templateElement.numberEdges.GetValueOrDefault() };
                    break;
                case Documents.Elements.Paths.PathType.Arrow:
                    pathElement = new Documents.Elements.Paths.ArrowElement() { Direction = (ArrowDirection)templateElement.ArrowDirection.GetValueOrDefault(), BodyWidthPercent = templateElement.arrowBodyWidthPercent.GetValueOrDefault(), HeaderHeightPercent = templateElement.arrowHeaderPercent.GetValueOrDefault() };
                    break;
                case Documents.Elements.Paths.PathType.SVG:
                    pathElement = new Documents.Elements.Paths.SVGElement(){Data = templateElement._content };
                    break;
                case Documents.Elements.Paths.PathType.Triangle:
                    pathElement = new Documents.Elements.Paths.TriangleElement() { CornerRadius = templateElement.rectRound.GetValueOrDefault() };
                    break;
                case Documents.Elements.Paths.PathType.Star:
                    pathElement = new Documents.Elements.Paths.StarElement() { PointCount = templateElement.pointCount.GetValueOrDefault() };
                    break;
                case Documents.Elements.Paths.PathType.CornerMask:
                    pathElement = new Documents.Elements.Paths.CornerMaskElement();
                    break;
                case Documents.Elements.Paths.PathType.Brackets:
                    pathElement = new Documents.Elements.Paths.BracketsElement();
                    break;
                case Documents.Elements.Paths.PathType.Arch:
                    pathElement = new Norlenex.Document.Views.Elements.Paths.ArchElement() { InnerScale=templateElement.innerScale.GetValueOrDefault()};
                    break;
                // Arc has no constructor call here, so it reaches the reflection path below.
                case Documents.Elements.Paths.PathType.Arc:
                    break;
            }

            // Looks for a class named after the enum value in PathElement's namespace and
            // assembly; for Arc the name is that namespace plus ".ArcElement".
            // Assembly.CreateInstance returns null when the name is not found, and other errors
            // are logged.
            if (pathElement == null)
            {
                try
                {
                    Type type = typeof(Documents.Elements.Paths.PathElement);
                    pathElement = (Documents.Elements.Paths.PathElement)type.Assembly.CreateInstance(type.Namespace + "." + pathType.ToString() + "Element");
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            }
            // Corner type is applied to any shape that supports it, not only rectangles.
            if (templateElement.cornerType != null)
            {
                if (pathElement is IHasConerType)
                {
                    (pathElement as IHasConerType).CornerType = (Documents.Elements.Paths.CornerType)templateElement.cornerType.Value;
                }
            }
            // Applies the divide-by-8 to every rectangle with a stored radius, so a plain
            // Rectangle record holding rectRound 12 also gets radius 1.5.
            if (templateElement.rectRound != null)
            {
                if (pathElement is Documents.Elements.Paths.RectangleElement)
                {
                    (pathElement as Documents.Elements.Paths.RectangleElement).CornerRadius = templateElement.rectRound.Value / 8;
                }
            }

            // Missing angles default to 0.
            if (pathElement is ArcElement)
            {
                (pathElement as ArcElement).StartAngle = templateElement.startAngle.GetValueOrDefault();
                (pathElement as ArcElement).EndAngle = templateElement.endAngle.GetValueOrDefault();
            }
            if (pathElement is ArchElement)
            {
                (pathElement as ArchElement).InnerScale = templateElement.innerScale.GetValueOrDefault();
            }
            // One-point and two-point shapes both read their first point from editPointPercent,
            // matching the save side.
            if (pathElement is PathWithEditPoint)
            {
                (pathElement as PathWithEditPoint).EditPointPercent = templateElement.editPointPercent.GetValueOrDefault();
            }
            if (pathElement is PathWithTwoEditPoint)
            {
                (pathElement as PathWithTwoEditPoint).EditPoint1Percent = templateElement.editPointPercent.GetValueOrDefault();
                (pathElement as PathWithTwoEditPoint).EditPoint2Percent = templateElement.editPoint2Percent.GetValueOrDefault();
            }
            if (pathElement is PathWithInnerPart)
            {
                (pathElement as PathWithInnerPart).InnerScale = templateElement.innerScale.GetValueOrDefault();
            }
            // Cap types are cast from their stored ints, defaulting to 0 when missing.
            if (pathElement is LineWithCapsElement)
            {
                (pathElement as LineWithCapsElement).StartCapType = (CapType)templateElement.startCapType.GetValueOrDefault();
                (pathElement as LineWithCapsElement).EndCapType = (CapType)templateElement.endCapType.GetValueOrDefault();
            }

            // A null shape is returned as is, and the callers drop it.
            if (pathElement != null)
            {
                pathElement.LockAspectRatio = IntToBool(templateElement.lockAspectRatio, false);
            }
            return pathElement;
        }

        #endregion

        #endregion
        #region 公共方法

        /// <summary>
        /// Only 1 counts as true; 2 or -1 read as false.
        /// </summary>
        static bool IntToBool(int value)
        {
            return value == 1;
        }

        /// <summary>
        /// A null value returns the given default instead of false.
        /// </summary>
        static bool IntToBool(int? value, bool defaultValue = false)
        {
            if (value != null)
            {
                return value.Value == 1;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes true as 1 and false as 0, the only values the readers treat specially.
        /// </summary>
        static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// 转换协议引擎枚举类型
        /// </summary>
        public static T ConvertToEnum<T>(string enumValueString)
        {
            // Parses by member name or by number using Enum.Parse, which is case-sensitive here.
            // Blank input and parse failures both give default(T), and failures are logged.
            try
            {
                if (string.IsNullOrWhiteSpace(enumValueString))
                {
                    return default(T);
                }
                return (T)Enum.Parse(typeof(T), enumValueString);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return default(T);
        }

        #endregion
    }
}
