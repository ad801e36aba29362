/*
 * Describes one report entry: a report type string plus two flags, bOldest and bDownRows, on top
 * of the id, name, description and item type kept by CustomItem. It is built empty, from explicit
 * values, or as a copy of another ReportList. The properties read and write the three fields
 * without any checks.
 */
using System;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.AddIn
{
    [Serializable]
    [ComVisible(false)]
    public class ReportList : CustomItem
    {
        bool bOldest;
        bool bDownRows;
        string reportType;

        /// <summary>
        /// Sets every string to "" rather than null, and both flags to false, so a blank entry can
        /// be read without null checks.
        /// </summary>
        public ReportList()
        {
            this.itemId = 0;
            this.itemName = "";
            this.description = "";
            this.itemType = "";
            this.bOldest = false;
            this.bDownRows = false;
            this.reportType = "";
        }

        public ReportList(int pReportID, string pName, string pDesc, string pItemType, bool fOldest, bool fDownRows, string pReportType)
            : base(pReportID, pName, pDesc, pItemType)
        {
            this.bOldest = fOldest;
            this.bDownRows = fDownRows;
            this.reportType = pReportType;
        }

        /// <summary>
        /// The copy is field-for-field; since strings are immutable, sharing them with the source
        /// has no side effects.
        /// </summary>
        public ReportList(ReportList oReportList)
            : base(oReportList.itemId, oReportList.itemName, oReportList.description, oReportList.itemType)
        {
            this.bOldest = oReportList.bOldest;
            this.bDownRows = oReportList.bDownRows;
            this.reportType = oReportList.reportType;
        }

        public bool BOldest
        {
            get { return bOldest; }
            set { this.bOldest = value; }
        }

        public bool BDownRows
        {
            get { return bDownRows; }
            set { this.bDownRows = value; }
        }

        public string ReportType
        {
            get { return reportType; }
            set { this.reportType = value; }
        }
    }
}
