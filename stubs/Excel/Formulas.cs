// Stand-in for Excel (the host): evaluates the formulas that the add-in writes, and reads the
// HTML tables that it pastes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public static class Formulas
    {
        const string progId = "DALNORIA.TalreRio";

        /// <summary>
        /// =DALNORIA("ITEM","SYM","DATE"[,DP]) and =WONDATE("DATE"[,"SYM"]) through the add-in's
        /// DALNORIA and DALNORIADate (what its .xla did); =literal or =A1 otherwise.
        /// </summary>
        public static object Evaluate(Worksheet ws, string formula)
        {
            try
            {
                string body = formula.Substring(1).Trim();
                Match m = Regex.Match(body, @"^([A-Za-z]+)\((.*)\)$", RegexOptions.Singleline);
                // Anything that is not a single call of the form NAME(args) is read as one
                // argument, so "=1+2" gives the text "1+2" here, where Excel would compute 3.
                if (!m.Success) return Argument(ws, body);
                List<object> args = new List<object>();
                foreach (string a in SplitArgs(m.Groups[2].Value)) args.Add(Argument(ws, a));
                string name = m.Groups[1].Value.ToUpperInvariant();
                if (name == "DALNORIA" && args.Count >= 3)
                    return Call(ws, "DALNORIA", Str(args[0]), Str(args[1]), Str(args[2]),
                        args.Count > 3 ? Convert.ToInt32(args[3], CultureInfo.InvariantCulture) : 0);
                if (name == "WONDATE" && args.Count >= 1)
                    return Call(ws, "DALNORIADate", Str(args[0]), args.Count > 1 ? Str(args[1]) : "");
                // Every other function, built-in ones such as SUM included, gives the text
                // "#NAME?" here. Excel computes its built-in functions and gives its errors as
                // error values, not as strings.
                return "#NAME?";
            }
            catch (Exception)
            {
                return "#VALUE!";
            }
        }

        static object Call(Worksheet ws, string method, params object[] args)
        {
            object key = progId;
            object addIn = ws.Parent.Application.COMAddIns.Item(ref key).Object;
            if (addIn == null) return "#NAME?";
            object v = addIn.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, addIn, args);
            return v ?? "";
        }

        static string Str(object o) { return Convert.ToString(o, CultureInfo.InvariantCulture) ?? ""; }

        /// <summary>A literal, a cell or, joined by '&amp;', their texts (a date's is its serial number).</summary>
        static object Argument(Worksheet ws, string a)
        {
            List<string> parts = Split(a, '&');
            if (parts.Count > 1)
            {
                StringBuilder text = new StringBuilder();
                foreach (string part in parts) text.Append(Convert.ToString(Argument(ws, part), CultureInfo.InvariantCulture));
                return text.ToString();
            }
            a = a.Trim();
            if (a.Length >= 2 && a[0] == '"' && a[a.Length - 1] == '"') return a.Substring(1, a.Length - 2).Replace("\"\"", "\"");
            double d;
            if (double.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            int row, col;
            if (Address.TryCell(a, out row, out col))
            {
                Cell c = ws.GetCell(row, col, false);
                return c == null ? null : c.Value;
            }
            // A word that is neither a quoted literal, a number nor a single cell, such as a range
            // like A1:B2 or an undefined name, is passed on as its own text. Excel would resolve
            // the range, or give #NAME? for the name.
            return a;
        }

        /// <summary>Arguments separated by ',' or ';' outside quotes.</summary>
        static List<string> SplitArgs(string s) { return Split(s, ',', ';'); }

        static List<string> Split(string s, params char[] separators)
        {
            List<string> list = new List<string>();
            StringBuilder cur = new StringBuilder();
            bool quoted = false;
            foreach (char ch in s)
            {
                if (ch == '"') quoted = !quoted;
                if (!quoted && Array.IndexOf(separators, ch) >= 0) { list.Add(cur.ToString()); cur.Length = 0; }
                else cur.Append(ch);
            }
            if (cur.Length > 0 || list.Count > 0) list.Add(cur.ToString());
            return list;
        }
    }

    public static class Html
    {
        static readonly Regex row = new Regex(@"<tr[^>]*>(.*?)</tr>|<br[^>]*>(\s*</br>)?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex cell = new Regex(@"<t[dh]([^>]*)>(.*?)(?:</t[dh]>|(?=<t[dh][\s>])|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex tag = new Regex(@"<[^>]+>");

        /// <summary>
        /// The cells of HTML tables, or of tab- and line-separated text; the cells that a rowspan
        /// or colspan covers stay empty and a line break between tables is an empty row, as in Excel.
        /// </summary>
        public static List<List<string>> Rows(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            if (text.IndexOf("<tr", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MatchCollection trs = row.Matches(text);
                for (int r = 0; r < trs.Count; r++)
                {
                    while (rows.Count <= r) rows.Add(new List<string>());
                    if (!trs[r].Groups[1].Success) continue;
                    int c = 0;
                    foreach (Match m in cell.Matches(trs[r].Groups[1].Value))
                    {
                        while (c < rows[r].Count && rows[r][c] != null) c++;
                        int rowSpan = Span(m.Groups[1].Value, "rowspan"), colSpan = Span(m.Groups[1].Value, "colspan");
                        for (int i = r; i < r + rowSpan; i++)
                        {
                            while (rows.Count <= i) rows.Add(new List<string>());
                            while (rows[i].Count < c + colSpan) rows[i].Add(null);
                            for (int j = c; j < c + colSpan; j++) rows[i][j] = "";
                        }
                        rows[r][c] = WebUtility.HtmlDecode(tag.Replace(m.Groups[2].Value, "")).Trim();
                        c += colSpan;
                    }
                }
            }
            else
            {
                foreach (string line in text.Replace("\r", "").TrimEnd('\n').Split('\n'))
                    rows.Add(new List<string>(line.Split('\t')));
            }
            return rows;
        }

        static int Span(string attributes, string name)
        {
            Match m = Regex.Match(attributes, name + @"\s*=\s*['""]?(\d+)", RegexOptions.IgnoreCase);
            return m.Success ? Math.Max(1, int.Parse(m.Groups[1].Value)) : 1;
        }
    }
}
