/*
 * Moves tabular data between DataTable objects and spreadsheet files. Export writes a DataTable to
 * a legacy binary workbook through NPOI. Import and GetSheets open .xls or .xlsx files through
 * Open, which picks a parser by extension and retries with the other format when parsing fails.
 * Import uses the first sheet row as column names and converts each cell by its type and number
 * format. Read takes a separate path: it drives an Excel instance through COM to save one sheet as
 * a temporary CSV, then parses that text. GetData, GetColumns and GetRowCount are small lookups
 * over a DataTable already in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using DataTable = System.Data.DataTable;
namespace Utils
{
    /// <summary>
    /// Export File
    /// </summary>
    public class ExcelUtil
    {
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="dt">数据源</param>
        /// <param name="colName"></param>
        /// <param name="row">行(从1开始)</param>
        /// <returns></returns>
        public static string GetData(DataTable dt, string colName, int row)
        {
            // row is 1-based. A null table, a row below 1 or past the last row, or an empty column
            // name all yield an empty string rather than an exception.
            if (dt == null || row < 1 || dt.Rows.Count < row || string.IsNullOrEmpty(colName))
                return string.Empty;
            string data = string.Empty;
            // Converts to the zero-based DataRow index, so row 1 reads Rows[0].
            row = row - 1;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Equals is an ordinal, case-sensitive match. If no column matches, the loop ends
                // and the empty string held in data is returned.
                if (dt.Columns[i].ColumnName.Equals(colName))
                {
                    // ToString turns DBNull into an empty string.
                    return dt.Rows[row][i].ToString();
                }
            }
            return data;
        }

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<string> GetColumns(DataTable dt)
        {
            // Names come back in column order. A null table gives null, not an empty list.
            if (dt == null)
                return null;
            List<string> result = new List<string>(dt.Columns.Count);
            foreach (DataColumn col in dt.Columns)
            {
                result.Add(col.ColumnName);
            }
            return result;
        }

        /// <summary>
        /// With no column name, this is the plain row count. With a column name, trailing rows
        /// whose value in that column is null or empty are not counted: 10 rows whose last 3 are
        /// blank in the column give 7. Blank values between filled ones still count.
        /// </summary>
        public static int GetRowCount(DataTable dt, string columnName = "")
        {
            if (dt == null)
                return 0;
            if (string.IsNullOrEmpty(columnName))
                return dt.Rows.Count;
            int count = dt.Rows.Count;
            // Field<string> reads each row's value in that column. DBNull comes back as null,
            // which IsNullOrEmpty treats as blank.
            var dataList = dt.AsEnumerable().Select(d => d.Field<string>(columnName)).ToList();
            for (int i = dataList.Count - 1; i >= 0; i--)
            {
                // The scan from the bottom stops at the first filled value.
                if (!string.IsNullOrEmpty(dataList[i]))
                    break;
                count -= 1;
            }
            return count;
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="fullFileName"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static bool Export(DataTable dt, string fullFileName, string sheetName = "Sheet1")
        {
            // Only the rows are written; column names are not, so sheet row 0 holds the first data
            // row. Every value is stored as text, and HSSFWorkbook always produces the .xls binary
            // format, whatever extension the file name has.
            if (string.IsNullOrEmpty(fullFileName))
                return false;
            //创建Excel文件的对象
            HSSFWorkbook book = null;
            FileStream fileW = null;
            // FileMode.Create makes a new file or truncates an existing one at that path before
            // the workbook is written.
            try
            {
                //创建Excel文件的对象
                fileW = new FileStream(fullFileName, FileMode.Create);
                book = new HSSFWorkbook();
                //添加一个sheet
                NPOI.SS.UserModel.ISheet sheet1 = book.CreateSheet(sheetName);
                //将数据逐步写入sheet1各个行
                NPOI.SS.UserModel.IRow dataRow;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dataRow = sheet1.CreateRow(i);
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // ItemArray[j].ToString() turns DBNull into an empty cell and numbers or
                        // dates into their current-culture text.
                        dataRow.CreateCell(j).SetCellValue(dt.Rows[i].ItemArray[j].ToString());
                    }
                }
                // 写入
                book.Write(fileW);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception that carries only the original
                // message.
                throw new Exception(ex.Message);
            }
            finally
            {
                // The stream is released on every path, success or failure.
                if (fileW != null)
                {
                    fileW.Dispose();
                    fileW.Close();
                }
            }
        }

        /// <summary>
        /// 获取Sheet列表
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static List<string> GetSheets(string filePath)
        {
            // Any failure is logged and turns into a null result. This includes a missing file,
            // and an extension that Open does not handle, which leaves workBook null.
            try
            {
                List<string> sheets = new List<string>();
                // FileShare.ReadWrite lets the file be opened while another process still holds it
                // open for writing.
                using (var fileS = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var workBook = Open(filePath, fileS);
                    int count = workBook.NumberOfSheets;
                    // Sheet names are collected in workbook order, so index i here matches the
                    // sheetsIndex that Import takes.
                    for (int i = 0; i < count; i++)
                    {
                        sheets.Add(workBook.GetSheetName(i));
                    }
                    fileS.Dispose();
                    return sheets;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            return null;
        }

        /// <summary>
        /// 打开Excel
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fs"></param>
        /// <returns></returns>
        static IWorkbook Open(string filePath, FileStream fs)
        {
            // The extension is lower-cased, so ".XLSX" also matches. Any extension other than .xls
            // or .xlsx returns null.
            FileInfo fileInfo = new FileInfo(filePath);
            string etx = fileInfo.Extension.ToLower();
            IWorkbook workBook = null;
            if (etx == ".xlsx")
            {
                // If a file named .xlsx actually holds the older binary format, XSSFWorkbook
                // throws. The catch rewinds the stream, because the failed parse has already read
                // from it, and parses the file as .xls instead.
                try
                {
                    workBook = new XSSFWorkbook(fs);
                }
                catch (Exception)
                {
                    //2023-08-28 修正后缀名为XLSX的XLS文件无法打开
                    fs.Position = 0;
                    workBook = new HSSFWorkbook(fs);
                }
            }
            else if (etx == ".xls")
            {
                // Mirror case: a file named .xls that holds .xlsx content falls back to
                // XSSFWorkbook after the same rewind.
                try
                {
                    workBook = new HSSFWorkbook(fs);
                }
                catch (Exception)
                {
                    //2023-08-28 修正后缀名为XLS的XLSX文件无法打开
                    fs.Position = 0;
                    workBook = new XSSFWorkbook(fs);
                }
            }
            return workBook;
        }

        /// <summary>
        /// Fallback text conversion for a single cell, used by Import when its typed conversion
        /// throws. A null or blank cell, or any failure, gives an empty string. Exceptions are
        /// logged, never thrown.
        /// </summary>
        private static string GetValue(ICell cell)
        {
            try
            {
                if (cell == null)
                    return string.Empty;
                switch (cell.CellType)
                {
                    // An unknown type is tried as a string. If that throws, the break leads to the
                    // empty-string return.
                    case CellType.Unknown:
                        try
                        {
                            return cell.StringCellValue;
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex);
                        }
                        break;
                    case CellType.Numeric:
                        var numericResult = cell.NumericCellValue;
                        return numericResult.ToString();
                    case CellType.String:
                        return cell.StringCellValue;
                    // For formulas only a string result is read. If reading it as a string throws,
                    // the exception is logged and an empty string is returned.
                    case CellType.Formula:
                        try
                        {
                            return cell.StringCellValue;
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex);
                        }
                        break;
                    case CellType.Blank:
                        return string.Empty;
                    case CellType.Boolean:
                        var boolA = cell.BooleanCellValue;
                        return boolA.ToString();
                    // Error cells give their numeric error code as digits, not the error's display
                    // text.
                    case CellType.Error:
                        var dataA = cell.ErrorCellValue;
                        return dataA.ToString();
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sheetsIndex"></param>
        /// <returns></returns>
        public static DataTable Import(string filePath, int sheetsIndex, int maxColumnCount, int maxRowCount)
        {
            // Reads one sheet, chosen by zero-based sheetsIndex, into a DataTable named after that
            // sheet. Sheet row 0 supplies the column names, the rows after it become data rows,
            // and maxColumnCount and maxRowCount cap how much is read. Trailing rows that end up
            // entirely empty are removed before returning.
            DataTable dataTable = null;
            FileStream fileS = null;
            DataRow dataRow = null;
            IWorkbook workBook = null;
            ISheet sheet = null;
            IRow row = null;
            ICell cell = null;
            int startRow = 0;
            // The using block disposes the stream only after every read from the workbook is done,
            // since all of them happen inside it.
            using (fileS = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workBook = Open(filePath, fileS);
                if (workBook != null)
                {
                    sheet = workBook.GetSheetAt(sheetsIndex);
                    // The evaluator is used later, in the Formula case, to find each formula's
                    // result type.
                    IFormulaEvaluator ev = workBook.GetCreationHelper().CreateFormulaEvaluator();
                    // If Open returned null, dataTable stays null and null is returned.
                    dataTable = new DataTable(sheet.SheetName);
                    if (sheet != null)
                    {
                        // LastRowNum is the zero-based index of the last row, which equals the
                        // count of rows after the header. If it is 0 (only a header, or an empty
                        // sheet), no columns or rows are added and an empty table is returned.
                        int rowCount = sheet.LastRowNum; //表的行数
                        if (rowCount > 0)
                        {
                            // Data rows start at index 1 and the loop below runs up to and
                            // including rowCount, so maxRowCount is the number of data rows read.
                            // With LastRowNum 500 and maxRowCount 100, rows 1 to 100 are read.
                            rowCount = Math.Min(rowCount, maxRowCount);

                            IRow firstRow = sheet.GetRow(0); //标题行
                            // LastCellNum is one past the last cell index, so the loop below
                            // stops before it.
                            int cellCount = firstRow == null ? 0 : firstRow.LastCellNum; //列数
                            // This caps the header width. A header starting at column 0 with
                            // LastCellNum 12, under maxColumnCount 8, gives cells 0 to 7.
                            cellCount = Math.Min(cellCount, maxColumnCount);
                            startRow = 1;
                            // The loop begins at the header's first cell, so leading empty header
                            // positions get no column.
                            for (int i = firstRow == null ? 0 : firstRow.FirstCellNum; i < cellCount; i++)
                            {
                                cell = firstRow.GetCell(i);
                                var columnName = GetValue(cell);
                                // Blank names, and names containing '.' or '/', are replaced by a
                                // 1-based positional name: header cell index 2 becomes "column3".
                                if (string.IsNullOrWhiteSpace(columnName)
                                    || columnName.Contains(".") || columnName.Contains("/"))
                                {
                                    columnName = "column" + (i + 1);
                                }
                                if (!dataTable.Columns.Contains(columnName))
                                {
                                    dataTable.Columns.Add(new DataColumn(columnName));
                                }
                                else
                                {
                                    // A repeated header name aborts the whole import with a
                                    // localized message. This includes a replacement name such as
                                    // "column3" that collides with a real header.
                                    throw new Exception(ResourceUtil.GetString("ExcelError.SameNameColumn"));
                                }
                            }

                            // Rows that are missing, or that have no cells, are skipped rather
                            // than added as empty rows.
                            for (int i = startRow; i <= rowCount; i++)
                            {
                                row = sheet.GetRow(i);
                                if (row == null) continue;
                                if (row.Cells == null) continue;
                                if (row.Cells.Count == 0) continue;
                                // Columns were created with DataColumn's default string type, so
                                // the DateTime, double and bool values assigned below are stored
                                // as text.
                                dataRow = dataTable.NewRow();
                                // The sheet cell index j is used directly as the DataTable column
                                // index, and only as many cells are read as there are columns.
                                // Positions left of the row's first cell stay DBNull, while
                                // missing cells in range become empty strings.
                                for (int j = row.FirstCellNum; j < dataTable.Columns.Count; j++)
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
                                            #region 取单元格值

                                            try
                                            {
                                                // Cell types not handled here, such as Boolean or
                                                // Error, leave the field DBNull.
                                                switch (cell.CellType)
                                                {
                                                    case CellType.Blank:
                                                        dataRow[j] = string.Empty;
                                                        break;

                                                    case CellType.Numeric:

                                                        #region 类型为数字或日期

                                                        // DataFormat is the style's number-format index. The
                                                        // checks below choose between a date, the cell's own
                                                        // text, a custom-formatted string and a plain
                                                        // double.
                                                        short format = cell.CellStyle.DataFormat;

                                                        //日期/时间
                                                        if (format == 14
                                                            || format == 31
                                                            || format == 57
                                                            || format == 58
                                                            || DateUtil.IsCellDateFormatted(cell))
                                                        {
                                                            dataRow[j] = cell.DateCellValue;
                                                        }
                                                        else
                                                        {
                                                            //身份证号码
                                                            if (format == 180)
                                                            {
                                                                // This branch stores the cell's ToString output
                                                                // instead of the raw double.
                                                                dataRow[j] = cell.ToString();
                                                            }
                                                            else if (format == 176 || //自定义
                                                                     format == 2 ||
                                                                     //数字
                                                                     format == 186 //自定义
                                                                )
                                                            {
                                                                // The style's format string drives .NET numeric
                                                                // formatting. A trailing '_' is dropped first, so
                                                                // "0.00_" becomes "0.00" and 3.14159 is stored as
                                                                // "3.14".
                                                                string fs = cell.CellStyle.GetDataFormatString().Trim();
                                                                if (fs.EndsWith("_"))
                                                                    fs = fs.Substring(0, fs.Length - 1);
                                                                dataRow[j] = cell.NumericCellValue.ToString(fs);
                                                            }
                                                            else
                                                            {
                                                                //其他数字
                                                                dataRow[j] = cell.NumericCellValue;
                                                            }
                                                        }

                                                        #endregion

                                                        break;

                                                    case CellType.String:
                                                        dataRow[j] = cell.StringCellValue;
                                                        break;

                                                    case CellType.Formula:

                                                        #region 类型为导式

                                                        // The formula is evaluated only to learn its result
                                                        // type; the value itself is read from the cell's
                                                        // cached result. Error or blank results leave the
                                                        // field DBNull.
                                                        switch (ev.Evaluate(cell).CellType)
                                                        {
                                                            case CellType.Numeric:
                                                                dataRow[j] = cell.NumericCellValue;
                                                                break;
                                                            case CellType.String:
                                                                dataRow[j] = cell.StringCellValue;
                                                                break;
                                                            case CellType.Boolean:
                                                                dataRow[j] = cell.BooleanCellValue;
                                                                break;
                                                            default:
                                                                break;
                                                        }

                                                        #endregion

                                                        break;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure in the typed conversion is logged and
                                                // the cell is read through GetValue instead, so one
                                                // bad cell does not abort the import.
                                                LogUtil.Log(ex);
                                                dataRow[j] = GetValue(cell);
                                            }

                                            #endregion
                                        }
                                    }
                                }
                                dataTable.Rows.Add(dataRow);
                            }
                        }
                    }
                }
            }

            //inner if all row is null should delete 
            for (int i = (dataTable?.Rows.Count ?? 0) - 1; i >= 0; i--)
            {
                // Walks up from the last row and removes each row in which every field's text is
                // empty; DBNull also prints as empty. The first row with any non-empty field stops
                // the walk, so empty rows between filled ones stay.
                int nullCount = 0;
                DataRow dr = dataTable.Rows[i];
                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    if (string.IsNullOrEmpty(dr[j].ToString()))
                    {
                        nullCount += 1;
                    }
                }
                if (nullCount < dataTable.Columns.Count)
                {
                    break;
                }
                dataTable.Rows.Remove(dr);
            }
            return dataTable;
        }

        /// <summary>
        /// This is an alternative to Import that lets an installed Excel read the file. The sheet
        /// chosen by zero-based sheetIndex is saved as a temporary CSV, parsed into a DataTable of
        /// text fields, and the CSV is then deleted.
        /// </summary>
        public static DataTable Read(string filePath, int sheetIndex, int maxColumnCount, int maxRowCount)
        {
            var csvFile = GetCSVFile(filePath, sheetIndex);
            var result = GetDataTableFromCSVFile(csvFile, maxColumnCount, maxRowCount);
            File.Delete(csvFile);
            return result;
        }

        private static string GetCSVFile(string excelFilePath, int sheetIndex)
        {

            // This throws if Excel cannot be started within 3000 ms.
            var excelApp = GetApplication(3000);
            try
            {
                LogUtil.Debug("开始打开excel");
                // Turning off alerts keeps Excel from showing prompts during this unattended run.
                excelApp.DisplayAlerts = false;
                // COM Worksheets indices are 1-based, so sheetIndex 0 selects Worksheets[1].
                int index = sheetIndex + 1;
                var workbook = excelApp.Workbooks.Open(excelFilePath);
                var newSheetBook = excelApp.Workbooks.Add(1); //添加一个新的空Sheet
                dynamic ds = workbook.Worksheets[index];
                // Copy with one argument inserts the sheet before the new book's first sheet. The
                // copy becomes Sheets[1], with every blank sheet after it. The loop then deletes
                // Sheets[2] until only the copy is left, because a workbook cannot have zero
                // sheets.
                ds.Copy(newSheetBook.Sheets[1]); //拷贝需要挪动的Sheet到新Sheet
                while (newSheetBook.Sheets.Count > 1)
                {
                    newSheetBook.Sheets[2].Delete(); //删除文件中初始化时创建的空Sheet，必须确保有一个Sheet存在，所以采用循环删除的方式
                }

                var nothingArg = System.Reflection.Missing.Value;
                // A GUID file name in the temp folder keeps concurrent reads from writing to the
                // same file.
                var csvFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".csv");
                LogUtil.Debug("开始另存csv");
                // Only the single-sheet copy is saved. Local: true saves against Excel's local
                // language settings.
                newSheetBook.SaveAs(
                    Filename: csvFilePath,
                    FileFormat: XlFileFormat.xlCSV,
                    Password: nothingArg,
                    WriteResPassword: nothingArg,
                    ReadOnlyRecommended: false,
                    CreateBackup: false,
                    AccessMode: XlSaveAsAccessMode.xlNoChange,
                    ConflictResolution: nothingArg,
                    AddToMru: false,
                    TextCodepage: nothingArg,
                    TextVisualLayout: nothingArg,
                    Local: true);
                // Both workbooks are closed and Excel is quit before the path is returned. The
                // caller then reads and deletes the file.
                newSheetBook.Close();
                LogUtil.Debug("完成另存csv");
                workbook.Close();
                excelApp.Quit();
                LogUtil.Debug("退出excel");
                return csvFilePath;
            }
            catch (System.Exception ex)
            {
                // On failure Excel is quit before the exception is rethrown.
                excelApp.Quit();
                throw ex;
            }
        }

        /// <summary>
        /// Creates the Excel COM application on a background task and waits for it by polling every
        /// 10 ms. The wait ends once the task reports it has finished, whether it succeeded or not,
        /// or once timeOut milliseconds have passed. If no instance exists by then, an exception is
        /// thrown.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application GetApplication(int timeOut = 3000)
        {
            var startTime = DateTime.Now;
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            bool isInitialize = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    LogUtil.Debug("开始启动excel");
                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                    LogUtil.Debug("成功启动excel");
                }
                catch (Exception ex)
                {
                    LogUtil.Debug("Excel启动失败");
                    LogUtil.Log(ex);
                }
                // The flag is set after both success and failure, so a failed start ends the wait
                // early instead of running to the timeout.
                isInitialize = true;
            });
            while ((!isInitialize))
            {
                if ((DateTime.Now - startTime).TotalMilliseconds >= timeOut)
                    break;
                System.Threading.Thread.Sleep(10);
            }
            if (excelApp == null)
            {
                LogUtil.Debug("未能启动excel程序");
                throw new Exception("未能启动excel程序");
            }
            return excelApp;
        }

        /// <summary>
        /// Parses the CSV with the system default encoding. The first record is the header and
        /// every later record is a row of string fields.
        /// </summary>
        private static DataTable GetDataTableFromCSVFile(string csvFilePath, int maxColumnCount, int maxRowCount)
        {
            LogUtil.Debug("开始解析csv");
            var result = new DataTable();
            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(csvFilePath, System.Text.Encoding.Default))
            {
                parser.SetDelimiters(new string[] { "," });
                parser.HasFieldsEnclosedInQuotes = true;
                var colFields = parser.ReadFields();
                // A file with no records gives a table with no columns.
                if (colFields == null) return result;
                var colNameStart = 'A';
                var cursor = 0;
                foreach (string field in colFields)
                {
                    // Empty header fields are named by position letter counting from 'A', so an
                    // empty third field becomes "C". Columns.Add throws on a repeated name.
                    var column = new DataColumn(string.IsNullOrEmpty(field) ? ((char)(colNameStart + cursor)).ToString() : field);
                    column.AllowDBNull = true;
                    result.Columns.Add(column);
                    cursor += 1;
                    // The check runs after each add, so at least one column is created even when
                    // maxColumnCount is 0 or less. Otherwise the header is cut to maxColumnCount
                    // columns.
                    if (cursor >= maxColumnCount) break;
                }
                var colCount = cursor;
                var rowCursor = 0;
                while (!parser.EndOfData)
                {
                    var row = result.NewRow();
                    string[] values = parser.ReadFields();
                    // Fields beyond the header's width are dropped and missing trailing fields
                    // stay DBNull, so ragged lines still load.
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (i >= colCount) break;
                        row[i] = values[i];
                    }
                    result.Rows.Add(row);
                    rowCursor += 1;
                    // As with columns, the count is checked after adding. At least one data row is
                    // read if any exists, and maxRowCount limits data rows only, not the header.
                    if (rowCursor >= maxRowCount) break;
                }
            }
            LogUtil.Debug("完成解析csv");
            return result;
        }
    }
}
