/*
 * Reads legacy Excel workbooks through the Jet OLE DB provider. A connection string is built from
 * the path, the header flag and the IMEX mode, and is then opened either to list sheet names or to
 * load one sheet into a DataTable. Both readers open with a header row and IMEX=1. Each call works
 * on a fresh connection and closes it in a finally block.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Utils
{
    public static class OleExcelUtil
    {
        public static OleDbConnection GetExcelConnection(string excelPath, bool includeHeader, int IMEXMode)
        {
            // HDR=YES makes the first sheet row the column names. IMEX is passed through as given,
            // so the caller chooses how mixed-type columns are read.
            string strConn = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties='Excel 8.0;HDR={1};IMEX={2};'", excelPath, includeHeader ? "YES" : "NO", IMEXMode);
            return new OleDbConnection(strConn);
        }

        /// <summary>
        /// 获取Excel中所有Sheet表名
        /// </summary>
        public static List<string> GetExcelTableNames(string filePath)
        {
            List<string> names = new List<string>();
            OleDbConnection connection = GetExcelConnection(filePath, true, 1);

            try
            {
                connection.Open();
                // The restriction array filters on its fourth column, TABLE_TYPE, so only entries
                // of type TABLE are returned.
                DataTable schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                for (int i = 0; i < schemaTable.Rows.Count; i++)
                {
                    DataRow row = schemaTable.Rows[i];
                    string tableName = row["TABLE_NAME"].ToString();
                    // Sheet tables carry a '$' suffix, e.g. 'Sheet1$' becomes 'Sheet1'. Every '$'
                    // in the name is removed, not only the last one.
                    tableName = tableName.Replace("$", "");
                    names.Add(tableName);
                }
                return names;
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            // Reached only when opening or reading throws. The names gathered before the failure
            // are returned, which may be none.
            return names;
        }

        /// <summary>
        /// 获取表数据
        /// </summary>
        public static DataTable GetTable(string filePath, string tableName)
        {
            //打开数据连接
            OleDbConnection connection = GetExcelConnection(filePath, true, 1);

            try
            {
                connection.Open();
                //查询打开的Excel表
                OleDbDataAdapter adapter = new OleDbDataAdapter();
                adapter.SelectCommand = new OleDbCommand();
                adapter.SelectCommand.Connection = connection;
                DataSet ds = new DataSet();
                // The '$' suffix addresses the whole sheet, e.g. 'Data' becomes SELECT * FROM
                // [Data$]. Any ']' is removed so the name cannot close the bracketed identifier
                // early.
                adapter.SelectCommand.CommandText = string.Format("SELECT * FROM [{0}]", (tableName + "$").Replace("]", ""));

                adapter.Fill(ds);
                // Fill creates one table for the single SELECT. Errors are not caught here; they
                // reach the caller after the connection is closed.
                return ds.Tables[0];
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
        }
    }
}
