using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using Avalonia;
using System.Linq;

namespace norlenex.Util
{
    /// <summary>
    /// Static helpers that move data between DataTable and spreadsheet files. Import reads cells
    /// through NPOI, while Read goes through a temporary CSV written by Spire.XLS.
    /// </summary>
    public class ExcelUtil
    {
        /// <summary>
        /// 获取指定列第几行数据
        /// </summary>
        public static string GetData(DataTable dt,string colName,int row)
        {
            // The row number is 1-based, so row 1 reads Rows[0]. A null table, an out-of-range row
            // or an empty column name gives an empty string instead of an exception.
            if (dt == null || row <= 0 || dt.Rows.Count < row || string.IsNullOrEmpty(colName))
            {
                return string.Empty;
            }

            string result = string.Empty;
            row--;
            for(int index= 0; index < dt.Columns.Count; ++index)
            {
                // Column names are matched case-sensitively, and an unknown name falls through to
                // the empty result.
                if(dt.Columns[index].ColumnName.Equals(colName))
                {
                    return dt.Rows[row][index].ToString();
                }
            } 
            return result;
        }

        /// <summary>
        /// 获取列名
        /// </summary>
        public static List<string> GetColumns(DataTable dt)
        {
            // A null table yields null, not an empty list.
            if(dt == null)
            {
                return null;
            }

            List<string> columns = new List<string>(dt.Columns.Count);
            foreach (DataColumn dataColumn in dt.Columns)
            {
                columns.Add(dataColumn.ColumnName);
            }
            return columns;
        }

        //获取数据行数
        public static int GetRowCount(DataTable dt,string columnName = "")
        {
            if (dt == null)
            {
                return 0;
            }

            // Without a column name every row counts, blank ones included.
            if (string.IsNullOrEmpty(columnName))
            {
                return dt.Rows.Count;
            }

            int rowsCount = dt.Rows.Count;
            // Field<string> throws if the column does not exist or holds non-string values; DBNull
            // reads as null.
            var list = dt.AsEnumerable().Select(d => d.Field<string>(columnName)).ToList();
            // Only trailing rows are dropped. For the values "a", "", "b", "", "" the count is 3,
            // because the blank second row comes before a filled one.
            for (int index = list.Count- 1; index >= 0; --index)
            {
                if(!string.IsNullOrEmpty(list[index]))
                {
                    break;
                }
                else
                {
                    rowsCount--;
                }
            }

            return rowsCount;
        }

        /// <summary>
        /// 导出excel
        /// </summary>
        public static bool Export(DataTable dt, string fullFileName,string sheetName = "Sheet1")
        {
            // Only an empty file name returns false; every other failure throws.
            if (string.IsNullOrEmpty(fullFileName))
            {
                return false;
            }

            HSSFWorkbook workbook = null;
            FileStream fs = null;
            try
            {
                // FileMode.Create overwrites an existing file.
                fs = new FileStream(fullFileName, FileMode.Create);
                // HSSFWorkbook always writes the legacy .xls format whatever the extension, so the
                // .xls limits of 65536 rows and 256 columns apply.
                workbook = new HSSFWorkbook();

                var sheet = workbook.CreateSheet(sheetName);

                IRow dataRow;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Column names are not written, so sheet row 0 holds the first data row.
                    dataRow = sheet.CreateRow(i);

                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // Every value is written as text through ToString, so numbers and dates
                        // lose their cell type and DBNull becomes an empty string.
                        dataRow.CreateCell(j).SetCellValue(dt.Rows[i].ItemArray[j].ToString());
                    }
                }

                workbook.Write(fs, false);

