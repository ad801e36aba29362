using System;
using System.Collections;
using System.Data;

namespace DALNORIA.Vantage.AddIn
{
	/// <summary>
	/// Data shared by the whole add-in: the data layer, the lists loaded at sign-in and the tables of
	/// values and dates that worksheet formulas read.
	/// </summary>
	public static class VantageData
	{
		public static VantageDB VantageDB = null;

		/// <summary>
		/// When false, formulas read the cached values only and do not ask for new ones.
		/// </summary>
		public static bool CallDB = true;

		public static DataTable DTValues;
		public static DataTable DTDateInfo;
		public static Hashtable HTDateList;

		public static Hashtable HTStocks = new Hashtable();
		public static Hashtable HTStocksSymbol = new Hashtable(StringComparer.OrdinalIgnoreCase);
		public static Hashtable HTStocksCategories = new Hashtable();
		public static Hashtable HTItems = new Hashtable();
		public static Hashtable HTItemsSymbol = new Hashtable();
		public static Hashtable HTItemsCategories = new Hashtable();
		public static Hashtable HTFrequencyCategories = new Hashtable();
		public static Hashtable HTCalcs = new Hashtable();
		public static Hashtable HTCalcsSymbol = new Hashtable();
		public static Hashtable HTScreens = new Hashtable();
		public static Hashtable HTReports = new Hashtable();
		public static ArrayList ListOfFrequencyCategories = new ArrayList();

		public static Category RootCategory = null;
		public static Category UserFavorites = null;
		public static Category UserVELTETRALists = null;

		/// <summary>
		/// Raised when a calc is added, renamed or deleted, so open lists can rebuild.
		/// </summary>
		public static event EventHandler CalcsChangedEventHandler;

		public static void CalcsChanged(object sender)
		{
			if (CalcsChangedEventHandler != null)
				CalcsChangedEventHandler(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Creates the value and date tables. A value is found by symbol, item, Excel date code and
		/// DP flag; the first three date columns follow the order of the service's date rows, which
		/// are copied in by position.
		/// </summary>
		public static void Initialize()
		{
			DTValues = new DataTable("Values");
			DTValues.Columns.Add("Symbol", typeof(string));
			DTValues.Columns.Add("ItemSymbol", typeof(string));
			DTValues.Columns.Add("DateInfo", typeof(string));
			DTValues.Columns.Add("XLDateInfo", typeof(string));
			DTValues.Columns.Add("DPFlag", typeof(int));
			DTValues.Columns.Add("Formula", typeof(string));
			DTValues.Columns.Add("Value", typeof(string));
			DTValues.Columns.Add("ToBeRefreshed", typeof(bool));
			DTValues.Columns.Add("DateInfoSymbol", typeof(string));
			DTValues.Columns.Add("ItemName", typeof(string));
			DTValues.Columns.Add("TimeBackType", typeof(int));
			DTValues.PrimaryKey = new DataColumn[] { DTValues.Columns["Symbol"], DTValues.Columns["ItemSymbol"],
													 DTValues.Columns["XLDateInfo"], DTValues.Columns["DPFlag"] };

			DTDateInfo = new DataTable("DateInfo");
			DTDateInfo.Columns.Add("DateInfo", typeof(string));
			DTDateInfo.Columns.Add("ReportDate", typeof(DateTime));
			DTDateInfo.Columns.Add("Symbol", typeof(string));
			DTDateInfo.Columns.Add("ToBeRefreshed", typeof(bool));
			DTDateInfo.Columns.Add("DateOrd", typeof(int));
			DTDateInfo.Columns.Add("Formula", typeof(string));

			HTDateList = new Hashtable();
		}
	}
}
