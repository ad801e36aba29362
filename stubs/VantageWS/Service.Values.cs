// Stand-in for the Vantage web service's values: date codes resolved as the client's VantageDate does, item values, DP flags.
using System;
using System.Data;
using System.Globalization;

namespace VantageWS
{
    public partial class Service
    {
        static readonly CultureInfo US = CultureInfo.GetCultureInfo("en-US");

        public DataSet FetchItemData(string request)
        {
            DataSet ds = ValueAnswer();
            foreach (string entry in (request ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Split('!');
                if (f.Length < 4) continue;
                DataRow stock = Stock(f[2]);
                if (f[0] == "")
                {
                    if (f[2].Trim() == "" || stock != null) AddDate(ds.Tables[0], f[3], f[2], stock);
                    continue;
                }
                int dpFlag;
                int.TryParse(f[1], out dpFlag);
                ds.Tables[1].Rows.Add(f[2], f[0], f[3], dpFlag, ValueText(stock, Item(f[0]), f[3], dpFlag));
            }
            return ds;
        }

        // [0] dates dateInfo, rptDate, Symbol (the client copies them by position); [1] values.
        static DataSet ValueAnswer()
        {
            DataSet ds = new DataSet("ItemData");
            DataTable dates = ds.Tables.Add("Dates");
            dates.Columns.Add("dateInfo", typeof(string));
            dates.Columns.Add("rptDate", typeof(string));
            dates.Columns.Add("Symbol", typeof(string));
            DataTable values = ds.Tables.Add("Values");
            values.Columns.Add("symbol", typeof(string));
            values.Columns.Add("itemSymbol", typeof(string));
            values.Columns.Add("dateInfo", typeof(string));
            values.Columns.Add("DPFlag", typeof(int));
            values.Columns.Add("Value", typeof(string));
            return ds;
        }

        // A date row, once per code and symbol; fiscal codes (F...) carry their symbol, the others none.
        static void AddDate(DataTable dates, string dateInfo, string symbol, DataRow stock)
        {
            DateTime? date = ResolveDate(dateInfo, stock);
            if (date == null) return;
            object sym = dateInfo.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase) && symbol.Trim() != "" ? symbol.Trim() : (object)DBNull.Value;
            string filter = "dateInfo = '" + dateInfo.Replace("'", "''") + "' and Symbol " + (sym == DBNull.Value ? "is null" : "= '" + ((string)sym).Replace("'", "''") + "'");
            if (dates.Select(filter).Length == 0)
                dates.Rows.Add(dateInfo, date.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), sym);
        }

        // As VantageDate.DALNORIADate: a code resolved from today, fiscal codes by the stock's fiscal month end
        // (December without a stock); a date after the sign is taken as is; null when no code matches.
        public static DateTime? ResolveDate(string dateInfo, DataRow stock)
        {
            string code = dateInfo.Trim().ToUpperInvariant();
            int pos = code.IndexOfAny(new[] { '-', '+' });
            if (pos < 0)
            {
                code += "-0";
                pos = code.Length - 2;
            }
            DateTime date;
            if (code.IndexOf('/', pos) >= 0)
                return DateTime.TryParse(code.Substring(pos + 1), US, DateTimeStyles.None, out date) ? date.Date : (DateTime?)null;
            int n;
            if (!int.TryParse(code.Substring(pos), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n)) n = 0;
            int fiscalMonth = stock == null ? 12 : (int)stock["fiscalmonthend"];
            if (code.StartsWith("CA")) return YearEnd(n, 12);
            if (code.StartsWith("CQ")) return QuarterEnd(n, 12);
            if (code.StartsWith("FQ")) return QuarterEnd(n, fiscalMonth);
            if (code.StartsWith("FA")) return YearEnd(n, fiscalMonth);
            if (code.StartsWith("D")) return TradingDay(n);
            if (code.StartsWith("W")) return Friday(n);
            if (code.StartsWith("M")) return MonthEnd(DateTime.Today.AddMonths(n));
            return null;
        }

        static DateTime MonthEnd(DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }

