/*
 * Tests of the add-in's worksheet functions and data windows against the live test server, all in
 * the "Server" collection so they run one after another on a single shared Server fixture passed
 * to the constructor. Most tests open an AddInHost (Excel with the add-in loaded), sign in, and
 * drive the add-in through Connect, VantageData.VantageDB, its menus or its private form controls,
 * reached by reflection through PrivateMembers. Cell values are fetched in two passes: a formula
 * first answers "N/A" and queues its item, and a fetch fills the shared value table that the next
 * evaluation reads. The fixed numbers asserted are the server's data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DALNORIA.Vantage.AddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Xunit;
using static Vantage.Tests.PrivateMembers;

namespace Vantage.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection serially, so the sign-in and the static VantageData
    /// state of one test cannot interleave with another's.
    /// </summary>
    [Collection("Server")]
    public class CellTests
    {
        readonly Server server;
        public CellTests(Server server) { this.server = server; }


        /// <summary>
        /// The invariant culture keeps the slashes whatever the machine's culture is, e.g. 31 March
        /// 2025 gives "X-03/31/2025", the form the server's literal date codes take.
        /// </summary>
        static string X(DateTime date) { return "X-" + date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture); }

        /// <summary>
        /// As Refresh Sheet: the formulas ask for their values ("N/A" until fetched), one FetchItemData
        /// fetches them, then the recalculated formulas read them.
        /// </summary>
        static object[] RefreshSheet(Connect connect, params object[][] cells)
        {
            // Each cell is {item, ticker, date code} with an optional int as the fourth argument;
            // a missing fourth argument is passed as 0.
            Func<object[], object> formula = c => connect.DALNORIA((string)c[0], (string)c[1], (string)c[2], c.Length > 3 ? (int)c[3] : 0);
            // Fails if any cell already has a value on its first call, which would skip the fetch
            // this helper is meant to exercise.
            Assert.All(cells, c => Assert.Equal("N/A", formula(c)));
            // RefreshValueTable answers true only when the fetch succeeds; the same call returns
            // false below when the server cannot be reached.
            Assert.True(VantageData.VantageDB.RefreshValueTable());
            // Results come back in the order the cells were given, so callers index them
            // positionally.
            return cells.Select(formula).ToArray();
        }

        [Fact]
        public void RefreshSheetFillsValuesForDateCodesLiteralDatesAndDpFlags()
        {
            using (AddInHost host = new AddInHost())
            {
                server.SignIn();
                Connect connect = host.Connect;
                // Both dates are worked out first so that the sheet can hold the same period once
                // as a relative code and once as its literal X- date.
                DateTime fa1 = (DateTime)connect.DALNORIADate("FA-1", "ORVB"), ca1 = (DateTime)connect.DALNORIADate("CA-1", "");
                object[] v = RefreshSheet(connect,
                    new object[] { "SALES", "BRMI", "X-06/30/2025" },
                    new object[] { "QSALES", "BRMI", "X-09/30/2025" },
                    new object[] { "QSALES", "BRMI", "X-09/30/2025", 1 },
                    new object[] { "QSALES", "BRMI", "X-09/30/2025", 2 },
                    new object[] { "NETINC", "BRMI", "X-12/31/2025", 3 },
                    new object[] { "SALES", "ORVB", "FA-1" }, new object[] { "SALES", "ORVB", X(fa1) },
                    new object[] { "SALES", "BRMI", "CA-1" }, new object[] { "SALES", "BRMI", X(ca1) },
                    new object[] { "SALES", "NOPE", "CA-1" });
                // The fourth argument changes the answer for one item, ticker and date: QSALES for
                // BRMI at 09/30/2025 is 1196.90 with 0, 6.31 with 1 and 5.95 with 2.
                Assert.Equal(new object[] { 4424.50m, 1196.90m, 6.31m, 5.95m, 8.27m }, v.Take(5));
                Assert.IsType<decimal>(v[5]);
                // A relative code and the literal date it resolves to must read the same value
                // from the table.
                Assert.Equal(v[6], v[5]);
                Assert.IsType<decimal>(v[7]);
                Assert.Equal(v[8], v[7]);
                // An unknown ticker stays "N/A" after the fetch rather than throwing.
                Assert.Equal("N/A", v[9]);
            }
        }

        [Fact]
        public void RefreshSheetAfterAFailedFetchRequestsTheValuesAgainBehindADateFormula()
        {
            using (AddInHost host = new AddInHost())
            {
                server.SignIn();
                // AutoRefresh is private; turning it off means only the explicit Refresh Sheet
                // command below fetches.
                typeof(Connect).GetProperty("AutoRefresh", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host.Connect, false);
                Worksheet ws = (Worksheet)host.App.ActiveSheet;
                ws.Cells(1, 1).Value2 = "=WONDATE(\"CA-1\",\"\")";
                ws.Cells(2, 1).Value2 = "=DALNORIA(\"SALES\",\"BRMI\",\"X-12/31/2025\")";
                // The server cannot be reached for one fetch: the value stays N/A.
                var service = VantageData.VantageDB.VantageWebSvc;
                string url = service.Url;
                // Pointing the client at localhost port 1 makes this one fetch fail, so the queued
                // values stay unfetched.
                service.Url = "http://localhost:1/VantageWS/VantageWS.asmx";
                Assert.False(VantageData.VantageDB.RefreshValueTable());
                // The real URL is restored before Refresh Sheet, so its request can reach the
                // server again.
                service.Url = url;

                CommandBarButton refresh = (CommandBarButton)host.App.CommandBars["VELTETRA Vantage"].Controls["Refresh Sheet"];
                // Answer records every message box shown; the empty list asserted below means the
                // refresh showed none.
                List<string> texts = MessageBoxes.Answer(delegate
                {
                    refresh.Execute();
                    // Waits, pumping Windows messages, up to 20 seconds for A2 to turn from "N/A"
                    // into a decimal.
                    for (DateTime end = DateTime.Now.AddSeconds(20); !(ws.Cells(2, 1).Value2 is decimal) && DateTime.Now < end; )
                        System.Windows.Forms.Application.DoEvents();
                });
                Assert.Empty(texts);
                // 4645.80 is SALES for BRMI at 12/31/2025, the same figure the report test reads
                // for that period.
                Assert.Equal(4645.80m, ws.Cells(2, 1).Value2);
            }
        }

        [Fact]
        public void AFailedPasteGivesTheUserTheirClipboardBackAndCallsTheServerAgain()
        {
            using (AddInHost host = new AddInHost())
            {
                // With no workbook open there is no sheet to paste into.
                foreach (Workbook wb in host.App.Workbooks.Cast<Workbook>().ToList())
                    host.App.Close(wb);
                // With copy set to true the text stays on the clipboard for the check after the
                // failed paste.
                Clipboard.SetDataObject("mine", true);
                VantageData.CallDB = true;
                // The failed paste must show exactly one message box.
                Assert.Single(MessageBoxes.Answer(() => XL.PasteData("<tr><td>x</td></tr>")));
                Assert.Equal("mine", Clipboard.GetText());
                // CallDB was set true before the paste and must still be true after it.
                Assert.True(VantageData.CallDB);
            }
        }

        [Fact]
        public void WonDateGivesTheDatesOfCalendarFiscalAndLiteralCodes()
        {
            using (AddInHost host = new AddInHost())
            {
                server.SignIn();
                DateTime today = DateTime.Today;
                DateTime fa1 = (DateTime)host.Connect.DALNORIADate("FA-1", "ORVB");
                // For ORVB FA-1 falls on a 31 March within the last year: on 10 February 2026 it
                // would be 31 March 2025.
                Assert.True(fa1.Month == 3 && fa1.Day == 31 && fa1 < today && fa1 >= today.AddYears(-1), fa1.ToString());
                // CA-1 with no ticker is 31 December of last year, e.g. 31 December 2025 when
                // today is in 2026.
                Assert.Equal(new DateTime(today.Year - 1, 12, 31), host.Connect.DALNORIADate("CA-1", ""));
                Assert.Equal(new DateTime(2025, 6, 30), host.Connect.DALNORIADate("X-06/30/2025", ""));
                // An unknown ticker gives the string "N/A" instead of a DateTime.
                Assert.Equal("N/A", host.Connect.DALNORIADate("CA-1", "NOPE"));
            }
        }

        [Fact]
        public void ReportRunAnswersRelativeAndAbsolutePeriods()
        {
            server.SignIn();
            // Report id 0 runs the lists given here; table 3 holds the value rows, sorted by
            // Formula so the expected order below is fixed.
            Func<string, DataRow[]> run = rptParams => VantageData.VantageDB.FetchReportData(null, 0, "BRMI;ORVB", "SALES", rptParams)
                .Tables[3].Select("", "Formula");
            string f = "=DALNORIA(\"SALES\",\"{0}\",\"{1}\")";
            // With -3 in the second field the rows are CA-0, CA-1 and CA-2 for each ticker.
            DataRow[] relative = run("A;-3;;;1;0;0;0;0;0;0;0");
            Assert.Equal(new[] { "BRMI", "ORVB" }.SelectMany(s => new[] { "CA-0", "CA-1", "CA-2" }.Select(d => string.Format(f, s, d))),
                         relative.Select(r => r["Formula"]));
            Assert.DoesNotContain(relative, r => (string)r["Value"] == "N/A");
            // An absolute range from 01/01/2024 to 12/31/2025 yields one literal year-end date per
            // year, each paired with its value as text.
            Assert.Equal(new[] { string.Format(f, "BRMI", "X-12/31/2024") + " 4424.50", string.Format(f, "BRMI", "X-12/31/2025") + " 4645.80",
                                 string.Format(f, "ORVB", "X-12/31/2024") + " 825.00", string.Format(f, "ORVB", "X-12/31/2025") + " 970.30" },
                         run("A;;01/01/2024;12/31/2025;1;0;0;0;0;0;0;0").Select(r => r["Formula"] + " " + r["Value"]));
        }

        [Fact]
        public void FavoriteAddedThenRemovedIsInThenOutOfTheNextDataList()
        {
            server.SignIn();
            using (Form form = new Form())
            {
                UsrDataItemList list = new UsrDataItemList { IsReports = true, IsScreens = false, Dock = DockStyle.Fill };
                form.Controls.Add(list);
                form.Show();
                TabControl tabs = Field<TabControl>(list, "tabDataItems");
                ToolStripButton star = Field<ToolStripButton>(list, "tsbAddToFavorites");
                // RefreshUserData reloads the favorites from the server, so this checks what the
                // server stored, not what the control shows.
                Func<bool> inNextList = () =>
                {
                    VantageData.VantageDB.RefreshUserData(false);
                    return VantageData.UserFavorites.ListOfItems.Cast<CustomItem>().Any(i => i.Symbol == "SALES");
                };

                tabs.SelectedTab = Field<TabPage>(list, "tpAll");
                TreeView all = Field<TreeView>(list, "tvAll");
                // Single fails unless exactly one top-level node of the All tree carries SALES.
                all.SelectedNode = all.Nodes.Cast<TreeNode>().Single(n => ((CustomItem)n.Tag).Symbol == "SALES");
                star.PerformClick();
                Assert.True(inNextList());

                // The Favorites tab is matched on its trimmed text, and its TreeView is held in
                // the page's Tag.
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text.Trim() == "Favorites");
                TreeView favorites = (TreeView)tabs.SelectedTab.Tag;
                favorites.ExpandAll();
                // Searches the top-level nodes and one level below them for the only node tagged
                // with the SALES CustomItem.
                favorites.SelectedNode = favorites.Nodes.Cast<TreeNode>().Concat(favorites.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()))
                    .Single(n => n.Tag is CustomItem && ((CustomItem)n.Tag).Symbol == "SALES");
                // The same star button, pressed with SALES selected in Favorites, removes it.
                star.PerformClick();
                Assert.False(inNextList());
            }
        }

        [Fact]
        public void AddDataItemRunPastesFormulasForTheSelectedTickersAtTheTarget()
        {
            using (AddInHost host = new AddInHost())
            {
                server.SignIn();
                Worksheet ws = (Worksheet)host.App.ActiveSheet;
                ws.Cells(1, 1).Value2 = "BRMI";
                ws.Cells(2, 1).Value2 = "ORVB";
                // The selected range A1:A2 supplies the tickers the form uses.
                ws.Range["A1", "A2"].Select();
                using (FrmAddDataItem form = new FrmAddDataItem())
                {
                    form.Show();
                    Field<TextBox>(form, "txtDataItem").Text = "SALES";
                    Field<TextBox>(form, "txtTarget").Text = "C2";
                    Field<CheckBox>(form, "chkHeading").Checked = true;
                    Field<Button>(form, "btnOk").PerformClick();
                    // Waits up to 300 × 100 ms = 30 seconds for C2, the first heading cell, to be
                    // filled.
                    for (int i = 0; i < 300 && ws.Cells(2, 3).Formula == ""; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(100);
                    }
                }

                string f = "=DALNORIA(\"SALES\",\"{0}\",\"CA-{1}\")";
                // With the heading at C2 the columns are BRMI (C) and ORVB (D), rows 3 to 5 run
                // CA-2, CA-1, CA-0, and C6 stays empty.
                Assert.Equal(new[] { "Sales", "Sales", string.Format(f, "BRMI", 2), string.Format(f, "ORVB", 2),
                                     string.Format(f, "BRMI", 1), string.Format(f, "ORVB", 1), string.Format(f, "BRMI", 0), string.Format(f, "ORVB", 0), "" },
                             new[] { ws.Cells(2, 3), ws.Cells(2, 4), ws.Cells(3, 3), ws.Cells(3, 4), ws.Cells(4, 3), ws.Cells(4, 4), ws.Cells(5, 3), ws.Cells(5, 4), ws.Cells(6, 3) }
                                 .Select(c => c.Formula));
                // C3 must already show a fetched decimal, not "N/A".
                Assert.IsType<decimal>(ws.Cells(3, 3).Value2);
            }
        }

        [Fact]
        public void CancelOnTheProgressWindowPassesAnAddDataItemFormThatHasNotRun()
        {
            server.SignIn();
            using (new FrmAddDataItem())
            {
                XL.ShowMessage("Retrieving Data.  Please Wait", true);
                // frmMsg is the private static field holding the progress window just shown.
                FrmMessage progress = (FrmMessage)typeof(XL).GetField("frmMsg", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // Calls the private click handler directly, as a click on the cancel picture
                // would.
                typeof(FrmMessage).GetMethod("pictCancel_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(progress, new object[] { null, EventArgs.Empty });
                XL.HideMessage();
                // Cancelled is set even though the FrmAddDataItem that is open has not run.
                Assert.True(progress.Cancelled);
            }
        }
    }
}
