// Stand-in for the Vantage web service: its data and shared helpers, sign-in, password change, the lists and the ticker lookup.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace VantageWS
{
    public partial class Service
    {
        static readonly string[] typeNames = { "Stock", "Industry Group", "Main Sector", "Sub Sector", "Main Industry" };

        // Users, Stocks, StockCategories, StockLinks, Items, FrequencyCategories, ItemCategories, ItemLinks, Values,
        // Calcs, Screens, Reports, Texts; what users save is kept here while the server runs.
        public static DataSet Data;

        // The header of the call: user code and decoded password.
        public AuthenticationToken Token;

        public static void Load(string path)
        {
            Data = new DataSet();
            Data.ReadXml(path, XmlReadMode.ReadSchema);
            AddItemStats();
        }

        // The row of the user the token names, when its password is right.
        public DataRow User
        {
            get
            {
                if (Token == null || Token.UserCode == null) return null;
                DataRow user = Data.Tables["Users"].Rows.Find(Token.UserCode);
                if (user == null || !string.Equals((string)user["password"], Token.Password, StringComparison.OrdinalIgnoreCase)) return null;
                return user;
            }
        }

        // As VantageUser.DecryptPassword: the last character holds the shift of the others.
        public static string DecryptPassword(string pwEncrypted)
        {
            if (string.IsNullOrEmpty(pwEncrypted)) return "";
            int shift = pwEncrypted[pwEncrypted.Length - 1] - 64;
            StringBuilder pwOut = new StringBuilder();
            for (int i = 0; i < pwEncrypted.Length - 1 && pwEncrypted[i] > '\0'; i++)
                pwOut.Append((char)(pwEncrypted[i] - shift));
            return pwOut.ToString().Trim();
        }

        public static DataRow Stock(string symbol)
        {
            return Find(Data.Tables["Stocks"], "symbol", symbol);
        }

        public static DataRow Item(string symbol)
        {
            return Find(Data.Tables["Items"], "itemSymbol", symbol);
        }

        public static DataRow Item(int itemId)
        {
            return Data.Tables["Items"].Rows.Find(itemId);
        }

        static DataRow Find(DataTable table, string column, string value)
        {
            DataRow[] rows = table.Select(column + " = '" + value.Trim().Replace("'", "''") + "'");
            return rows.Length > 0 ? rows[0] : null;
        }

        // A number attribute of a saved report or screen; 0 when it is missing.
        public static int XmlInt(string value)
        {
            decimal d;
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        public static int NextId(DataTable table, string column)
        {
            object max = table.Compute("max(" + column + ")", "");
            return max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1;
        }

        // Filter for the rows of a user and the shared ones (empty userID).
        public static string UserFilter(string userId)
        {
            return "userID = '' or userID = '" + (userId ?? "").Replace("'", "''") + "'";
        }

        // The rows of a table that pass a filter, with the given columns (all when none given).
        public static DataTable Rows(DataTable table, string filter, params string[] columns)
        {
            DataView view = new DataView(table, filter, "", DataViewRowState.CurrentRows);
            return columns.Length == 0 ? view.ToTable() : view.ToTable(table.TableName, false, columns);
        }

        // Max, min, average, count and median of the stocks' latest values up to today, in the item's scale.
        static void AddItemStats()
        {
            DataTable items = Data.Tables["Items"];
            foreach (string column in new[] { "maxValue", "minValue", "avgValue", "cntValue", "medValue" })
                items.Columns.Add(column, typeof(string)).ColumnMapping = MappingType.Attribute;
            var latest = Data.Tables["Values"].Rows.Cast<DataRow>()
                .Where(r => (DateTime)r["date"] <= DateTime.Today)
                .GroupBy(r => new { Item = (int)r["itemId"], Stock = (int)r["OSID"] })
                .Select(g => g.OrderByDescending(r => (DateTime)r["date"]).First())
                .ToLookup(r => (int)r["itemId"], r => (string)r["value"]);
            foreach (DataRow item in items.Rows)
            {
                string[] texts = latest[(int)item["itemId"]].ToArray();
                item["cntValue"] = texts.Length.ToString();
                if ((string)item["Itemtype"] == "String" || texts.Length == 0) continue;
                decimal scale = (int)item["iScale"];
                decimal[] v = texts.Select(t => decimal.Parse(t, CultureInfo.InvariantCulture) / scale).OrderBy(x => x).ToArray();
                string format = "N" + item["decimal"];
                item["maxValue"] = v[v.Length - 1].ToString(format, CultureInfo.InvariantCulture);
                item["minValue"] = v[0].ToString(format, CultureInfo.InvariantCulture);
                item["avgValue"] = v.Average().ToString(format, CultureInfo.InvariantCulture);
                item["medValue"] = ((v[(v.Length - 1) / 2] + v[v.Length / 2]) / 2).ToString(format, CultureInfo.InvariantCulture);
            }
        }

        public string HelloWorld()
        {
            return "Hello World";
        }

        public bool ValidateUserCredentials(out string userInfo)
        {
            DataRow user = User;
            userInfo = user == null ? "" : user["userName"] + "|" + user["companyName"];
            return user != null;
        }

        public bool ChangePassword(string userId, string oldPassword, string newPassword)
        {
            DataRow user = User;
            string password = DecryptPassword(newPassword);
            if (user == null || !string.Equals(userId, Token.UserCode, StringComparison.OrdinalIgnoreCase) || password == ""
                || !string.Equals((string)user["password"], DecryptPassword(oldPassword), StringComparison.OrdinalIgnoreCase))
                return false;
            user["password"] = password;
            return true;
        }

        public byte[] FetchTickerListCompressed(string userId, int fullRead, ref int bufLength)
        {
            DataSet ds = ListAnswer(userId, fullRead);
            DataTable categories = Rows(Data.Tables["StockCategories"], UserFilter(userId));
            DataTable links = Links(Data.Tables["StockLinks"], categories);
            if (fullRead == 1)
            {
                ds.Tables.Add(Data.Tables["Stocks"].Copy());
                ds.Tables.Add(categories);
                ds.Tables.Add(links);
            }
            else
            {
                // the user's stock lists: the categories under "VELTETRA LISTS", the links of it and of them
                object lists = categories.Select("catCode = 'VELTETRA LISTS'")[0]["catId"];
                string ids = string.Join(",", links.Select("ListType = 0 and catId = " + lists).Select(r => r["ListId"].ToString()));
                ds.Tables.Add(Rows(categories, "catId in (" + ids + ")"));
                ds.Tables.Add(Rows(links, "catId in (" + lists + "," + ids + ")"));
            }
            return Compress(ds, out bufLength);
        }

        public byte[] FetchDataListCompressed(string userId, int fullRead, ref int bufLength)
        {
            DataSet ds = ListAnswer(userId, fullRead);
            string user = UserFilter(userId);
            DataTable categories = Rows(Data.Tables["ItemCategories"], user);
            DataTable links = Links(Data.Tables["ItemLinks"], categories);
            if (fullRead == 1)
            {
                DataTable items = Data.Tables["Items"].Copy();
                items.Columns.Remove("csItem");
                ds.Tables.Add(items);
                ds.Tables.Add(Data.Tables["FrequencyCategories"].Copy());
                ds.Tables.Add(categories);
                ds.Tables.Add(links);
            }
            else
            {
                object favorites = categories.Select("catCode = 'USER CATEGORY'")[0]["catId"];
                DataTable favoriteItems = Rows(links, "ListType = 1 and catId = " + favorites, "ListId");
                favoriteItems.TableName = "Favorites";
                ds.Tables.Add(favoriteItems);
            }
            ds.Tables.Add(Rows(Data.Tables["Calcs"], user, "calcId", "calcName", "calcFormula", "calcType", "calcLength", "calcDecimal", "calcScale", "calcHeader"));
            ds.Tables.Add(Rows(Data.Tables["Screens"], user, "SSID", "SSName", "SSDescription"));
            ds.Tables.Add(Rows(Data.Tables["Reports"], user, "ReportID", "Name", "Description", "DateOrder", "LayoutOptions", "ReportType"));
            return Compress(ds, out bufLength);
        }

        // Table 0 of a list answer: row 0 column 1 is 1 for a full read.
        static DataSet ListAnswer(string userId, int fullRead)
        {
            DataSet ds = new DataSet("VantageData");
            DataTable info = ds.Tables.Add("Info");
            info.Columns.Add("UserId", typeof(string));
            info.Columns.Add("FullRead", typeof(int));
            info.Rows.Add(userId, fullRead == 1 ? 1 : 0);
            return ds;
        }

        // The links of the given categories whose sub-category (ListType 0) is among them too.
        static DataTable Links(DataTable links, DataTable categories)
        {
            string ids = string.Join(",", categories.Rows.Cast<DataRow>().Select(r => r["catId"].ToString()));
            return Rows(links, "catId in (" + ids + ") and (ListType <> 0 or ListId in (" + ids + "))");
        }

        static byte[] Compress(DataSet ds, out int length)
        {
            MemoryStream xml = new MemoryStream();
            ds.WriteXml(xml, XmlWriteMode.WriteSchema);
            length = (int)xml.Length;
            MemoryStream compressed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
                gzip.Write(xml.GetBuffer(), 0, length);
            return compressed.ToArray();
        }

        public DataSet LookUpTicker(string text, string userId, int lookupType, int option)
        {
            text = (text ?? "").Trim();
            DataTable result = new DataTable("Tickers");
            result.Columns.Add("symbol");
            result.Columns.Add("coname");
            result.Columns.Add("typedescription");
            foreach (DataRow stock in Data.Tables["Stocks"].Rows)
            {
                string symbol = (string)stock["symbol"], name = (string)stock["coName"];
                if (Matches(symbol, text, option) || Matches(name, text, option))
                    result.Rows.Add(symbol, name, typeNames[(int)stock["type"] - 3]);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(result);
            return ds;
        }

        // option 0 begins with, 2 ends with, otherwise contains
        static bool Matches(string value, string text, int option)
        {
            if (option == 0) return value.StartsWith(text, StringComparison.OrdinalIgnoreCase);
            if (option == 2) return value.EndsWith(text, StringComparison.OrdinalIgnoreCase);
            return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