                return true;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message.
                throw new Exception( ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                    fs.Close();
                }
            }
        }

        public static List<string> GetSheets(string filePath)
        {
            try
            {
                List<string> sheets = new List<string>();
                // FileShare.ReadWrite allows reading a file that another program still has open
                // for writing.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Open returns null for extensions other than .xls and .xlsx, and the
                    // exception that follows is caught below.
                    IWorkbook workbook = Open(filePath, fs);
                    for (int i = 0, num = workbook.NumberOfSheets; i < num; i++)
                    {
                        sheets.Add(workbook.GetSheetName(i));
                    }
                    fs.Dispose();
                    return sheets;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as null, which callers can tell apart from an
                // empty list.
                Log.Error($"Error:{ex}");
            }

            return null;
        }

        private static IWorkbook Open(string filePath,FileStream fs)
        {
            // Parsers read from the current position, so a stream that was already read is rewound
            // first.
            if (fs != null && fs.Position != 0)
            {
                fs.Position = 0;
            }

            FileInfo file = new FileInfo(filePath);
            // Lower-cased so that ".XLSX" and ".xlsx" match.
            string suffix = file.Extension.ToLower();
            IWorkbook workbook = null;
            // The extension only picks the first parser. If it throws, the other format is tried,
            // so a file with the wrong extension can still open. A failure of the second parser
            // propagates.
            if (suffix == ".xlsx")
            {
                try
                {
                    workbook = new XSSFWorkbook(fs);
                }
                catch (Exception)
                {
                    // The failed parser has closed the stream, so the file is read again.
                    using var retry = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    workbook = new HSSFWorkbook(retry);
                }
            }
            else if (suffix == ".xls")
            {
                try
                {
                    workbook = new HSSFWorkbook(fs);
                }
                catch (Exception)
                {
                    // The failed parser has closed the stream, so the file is read again.
                    using var retry = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    workbook = new XSSFWorkbook(retry);
                }
            }
            return workbook;
        }

        /// <summary>
        /// Reads a cell as text without ever throwing. A null cell or any failure gives an empty
        /// string.
        /// </summary>
        private static string GetValue(ICell cell)
        {
            try
            {
                if (cell == null)
                {
                    return string.Empty;
                }

                switch (cell.CellType)
                {
                    case CellType.Numeric:
                        // Reading a numeric cell as text is tried first. When that throws, the
                        // number's ToString is used instead.
                        try
                        {
                            return cell.StringCellValue;
                        }
                        catch(Exception ex)
                        {
                            Log.Error($"Error:{ex}");
                        }

                        return cell.NumericCellValue.ToString();
                    case CellType.String:
                        return cell.StringCellValue;
                    case CellType.Formula:
                        // Formulas return their cached string result. If that throws, the break
                        // leads to the empty string.
                        try
                        {
                            return cell.StringCellValue;
                        }
                        catch(Exception ex)
                        {
                            Log.Error($"Error:{ex}");
                        }
                        break;
                    case CellType.Blank:
                        return string.Empty;
                    case CellType.Boolean:
                        return cell.BooleanCellValue.ToString();
                    case CellType.Error:
                        return cell.ErrorCellValue.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads one sheet, taking the first row as column names. maxColumnCount limits the columns
        /// and maxRowCount the last row index read. Rows that are empty in every column are removed
        /// from the end.
        /// </summary>
        public static DataTable Import(string filePath, int sheetsIndex, int maxColumnCount, int maxRowCount)
        {
            DataTable dt = null;
            FileStream fs = null;
            DataRow dataRow = null;
            IWorkbook workbook = null;
            ISheet sheet = null;
            IRow row = null;
            ICell cell = null;
            int startRow = 0;

            using (fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = Open(filePath, fs);

                if (workbook != null)
                {
                    // sheetsIndex is 0-based, and GetSheetAt throws for an index outside the
                    // workbook.
                    sheet = workbook.GetSheetAt(sheetsIndex);
                    var evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();

                    dt = new DataTable(sheet.SheetName);

                    if (sheet != null)
                    {
                        int rowCount = sheet.LastRowNum;

                        // LastRowNum is the 0-based index of the last row. A sheet holding only a
                        // header row has 0 here and produces a table without columns.
                        if (rowCount > 0)
                        {
                            // Data rows run from index 1 to rowCount inclusive, so a maxRowCount
                            // of 100 reads at most sheet rows 1 to 100.
                            rowCount = Math.Min(rowCount, maxRowCount);

                            //第一行为列名
                            IRow firstRow = sheet.GetRow(0);
                            int cellCount = firstRow == null ? 0 : firstRow.LastCellNum;
                            cellCount = Math.Min(cellCount, maxColumnCount);

                            startRow = 1;
                            for (int i = firstRow == null ? 0 : firstRow.FirstCellNum; i < cellCount; i++)
                            {
                                cell = firstRow.GetCell(i);

                                string columnName = GetValue(cell);

                                //无列名的设为column[n]格式 || 列名若包含.或者/略过后续，防止bug
                                if (string.IsNullOrWhiteSpace(columnName) || columnName.Contains(".") || columnName.Contains("/"))
                                {
                                    // Blank headers, and headers containing '.' or '/', get a
                                    // 1-based positional name: cell index 2 becomes "column3".
                                    columnName = $"column{i + 1}";
                                }

                                if (!dt.Columns.Contains(columnName))
                                {
                                    dt.Columns.Add(new DataColumn(columnName));
                                }
                                else
                                {
                                    // A duplicate header name aborts the whole import.
                                    throw new Exception(ResourceUtil.GetString("ExcelError.SameNameColumn"));
                                }
                            }

                            for (int i = startRow; i <= rowCount; i++)
                            {
                                row = sheet.GetRow(i);
                                // Rows without any cells are skipped and never appear in the
                                // table.
                                if (row == null || row.Cells == null || row.Cells.Count == 0)
                                {
                                    continue;
                                }

                                dataRow = dt.NewRow();

                                // Cells left of FirstCellNum are never assigned and stay DBNull.
                                // Cells past the header columns are ignored.
                                for (int j = row.FirstCellNum; j < dt.Columns.Count; j++)
                                {
                                    if (j >= 0)
                                    {
                                        cell = row.GetCell(j);
                                        if (cell == null)
                                        {
                                            dataRow[j] = string.Empty;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                switch (cell.CellType)
                                                {
                                                    case CellType.Blank:
                                                        {
                                                            dataRow[j] = string.Empty;
                                                        }
                                                        break;
                                                    case CellType.Numeric:
                                                        {
                                                            var style = cell.CellStyle.DataFormat;
                                                            // Columns use the default string type of DataColumn,
                                                            // so dates and numbers are stored as converted text.
                                                            if (style == 14 || style == 31 || style == 57 || style == 58
                                                                || DateUtil.IsCellDateFormatted(cell))
                                                            {
                                                                dataRow[j] = cell.DateCellValue;
                                                            }
                                                            else if (style == 180)
                                                            {
                                                                dataRow[j] = cell.ToString();
                                                            }
                                                            else if(style == 176 || style == 2 || style == 186)
                                                            {
                                                                // The cell's own format string is applied through
                                                                // double.ToString once a trailing underscore is
                                                                // removed.
                                                                var format = cell.CellStyle.GetDataFormatString().Trim();

                                                                if(format.EndsWith("_"))
                                                                {
                                                                    format = format.Substring(0, format.Length - 1);
                                                                }

                                                                dataRow[j] = cell.NumericCellValue.ToString(format);
                                                            }
                                                            else
                                                            {
                                                                dataRow[j] = cell.NumericCellValue;
                                                            }
                                                        }
                                                        break;
                                                    case CellType.String:
                                                        {
                                                            dataRow[j] = cell.StringCellValue;
                                                        }
                                                        break;
                                                    case CellType.Formula:
                                                        {
                                                            // The evaluated result type decides which cached
                                                            // value is read. Error or blank results leave the
                                                            // column DBNull.
                                                            CellValue data = evaluator.Evaluate(cell);

                                                            switch (data.CellType)
                                                            {
                                                                case CellType.Numeric:
                                                                    {
                                                                        dataRow[j] = cell.NumericCellValue;
                                                                    }
                                                                    break;
                                                                case CellType.String:
                                                                    {
                                                                        dataRow[j] = cell.StringCellValue;
                                                                    }
                                                                    break;
                                                                case CellType.Boolean:
                                                                    {
                                                                        dataRow[j] = cell.BooleanCellValue;
                                                                    }
                                                                    break;
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure while reading a typed value falls back
                                                // to the plain text from GetValue.
                                                Log.Error($"Error:{ex}");

                                                dataRow[j] = GetValue(cell);
                                            }
                                        }
                                    }
                                }
                                dt.Rows.Add(dataRow);
                            }
                        }
                    }
                }
            }

            // Walks backwards and drops rows that are empty in every column, stopping at the first
            // row with content. Empty rows in between are kept, and DBNull counts as empty.
            for (int i = (dt?.Rows.Count ?? 0) - 1; i >= 0; i--)
            {
                var emptyCount = 0;
                var dr = dt.Rows[i];
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    if (string.IsNullOrEmpty(dr[j].ToString()))
                    {
                        emptyCount++;
                    }
                }

                if (emptyCount < dt.Columns.Count)
                {
                    break;
                }
                else
                {
                    dt.Rows.Remove(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// 读取Excel数据（基于Spire.XLS）
        /// </summary>
        public static DataTable Read(string filePath, int sheetIndex, int maxColumnCount, int maxRowCount)
        {
            // 1. Excel转换为临时CSV文件
            string csvFile = GetCSVFile(filePath, sheetIndex);

            // 2. 解析CSV到DataTable
            DataTable dt = GetDataTableFromCSVFile(csvFile, maxColumnCount, maxRowCount);

            // 3. 清理临时文件
            File.Delete(csvFile); // 清理临时CSV文件

            // Unlike Import, this path keeps trailing empty rows.
            return dt;
        }

        /// <summary>
        /// Excel转CSV（核心转换逻辑）
        /// </summary>

        private static string GetCSVFile(string excelFilePath, int sheetIndex)
        {
            // Failures are logged and rethrown wrapped, with the original exception kept as
            // InnerException.
            try
            {
                Log.Debug("开始加载Excel文件");
#if SPIRE_XLS
                var workbook = new Spire.Xls.Workbook();
                workbook.LoadFromFile(excelFilePath);

                // sheetIndex is 0-based.
                var worksheet = workbook.Worksheets[sheetIndex];

                // 创建临时CSV路径
                string excelsheetfilePath = Path.Combine(
                    Path.GetTempPath(),
                    $"{Guid.NewGuid()}.csv"
                );

                // A GUID file name in the temp folder keeps concurrent conversions from colliding.
                // The caller owns the file and deletes it.
                worksheet.SaveToFile(excelsheetfilePath, ",", Encoding.UTF8);

                Log.Debug("完成另存csv");
                return excelsheetfilePath;
#else
                // Spire.XLS is not served, so Read is left unreachable; Import reads the same sheet
                // through NPOI (README, 012_norlenexutil).
                throw new NotSupportedException("Spire.XLS is not available");
#endif
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                throw new Exception("Excel转CSV失败", ex);
            }
        }

        /// <summary>
        /// CSV文件解析
        /// </summary>
        private static DataTable GetDataTableFromCSVFile(string csvFilePath, int maxColumnCount, int maxRowCount)
        {
            Log.Debug("开始解析csv");
            DataTable dt = new DataTable();

            // On .NET Core and later, Encoding.Default is UTF-8, which matches the encoding the
            // CSV was written with.
            using (TextFieldParser parser = new TextFieldParser(csvFilePath, Encoding.Default))
            {
                parser.SetDelimiters(",");
                // Quoted fields may contain commas.
                parser.HasFieldsEnclosedInQuotes = true;

                string[] firstRow = parser.ReadFields();
                // A file with no lines yields a table with no columns.
                if (firstRow == null) return dt;

                // 修正空表头字段名
                char cname = 'A';
                int count = 0;
                foreach (var col in firstRow)
                {
                    // Blank headers are named by position starting from 'A', so position 2 becomes
                    // "C". Past position 25 the characters continue beyond 'Z'. A generated name
                    // equal to an existing one makes Add throw.
                    var name = string.IsNullOrEmpty(col) ? ((char)(cname + count)).ToString() : col;
                    dt.Columns.Add(new DataColumn(name) { AllowDBNull = true });
                    count++;
                    // The check follows the add, so at least one column is created even when
                    // maxColumnCount is 0 or negative.
                    if (count >= maxColumnCount)
                    {
                        break;
                    }
                }

                int maxColumns = count;
                int rowcount = 0;

                while (!parser.EndOfData)
                {
                    DataRow newRow = dt.NewRow();
                    string[] rowData = parser.ReadFields();

                    // Extra fields are dropped, and missing ones leave the rest of the row DBNull.
                    for (int i = 0; i < rowData.Length && i < maxColumns; i++)
                    {
                        newRow[i] = rowData[i];
                    }

                    dt.Rows.Add(newRow);
                    rowcount++;
                    // maxRowCount counts data rows after the header. As with columns, one row is
                    // read even when the limit is 0 or less.
                    if (rowcount >= maxRowCount)
                    {
                        break;
                    }
                }
            }

            Log.Debug("完成解析csv");
            return dt;
        }
    }
}
