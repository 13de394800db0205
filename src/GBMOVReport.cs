/*
 * Writes the ledger built by GBMOVData to a spreadsheet. The constructor fixes which columns are
 * written and in what order. WriteExcelReport opens the template, creates a dated sheet and calls
 * FillInExcelData, which copies each ICC_GBMOV row from dsSource into one sheet row, before the
 * base class finishes the report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public class GBMOVReport : BaseReport
    {
        string strCompany = "ZENVAREL";
        string strExcelFile = "";

        public GBMOVReport()
        {
        }

        public GBMOVReport(Dictionary<string, object> dicParameter)
            : base(dicParameter)
        {
            strCompany = dicParameter["Company"].ToString().Trim();
            strExcelFile = dicParameter["ExcelFile"].ToString().Trim();
            strExcelFile = "ZENVAREL\\ZENVARELInventory.xls"; 
            // This order is the order of the sheet columns; each name must exist in ICC_GBMOV, or
            // FillInExcelData stops at the first missing one.
            columns.Add("ICCGLDAT");
            columns.Add("ARTICLE");
            columns.Add("GSGARNBEZ");
            columns.Add("GPGFARBE");
            columns.Add("GSCBEZ");
            columns.Add("GPSPPART");
            columns.Add("GPFBPART");
            columns.Add("TYPE");
            columns.Add("SUPPLIER");
            columns.Add("DES");
            columns.Add("ORDERNO");
            columns.Add("STARTWEI");
            columns.Add("INWEI");
            columns.Add("OUTWEI");
            columns.Add("ADJWEI");
            columns.Add("ENDWEI");
        }

        /// <summary>
        /// Rows go down from xStart and columns across from yStart, one cell per name, written as
        /// text; a missing table or column is logged and ends the fill early.
        /// </summary>
        public void FillInExcelData(ArrayList columns, DataSet setSource, int xStart = 2, int yStart = 1)
        {
            try
            {
                int ini = xStart;
                int inj = yStart;

                DataTable tbGBMOV = setSource.Tables["ICC_GBMOV"];
                foreach (DataRow dw in tbGBMOV.Rows)
                {
                    inj = yStart;
                    foreach (String columnName in columns)
                    {
                        exAgent.SetCellValue(ini, inj, dw[columnName].ToString(), false);
                        inj++;
                    }
                    ini++;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        public override void WriteExcelReport(string fileType)
        {
            string reportName = "";
            string filename = "GBMOV";

            strExcelFile = "ZENVAREL\\ZENVARELInventory.xls";
            string filePath = @"C:\intex.w\Report\" + strExcelFile;
            exAgent.Open(filePath);
            exAgent.Company = strCompany;
            exAgent.strExcelFile = strExcelFile;

            // Month and day are concatenated without zero padding, so single-digit values add only
            // one digit each.
            string Today = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            reportName = @"Warehouse\纱线进销存报表" + Today + @".xls";

            string time = DateTime.Now.ToShortTimeString().Replace(":", "");
            exAgent.CreateNewSheet(reportName, filename, time, "", "");
            // Data starts at sheet row 3, column 1, leaving rows 1 and 2 of the template
            // untouched.
            FillInExcelData(columns, dsSource, 3, 1);

            base.WriteExcelReport(fileType);
        }
    }
}
