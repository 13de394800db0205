/*
 * Runs the stock query and the Excel report end to end against a SQLite database and report folder
 * made fresh in a temporary folder for each test. UseTestDatabase must run before GBMOVData or
 * GBMOVReport is constructed, because both read the database and report settings it writes. The
 * query tests compare per-lot balances, the report test compares sheet cells with the query's
 * table, and the failure test expects an empty DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WPFExcelReport;
using Xunit;

// One class, so the tests that point the settings at their own files run one after another.
public class GBMOVTests
{
    /// <summary>
    /// Climbs from the test binary's folder to the first ancestor holding stubs/sample.sql, which
    /// is also where Report/ holds the template.
    /// </summary>
    private static readonly string Root = FindRoot();
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and database
    /// file.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("gbmov").FullName;

    private static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "sample.sql")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }

    /// <summary>A database built with the stubs/ script, plus lots TST (moves), NEW (no closing stock) and OLD (no movement).</summary>
    private void UseTestDatabase(bool withTables = true)
    {
        string db = Path.Combine(folder, "test.db");
        // These settings are process-wide, which is why the tests share one class and run in
        // sequence.
        Environment.SetEnvironmentVariable("GBMOV_DB", db);
        Environment.SetEnvironmentVariable("GBMOV_REPORTS", folder);
        // The file does not exist yet, so SQLite opens an empty database and every query in
        // BuildWBBST fails.
        if (!withTables)
        {
            return;
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using SqliteConnection connection = new SqliteConnection("Data Source=" + db);
        connection.Open();
        SqliteCommand cmd = connection.CreateCommand();
        cmd.CommandText = File.ReadAllText(Path.Combine(Root, "stubs", "sample.sql")) + @"
INSERT INTO GPDAT VALUES ('00','T1','K','TST',' ','GRN','SPT','FBT'), ('00','T2','K','NEW',' ','GRN','SPN','FBN'),
    ('00','T3','K','OLD',' ','GRN','SPO','FBO');
INSERT INTO GSDAT VALUES ('00','TST',' ',$name);
INSERT INTO ICC_GLLG VALUES ('00',20261130,'T1','K','101',10000), ('00',20261130,'T3','K','101',7500);
INSERT INTO ICC_GABEW (ICCGABMANDANT, ICCGABDAT, ICCGABPARTIE, ICCGABPARTIEKZ, ICCGABART, ICCGABVAR, ICCGABFARBE,
    ICCGABSPPART, ICCGABFBPART, ICCGABTYPE, ICCGABLB, ICCGABAUFKRS, ICCGABAUFLFD, ICCGABAUFPOS, ICCGABKG) VALUES
    ('00',20261202,'T1','K','TST',' ','GRN','SPT','FBT','IN ','101','EK','1','1',2500),
    ('00',20261204,'T1','K','TST',' ','GRN','SPT','FBT','OUT','101','VK','2','1',1000),
    ('00',20261206,'T1','K','TST',' ','GRN','SPT','FBT','IN ','101','EK','3','1',1500),
    ('00',20261203,'T2','K','NEW',' ','GRN','SPN','FBN','IN ','101','EK','4','1',4000);";
        // The name is stored as its gb2312 bytes read as ISO-8859-1, one character per byte, so
        // the query side must re-decode it to pass the check at 535.
        cmd.Parameters.AddWithValue("$name", Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes("测试纱")));
        cmd.ExecuteNonQuery();
    }

    private static string[] Balances(DataTable tb, string article)
    {
        // Rows appear in table order, so the expected arrays also pin the row order.
        return tb.Select("ARTICLE = '" + article + "'")
            .Select(dw => dw["TYPE"] + " " + dw["STARTWEI"] + ">" + dw["ENDWEI"]).ToArray();
    }

    [Fact]
    public void StockMovementsCarryTheRunningBalancePerLot()
    {
        UseTestDatabase();

        GBMOVData data = new GBMOVData(Program.Parameters());
        DataTable tb = data.BuildWBBST(Program.Period("20261201", "20261210")).Tables["ICC_GBMOV"];

        // Kilograms show divided by 1000: the 7500 kg stock of the 30th becomes 7.5, and with no
        // movement it stays 7.5.
        Assert.Equal(new[] { "AAA 7.5>7.5" }, Balances(tb, "OLD"));
        // Rows come by type; balances run by date: IN 2.5 on the 2nd, OUT 1 on the 4th, IN 1.5 on the 6th.
        Assert.Equal(new[] { "IN  10>12.5", "IN  11.5>13", "OUT 12.5>11.5" }, Balances(tb, "TST"));
        // NEW has no stock row for the 30th, so its balance starts at 0 and 4000 kg gives 4.
        Assert.Equal(new[] { "IN  0>4" }, Balances(tb, "NEW"));
        Assert.Equal("测试纱", tb.Select("ARTICLE = 'TST'")[0]["GSGARNBEZ"]);

        // A later period on the same instance has no closing stock on the 4th, so TST starts from 0.
        Assert.Equal(new[] { "IN  0>1.5" }, Balances(data.BuildWBBST(Program.Period("20261205", "20261210")).Tables["ICC_GBMOV"], "TST"));
    }

    [Fact]
    public void ReportWritesOneSheetRowPerMovementInColumnOrder()
    {
        UseTestDatabase();
        Directory.CreateDirectory(Path.Combine(folder, "ZENVAREL"));
        // The report opens its template through MapPath, which points at GBMOV_REPORTS, so the
        // template must be copied there.
        File.Copy(Path.Combine(Root, "Report", "ZENVAREL", "ZENVARELInventory.xls"), Path.Combine(folder, "ZENVAREL", "ZENVARELInventory.xls"));
        Dictionary<string, object> dicParameter = Program.Parameters();
        DataSet setResult = new GBMOVData(dicParameter).BuildWBBST(Program.Period("20261201", "20261210"));
        dicParameter["dsSource"] = setResult;

        GBMOVReport report = new GBMOVReport(dicParameter);
        report.WriteExcelReport("xls");

        Assert.StartsWith(Path.Combine(folder, "Warehouse", "纱线进销存报表"), report.exAgent.ReportFile);
        using FileStream stream = File.OpenRead(report.exAgent.ReportFile);
        ISheet sheet = new HSSFWorkbook(stream).GetSheet("GBMOV");
        DataTable tb = setResult.Tables["ICC_GBMOV"];
        // The template keeps two heading rows, so movement i is in 0-based sheet row i + 2.
        Assert.Equal(tb.Rows.Count + 2, sheet.PhysicalNumberOfRows);
        for (int i = 0; i < tb.Rows.Count; i++)
        {
            IRow row = sheet.GetRow(i + 2);
            // Every cell is read as text, so SetCellValue must have been called with isNumber
            // false for each column.
            Assert.Equal(report.columns.Cast<string>().Select(c => tb.Rows[i][c].ToString()), row.Cells.Select(c => c.StringCellValue));
        }
    }

    [Fact]
    public void FailedQueriesGiveAnEmptyResult()
    {
        UseTestDatabase(withTables: false);
        Assert.Empty(new GBMOVData(Program.Parameters()).BuildWBBST(Program.Period("20261201", "20261210")).Tables);

        UseTestDatabase();
        // A date that is not yyyyMMdd fails the same way as missing tables.
        Assert.Empty(new GBMOVData(Program.Parameters()).BuildWBBST(Program.Period("2026-12-01", "20261210")).Tables);
    }
}
