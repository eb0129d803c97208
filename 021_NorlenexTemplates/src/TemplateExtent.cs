/*
 * Holds extra layout settings for a template: auto width and height flags, and page margins. It
 * also holds continuous-paper options such as direction, shape, colors and auto cut, and a
 * sticker-label grid of rows and columns with spacing. It is a plain settings holder with no
 * logic.
 */
using Norlenex.Documents;
using System.Collections.Generic;

namespace Norlenex.Templates
{
    /// <summary>
    /// 模板扩展信息
    /// </summary>
    public class TemplateExtent
    {
        public bool IsAutoWidth { get; set; }

        public bool IsAutoHeight { get; set; }

        public double PageMargin { get; set; }

        public double MarginLeft { get; set; }

        public double MarginTop { get; set; }

        public double MarginRight { get; set; }

        public double MarginBottom { get; set; }

        #region 连续纸打印使用

        public DocumentDirection DocumentDirection { get; set; }

        public DocumentShape DocumentShape { get; set; }

        public PrintAndCarvingState PrintAndCarvingState { get; set; }

        /// <summary>
        /// Null unless set; nothing here creates the list.
        /// </summary>
        public List<string> Colors { get; set; }

        public bool IsAutoCut { get; set; }

        public string DriverName { get; set; }

        #endregion

        #region 不干胶标签打印模板使用

        /// <summary>
        /// 打印几行
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// 打印几列
        /// </summary>
        public int ColumnCount { get; set; }

        /// <summary>
        /// 行间距
        /// </summary>
        public double RowSpace { get; set; }

        /// <summary>
        /// 列间距
        /// </summary>
        public double ColumnSpace { get; set; }

        /// <summary>
        /// Belongs to the sticker-label grid settings, together with RowCount and ColumnCount.
        /// </summary>
        public RowColumnCombination RowColumnCombination { get; set; }

        #endregion
    }
}
