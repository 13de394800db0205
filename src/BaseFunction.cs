using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Globalization;
using System.Text;

namespace WPFExcelReport
{
    /// <summary>
    /// Base of the data classes: the database connection, the query runner and date helpers.
    /// The database is the one the GBMOV_DB setting names, by default gbmov.db in the working folder.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public string ABPOS = "";

        public BaseFunction()
        {
            // Makes "gb2312" resolve for the re-decoding of Chinese text.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            OracleDB = new OracleConnection("Data Source=" + (Environment.GetEnvironmentVariable("GBMOV_DB") ?? "gbmov.db"));
        }

        public BaseFunction(Dictionary<string, object> dicParameter)
            : this()
        {
        }

        public DataSet Connect2Proxy(OracleCommand cmdSql)
        {
            DataSet setResult = new DataSet();
            new OracleDataAdapter(cmdSql).Fill(setResult);
            return setResult;
        }

        /// <summary>Replaces DBNull cells with their column's empty value: "" for text, 0 for numbers.</summary>
        public void SetDefault(DataTable tbSource)
        {
            foreach (DataRow dw in tbSource.Rows)
            {
                foreach (DataColumn column in tbSource.Columns)
                {
                    if (dw[column] == DBNull.Value)
                    {
                        dw[column] = column.DataType == typeof(string) ? "" : Activator.CreateInstance(column.DataType);
                    }
                }
            }
        }

        /// <summary>Adds days to a yyyyMMdd date and returns it as yyyyMMdd.</summary>
        public string GetDateAddDays(string date, int days)
        {
            return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture).AddDays(days).ToString("yyyyMMdd");
        }
    }
}
