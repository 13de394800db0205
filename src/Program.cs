using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace WPFExcelReport
{
    /// <summary>Builds the stock movements of a period and writes the yarn stock report.</summary>
    public static class Program
    {
        /// <summary>The row that the query reads its period from, dates as yyyyMMdd.</summary>
        public static DataRow Period(string start, string end)
        {
            DataTable tbUI = new DataTable();
            tbUI.Columns.Add("WBSRTDATE");
            tbUI.Columns.Add("WBENTDATE");
            return tbUI.Rows.Add(start, end);
        }

        /// <summary>The parameters shared by the query and the report; the report's source is added once the query ran.</summary>
        public static Dictionary<string, object> Parameters()
        {
            Dictionary<string, object> dicParameter = new Dictionary<string, object>();
            dicParameter["Company"] = "ZENVAREL";
            dicParameter["ExcelFile"] = "ZENVAREL\\ZENVARELInventory.xls";
            return dicParameter;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: WPFExcelReport <start yyyyMMdd> <end yyyyMMdd>");
                return 1;
            }
            Dictionary<string, object> dicParameter = Parameters();
            DataSet setResult = new GBMOVData(dicParameter).BuildWBBST(Period(args[0], args[1]));
            DataTable tbGBMOV = setResult.Tables["ICC_GBMOV"];
            if (tbGBMOV == null)
            {
                return 1;
            }
            foreach (DataColumn column in tbGBMOV.Columns)
            {
                Console.Write(column.ColumnName + "\t");
            }
            Console.WriteLine();
            foreach (DataRow dw in tbGBMOV.Rows)
            {
                Console.WriteLine(string.Join("\t", dw.ItemArray));
            }

            dicParameter["dsSource"] = setResult;
            GBMOVReport report = new GBMOVReport(dicParameter);
            report.WriteExcelReport("xls");
            Console.WriteLine("Report written to " + Path.GetFullPath(report.exAgent.ReportFile));
            return 0;
        }
    }
}
