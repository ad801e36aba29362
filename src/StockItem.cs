using System;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Stock identity that round-trips through a backtick-separated string.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class StockItem
    {
        #region Variables
        int osid;
        string symbol;
        string coName;
        int stockType;
        int fiscalMonthEnd;
        #endregion

        /// <summary>
        /// Field order here must match the parsing constructor: osid, symbol, name, type, fiscal
        /// month. A backtick inside the symbol or company name shifts the fields and breaks the
        /// round trip. Example: 12`ABC`Abc Corp`3`6.
        /// </summary>
        public override string ToString()
        {
            const string sSEPARATOR = "`";
            return osid + sSEPARATOR
                + symbol + sSEPARATOR
                + coName + sSEPARATOR
                + stockType + sSEPARATOR
                + fiscalMonthEnd;
        }

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public StockItem(int pOSID, string pSymbol, string pCoName, int pStockType, int pFiscalMonthEnd)
        {
            this.osid = pOSID;
            this.symbol = pSymbol;
            this.coName = pCoName;
            this.stockType = pStockType;
            this.fiscalMonthEnd = pFiscalMonthEnd;
        }

        /// <summary>
        /// Takes a string (which is originally created by calling ToString()) and creates a new stock data item.
        /// </summary>
        public StockItem(string stockItemData)
        {
            // Fewer than five parts leaves every field at its default (0 or null) with no error;
            // extra parts are ignored. Convert.ToInt32 throws FormatException on non-numeric text
            // and turns a null part into 0.
            string[] parts = stockItemData.Split(new char[] { '`' });
            if (parts.Length >= 5)
            {
                this.osid = Convert.ToInt32(parts[0]);
                this.symbol = parts[1];
                this.coName = parts[2];
                this.stockType = Convert.ToInt32(parts[3]);
                this.fiscalMonthEnd = Convert.ToInt32(parts[4]);
            }
        }
        #endregion


        #region Properties
        /// <summary>
        /// (OSID) get/set operation system id or key to the OS table.
        /// </summary>
        public int OSID
        {
            get { return this.osid; }
            set { this.osid = value; }
        }

        /// <summary>
        /// (OSSYMBOL) get/set stock symbol
        /// </summary>
        public string Symbol
        {
            get { return this.symbol; }
            set { this.symbol = value; }
        }

        /// <summary>
        /// (OSNAME) get/set company name
        /// </summary>
        public string CompanyName
        {
            get { return this.coName; }
            set { this.coName = value; }
        }

        /// <summary>
        /// (TYPE) get/set stock type
        /// </summary>
        public int StockType
        {
            get { return this.stockType; }
            set { this.stockType = value; }
        }

        /// <summary>
        /// (FISCALMONTH) get/set stock's fiscal month
        /// </summary>
        public int FiscalMonthEnd
        {
            get { return this.fiscalMonthEnd; }
            set { this.fiscalMonthEnd = value; }
        }

        /// <summary>
        /// Format as translatable enum string for stock id object type
        /// </summary>
        public string StockTypeName
        {
            // Only codes 3 to 7 have names; any other code gives an empty string, never null.
            get
            {
                string sRet = "";
                switch (this.stockType)
                {
                    case VantageDB.CD_STOCK:
                        sRet = "Stock";
                        break;
                    case VantageDB.CD_INDUSTRYGROUP:
                        sRet = "Industry Group";
                        break;
                    case VantageDB.CD_MAINSECTOR:
                        sRet = "Main Sector";
                        break;
                    case VantageDB.CD_SUBSECTOR:
                        sRet = "Sub Sector";
                        break;
                    case VantageDB.CD_MAININDUSTRY:
                        sRet = "Main Industry";
                        break;
                    default:
                        break;
                }
                return sRet;
            }
        }
        #endregion
    }
}
