/*
 * Builds small workbooks with NPOI in both formats, saves them to a per-test temporary folder and
 * checks how ExcelUtil lists sheets and turns one sheet into a DataTable: the first row gives
 * column names, cell values come back as text, trailing empty rows are dropped, column and row
 * caps apply, and duplicate headers are rejected.
 */
using System;
using System.IO;
using System.Linq;
using norlenex.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace norlenex.Tests.Util
{
    // External data for serial labels comes from a sheet read by ExcelUtil (ExternalDataViewModel).
    public class ExcelUtilTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test case, so each case gets its own folder, which
        /// Dispose removes along with its files.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("excelutil").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string Save(IWorkbook workbook, string fileName)
        {
            string path = Path.Combine(_dir, fileName);
            using (var fs = File.Create(path))
            {
                workbook.Write(fs, false);
            }
            return path;
        }

        private static IWorkbook LabelData(bool xlsx)
        {
            IWorkbook workbook = xlsx ? new XSSFWorkbook() : new HSSFWorkbook();
            // The empty first sheet puts the data at sheet index 1, which is the index the Import
            // calls pass.
            workbook.CreateSheet("Info");
            var sheet = workbook.CreateSheet("Data");
            // The blank third header is expected back as the generated name column3.
            string[] header = { "Name", "Count", "" };
            var row = sheet.CreateRow(0);
            for (int i = 0; i < header.Length; i++) row.CreateCell(i).SetCellValue(header[i]);
            row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("A-1");
            row.CreateCell(1).SetCellValue(12);
            row.CreateCell(2).SetCellValue("x");
            row = sheet.CreateRow(2);
            row.CreateCell(0).SetCellValue("B-2");
            row.CreateCell(1).SetCellFormula("B2*2");
            // A row whose cells are all empty at the end is dropped.
            sheet.CreateRow(3).CreateCell(0).SetCellValue("");
            // Computes the formula so the saved cell carries its result: B2 holds 12, so row 2's
            // Count reads 24.
            BaseFormulaEvaluator.EvaluateAllFormulaCells(workbook);
            return workbook;
        }

        [Theory]
        [InlineData(true, "labels.xlsx")]
        [InlineData(false, "labels.xls")]
        // An xlsx file named .xls opens through the other parser.
        [InlineData(true, "renamed.xls")]
        public void Import_ReadsSheetWithHeaderRow(bool xlsx, string fileName)
        {
            string path = Save(LabelData(xlsx), fileName);

            Assert.Equal(new[] { "Info", "Data" }, ExcelUtil.GetSheets(path));

            // The later arguments cap columns and rows, here at 10 and 100, well above the 3
            // columns and 2 data rows.
            var table = ExcelUtil.Import(path, 1, 10, 100);

            Assert.Equal(new[] { "Name", "Count", "column3" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            // Numbers come back as text, so 12 reads as "12".
            Assert.Equal(new object[] { "A-1", "12", "x" }, table.Rows[0].ItemArray);
            Assert.Equal("B-2", table.Rows[1]["Name"]);
            Assert.Equal("24", table.Rows[1]["Count"]);
        }

        [Fact]
        public void Import_LimitsColumnsAndRows_AndRejectsDuplicateHeaders()
        {
            string path = Save(LabelData(true), "labels.xlsx");
            // With caps of 2 columns and 1 row, only the Name and Count columns and the A-1 row
            // remain.
            var table = ExcelUtil.Import(path, 1, 2, 1);
            Assert.Equal(new[] { "Name", "Count" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Single(table.Rows);

            IWorkbook workbook = new XSSFWorkbook();
            var row = workbook.CreateSheet("Data").CreateRow(0);
            row.CreateCell(0).SetCellValue("Code");
            row.CreateCell(1).SetCellValue("Code");
            workbook.GetSheet("Data").CreateRow(1).CreateCell(0).SetCellValue("1");
            string duplicate = Save(workbook, "duplicate.xlsx");
            Assert.ThrowsAny<Exception>(() => ExcelUtil.Import(duplicate, 0, 10, 100));
            // A missing file gives null from GetSheets rather than an exception.
            Assert.Null(ExcelUtil.GetSheets(Path.Combine(_dir, "missing.xlsx")));
        }
    }
}
