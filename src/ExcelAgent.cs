using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WPFExcelReport
{
    /// <summary>
    /// Builds an .xls report from a template. Paths under the Windows report folder
    /// C:\intex.w\Report\ are mapped to the GBMOV_REPORTS setting, by default Report/ in the working folder.
    /// </summary>
    public class ExcelAgent
    {
        private const string WindowsReportFolder = @"C:\intex.w\Report\";
        public string Company;
        public string strExcelFile;
        public string ReportFile;
        private HSSFWorkbook workbook;
        private ISheet sheet;

        public static string MapPath(string path)
        {
            string folder = Environment.GetEnvironmentVariable("GBMOV_REPORTS") ?? "Report";
            return Path.Combine(folder, path.Replace(WindowsReportFolder, "").Replace('\\', Path.DirectorySeparatorChar));
        }

        public void Open(string path)
        {
            using (FileStream stream = File.OpenRead(MapPath(path)))
            {
                workbook = new HSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// Replaces the template sheet with a copy named sheetName, keeping its heading rows; the
        /// workbook is saved as reportName, relative to the report folder. time and the last two texts are
        /// not used by this report.
        /// </summary>
        public void CreateNewSheet(string reportName, string sheetName, string time, string title, string subTitle)
        {
            ReportFile = MapPath(reportName);
            sheet = workbook.CloneSheet(0);
            workbook.RemoveSheetAt(0);
            workbook.SetSheetName(0, sheetName);
        }

        /// <summary>Writes a value at Excel's 1-based row and column, as a number or as text.</summary>
        public void SetCellValue(int row, int column, string value, bool isNumber)
        {
            IRow sheetRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            ICell cell = sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1);
            if (isNumber)
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
                cell.SetCellValue(value);
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ReportFile)));
            using (FileStream stream = File.Create(ReportFile))
            {
                workbook.Write(stream);
            }
        }

        public void Close()
        {
            workbook.Close();
            workbook = null;
        }
    }
}
