// Stand-in for the Vantage web service's reports: running, saving, reading, renaming and deleting them, and the preview XSL and report CSS.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace VantageWS
{
    public partial class Service
    {
        // Periods × stocks × items of "FREQ;±N;START;END;..." as FetchItemData answers them: relative periods as codes
        // 0..N-1 back ("-") or forward ("+", items of TBtype 0), absolute ones as X-MM/dd/yyyy dates.
        public DataSet ReportRun(int reportID, ref string tickerList, ref string itemList, ref string rptParams)
        {
            tickerList = tickerList ?? "";
            itemList = itemList ?? "";
            rptParams = rptParams ?? "";
            if (reportID > 0 && (tickerList == "" || itemList == "" || rptParams == ""))
            {
                XmlDocument doc = ReportXml(reportID);
                if (doc == null) throw new Exception("Unknown report " + reportID);
                DataRow[] stocks = ReportRows(doc, "stocks/stock", "osid", Data.Tables["Stocks"]);
                DataRow[] items = ReportRows(doc, "dataItem/item", "ItemID", Data.Tables["Items"]);
                if (tickerList == "") tickerList = string.Concat(stocks.Select(s => s["symbol"] + ";"));
                if (itemList == "") itemList = string.Concat(items.Select(i => i["itemSymbol"] + ";"));
                if (rptParams == "")
                {
                    XmlElement def = (XmlElement)doc.SelectSingleNode("/reportData/reportDef");
                    string periods = ";" + def.GetAttribute("StartDate") + ";" + def.GetAttribute("EndDate") + ";";
                    if (def.GetAttribute("TimeBackType") == "R")
                        periods = (items.Any(i => (int)i["TBtype"] == 0) ? "+" : "") + (items.Any(i => (int)i["TBtype"] > 0) ? "-" : "")
                            + Math.Max(1, XmlInt(def.GetAttribute("LastPeriods"))) + ";;;";
                    rptParams = def.GetAttribute("frequency") + ";" + periods + "1;0;0;0;0;0;0;0;";
                }
            }

            string[] p = (rptParams + ";;;;").Split(';');
            string freq = p[0].Trim().ToUpperInvariant();
            freq = freq == "Q" ? "CQ" : freq == "A" ? "CA" : freq;
            bool relative = p[2].Trim() == "";
            int count = relative ? XmlInt(new string(p[1].Where(char.IsDigit).ToArray())) : 0;
            DateTime start = relative ? DateTime.Today : DateTime.Parse(p[2], US);
            DateTime end = relative ? DateTime.Today : DateTime.Parse(p[3], US);

            DataSet ds = ValueAnswer();
            foreach (string symbol in ReportList(tickerList))
            {
                DataRow stock = Stock(symbol);
                if (stock == null) continue;
                foreach (string itemSymbol in ReportList(itemList))
                {
                    DataRow item = Item(itemSymbol);
                    if (item == null) continue;
                    string sign = (int)item["TBtype"] == 0 ? "+" : "-";
                    List<string> codes = relative
                        ? Enumerable.Range(0, count).Select(n => freq + sign + n).ToList()
                        : PeriodEnds(freq, (int)stock["fiscalmonthend"], start, end).Select(d => "X-" + d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)).ToList();
                    foreach (string code in codes)
                    {
                        AddDate(ds.Tables[0], code, symbol, stock);
                        ds.Tables[1].Rows.Add(symbol, itemSymbol, code, 0, ValueText(stock, item, code, 0));
                    }
                }
            }
            return ds;
        }

        // The period ends of the periods that overlap start..end: weekdays, Fridays, or month, quarter and year ends
        // (fiscal ones from the fiscal month end).
        static IEnumerable<DateTime> PeriodEnds(string freq, int fiscalMonth, DateTime start, DateTime end)
        {
            if (freq == "D" || freq == "W")
            {
                DateTime last = freq == "D" ? end : end.AddDays(5 - (int)end.DayOfWeek);
                for (DateTime d = start.Date; d <= last; d = d.AddDays(1))
                    if (freq == "D" ? d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday : d.DayOfWeek == DayOfWeek.Friday)
                        yield return d;
                yield break;
            }
            int step = freq == "M" ? 1 : freq.EndsWith("Q") ? 3 : 12;
            int anchor = freq.StartsWith("F") ? fiscalMonth : 12;
            DateTime month = new DateTime(start.Year, start.Month, 1);
            while ((month.Month - anchor + 12) % step != 0) month = month.AddMonths(1);
            for (; month.AddMonths(1 - step) <= end; month = month.AddMonths(step))
                yield return MonthEnd(month);
        }

        static IEnumerable<string> ReportList(string list)
        {
            return list.Split(';').Select(s => s.Trim().ToUpperInvariant()).Where(s => s != "").Distinct();
        }

        static XmlDocument ReportXml(int id)
        {
            DataRow row = Data.Tables["Reports"].Rows.Find(id);
            if (row == null) return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml((string)row["xml"]);
            return doc;
        }

        // The rows a saved report's stocks or items name, in seq order, each once.
        static DataRow[] ReportRows(XmlDocument doc, string path, string idAttribute, DataTable table)
        {
            return doc.SelectNodes("/reportData/" + path).Cast<XmlElement>()
                .OrderBy(e => XmlInt(e.GetAttribute("seq")))
                .Select(e => table.Rows.Find(XmlInt(e.GetAttribute(idAttribute))))
                .Where(r => r != null).Distinct().ToArray();
        }

        public bool ReportSave(string xml, ref int repID)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/reportData/reportDef");
            DataTable reports = Data.Tables["Reports"];
            DataRow row = repID == 0 ? reports.NewRow() : reports.Rows.Find(repID);
            if (def == null || row == null) return false;
            if (repID == 0)
            {
                repID = NextId(reports, "ReportID");
                row["ReportID"] = repID;
                row["userID"] = Token.UserCode;
                reports.Rows.Add(row);
            }
            def.SetAttribute("repID", repID.ToString());
            row["Name"] = def.GetAttribute("name");
            row["Description"] = def.GetAttribute("description");
            row["DateOrder"] = def.GetAttribute("DateOrder");
            row["LayoutOptions"] = def.GetAttribute("LayoutOptions");
            row["ReportType"] = def.GetAttribute("ReportType");
            row["xml"] = doc.OuterXml;
            return true;
        }

        // [0] frequency, R/A, LastPeriods, StartDate, EndDate, DateOrder, ReportType, LayoutOptions; [1] OSIDs; [2] item ids.
        public DataSet GetReportData(int id)
        {
            XmlDocument doc = ReportXml(id);
            if (doc == null) throw new Exception("Unknown report " + id);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/reportData/reportDef");
            DataSet ds = new DataSet("ReportData");
            DataTable report = ds.Tables.Add("Report");
            report.Columns.Add("frequency", typeof(string));
            report.Columns.Add("TimeBackType", typeof(string));
            report.Columns.Add("LastPeriods", typeof(int));
            report.Columns.Add("StartDate", typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;
            report.Columns.Add("EndDate", typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;
            report.Columns.Add("DateOrder", typeof(string));
            report.Columns.Add("ReportType", typeof(string));
            report.Columns.Add("LayoutOptions", typeof(string));
            Func<string, object> date = name =>
            {
                DateTime d;
                return DateTime.TryParse(def.GetAttribute(name), US, DateTimeStyles.None, out d) ? d : (object)DBNull.Value;
            };
            report.Rows.Add(def.GetAttribute("frequency"), def.GetAttribute("TimeBackType"), Math.Max(1, XmlInt(def.GetAttribute("LastPeriods"))),
                date("StartDate"), date("EndDate"), def.GetAttribute("DateOrder"), def.GetAttribute("ReportType"), def.GetAttribute("LayoutOptions"));
            DataTable stocks = ds.Tables.Add("Stocks");
            stocks.Columns.Add("OSID", typeof(int));
            foreach (DataRow stock in ReportRows(doc, "stocks/stock", "osid", Data.Tables["Stocks"]))
                stocks.Rows.Add(stock["OSID"]);
            DataTable items = ds.Tables.Add("Items");
            items.Columns.Add("ItemID", typeof(int));
            foreach (DataRow item in ReportRows(doc, "dataItem/item", "ItemID", Data.Tables["Items"]))
                items.Rows.Add(item["itemId"]);
            return ds;
        }

        public bool ReportRename(int id, string name, string description)
        {
            DataRow row = Data.Tables["Reports"].Rows.Find(id);
            if (row == null) return false;
            XmlDocument doc = ReportXml(id);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/reportData/reportDef");
            def.SetAttribute("name", name);
            def.SetAttribute("description", description ?? "");
            row["Name"] = name;
            row["Description"] = description ?? "";
            row["xml"] = doc.OuterXml;
            return true;
        }

        public bool ReportDelete(int id)
        {
            DataRow row = Data.Tables["Reports"].Rows.Find(id);
            if (row == null) return false;
            Data.Tables["Reports"].Rows.Remove(row);
            return true;
        }

        public string GetXSLText(out DateTime version)
        {
            DataRow text = Data.Tables["Texts"].Rows.Find("XSL");
            version = (DateTime)text["version"];
            return (string)text["text"];
        }

        public string GetStyleSheetText()
        {
            return (string)Data.Tables["Texts"].Rows.Find("CSS")["text"];
        }
    }
}
