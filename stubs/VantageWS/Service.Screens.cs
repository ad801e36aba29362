// Stand-in for the Vantage web service's screens, calcs and favourites: statements evaluated over the data, saved screens and calcs, favourite items.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace VantageWS
{
    public partial class Service
    {
        static readonly string[] relOps = { ">", "<", "=", ">=", "<=", "<>" };

        // "Select [top N [percent]] COLS from x [where CRITERIA] [order by TERMS]" over {id}, {id[n]} and $calc id$, evaluated as
        // DataTable expressions over one row per stock that holds the values the statement names.
        class ScreenQuery
        {
            static readonly Regex syntax = new Regex(@"^\s*select\s+(?:top\s+(?<top>\d+)\s*(?<percent>percent)?\s+)?(?<columns>.*?)\s+from\s+x\b\s*(?:where\s+(?<where>.*?))?\s*(?:order\s+by\s+(?<order>.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            static readonly Regex references = new Regex(@"'(?:[^']|'')*'|\{(?<id>\d+)(?:\[(?<n>\d+)\])?\}|\$(?<calc>\d+)\$");
            static readonly Regex symbols = new Regex(@"'(?:[^']|'')*'|[^\s+\-*/^(),<>=&|%']+");
            static readonly Regex text = new Regex(@"^isnull\(convert\(varchar\((?<length>\d+)\),\s*(?<value>.*)\),\s*'N/A'\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            static readonly Regex number = new Regex(@"^\(convert\((?:(?<int>int)|decimal\(\d+,\s*(?<decimals>\d+)\)),\s*(?<value>.*)\)\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            readonly string userId;
            readonly Match parts;
            readonly DataTable stocks = new DataTable("Stocks");

            public ScreenQuery(string userId, string statement)
            {
                this.userId = userId;
                this.parts = syntax.Match(statement ?? "");
                if (!this.parts.Success) throw new Exception("Invalid screen statement: " + statement);
                this.stocks.Columns.Add("OSID", typeof(int));
                foreach (DataRow stock in Data.Tables["Stocks"].Rows)
                    this.stocks.Rows.Add(stock["OSID"]);
            }

            // The stocks that pass the criteria, in the statement's order, cut to its top.
            public DataRow[] Rows()
            {
                string filter = this.parts.Groups["where"].Success ? Translate(this.parts.Groups["where"].Value) : "";
                List<string> sort = new List<string>();
                if (this.parts.Groups["order"].Success)
                    foreach (string term in Split(this.parts.Groups["order"].Value))
                    {
                        Match m = Regex.Match(term, @"^\s*(?<value>.*?)(?:\s+(?<order>asc|desc))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        string column = "o" + sort.Count;
                        this.stocks.Columns.Add(column, typeof(object), Translate(m.Groups["value"].Value));
                        sort.Add("[" + column + "] " + (m.Groups["order"].Success ? m.Groups["order"].Value : "ASC"));
                    }
                sort.Add("OSID");
                DataRow[] rows = this.stocks.Select(filter, string.Join(", ", sort));
                if (!this.parts.Groups["top"].Success) return rows;
                int top = int.Parse(this.parts.Groups["top"].Value);
                if (this.parts.Groups["percent"].Success) top = (int)Math.Ceiling(rows.Length * top / 100m);
                return rows.Take(top).ToArray();
            }

            // The select list over the given rows, as text: numbers in the scale and decimals asked for, null as N/A.
            public DataTable Result(DataRow[] rows)
            {
                DataTable result = new DataTable("Screen");
                List<string[]> formats = new List<string[]>();
                foreach (string column in Split(this.parts.Groups["columns"].Value))
                {
                    string value = column.Trim(), length = null, decimals = null;
                    Match m = text.Match(value);
                    if (m.Success)
                    {
                        length = m.Groups["length"].Value;
                        value = m.Groups["value"].Value;
                        m = number.Match(value);
                        if (m.Success)
                        {
                            value = m.Groups["value"].Value;
                            decimals = m.Groups["int"].Success ? "int" : m.Groups["decimals"].Value;
                        }
                    }
                    string name = Name(column, result.Columns.Count);
                    this.stocks.Columns.Add("c" + result.Columns.Count, typeof(object), Translate(value));
                    result.Columns.Add(result.Columns.Contains(name) ? name + "_" + (result.Columns.Count + 1) : name, typeof(string));
                    formats.Add(new[] { length, decimals });
                }
                foreach (DataRow row in rows)
                {
                    object[] texts = new object[formats.Count];
                    for (int i = 0; i < texts.Length; i++)
                        texts[i] = Format(row["c" + i], formats[i][0], formats[i][1]);
                    result.Rows.Add(texts);
                }
                return result;
            }

            static object Format(object value, string length, string decimals)
            {
                if (length == null) return value == DBNull.Value ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
                if (value == DBNull.Value) return "N/A";
                if (decimals == null)
                {
                    string s = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return s.Length > int.Parse(length) ? s.Substring(0, int.Parse(length)) : s;
                }
                decimal d = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                if (decimals == "int") return Math.Truncate(d).ToString(CultureInfo.InvariantCulture);
                return Math.Round(d, int.Parse(decimals), MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
            }

            // A column that names one item or calc is named by its symbol (history as SYMBOLn), any other by its position.
            static string Name(string column, int index)
            {
                Match[] refs = references.Matches(column).Cast<Match>().Where(m => !m.Value.StartsWith("'")).ToArray();
                if (refs.Length == 1 && refs[0].Groups["calc"].Success)
                {
                    DataRow calc = Data.Tables["Calcs"].Rows.Find(int.Parse(refs[0].Groups["calc"].Value));
                    if (calc != null) return (string)calc["calcName"];
                }
                else if (refs.Length == 1)
                {
                    DataRow item = Item(int.Parse(refs[0].Groups["id"].Value));
                    int n = refs[0].Groups["n"].Success ? int.Parse(refs[0].Groups["n"].Value) : 0;
                    if (item != null) return (string)item["itemSymbol"] + (n > 0 ? n.ToString() : "");
                }
                return "Column" + (index + 1);
            }

            // Splits at the commas outside parentheses and quotes.
            static List<string> Split(string list)
            {
                List<string> parts = new List<string>();
                int depth = 0, start = 0;
                bool quoted = false;
                for (int i = 0; i < list.Length; i++)
                {
                    char c = list[i];
                    if (c == '\'') quoted = !quoted;
                    else if (!quoted && c == '(') depth++;
                    else if (!quoted && c == ')') depth--;
                    else if (!quoted && depth == 0 && c == ',')
                    {
                        parts.Add(list.Substring(start, i - start));
                        start = i + 1;
                    }
                }
                parts.Add(list.Substring(start));
                return parts;
            }

            // Statement text to a DataTable expression: {id[n]} a value column, $id$ the calc's formula.
            string Translate(string statement)
            {
                return references.Replace(statement, m =>
                {
                    if (m.Groups["calc"].Success)
                    {
                        DataRow calc = Data.Tables["Calcs"].Rows.Find(int.Parse(m.Groups["calc"].Value));
                        if (calc == null) throw new Exception("Unknown calc " + m.Value);
                        return "(" + Formula(calc, 0) + ")";
                    }
                    if (m.Groups["id"].Success)
                        return Value(int.Parse(m.Groups["id"].Value), m.Groups["n"].Success ? int.Parse(m.Groups["n"].Value) : 0);
                    return m.Value;
                });
            }

            // A calc's formula, written over item symbols (SYMBOLn for n periods back) and other calcs' names, as a DataTable expression.
            string Formula(DataRow calc, int depth)
            {
                if (depth > 20) throw new Exception("The calc " + calc["calcName"] + " refers to itself");
                return symbols.Replace((string)calc["calcFormula"], m =>
                {
                    double d;
                    string symbol = m.Value;
                    if (symbol.StartsWith("'") || double.TryParse(symbol, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return symbol;
                    DataRow item = Item(symbol);
                    if (item != null) return Value((int)item["itemId"], 0);
                    DataRow[] calcs = Data.Tables["Calcs"].Select("(" + UserFilter(this.userId) + ") and calcName = '" + symbol.Replace("'", "''") + "'");
                    if (calcs.Length > 0) return "(" + Formula(calcs[0], depth + 1) + ")";
                    string itemSymbol = symbol.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
                    item = itemSymbol.Length > 0 && itemSymbol.Length < symbol.Length ? Item(itemSymbol) : null;
                    if (item == null) throw new Exception("Invalid Item in calc " + calc["calcName"] + ": " + symbol);
                    return Value((int)item["itemId"], int.Parse(symbol.Substring(itemSymbol.Length)));
                });
            }

            // The column of an item's value n periods back (forward for items whose timeBack is negative) from its
            // latest period end on or before today, filled for every stock; {6162} is the OSID.
            string Value(int itemId, int n)
            {
                string column = "v" + itemId + "_" + n;
                if (this.stocks.Columns.Contains(column)) return "[" + column + "]";
                DataRow item = Item(itemId);
                if (item == null) throw new Exception("Unknown item {" + itemId + "}");
                bool isText = (string)item["Itemtype"] == "String";
                this.stocks.Columns.Add(column, isText ? typeof(string) : typeof(decimal));
                foreach (DataRow stock in this.stocks.Rows)
                {
                    int osid = (int)stock["OSID"];
                    if (itemId == 6162)
                    {
                        stock[column] = osid;
                        continue;
                    }
                    DataRow[] periods = Series(stock, itemId);
                    int latest = LastOnOrBefore(periods, DateTime.Today);
                    int i = (int)item["timeBack"] < 0 ? latest + n : latest - n;
                    if (latest < 0 || i < 0 || i >= periods.Length) continue;
                    stock[column] = isText ? periods[i]["value"] : Number(periods[i]);
                }
                return "[" + column + "]";
            }
        }

        public int ScreenCount(string userId, string statement)
        {
            return new ScreenQuery(userId, statement).Rows().Length;
        }

        // statement "" with screenId > 0 runs the saved screen.
        public DataSet ScreenRun(string userId, int screenId, string statement)
        {
            if (string.IsNullOrEmpty(statement) && screenId > 0)
                statement = ((XmlElement)ScreenXml(screenId).SelectSingleNode("/screenData/screenDef")).GetAttribute("select");
            ScreenQuery query = new ScreenQuery(userId, statement);
            DataSet ds = new DataSet("ScreenResult");
            ds.Tables.Add(query.Result(query.Rows()));
            return ds;
        }

        // A saved screen or calc row of the user, or (when shared is true) one shared with every user.
        DataRow UserRow(string table, int id, bool shared)
        {
            DataRow row = Data.Tables[table].Rows.Find(id);
            if (row == null) return null;
            string owner = row["userID"].ToString();
            return string.Equals(owner, Token.UserCode, StringComparison.OrdinalIgnoreCase) || shared && owner == "" ? row : null;
        }

        XmlDocument ScreenXml(int id)
        {
            DataRow row = UserRow("Screens", id, true);
            if (row == null) throw new Exception("Unknown screen " + id);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml((string)row["xml"]);
            return doc;
        }

        // The <screenData> XML the screen builder writes; screenId 0 adds a screen and returns its id.
        public bool ScreenSave(string xml, ref int screenId)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/screenData/screenDef");
            DataTable screens = Data.Tables["Screens"];
            DataRow row = screenId == 0 ? screens.NewRow() : UserRow("Screens", screenId, false);
            if (row == null) return false;
            if (screenId == 0)
            {
                screenId = NextId(screens, "SSID");
                row["SSID"] = screenId;
                row["userID"] = Token.UserCode;
                screens.Rows.Add(row);
            }
            def.SetAttribute("sid", screenId.ToString());
            row["SSName"] = def.GetAttribute("name");
            row["SSDescription"] = def.GetAttribute("description");
            row["xml"] = doc.OuterXml;
            return true;
        }

        // [0] formula, top, numrows; [1] ieflag, OSID; [2] item symbol; [3] iteml, operator index, itemr, 0 AND / 1 OR; [4] sitem, sorder.
        public DataSet GetScreenData(int id)
        {
            XmlDocument doc = ScreenXml(id);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/screenData/screenDef");
            DataSet ds = new DataSet("ScreenData");

            DataTable table = ds.Tables.Add("ScreenDef");
            table.Columns.Add("formula", typeof(string));
            table.Columns.Add("top", typeof(int));
            table.Columns.Add("numrows", typeof(int));
            table.Rows.Add(def.GetAttribute("formula"), XmlInt(def.GetAttribute("top")), XmlInt(def.GetAttribute("numrows")));

            table = ds.Tables.Add("Universe");
            table.Columns.Add("ieflag", typeof(int));
            table.Columns.Add("OSID", typeof(int));
            foreach (XmlElement e in ScreenElements(doc, "universe/stock"))
                table.Rows.Add(XmlInt(e.GetAttribute("ieflag")), XmlInt(e.GetAttribute("osid")));

            table = ds.Tables.Add("Layout");
            table.Columns.Add("isymbol", typeof(string));
            foreach (XmlElement e in ScreenElements(doc, "layout/item"))
                table.Rows.Add(e.GetAttribute("isymbol"));

            table = ds.Tables.Add("Criteria");
            table.Columns.Add("iteml", typeof(string));
            table.Columns.Add("itemop", typeof(int));
            table.Columns.Add("itemr", typeof(string));
            table.Columns.Add("crop", typeof(int));
            foreach (XmlElement e in ScreenElements(doc, "criteria/row"))
            {
                string op = e.GetAttribute("itemop").Trim(), crop = e.GetAttribute("crop").Trim();
                int opIndex = Array.IndexOf(relOps, op);
                table.Rows.Add(e.GetAttribute("iteml"), opIndex >= 0 ? opIndex : XmlInt(op), e.GetAttribute("itemr"),
                    crop.Equals("OR", StringComparison.OrdinalIgnoreCase) || crop == "1" ? 1 : 0);
            }

            table = ds.Tables.Add("Sort");
            table.Columns.Add("sitem", typeof(string));
            table.Columns.Add("sorder", typeof(int));
            foreach (XmlElement e in ScreenElements(doc, "sort/item"))
                table.Rows.Add(e.GetAttribute("sitem"), XmlInt(e.GetAttribute("sorder")));
            return ds;
        }

        static IEnumerable<XmlElement> ScreenElements(XmlDocument doc, string path)
        {
            return doc.SelectNodes("/screenData/" + path).Cast<XmlElement>().OrderBy(e => XmlInt(e.GetAttribute("seq")));
        }

        public bool ScreenRename(int id, string name, string description)
        {
            DataRow row = UserRow("Screens", id, false);
            if (row == null) return false;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml((string)row["xml"]);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/screenData/screenDef");
            def.SetAttribute("name", name);
            def.SetAttribute("description", description ?? "");
            row["SSName"] = name;
            row["SSDescription"] = description ?? "";
            row["xml"] = doc.OuterXml;
            return true;
        }

        public bool ScreenDelete(int id)
        {
            DataRow row = UserRow("Screens", id, false);
            if (row == null) return false;
            row.Table.Rows.Remove(row);
            return true;
        }

        // <calcData><calcDef calcId name formula type length decimal scale header userid/></calcData>; calcId 0 adds a calc and returns its id.
        public bool CalcSave(string xml, ref int calcId)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement def = (XmlElement)doc.SelectSingleNode("/calcData/calcDef");
            DataTable calcs = Data.Tables["Calcs"];
            DataRow row = calcId == 0 ? calcs.NewRow() : UserRow("Calcs", calcId, false);
            if (row == null) return false;
            if (calcId == 0)
            {
                calcId = NextId(calcs, "calcId");
                row["calcId"] = calcId;
                row["userID"] = Token.UserCode;
                calcs.Rows.Add(row);
            }
            else
                RenameCalcReferences(row["calcName"].ToString(), def.GetAttribute("name"));
            row["calcName"] = def.GetAttribute("name");
            row["calcFormula"] = def.GetAttribute("formula");
            row["calcType"] = XmlInt(def.GetAttribute("type"));
            row["calcLength"] = XmlInt(def.GetAttribute("length"));
            row["calcDecimal"] = XmlInt(def.GetAttribute("decimal"));
            row["calcScale"] = def.GetAttribute("scale");
            row["calcHeader"] = def.GetAttribute("header");
            return true;
        }

        public bool CalcRename(int calcId, string name)
        {
            DataRow row = UserRow("Calcs", calcId, false);
            if (row == null) return false;
            RenameCalcReferences((string)row["calcName"], name);
            row["calcName"] = name;
            return true;
        }

        // Calc formulas name other calcs: keep the user's formulas pointing at a renamed calc.
        void RenameCalcReferences(string oldName, string newName)
        {
            if (oldName == newName) return;
            foreach (DataRow calc in Data.Tables["Calcs"].Select("userID = '" + Token.UserCode.Replace("'", "''") + "'"))
                calc["calcFormula"] = Regex.Replace((string)calc["calcFormula"], @"'(?:[^']|'')*'|[^\s+\-*/^(),<>=&|%']+", m => m.Value == oldName ? newName : m.Value);
        }

        public bool CalcDelete(int calcId)
        {
            DataRow row = UserRow("Calcs", calcId, false);
            if (row == null) return false;
            row.Table.Rows.Remove(row);
            return true;
        }

        // The user's own item categories (Favorites) hold items as links of ListType 1.
        public bool CategoryAddItem(int catId, int itemId)
        {
            if (UserRow("ItemCategories", catId, false) == null) return false;
            DataTable links = Data.Tables["ItemLinks"];
            if (links.Select("ListType = 1 and catId = " + catId + " and ListId = " + itemId).Length == 0)
                links.Rows.Add(catId, itemId, 1);
            return true;
        }

        public bool CategoryDeleteItem(int catId, int itemId)
        {
            if (UserRow("ItemCategories", catId, false) == null) return false;
            foreach (DataRow link in Data.Tables["ItemLinks"].Select("ListType = 1 and catId = " + catId + " and ListId = " + itemId))
                link.Table.Rows.Remove(link);
            return true;
        }
    }
}
