using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace WPFExcelReport
{
    /// <summary>Base of the Excel reports: the source data, the column list and the Excel agent.</summary>
    public class BaseReport
    {
        public ArrayList columns = new ArrayList();
        public DataSet dsSource;
        public ExcelAgent exAgent = new ExcelAgent();

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParameter)
        {
            dsSource = (DataSet)dicParameter["dsSource"];
        }

        /// <summary>Saves the workbook the agent built and closes it.</summary>
        public virtual void WriteExcelReport(string fileType)
        {
            exAgent.Save();
            exAgent.Close();
        }
    }
}
