/*
 * Holds one data-dictionary entry and extends CustomItem with a symbol, a time-back offset, scale,
 * history description, screen and report flags, format sizes, a sort order and summary-statistic
 * strings. Entries round-trip through a backtick-delimited text record: ToString appends this
 * class's 19 fields after the base class's string, and the string constructor reads all 23
 * positions back by fixed index. Positions 0–3 are parsed as type, id, name and description, so
 * the round trip depends on base.ToString producing those four values in that order. Two further
 * constructors build an entry from separate values or copy another entry.
 */
using System;

namespace DALNORIA.Vantage.AddIn {

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataDictItem : CustomItem {

        #region Private Fields

        private string itemSymbol;
        /// <summary>
        /// The sign drives HistoryType: a negative value means forward looking, zero or positive
        /// means history.
        /// </summary>
        private int timeBack;
        private string cdScale;
        private int histDescIncr;
        private string histDesc;
        private int dateType;
        private int tbType;
        private bool fScreens;
        private bool fReports;
        private bool fCommonSize;
        private int numDecimal;
        private int length;
        private int iScale;
        private int order;
        /// <summary>
        /// The statistics are kept as raw strings and are never parsed or validated.
        /// </summary>
        private string max;
        private string min;
        private string avg;
        private string cnt;
        private string med;

        #endregion

        #region Public Methods

        public override string ToString() {
            // Must match the character the parsing constructor splits on. A backtick inside any
            // string field would shift every later position when parsed back.
            string separator = "`";
            // Booleans come out as "True" or "False", which Convert.ToBoolean accepts when the
            // record is parsed again. Null string fields become empty segments, so the field count
            // stays the same.
            return base.ToString()
                + separator
                + itemSymbol
                + separator
                + timeBack.ToString()
                + separator
                + cdScale
                + separator
                + histDescIncr.ToString()
                + separator
                + histDesc
                + separator
                + dateType.ToString()
                + separator
                + tbType.ToString()
                + separator
                + fScreens.ToString()
                + separator
                + fReports.ToString()
                + separator
                + fCommonSize.ToString()
                + separator
                + numDecimal.ToString()
                + separator
                + length.ToString()
                + separator
                + iScale.ToString()
                + separator
                + order.ToString()
                + separator
                + max
                + separator
                + min
                + separator
                + avg
                + separator
                + cnt
                + separator
                + med;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Needs at least 23 backtick-separated fields: fewer throws IndexOutOfRangeException, and
        /// any extra fields are ignored. A null argument throws before any field is set.
        /// </summary>
        public DataDictItem(string dataDictItemData) {

            // Declare local variables
            string[] dataDictItemDataArray;

            // parse the raw string base on ` and put them to a array
            dataDictItemDataArray = dataDictItemData.Split('`');

            // update data-member with the value being unpacked from dataDictItemDataArray
            this.itemType = dataDictItemDataArray[0];
            // An empty or non-numeric segment in any integer slot throws FormatException, leaving
            // the object partly filled.
            this.itemId = Convert.ToInt32(dataDictItemDataArray[1]);
            this.itemName = dataDictItemDataArray[2];
            this.description = dataDictItemDataArray[3];
            this.itemSymbol = dataDictItemDataArray[4];
            this.timeBack = Convert.ToInt32(dataDictItemDataArray[5]);
            this.cdScale = dataDictItemDataArray[6];
            this.histDescIncr = Convert.ToInt32(dataDictItemDataArray[7]);
            this.histDesc = dataDictItemDataArray[8];
            this.dateType = Convert.ToInt32(dataDictItemDataArray[9]);
            this.tbType = Convert.ToInt32(dataDictItemDataArray[10]);
            // Accepts "True" or "False" in any letter case but not "1" or "0", so flags must be
            // written in that form.
            this.fScreens = Convert.ToBoolean(dataDictItemDataArray[11]);
            this.fReports = Convert.ToBoolean(dataDictItemDataArray[12]);
            this.fCommonSize = Convert.ToBoolean(dataDictItemDataArray[13]);
            this.numDecimal = Convert.ToInt32(dataDictItemDataArray[14]);
            this.length = Convert.ToInt32(dataDictItemDataArray[15]);
            this.iScale = Convert.ToInt32(dataDictItemDataArray[16]);
            this.order = Convert.ToInt32(dataDictItemDataArray[17]);
            this.max = dataDictItemDataArray[18];
            this.min = dataDictItemDataArray[19];
            this.avg = dataDictItemDataArray[20];
            this.cnt = dataDictItemDataArray[21];
            this.med = dataDictItemDataArray[22];
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Settable, so the value written at position 17 by ToString can differ from the one parsed
        /// in.
        /// </summary>
        public int Order {
            get { return this.order; }
            set { this.order = value; }
        }

        /// <summary>
        /// Compares with itemType exactly and case-sensitively, so "decimal" gives false.
        /// </summary>
        public bool IsDecimalType {
            get {
                if (itemType == "Decimal") return true;
                else return false;
            }
        }

        public bool IsUsedInScreens {
            get { return fScreens; }
            set { fScreens = value; }
        }

        public bool IsUsedInReports {
            get { return fReports; }
            set { fReports = value; }
        }

        public bool HasCommonSizeItem {
            get { return fCommonSize; }
            set { fCommonSize = value; }
        }

        public int TimeBackType {
            get { return tbType; }
            set { tbType = value; }
        }

        public int DateType {
            get { return dateType; }
            set { dateType = value; }
        }

        public int TimeBack {
            get { return timeBack; }
            set { timeBack = value; }
        }

        public string Scale {
            get { return cdScale; }
        }

        public int Length {
            get { return length; }
        }

        public int IScale {
            get { return iScale; }
        }

        public int NumDecimal {
            get { return numDecimal; }
        }

        public string HistDescription {
            get { return histDesc; }
        }

        public int HistDescIncr {
            get { return histDescIncr; }
        }

        /// <summary>
        /// For example, timeBack -3 gives "Forward Looking", while 0 or 5 gives "History".
        /// </summary>
        public string HistoryType {
            get {
                if (timeBack < 0) {
                    return "Forward Looking";
                } else {
                    return "History";
                }
            }
        }

        /// <summary>
        /// Joins the base Name and the scale with no separator, so Name "Sales" and scale "(M)"
        /// give "Sales(M)".
        /// </summary>
        public string DisplayDescription {
            get { return Name + Scale; }
        }

        /// <summary>
        /// Overrides the base Symbol with storage in itemSymbol, so setting it changes what
        /// ToString writes at position 4.
        /// </summary>
        public override string Symbol {
            get { return itemSymbol; }
            set { itemSymbol = value; }
        }

        public string Max {
            get { return max; }
        }

        public string Min {
            get { return min; }
        }

        public string Avg {
            get { return avg; }
        }

        public string Cnt {
            get { return cnt; }
        }

        public string Med {
            get { return med; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every string field null and every number zero or false.
        /// </summary>
        public DataDictItem() {
        }

        /// <summary>
        /// The parameter order differs from the text-record layout. Id, name, description and type
        /// go to the base constructor, and description is then assigned again with the same value.
        /// </summary>
        public DataDictItem(int iPItemId,
                            string sPItemName,
                            string sPItemSymbol,
                            int iPTimeBack,
                            string sPDesc,
                            string sPScale,
                            int iPHistDescIncr,
                            string sPHistDesc,
                            string sPItemType,
                            int iPDateType,
                            int iPTBType,
                            bool bPScreens,
                            bool bPReports,
                            bool bPCommonSize,
                            int iPdecimal,
                            int iPlength,
                            int iPscale,
                            int iPOrder,
                            string sMax,
                            string sMin,
                            string sAvg,
                            string sCnt,
                            string sMed)
            : base(iPItemId, sPItemName, sPDesc, sPItemType) {
            itemSymbol = sPItemSymbol;
            timeBack = iPTimeBack;
            description = sPDesc;
            cdScale = sPScale;
            histDesc = sPHistDesc;
            histDescIncr = iPHistDescIncr;
            dateType = iPDateType;
            tbType = iPTBType;
            fReports = bPReports;
            fScreens = bPScreens;
            fCommonSize = bPCommonSize;
            numDecimal = iPdecimal;
            length = iPlength;
            iScale = iPscale;
            order = iPOrder;
            max = sMax;
            min = sMin;
            avg = sAvg;
            cnt = sCnt;
            med = sMed;
        }

        /// <summary>
        /// Copies every field from oItem. The fields are strings or value types, so later changes
        /// to oItem's fields do not affect the copy.
        /// </summary>
        public DataDictItem(DataDictItem oItem)
            : base(oItem.itemId, oItem.itemName, oItem.description, oItem.itemType) {
            itemSymbol = oItem.itemSymbol;
            timeBack = oItem.timeBack;
            description = oItem.description;
            cdScale = oItem.cdScale;
            histDesc = oItem.histDesc;
            histDescIncr = oItem.histDescIncr;
            dateType = oItem.dateType;
            tbType = oItem.tbType;
            fReports = oItem.fReports;
            fScreens = oItem.fScreens;
            fCommonSize = oItem.fCommonSize;
            // Reads through the NumDecimal property, which returns the same field value.
            numDecimal = oItem.NumDecimal;
            length = oItem.length;
            iScale = oItem.iScale;
            order = oItem.order;
            max = oItem.max;
            min = oItem.min;
            avg = oItem.avg;
            cnt = oItem.cnt;
            med = oItem.med;
        }
        #endregion
    }
}
