/*
 * Holds one table cell's grid position and span, its text, width, font flags and data-source
 * binding. TemplateElement stores cells of this type in its saveChildsStr and terminalCellBeans
 * lists, and the class has no logic of its own.
 */
using System;

namespace Norlenex.Templates.Mobile
{
    public class TableCell
    {

        public int cellCurrentRow { get; set; }
        public int cellCurrentColumn { get; set; }
        public int cellRowCount { get; set; }
        public int cellColumnCount { get; set; }


        /// <summary>
        /// _content and content are separate serialized properties, and nothing here links them, so
        /// each one is set and read on its own.
        /// </summary>
        public string _content { get; set; }
        public String content { get; set; }
        public double width { get; set; }

        public int? isAntiWhite { get; set; }
        public int fontBlod { get; set; }
        public double fontIndex { get; set; }
        public string familyName { get; set; }
        public int fontUnderline { get; set; }
        public int fontItalic { get; set; }
        public int fontDelete { get; set; }
        public int textMode { get; set; }
        public double? textRowSpace { get; set; }
        public double? textCellSpace { get; set; }
        public int datamode { get; set; }
        public double ddStep { get; set; }
        public string dataSourceColName { get; set; }
        public int dataSourceColIndex { get; set; }

        public int cellTextMode { get; set; }
        public int textDirection { get; set; }
    }
}
