/*
 * Tests of report data and report forms against the signed-in test server. FetchReportData is
 * checked for ordering, period types, formulas and a saved report's lists, and Run drives
 * ReportBuilder.Report, whose static settings carry over between runs, pasting a report into the
 * active sheet while pumping messages until RunReportCompleted fires. The builder test walks one
 * uniquely named report through save, save as, edit, rename and delete, answering dialogs with
 * MessageBoxes timers that must be armed before the call that shows them.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DALNORIA.Vantage.AddIn;
using Xunit;
using static Vantage.Tests.MessageBoxes;
using static Vantage.Tests.PrivateMembers;
using Excel = Microsoft.Office.Interop.Excel;

namespace Vantage.Tests
{
    [Collection("Server")]
    public class ReportTests
    {
        /// <summary>
        /// Calendar-quarter codes in both directions: the rows read below include CQ-1 and CQ+1.
        /// </summary>
        const string Params = "CQ;+-2;;;1;0;0;0;0;0;0;0;";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts signed in.
        /// </summary>
        public ReportTests(Server server) { server.SignIn(); }



        [Fact]
        public void FetchReportDataOrdersTickersAndItemsAsAskedAndGivesFormulas()
        {
            DataTable values = VantageData.VantageDB.FetchReportData(null, 0, "CALV;BRMI;", "QSALES;EPSEST;", Params).Tables[3];
            DataRow sales = values.Select("Symbol = 'BRMI' and ItemSymbol = 'QSALES' and DateInfo = 'CQ-1'").Single();
            DataRow calv = values.Select("Symbol = 'CALV' and ItemSymbol = 'EPSEST' and DateInfo = 'CQ+1'").Single();
            // CALV is asked for first and QSALES first, so orders follow the request, not the
            // alphabet.
            Assert.True((int)calv["TickerOrder"] < (int)sales["TickerOrder"]);
            Assert.True((int)sales["ItemOrder"] < (int)calv["ItemOrder"]);
            // The history period CQ-1 has TimeBackType 1; the forward period CQ+1 has 0.
            Assert.Equal(1, (int)sales["TimeBackType"]);
            Assert.Equal(0, (int)calv["TimeBackType"]);
            Assert.Equal("=DALNORIA(\"QSALES\",\"BRMI\",\"CQ-1\")", sales["Formula"]);
            Assert.Equal("=WONDATE(\"CQ-1\")", sales["DateFormula"]);
            decimal value;
            Assert.True(decimal.TryParse(sales["Value"].ToString(), out value));

            // A saved report (Quarterly Results: BRMI, CALV, HLWK × QSALES, QNETINC, QEPS, last 4 quarters) takes its lists from the server.
            values = VantageData.VantageDB.FetchReportData(null, 1, "", "", "").Tables[3];
            // 3 tickers × 3 items × 4 quarters = 36 rows.
            Assert.Equal(36, values.Rows.Count);
            // Rows are sorted by order first; Distinct keeps first-seen order, giving the saved
            // list order.
            Assert.Equal(new[] { "BRMI", "CALV", "HLWK" }, values.Select("", "TickerOrder").Select(r => (string)r["Symbol"]).Distinct());
            Assert.Equal(new[] { "QSALES", "QNETINC", "QEPS" }, values.Select("", "ItemOrder").Select(r => (string)r["ItemSymbol"]).Distinct());
        }

        // Runs a report as Run does and waits, pumping messages, for it to be pasted.
        static Excel.Worksheet Run(AddInHost host, string reportType, bool downRows, string target)
        {
            // Lets work posted through the current SynchronizationContext run on this thread when
            // DoEvents pumps messages below.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            bool done = false;
            EventHandler completed = (s, e) => done = true;
            ReportBuilder.Report.RunReportCompleted += completed;
            // These settings stay on the static report between runs, so each run sets all of them.
            ReportBuilder.Report.ReportType = reportType;
            ReportBuilder.Report.BDownRows = downRows;
            ReportBuilder.Report.BOldest = true;
            ReportBuilder.Report.RunReport(0, "BRMI;CALV;", "QSALES;EPSEST;", Params, target);
            for (DateTime end = DateTime.Now.AddSeconds(30); !done && DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();
            // Unsubscribed before the assertion, so a timed-out run leaves no handler behind.
            ReportBuilder.Report.RunReportCompleted -= completed;
            Assert.True(done);
            return (Excel.Worksheet)host.App.ActiveSheet;
        }

        static object Cell(Excel.Worksheet sheet, string address)
        {
            return sheet.Range[address].Value2;
        }

        [Fact]
        public void RunPastesDownAndAcrossReportsWhoseFormulasShowTheServersValues()
        {
            using (AddInHost host = new AddInHost())
            {
                // The value the pasted CQ-1 cells must show.
                decimal brmiSales = decimal.Parse((string)VantageData.VantageDB.FetchReportData(null, 0, "BRMI;", "QSALES;", Params)
                    .Tables[3].Select("DateInfo = 'CQ-1'").Single()["Value"]);

                // Report 1 down: a table of history items, a blank row, the table of forward items, a blank row, the notice.
                Excel.Worksheet sheet = Run(host, "1", true, "B2");
                Assert.Equal(new object[] { "BRMI", "Quarterly Sales", "CALV", "BRMI", "Eps Estimate", "CALV" },
                             new[] { "B3", "C3", "B4", "B7", "C7", "B8" }.Select(a => Cell(sheet, a)));
                // The ticker comes from column B and the period offset from row 2: D3 shows the
                // CQ-1 value, so D2 holds 1.
                Assert.Equal("=DALNORIA(\"QSALES\",$B3,\"CQ-\"&D$2)", sheet.Range["D3"].Formula);
                Assert.Equal<object>(brmiSales, Cell(sheet, "D3"));
                Assert.Equal("=DALNORIA(\"EPSEST\",$B8,\"CQ+\"&D$6)", sheet.Range["D8"].Formula);
                Assert.IsType<decimal>(Cell(sheet, "D8"));
                // The notice follows the blank row after the forward table.
                Assert.StartsWith("Copyright", (string)Cell(sheet, "B10"));

                // Report 2 across: stocks over dates in the header rows, items down.
                sheet = Run(host, "2", false, "B20");
                Assert.Equal(new object[] { "BRMI", "CALV", "Quarterly Sales", "BRMI", "Eps Estimate" },
                             new[] { "C20", "E20", "B22", "C24", "B26" }.Select(a => Cell(sheet, a)));
                // Across, the ticker sits in row 20 and the offset in row 21 above the item rows.
                Assert.Equal("=DALNORIA(\"QSALES\",C$20,\"CQ-\"&C$21)", sheet.Range["C22"].Formula);
                Assert.Equal<object>(brmiSales, Cell(sheet, "C22"));
            }
        }

        [Fact]
        public void BuilderSavesIntoTheOpenListWhichEditsRenamesAndDeletesTheReport()
        {
            // A GUID in "N" form keeps each run's report name distinct from any already saved.
            string name = "Report " + Guid.NewGuid().ToString("N");
            using (new AddInHost())
            {
                FrmReportList list = new FrmReportList();
                list.Show();
                ListView reports = Field<ListView>(list, "lvReports");

                // New, then Save As from the builder: the new report appears in the open list.
                Call(list, "OnNew");
                // OnNew leaves the builder it opens in the list's frmReportBuilder field.
                FrmReportBuilder builder = Field<FrmReportBuilder>(list, "frmReportBuilder");
                Field<TextBox>(builder, "txtSymbol").Text = "HLWK";
                Call(builder, "btnAddStock_Click");
                Field<TextBox>(builder, "txtDataItem").Text = "QSALES, EPS";
                Call(builder, "btnAddDataItem_Click");
                builder.Report = new ReportList(0, name, "Two stocks", "0", false, false, "1");
                object[] args = { name, "Two stocks", null };
                // Save's third argument is an out parameter; its error text becomes the assertion
                // message.
                Assert.True((bool)Call(builder, "Save", args), (string)args[2]);
                Assert.Contains(reports.Items.Cast<ListViewItem>(), i => i.Text == name);
                // HTReports caches reports by name; this object is tracked through the rename
                // below.
                ReportList saved = (ReportList)VantageData.HTReports[name];

                // A stock added, then Save As to a name in use declined: Save stores the same report, now with calendar quarters.
                Field<TextBox>(builder, "txtSymbol").Text = "BRMI";
                Call(builder, "btnAddStock_Click");
                // Once Save As appears it is given the name in use and OK, which arms an answer of
                // No for the message box that follows.
                WhenShown<FrmScreenSaveAs>(f => { f.sName = name; f.DialogResult = DialogResult.OK; WhenShown<Form>(m => m.DialogResult = DialogResult.No); });
                Call(builder, "btnSaveAs_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { name + " has been Saved" }, Answer(() => Call(builder, "btnSave_Click", null, EventArgs.Empty)));
                // Read straight from the web service by id, not from the cache.
                Assert.Equal("CQ", VantageData.VantageDB.VantageWebSvc.GetReportData(saved.ItemId).Tables[0].Rows[0][0]);

                // Edit of another report while this builder is open opens that report.
                reports.Items.Cast<ListViewItem>().Single(i => i.Text == "Quarterly Results").Selected = true;
                Call(list, "OnEdit");
                // Edit replaces the open builder with one for the selected report.
                Assert.Equal("Quarterly Results", Field<FrmReportBuilder>(list, "frmReportBuilder").Report.Name);
                Field<FrmReportBuilder>(list, "frmReportBuilder").Dispose();

                // Edit: a new builder filled from the server's copy.
                builder.Dispose();
                reports.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
                Call(list, "OnEdit");
                builder = Field<FrmReportBuilder>(list, "frmReportBuilder");
                // Stocks come back in the order added, with the server's company names.
                Assert.Equal(new[] { "Hollowick Foods(HLWK)", "Brenmoor Industries(BRMI)" },
                             Field<ListView>(builder, "lstSelStocks").Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { "QSALES", "EPS" },
                             Field<ListView>(builder, "lstSelDataItems").Items.Cast<ListViewItem>().Select(i => ((DataDictItem)i.Tag).Symbol));
                Assert.True(Field<RadioButton>(builder, "radRelative").Checked);
                builder.Dispose();

                // Rename to a name in use is refused; to a new name it renames the cached report and the list row.
                string message = null;
                // The message box raised by the refused name is recorded by its caption and
                // closed.
                WhenShown<FrmScreenSaveAs>(f => { f.sName = "Quarterly Results"; f.DialogResult = DialogResult.OK; WhenShown<Form>(m => { message = m.Text; m.Close(); }); });
                Call(list, "OnRename");
                Assert.Equal("Error", message);
                // The cached report under the old name is still the same object.
                Assert.Same(saved, VantageData.HTReports[name]);
                WhenShown<FrmScreenSaveAs>(f => { f.sName = name + " B"; f.DialogResult = DialogResult.OK; });
                Call(list, "OnRename");
                // A successful rename changes the cached object itself.
                Assert.Equal(name + " B", saved.Name);
                Assert.Contains(reports.Items.Cast<ListViewItem>(), i => i.Text == name + " B");

                // Delete asks first; Yes deletes it on the server and from the list.
                reports.Items.Cast<ListViewItem>().Single(i => i.Text == name + " B").Selected = true;
                // The confirmation is answered Yes and its caption recorded.
                WhenShown<Form>(m => { message = m.Text; m.DialogResult = DialogResult.Yes; });
                Call(list, "OnDelete");
                Assert.Equal("Delete", message);
                Assert.DoesNotContain(reports.Items.Cast<ListViewItem>(), i => i.Text.StartsWith(name));
                // A SOAP fault from the server reaches the client as SoapException, so reading the
                // deleted id throws.
                Assert.Throws<System.Web.Services.Protocols.SoapException>(() => VantageData.VantageDB.VantageWebSvc.GetReportData(saved.ItemId));
                list.Dispose();
            }
        }
    }
}
