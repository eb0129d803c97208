/*
 * Small stateless helpers for the desktop UI: Windows version checks from Environment.OSVersion,
 * screen scaling and DPI for a visual or the main window, and pure decision functions for template
 * filtering, printer-series defaults and text edit-box layout. GetScreenDpi builds on
 * GetScreenScaling, and GetDpiFromMainWindow on both. The TextEditBoxLayout rules are boolean and
 * size functions that callers combine. Several of them route through
 * ShouldPersistLayoutFromMeasurement, so print or preview clones get false from them.
 */
using Avalonia;
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace norlenex.Util
{
    public static class SystemUtil
    {
        public static bool IsNoLowerThanWindow10()
        {
            var ver = Environment.OSVersion.Version;
            // Returns false below version 6.2: e.g. 6.1 gives false, while 6.2, 6.3 and 10.0 give
            // true.
            if (ver.Major < 6 || (ver.Major == 6 && ver.Minor < 2))
            {
                return false;
            }

            return true;
        }

        public static bool IsXp()
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                return true;
            }
            return false;
        }

        public static double GetScreenScaling(Visual visual)
        {
            // Scaling resolves in order. No top level gives 1. A Window uses the scaling of the
            // screen it is on, or its own RenderScaling if no screen is found. Other top levels
            // use RenderScaling.
            var topLevel = TopLevel.GetTopLevel(visual);

            if (topLevel is null)
                return 1;

            var screens = topLevel.Screens;
            double renderScaling = 1;

            if (topLevel is Window window)
            {
                var screen = screens.ScreenFromWindow(window);
                renderScaling = screen?.Scaling ?? topLevel.RenderScaling;
            }
            else
            {
                renderScaling = topLevel.RenderScaling;
            }

            return renderScaling;
        }

        public static PixelPoint GetScreenDpi(Visual visual)
        {
            var renderScaling = GetScreenScaling(visual);

            // 96 DPI matches scaling 1; the product is truncated, e.g. 1.25 gives 120 and 1.5
            // gives 144, the same on both axes.
            int dpiX = (int)(96 * renderScaling);
            int dpiY = (int)(96 * renderScaling);
            return new PixelPoint(dpiX, dpiY);
        }

        public static PixelPoint GetDpiFromMainWindow()
        {
            // Starts at 96×96, which is what comes back unless the action given to UIAction.Run
            // has set it from a classic desktop main window before Run returns.
            var dpi = new PixelPoint(96, 96);
            UIAction.Run(() =>
            {
                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime classicDesktoplications)
                {
                    dpi = GetScreenDpi(classicDesktoplications.MainWindow);
                }
            });
            return dpi;
        }

    }

    /// <summary>
    /// GetVisibleSecondaryTypeIds chooses between the full and the selected child id lists.
    /// GetTemplateTypeIdsForSelection returns a whole visible list or just the one chosen id. A
    /// null list in either becomes an empty array.
    /// </summary>
    public static class TemplateClassificationSelection
    {
        public static IReadOnlyList<int> GetVisibleSecondaryTypeIds(
            bool rootIsAll,
            IReadOnlyList<int> selectedRootChildIds,
            IReadOnlyList<int> allRootChildIds)
        {
            if (rootIsAll)
            {
                return allRootChildIds ?? Array.Empty<int>();
            }

            return selectedRootChildIds ?? Array.Empty<int>();
        }

        public static IReadOnlyList<int> GetTemplateTypeIdsForSelection(
            bool secondaryIsAll,
            int selectedSecondaryId,
            IReadOnlyList<int> visibleSecondaryTypeIds)
        {
            if (secondaryIsAll)
            {
                return visibleSecondaryTypeIds ?? Array.Empty<int>();
            }

            // A single explicit choice yields a one-element array even if that id is absent from
            // the visible list.
            return new[] { selectedSecondaryId };
        }
    }

    public static class TemplateDialogSeriesResolver
    {
        public static string ResolveDefaultSeriesName(
            string currentPrinterSeriesName,
            string settingsSeriesName,
            IReadOnlyList<string> availableSeriesNames)
        {
            // With no available names there is nothing to check against. The printer's series wins
            // unless blank; otherwise the settings value is returned as is, possibly null.
            if (availableSeriesNames == null || availableSeriesNames.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(currentPrinterSeriesName))
                {
                    return currentPrinterSeriesName;
                }

                return settingsSeriesName;
            }

            // Otherwise priority is printer series, then settings series, then the first available
            // name; a candidate must match an entry exactly, case included.
            if (ContainsName(availableSeriesNames, currentPrinterSeriesName))
            {
                return currentPrinterSeriesName;
            }

            if (ContainsName(availableSeriesNames, settingsSeriesName))
            {
                return settingsSeriesName;
            }

            return availableSeriesNames[0];
        }

        public static bool TemplateSupportsSeries(string printerSeriesField, string seriesId)
        {
            // A blank series id or a null field means no restriction, so the template counts as
            // supporting it.
            if (string.IsNullOrWhiteSpace(seriesId))
            {
                return true;
            }

            if (printerSeriesField == null)
            {
                return true;
            }

            // Comma-separated, exact, case-sensitive match without trimming: field "A,B" supports
            // "B", but "A, B" does not, since its entry is " B".
            return printerSeriesField
                .Split(",", StringSplitOptions.RemoveEmptyEntries)
                .Contains(seriesId);
        }

        private static bool ContainsName(IReadOnlyList<string> names, string name)
        {
            // Blank names never count as present, so a blank printer or settings series never wins
            // in ResolveDefaultSeriesName.
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            for (var i = 0; i < names.Count; i++)
            {
                if (names[i] == name)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Each rule here is a pure function of the flags passed in. Rules that write measured or
    /// adapted values return false for print or preview clones via
    /// ShouldPersistLayoutFromMeasurement.
    /// </summary>
    public static class TextEditBoxLayout
    {
        /// <summary>
        /// In the element's units (millimetres on the canvas): any inset would draw the element
        /// smaller than its box and its print.
        /// </summary>
        public const double DefaultContentInset = 0;

        public static bool ShouldFlushContentToEditBox(
            bool isTable,
            bool isTextElement,
            bool isBarCode,
            bool isCombination = false)
        {
            // Tables and combinations flush whatever the other flags say; otherwise only a text
            // element that is not a barcode does.
            if (isTable || isCombination)
            {
                return true;
            }

            return isTextElement && !isBarCode;
        }

        public static Thickness GetContentPanelMargin(bool flushToContent)
        {
            if (!flushToContent)
            {
                return new Thickness(DefaultContentInset);
            }

            return new Thickness(0);
        }

        public static (double width, double height) GetInsertSize(
            double defaultWidth,
            double defaultHeight,
            double textWidth,
            double textHeight,
            bool isFill,
            double minWidth,
            double minHeight)
        {
            // Fill elements take the default size. Others take the measured text size floored at
            // the minimums, e.g. text 12×5 with minimums 20×8 gives 20×8.
            if (isFill)
            {
                return (defaultWidth, defaultHeight);
            }

            return (
                Math.Max(minWidth, textWidth),
                Math.Max(minHeight, textHeight));
        }

        public static bool ShouldPersistLayoutFromMeasurement(bool isPrintOrPreviewClone)
        {
            return !isPrintOrPreviewClone;
        }

        public static bool ShouldAutoSizeToText(bool isFill, bool isPrintOrPreviewClone = false)
        {
            // Auto-sizing to text applies only to non-fill elements outside print or preview
            // clones; the two fill rules below mirror it.
            return !isFill && ShouldPersistLayoutFromMeasurement(isPrintOrPreviewClone);
        }

        public static bool ShouldRewriteFillFontSizeOnConstruct(bool isFill, bool isPrintOrPreviewClone)
        {
            return isFill && ShouldPersistLayoutFromMeasurement(isPrintOrPreviewClone);
        }

        public static bool ShouldAdaptFontSizeToEditBoxResize(bool isFill, bool isPrintOrPreviewClone)
        {
            return isFill && ShouldPersistLayoutFromMeasurement(isPrintOrPreviewClone);
        }

        /// <summary>
        /// EditBox 宽度变化时，是否允许因字宽不足而自动缩小字号。
        /// </summary>
        public static bool ShouldAdaptFontSizeToWidthResize(bool isFill, bool isPrintOrPreviewClone, bool isWidthBase, bool isVertical)
        {
            // Past this guard isFill is true, so the expression below evaluates to true whatever
            // isWidthBase and isVertical are.
            if (!ShouldAdaptFontSizeToEditBoxResize(isFill, isPrintOrPreviewClone))
            {
                return false;
            }
            return isVertical || isFill || !isWidthBase;
        }

        /// <summary>
        /// EditBox 高度变化时，是否允许因字高不足而自动缩小字号。
        /// </summary>
        public static bool ShouldAdaptFontSizeToHeightResize(
            bool isFill,
            bool isPrintOrPreviewClone,
            bool isWidthBaseFixedAsTrue,
            bool isVertical)
        {
            if (!ShouldAdaptFontSizeToEditBoxResize(isFill, isPrintOrPreviewClone))
            {
                return false;
            }

            // Vertical text never shrinks on a height change; otherwise, with isFill already true
            // here, the result is true.
            if (isVertical)
            {
                return false;
            }

            return isWidthBaseFixedAsTrue || isFill;
        }

        public static bool ShouldAdaptEditBoxToFontSize(bool isBarCode)
        {
            return !isBarCode;
        }

        public static bool ResolveIsFillAfterTextDirectionChange(bool isFill)
        {
            return isFill;
        }

        public static (double width, double height) ResolveFillEditBoxSizeAfterTextDirectionChange(
            bool isFill,
            TextDirection oldDirection,
            TextDirection newDirection,
            double width,
            double height,
            bool contentBoxOwnedByParentLayout = false)
        {
            // 行列箱体由 BlockColumn/ColumnEditBox 持久化；撤销/重做里用父节点尺寸覆写会导致
            // 对行列箱体上的改向撤销只还原 RenderTransform，箱体无法回到改向前状态
            if (!isFill || contentBoxOwnedByParentLayout)
            {
                return (width, height);
            }

            // Only Vertical counts as vertical here, so Horizontal and HorizontalRotateNeg90 swap
            // with neither. A change across the two groups swaps the sides, e.g. 100×40 becomes
            // 40×100.
            if (IsVerticalTextDirection(oldDirection) == IsVerticalTextDirection(newDirection))
            {
                return (width, height);
            }

            return (height, width);
        }

        public static (double width, double height)? ResolveNonFillEditBoxSizeAfterTextDirectionChange(
            TextDirection newDirection,
            (double width, double height)? cachedSizeForNewDirection,
            (double width, double height)? measuredSizeForNewDirection)
        {
            // A size cached for the target direction wins. Failing that, measurement is used only
            // for the two stacked directions; Horizontal without a cache yields null.
            if (cachedSizeForNewDirection is not null)
            {
                return cachedSizeForNewDirection;
            }

            if (newDirection == TextDirection.HorizontalRotateNeg90 || newDirection == TextDirection.Vertical)
            {
                return measuredSizeForNewDirection;
            }

            return null;
        }

        private static bool IsVerticalTextDirection(TextDirection direction)
        {
            return direction == TextDirection.Vertical;
        }
    }
}