        static DateTime YearEnd(int n, int fiscalMonth)
        {
            DateTime today = DateTime.Today;
            return MonthEnd(new DateTime(today.Year + n + (fiscalMonth < today.Month ? 1 : 0), fiscalMonth, 1));
        }

        // The current quarter ends in the first month from now that is a multiple of 3 months from the fiscal month.
        static DateTime QuarterEnd(int n, int fiscalMonth)
        {
            int month = DateTime.Today.Month, year = DateTime.Today.Year;
            while (Math.Abs(fiscalMonth - month) % 3 != 0) month++;
            if (month > 12)
            {
                month %= 12;
                year++;
            }
            return MonthEnd(new DateTime(year, month, 1).AddMonths(n * 3));
        }

        // Today, or the Friday before on a weekend.
        static DateTime WorkingDay()
        {
            DateTime today = DateTime.Today;
            return today.AddDays(today.DayOfWeek == DayOfWeek.Saturday ? -1 : today.DayOfWeek == DayOfWeek.Sunday ? -2 : 0);
        }

        static DateTime Friday(int n)
        {
            DateTime date = WorkingDay();
            if (n != 0) date = date.AddDays(5 - (int)date.DayOfWeek);
            return date.AddDays(n * 7);
        }

        // Trading days counted from a Sunday base, two weekend days dropped per week.
        static DateTime TradingDay(int n)
        {
            DateTime baseDate = new DateTime(1899, 12, 31);
            double days = (WorkingDay() - baseDate).TotalDays;
            int tdc = (int)(days - (int)(days / 7) * 2) + n;
            int weeks = tdc / 5 - (tdc % 5 == 0 ? 1 : 0);
            return baseDate.AddDays(tdc + weeks * 2);
        }

        // The stock's values of an item, oldest first.
        static DataRow[] Series(DataRow stock, int itemId)
        {
            return Data.Tables["Values"].Select("OSID = " + stock["OSID"] + " and itemId = " + itemId, "date");
        }

        static int LastOnOrBefore(DataRow[] series, DateTime date)
        {
            int i = series.Length - 1;
            while (i >= 0 && (DateTime)series[i]["date"] > date) i--;
            return i;
        }

        static decimal Number(DataRow value)
        {
            return decimal.Parse((string)value["value"], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // The value at the latest period end on or before the date, in the item's scale and decimals; with a DP flag
        // the % change vs the year-ago period (1) or the previous period (2), or % of the base item (3).
        public static string ValueText(DataRow stock, DataRow item, string dateInfo, int dpFlag)
        {
            if (stock == null || item == null) return "N/A";
            DateTime? date = ResolveDate(dateInfo, stock);
            if (date == null) return "N/A";
            DataRow[] series = Series(stock, (int)item["itemId"]);
            int i = LastOnOrBefore(series, date.Value);
            if (i < 0) return "N/A";
            if ((string)item["Itemtype"] == "String") return dpFlag == 0 ? (string)series[i]["value"] : "N/A";
            decimal value = Number(series[i]);
            if (dpFlag == 0) return (value / (int)item["iScale"]).ToString("F" + item["decimal"], CultureInfo.InvariantCulture);

            DateTime period = (DateTime)series[i]["date"];
            int j = -1;
            if (dpFlag == 1)
            {
                DateTime yearAgo = period.AddYears(-1);
                j = LastOnOrBefore(series, period == MonthEnd(period) ? MonthEnd(yearAgo) : yearAgo);
            }
            else if (dpFlag == 2)
                j = i - 1;
            else if (dpFlag == 3 && (bool)item["fCS"] && (int)item["csItem"] > 0)
            {
                series = Series(stock, (int)item["csItem"]);
                j = LastOnOrBefore(series, period);
                if (j >= 0 && (DateTime)series[j]["date"] != period) j = -1;
            }
            if (j < 0) return "N/A";
            decimal other = Number(series[j]);
            if (other == 0) return "N/A";
            decimal percent = dpFlag == 3 ? value / other * 100 : (value - other) / Math.Abs(other) * 100;
            return percent.ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
