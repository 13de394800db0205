/*
 * Builds a stock movement ledger for one date range. LoadICC_GLLG reads the closing stock of the
 * day before the start date from ICC_GLLG, grouped by article, colour and the SPPART/FBPART parts,
 * and seeds ListGBInventory with one running balance per key. GetRawData then unions opening rows
 * for keys without movements with the ICC_GABEW movements in the range. It walks every row in
 * key-and-date order so BalanceQty can fill each row's start and end weight from that running
 * balance. BuildWBBST calls LoadICC_GLLG before GetRawData, which the balancing needs; after each
 * query the text columns are re-decoded from ISO-8859-1 bytes as GB2312.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OracleClient;
using ReflectionStudio.Core.Events;
using System.Data;
using System.Text;
using System.Linq;

namespace WPFExcelReport
{
    /// <summary>
    /// Holds the state shared by one report run: the opening-balance table in setGBDATINV and the
    /// per-key running balances in ListGBInventory, which LoadICC_GLLG replaces and BalanceQty
    /// updates in place.
    /// </summary>
    public class GBMOVData : BaseFunction
    {
        /// <summary>
        /// Transaction-code table filled by BuildTrisList, each entry pairing a code with a sign,
        /// '+' or '-', and a label.
        /// </summary>
        private ArrayList ListTris = new ArrayList();
        /// <summary>
        /// Holds the ICC_GBMOVSUM table; LoadICC_GLLG clears and refills it on each call.
        /// </summary>
        private DataSet setGBDATINV = new DataSet();

        public bool flagstartmtr = false;
        public bool flagRegenerateLastMonthData = false;
        /// <summary>
        /// Semicolon-separated subset of the codes in ListTris, set by BuildTrisList.
        /// </summary>
        private string TrisInclude = "";
        /// <summary>
        /// One GBInventory per key (article, colour, SPPART, FBPART) carrying the running balance;
        /// it stays null until LoadICC_GLLG assigns it.
        /// </summary>
        private ArrayList ListGBInventory;
                
        public int ThreadCount;
        /// <summary>
        /// Column layout for the summary table; LoadICC_GLLG reassigns this field to the table held
        /// in setGBDATINV before adding rows.
        /// </summary>
        DataTable tbGBMOVEMENT;
                
        /// <summary>
        /// Builds the ICC_GBMOVSUM table; the parameterless constructor runs this one too.
        /// </summary>
        public GBMOVData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
            BuildTrisList();

            // The 17 columns must keep the order of the SELECT list in LoadICC_GLLG, because rows
            // are copied by position through ItemArray: the query's GSGARNBEZ lands in ARTICLEDES,
            // GPGFARBE in COLOR and GSCBEZ in COLORDES.
            tbGBMOVEMENT = new DataTable("ICC_GBMOVSUM");
            tbGBMOVEMENT.Columns.Add("ICCGLDAT", typeof(Int32));
            tbGBMOVEMENT.Columns.Add("ARTICLE", typeof(String));
            tbGBMOVEMENT.Columns.Add("ARTICLEDES", typeof(String));
            tbGBMOVEMENT.Columns.Add("COLOR", typeof(String));
            tbGBMOVEMENT.Columns.Add("COLORDES", typeof(String));
            tbGBMOVEMENT.Columns.Add("SPPART", typeof(String));
            tbGBMOVEMENT.Columns.Add("FBPART", typeof(String));
            tbGBMOVEMENT.Columns.Add("TYPE", typeof(String));
            tbGBMOVEMENT.Columns.Add("SUPPLIER", typeof(String));
            tbGBMOVEMENT.Columns.Add("DES", typeof(String));
            tbGBMOVEMENT.Columns.Add("ORDERTYPE", typeof(String));
            tbGBMOVEMENT.Columns.Add("ORDERNO", typeof(String));
            tbGBMOVEMENT.Columns.Add("STARTWEI", typeof(Double));
            tbGBMOVEMENT.Columns.Add("INWEI", typeof(Double));
            tbGBMOVEMENT.Columns.Add("OUTWEI", typeof(Double));
            tbGBMOVEMENT.Columns.Add("ADJWEI", typeof(Double));
            tbGBMOVEMENT.Columns.Add("ENDWEI", typeof(Double));

            // Registers the table in setGBDATINV under the name ICC_GBMOVSUM, the name
            // LoadICC_GLLG uses to find it.
            setGBDATINV.Merge(tbGBMOVEMENT);
        }        

        public GBMOVData()
            : this(null)
        {
        }

        /// <summary>
        /// Replaces ListTris with a new list, so a second call does not duplicate entries; it adds
        /// 29 codes, and codes 01, 10, 11 and 13 are also listed in TrisInclude.
        /// </summary>
        private void BuildTrisList()
        {
            ListTris = new ArrayList();
            TrisType tr = null;

            TrisInclude = "01;10;11;13;";

            tr = new TrisType("01", "+", "净长");
            ListTris.Add(tr);

            tr = new TrisType("10", "+", "货物收入");
            ListTris.Add(tr);

            tr = new TrisType("11", "+", "货物收入");
            ListTris.Add(tr);

            tr = new TrisType("12", "-", "销售返回");
            ListTris.Add(tr);

            tr = new TrisType("13", "+", "产品录入");
            ListTris.Add(tr);

            tr = new TrisType("20", "-", "货物发出");
            ListTris.Add(tr);

            tr = new TrisType("21", "+", "货物进入");
            ListTris.Add(tr);

            tr = new TrisType("26", "-", "旧布卷减少");
            ListTris.Add(tr);

            tr = new TrisType("27", "+", "新布卷增加");
            ListTris.Add(tr);

            tr = new TrisType("31", "-", "发货");
            ListTris.Add(tr);

            tr = new TrisType("32", "+", "退货");
            ListTris.Add(tr);

            tr = new TrisType("36", "-", "生产消耗");
            ListTris.Add(tr);

            tr = new TrisType("40", "-", "等级修改减少");
            ListTris.Add(tr);

            tr = new TrisType("41", "-", "等级修改增加");
            ListTris.Add(tr);

            tr = new TrisType("42", "+", "库存修正减少");
            ListTris.Add(tr);

            tr = new TrisType("43", "+", "库存修正增加");
            ListTris.Add(tr);

            tr = new TrisType("48", "-", "生产差异-");
            ListTris.Add(tr);

            tr = new TrisType("49", "+", "生产差异+");
            ListTris.Add(tr);

            tr = new TrisType("51", "+", "消耗差异");
            ListTris.Add(tr);

            tr = new TrisType("61", "-", "留位");
            ListTris.Add(tr);

            tr = new TrisType("62", "+", "取消留位");
            ListTris.Add(tr);

            tr = new TrisType("64", "+", "留位剪布");
            ListTris.Add(tr);

            tr = new TrisType("65", "+", "锁定");
            ListTris.Add(tr);

            tr = new TrisType("66", "+", "解锁");
            ListTris.Add(tr);

            tr = new TrisType("69", "+", "其他修正");
            ListTris.Add(tr);

            tr = new TrisType("80", "+", "发票数量");
            ListTris.Add(tr);

            tr = new TrisType("88", "-", "价值更改-");
            ListTris.Add(tr);

            tr = new TrisType("89", "+", "价值更改");
            ListTris.Add(tr);

            tr = new TrisType("IN", "+", "系统自动调节");
            ListTris.Add(tr);
        }


        /// <summary>
        /// Loads the closing stock of the day before the period start into the ICC_GBMOVSUM table
        /// and rebuilds ListGBInventory from it. A failed query or row copy is logged and thrown.
        /// </summary>
        public DataSet LoadICC_GLLG(DataRow dwABPOS)
        {
            DataSet setICC_GLLG = new DataSet();
            DataSet dsICC_GLLG = new DataSet();
            DataTable tbICC_GLLG = null;
            // WBSRTDATE is the period start; GetDateAddDays moves it back one day to the date of
            // the stock snapshot used as the opening balance.
            string UPDDate = dwABPOS["WBSRTDATE"].ToString().Trim();
            string lastmonth = GetDateAddDays(UPDDate, -1);
            try
            {
                OracleCommand cmdSql = OracleDB.CreateCommand();
                // Net stock is summed per snapshot date, article, colour and the two parts for
                // ICCGLLB values starting with 1, divided by 1000 and rounded to one decimal, so
                // 12345 gives 12.3; start and end weight are equal. ARTICLE is the trimmed article
                // when the trimmed variant is blank, else article-variant, so ABC and 01 give
                // ABC-01. The (+) outer joins keep a row whose description is missing.
                cmdSql.CommandText = 
                    "SELECT A.ICCGLDAT," +
                  "DECODE(TRIM(B.GPGVAR),'',TRIM(B.GPGART),TRIM(B.GPGART)||'-'||B.GPGVAR) AS ARTICLE," +
                        "C.GSGARNBEZ, B.GPGFARBE,D.GSCBEZ,B.GPSPPART,B.GPFBPART,'' AS TYPE," +
                        "'' AS SUPPLIER,  '' AS DES," +
                        "'' AS ORDERTYPE,'' AS ORDERNO,  " +
                        "ROUND(SUM(A.ICCGLBSTNET/1000),1) AS STARTWEI,0 AS INWEI,0 AS OUTWEI,  " +
                        "0 AS ADJWEI,ROUND(SUM(A.ICCGLBSTNET/1000),1) AS ENDWEI   " +
                    "FROM ICC_GLLG A,GPDAT B,GSDAT C,GSCOLOR D  " +
                    "WHERE A.ICCGLMANDANT = B.GPMANDANT  " +
                        "AND A.ICCGLPARTIE = B.GPPARTIE AND A.ICCGLPARTIEKZ = B.GPPARTIEKZ  " +
                        "AND B.GPMANDANT = C.GSMANDANT(+) AND B.GPGART = C.GSART(+)  " +
                        "AND B.GPGVAR = C.GSVAR(+) AND B.GPMANDANT = D.GSCMANDANT(+)  " +
                        "AND B.GPGART = D.GSCART(+) AND B.GPGVAR = D.GSCVAR(+) AND A.ICCGLLB LIKE '1%'  " +
                        "AND B.GPGFARBE = D.GSCFARBE(+) AND A.ICCGLDAT = :LASTMONTH " +
                    "GROUP BY A.ICCGLDAT,DECODE(TRIM(B.GPGVAR),'',TRIM(B.GPGART),TRIM(B.GPGART)||'-'||B.GPGVAR), " +
                        "C.GSGARNBEZ,B.GPGFARBE,D.GSCBEZ,B.GPSPPART,B.GPFBPART  ";
                cmdSql.Parameters.AddWithValue("LASTMONTH", lastmonth);
                dsICC_GLLG = Connect2Proxy( cmdSql);
                // The table is cleared before the result is checked, so a query that returns no
                // table leaves the summary and the rebuilt ListGBInventory empty.
                setGBDATINV.Tables["ICC_GBMOVSUM"].Clear();
                // UPDATE for Chinese Characters
                if (dsICC_GLLG.Tables.Count > 0)
                {
                    tbICC_GLLG = dsICC_GLLG.Tables[0];
                    // Renamed to ICC_GLLG, the name the returned set carries.
                    tbICC_GLLG.TableName = "ICC_GLLG";

                    SetDefault(tbICC_GLLG);


                    string columnName = "";

                    byte[] bytesource;
                    string strret;
                    DataRow dw = null;
                    // The table is fetched back from setGBDATINV so rows are added to the table
                    // ListGBInventory is rebuilt from below.
                    tbGBMOVEMENT = setGBDATINV.Tables["ICC_GBMOVSUM"];

                    foreach (DataRow dwICC_GLLG in tbICC_GLLG.Rows)
                    {
                        columnName = "GSGARNBEZ";
                        // Turns each character back into one ISO-8859-1 byte and decodes those
                        // bytes as GB2312; SUPPLIER and DES come back as empty literals from this
                        // query but go through the same step.
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GLLG[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GLLG[columnName] = strret;

                        columnName = "GSCBEZ";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GLLG[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GLLG[columnName] = strret;

                        columnName = "SUPPLIER";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GLLG[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GLLG[columnName] = strret;

                        columnName = "DES";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GLLG[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GLLG[columnName] = strret;

                        dw = tbGBMOVEMENT.NewRow();
                        // Position-for-position copy of the 17 query values into the 17 summary
                        // columns.
                        dw.ItemArray = dwICC_GLLG.ItemArray;
                        tbGBMOVEMENT.Rows.Add(dw);
                    }

                }

                // Built from every row in the summary table, which holds only this call's rows.
                ListGBInventory = new ArrayList();

                foreach (DataRow dw in tbGBMOVEMENT.Rows)
                {
                    string Article = dw["ARTICLE"].ToString();
                    string Color = dw["COLOR"].ToString();
                    string SPPart = dw["SPPART"].ToString();
                    string FBPart = dw["FBPART"].ToString();
                    // Month holds the snapshot date (ICCGLDAT), one day before the period start.
                    string Month = dw["ICCGLDAT"].ToString();
                    // The snapshot total becomes this key's opening running balance.
                    double Lastwei = Math.Round(Convert.ToDouble(dw["STARTWEI"].ToString()), 1);

                    GBInventory wbinv =new GBInventory(Month, Article, Color, SPPart, FBPart, Lastwei, "  ");                    
                    ListGBInventory.Add(wbinv);
                }

                // Returns the raw snapshot table rather than the summary; BuildWBBST ignores the
                // return value and relies on the rebuilt ListGBInventory.
                setICC_GLLG.Merge(dsICC_GLLG);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
                throw;
            }
            return setICC_GLLG;
        }

        /// <summary>
        /// Needs LoadICC_GLLG to have run first; with ListGBInventory still null, each BalanceQty
        /// call fails and is logged, and rows keep the weights the SQL gave them.
        /// </summary>
        public DataSet GetRawData(DataRow dwABPOS)
        {
            DataSet setRawData = new DataSet();
            DataSet dsICC_GBMOV = new DataSet();
            DataTable tbICC_GBMOV = null;
            string UPDDate = dwABPOS["WBSRTDATE"].ToString().Trim();
            string strWBENTDATE = dwABPOS["WBENTDATE"].ToString().Trim();
            string lastmonth = GetDateAddDays(UPDDate, -1);

            try
            {
                OracleCommand cmdSql = OracleDB.CreateCommand();
                // Opening rows (TYPE 'AAA') appear only for keys with no ICC_GABEW movement in the
                // inclusive STARTDATE to ENDDATE range; keys with movements take their start from
                // ListGBInventory. UNION ALL adds those movements for ICCGABLB 'RL' or values
                // starting with 1, each with its weight (divided by 1000, one decimal) in INWEI,
                // OUTWEI or ADJWEI by ICCGABTYPE and 0 in the other two. ORDERNO for 'RL' joins
                // pieces of ICCGABLP with ICCGABLBEH; otherwise it is AUFKRS-LFD-POS with leading
                // zeros dropped, so K1, 000123 and 010 give K1-123-10.
                cmdSql.CommandText = 
                   " SELECT A.ICCGLDAT,DECODE(TRIM(B.GPGVAR),'',TRIM(B.GPGART),TRIM(B.GPGART)||'-'||B.GPGVAR) AS ARTICLE,"
+ " C.GSGARNBEZ, B.GPGFARBE,D.GSCBEZ,B.GPSPPART,B.GPFBPART,'AAA' AS TYPE,"
+ " '' AS SUPPLIER,  '' AS DES,"
+ " '' AS ORDERTYPE,'' AS ORDERNO,  "
+ " ROUND(SUM(A.ICCGLBSTNET/1000),1) AS STARTWEI,0 AS INWEI,0 AS OUTWEI,  "
+ " 0 AS ADJWEI,ROUND(SUM(A.ICCGLBSTNET/1000),1) AS ENDWEI   "
+ " FROM ICC_GLLG A,GPDAT B,GSDAT C,GSCOLOR D  "
+ " WHERE A.ICCGLMANDANT = B.GPMANDANT  "
+ " AND A.ICCGLPARTIE = B.GPPARTIE AND A.ICCGLPARTIEKZ = B.GPPARTIEKZ  "
+ " AND B.GPMANDANT = C.GSMANDANT(+) AND B.GPGART = C.GSART(+)  "
+ " AND B.GPGVAR = C.GSVAR(+) AND B.GPMANDANT = D.GSCMANDANT(+)  "
+ " AND B.GPGART = D.GSCART(+) AND B.GPGVAR = D.GSCVAR(+) AND A.ICCGLLB like '1%'  "
+ " AND B.GPGFARBE = D.GSCFARBE(+) AND A.ICCGLDAT = :LASTMONTH "
+ " AND NOT EXISTS (SELECT 1 FROM ICC_GABEW T WHERE T.ICCGABMANDANT = B.GPMANDANT  "
+ " AND T.ICCGABPARTIE = B.GPPARTIE AND T.ICCGABPARTIEKZ = B.GPPARTIEKZ  "
+ " AND T.ICCGABSPPART = B.GPSPPART AND T.ICCGABFBPART = B.GPFBPART  "
+ " AND T.ICCGABART = B.GPGART AND T.ICCGABVAR = B.GPGVAR AND T.ICCGABFARBE = B.GPGFARBE  "
+ " AND T.ICCGABDAT >= :STARTDATE AND T.ICCGABDAT <= :ENDDATE)  "
+ " GROUP BY A.ICCGLDAT,DECODE(TRIM(B.GPGVAR),'',TRIM(B.GPGART),TRIM(B.GPGART)||'-'||B.GPGVAR), "
+ " C.GSGARNBEZ,B.GPGFARBE,D.GSCBEZ,B.GPSPPART,B.GPFBPART   "
+ " UNION ALL "
+ " SELECT A.ICCGABDAT,DECODE(TRIM(A.ICCGABVAR),'',TRIM(A.ICCGABART),TRIM(A.ICCGABART)||'-'||A.ICCGABVAR) AS ARTICLE,   "
+ "   C.GSGARNBEZ,A.ICCGABFARBE,D.GSCBEZ,A.ICCGABSPPART,A.ICCGABFBPART,A.ICCGABTYPE,   "
+ "   A.ICCGABNAME,A.ICCGABDES,DECODE(A.ICCGABLB,'RL','B',A.ICCGABAUFTYP) AS ORDERTYPE,   "
+ "   DECODE(A.ICCGABLB,'RL',SUBSTR(A.ICCGABLP,1,2)||'-'||SUBSTR(A.ICCGABLP,3,6)||'-'||trim(A.ICCGABLBEH),   "
+ "   A.ICCGABAUFKRS||'-'||TO_NUMBER(A.ICCGABAUFLFD)||'-'||TO_NUMBER(A.ICCGABAUFPOS)) AS ORDERNO,   "
+ "   0 AS STARTWEI,   "
+ "   nvl(DECODE(A.ICCGABTYPE,'IN ',ROUND(SUM(A.ICCGABKG/1000),1),0),0) AS INWEI,   "
+ "   nvl(DECODE(A.ICCGABTYPE,'OUT',ROUND(SUM(A.ICCGABKG/1000),1),0),0) AS OUTWEI,   "
+ "   nvl(DECODE(A.ICCGABTYPE,'ADJ',ROUND(SUM(A.ICCGABKG/1000),1),0),0) AS ADJWEI,   "
+ "   0 AS ENDWEI  "
+ "  FROM ICC_GABEW A,GSDAT C,GSCOLOR D  "
+ "  WHERE A.ICCGABMANDANT = C.GSMANDANT(+)    "
+ "    AND A.ICCGABART = C.GSART(+) AND A.ICCGABVAR = C.GSVAR(+)   "
+ "    AND A.ICCGABMANDANT = D.GSCMANDANT(+) AND A.ICCGABART = D.GSCART(+)  "
+ "    AND A.ICCGABVAR = D.GSCVAR(+) AND A.ICCGABFARBE = D.GSCFARBE(+)   "
+ "    AND (A.ICCGABLB ='RL' OR A.ICCGABLB LIKE '1%')   "
+ "    AND A.ICCGABDAT >= :STARTDATE AND A.ICCGABDAT <= :ENDDATE   "
+ "   GROUP BY A.ICCGABDAT,DECODE(TRIM(A.ICCGABVAR),'',TRIM(A.ICCGABART),TRIM(A.ICCGABART)||'-'||A.ICCGABVAR),   "
+ "   C.GSGARNBEZ,A.ICCGABFARBE,D.GSCBEZ,A.ICCGABSPPART,A.ICCGABFBPART,A.ICCGABTYPE,   "
+ "   A.ICCGABNAME,A.ICCGABDES,DECODE(A.ICCGABLB,'RL','B',A.ICCGABAUFTYP),   "
+ "   DECODE(A.ICCGABLB,'RL',SUBSTR(A.ICCGABLP,1,2)||'-'||SUBSTR(A.ICCGABLP,3,6)||'-'||trim(A.ICCGABLBEH),   "
+ "   A.ICCGABAUFKRS||'-'||TO_NUMBER(A.ICCGABAUFLFD)||'-'||TO_NUMBER(A.ICCGABAUFPOS))   "
+ "   ORDER BY 2,4,6,7,8,1 ";
                // Both date parameters feed both the NOT EXISTS test and the movement branch, so
                // the two branches agree on which keys moved.
                cmdSql.Parameters.AddWithValue("LASTMONTH", lastmonth);
                cmdSql.Parameters.AddWithValue("STARTDATE", UPDDate);
                cmdSql.Parameters.AddWithValue("ENDDATE", strWBENTDATE);
                dsICC_GBMOV = Connect2Proxy( cmdSql);
                // UPDATE for Chinese Characters
                if (dsICC_GBMOV.Tables.Count > 0)
                {
                    tbICC_GBMOV = dsICC_GBMOV.Tables[0];
                    // This name is the one FillInExcelData in the report reads from the data set.
                    tbICC_GBMOV.TableName = "ICC_GBMOV";

                    SetDefault(tbICC_GBMOV);

                    byte[] bytesource;
                    string strret;
                    string columnName = "";

                    // Row order matters here: each call to BalanceQty uses the balance left by the
                    // previous row of the same key, so rows are walked by key and then by date.
                    foreach (DataRow dwICC_GBMOV in tbICC_GBMOV.Select("", "ARTICLE, GPGFARBE, GPSPPART, GPFBPART, ICCGLDAT, TYPE"))
                    {
                        columnName = "GSGARNBEZ";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GBMOV[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GBMOV[columnName] = strret;

                        columnName = "GSCBEZ";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GBMOV[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GBMOV[columnName] = strret;

                        columnName = "SUPPLIER";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GBMOV[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GBMOV[columnName] = strret;

                        columnName = "DES";
                        bytesource = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwICC_GBMOV[columnName].ToString().Trim());
                        strret = Encoding.GetEncoding("gb2312").GetString(bytesource);
                        dwICC_GBMOV[columnName] = strret;


                        // Select returns the table's own rows, so the weights BalanceQty writes
                        // stay in tbICC_GBMOV and reach the merged result.
                        BalanceQty(dwICC_GBMOV);
                    }

                    // Merged only after every row is processed; an exception in the loop skips
                    // this, and the caller gets an empty set.
                    setRawData.Merge(dsICC_GBMOV);
                }

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return setRawData;
        }

        /// <summary>
        /// Finds the running balance for the row's key and writes start and end weight into the
        /// row. Example: with an opening of 12.5, an IN row of 3.0 gets STARTWEI 12.5 and ENDWEI
        /// 15.5, and the next OUT row of 2.0 gets 15.5 and 13.5. A row that fails is logged and
        /// skipped.
        /// </summary>
        private void BalanceQty(DataRow dwICC_GBMOV)
        {
            try
            {
                string ICCGLDAT = dwICC_GBMOV["ICCGLDAT"].ToString();
                string ARTICLE = dwICC_GBMOV["ARTICLE"].ToString();
                string GSGARNBEZ = dwICC_GBMOV["GSGARNBEZ"].ToString().Trim();
                string GPGFARBE = dwICC_GBMOV["GPGFARBE"].ToString();
                string GSCBEZ = dwICC_GBMOV["GSCBEZ"].ToString().Trim();
                string GPSPPART = dwICC_GBMOV["GPSPPART"].ToString();
                string GPFBPART = dwICC_GBMOV["GPFBPART"].ToString();

                string TYPE = dwICC_GBMOV["TYPE"].ToString().Trim();
                string SUPPLIER = dwICC_GBMOV["SUPPLIER"].ToString().Trim();
                string DES = dwICC_GBMOV["DES"].ToString().Trim();
                string ORDERTYPE = dwICC_GBMOV["ORDERTYPE"].ToString().Trim();
                string ORDERNO = dwICC_GBMOV["ORDERNO"].ToString().Trim();
                double STARTWEI = Math.Round(Convert.ToDouble(dwICC_GBMOV["STARTWEI"].ToString()),1);
                double INWEI = Math.Round(Convert.ToDouble(dwICC_GBMOV["INWEI"].ToString()), 1);
                double OUTWEI = Math.Round(Convert.ToDouble(dwICC_GBMOV["OUTWEI"].ToString()), 1);
                double ADJWEI = Math.Round(Convert.ToDouble(dwICC_GBMOV["ADJWEI"].ToString()), 1);

                GBInventory wbinv = null;

                // Matching uses exact string equality on all four key parts, read untrimmed here
                // and in LoadICC_GLLG, so padding from the database must agree on both sides.
                IEnumerable<GBInventory> gbqry =
                    from GBInventory gbinv in ListGBInventory
                    where gbinv.ARTICLE == ARTICLE && gbinv.COLOR == GPGFARBE && gbinv.SPPART == GPSPPART && gbinv.FBPART == GPFBPART
                    select gbinv;

                // A linear scan of the whole list; if several entries match, the last one wins.
                foreach (GBInventory gbinv in gbqry)
                {
                    wbinv = gbinv;
                }

                if (wbinv == null)
                {
                    // A key first seen with a movement and no opening snapshot starts at 0, dated
                    // with this row's ICCGLDAT; adding it lets later rows of the key continue from
                    // it.
                    wbinv = new GBInventory(ICCGLDAT, ARTICLE, GPGFARBE, GPSPPART, GPFBPART, 0.0, "  ");
                    ListGBInventory.Add(wbinv);
                }

                // The row's start weight is the balance carried from the previous row of the same
                // key, so rows must arrive grouped by key and in date order; GetRawData walks them
                // in that order.
                dwICC_GBMOV["STARTWEI"] = Math.Round(wbinv.LASTWEI,1);
                // ADJWEI is added, so a downward adjustment has to arrive as a negative value;
                // rounding each step to one decimal keeps one row's start equal to the previous
                // row's end.
                wbinv.LASTWEI = Math.Round(wbinv.LASTWEI + INWEI - OUTWEI + ADJWEI,1);
                dwICC_GBMOV["ENDWEI"] = wbinv.LASTWEI; 
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Raises a status message before each step; dwUI must carry WBSRTDATE and WBENTDATE. Any
        /// exception, including one rethrown by LoadICC_GLLG, is logged; the success status is then
        /// not raised and an empty DataSet is returned.
        /// </summary>
        public DataSet BuildWBBST(DataRow dwUI)
        {
            DataSet dsrtn = new DataSet();
            DataSet setBase = new DataSet();

            try
            {
                EventDispatcher.Instance.RaiseStatus("查询开始", StatusEventType.Message);

                EventDispatcher.Instance.RaiseStatus("装载结存表", StatusEventType.Waiting);

                LoadICC_GLLG(dwUI);

                EventDispatcher.Instance.RaiseStatus("装载出入库记录", StatusEventType.Waiting);

                setBase = GetRawData(dwUI);

                EventDispatcher.Instance.RaiseStatus("计算结存", StatusEventType.Waiting);

                // The result holds just the ICC_GBMOV table; balances were already computed inside
                // GetRawData, so the status steps that follow do no further work.
                dsrtn.Merge(setBase);

                EventDispatcher.Instance.RaiseStatus("保存结存表", StatusEventType.Waiting);

                EventDispatcher.Instance.RaiseStatus("查询完成", StatusEventType.Success);

            }
            catch (Exception ex)
            {
                Tracer.Error(ABPOS + ex.StackTrace, ex);
            }
            return dsrtn;
        }
    }
}
