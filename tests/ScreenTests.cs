/*
 * Drives the screen builder, screen list, calc tab, calc list and history windows against the
 * shared local server. It reaches their private controls and handlers through Field and Call, and
 * answers their modal windows through WhenShown and Answer. Count turns the criteria grid into a
 * count statement the way the stock count does. Direct sends a hand-written clause, so each grid
 * setup is checked against a known clause. Tests sign in first and save under GUID-based names,
 * because what the server stores persists for every test sharing it.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DALNORIA.Vantage.AddIn;
using Xunit;
using static Vantage.Tests.MessageBoxes;
using static Vantage.Tests.PrivateMembers;

namespace Vantage.Tests
{
    /// <summary>
    /// Puts the class in the xUnit collection that shares one Server fixture, so these tests run
    /// one after another against the same process and stored data, never alongside the sign-in
    /// tests.
    /// </summary>
    [Collection("Server")]
    public class ScreenTests
    {
        /// <summary>
        /// The collection's single Server instance, injected by xUnit; its Port is the address
        /// SignIn writes into the user profile.
        /// </summary>
        readonly Server server;
        public ScreenTests(Server server) { this.server = server; }


        // Fills the criteria grid (item, operator index, item, 0 AND / 1 OR) and counts as the stock count does.
        static int Count(FrmScreenBuilder frm, params object[][] rows)
        {
            // The grid's data source is the table the form builds its criteria from, so rows
            // written here take the place of typed input. Clearing it first makes each call count
            // only its own rows.
            DataTable dt = (DataTable)((DataGrid)Field<object>(frm, "dataGridCriteria")).DataSource;
            dt.Rows.Clear();
            foreach (object[] r in rows)
                dt.Rows.Add(r[0], r[1], r[2], r[3], "x", "");
            // A result beginning with "###" fails the test before any count is requested.
            // ConstructCriteria and ConstructUniverse run before strWhere and strUniverse are
            // read, since those fields are read from the form afterwards.
            Assert.False(((string)Call(frm, "ConstructCriteria")).StartsWith("###"));
            Call(frm, "ConstructUniverse");
            string where = (string)Field<object>(frm, "strWhere"), universe = (string)Field<object>(frm, "strUniverse");
            // A strWhere longer than seven characters is treated as holding a condition and joined
            // with " and ". Anything shorter is replaced by " where ". With no rows and an empty
            // universe this gives "Select count(*) from x  where {6027} = 1"; a non-empty universe
            // appends " and " and its text.
            string statement = "Select count(*) from x " + (where.Length > 7 ? where + " and " : " where ") + "{6027} = 1" + (universe.Length > 0 ? " and " + universe : "");
            // Counts under the signed-in user's id, which Server.SignIn sets to demo, the same
            // user Direct passes.
            return VantageData.VantageDB.VantageWebSvc.ScreenCount(VantageUser.UserDetails.UserId, statement);
        }

        /// <summary>
        /// Wraps the hand-written clause in parentheses so that an "or" inside it cannot escape the
        /// trailing "and".
        /// </summary>
        static int Direct(string where)
        {
            return VantageData.VantageDB.VantageWebSvc.ScreenCount("demo", "Select count(*) from x where (" + where + ") and {6027} = 1");
        }

        [Fact]
        public void CriteriaWithAndOrParenthesesCalcHistoryAndUniverseCount()
        {
            using (AddInHost host = new AddInHost())
            {
                // Signing in reloads the user's items, calcs and screens from the server before
                // the builder is created.
                server.SignIn();
                FrmScreenBuilder frm = new FrmScreenBuilder();
                frm.Show();
                Call(frm, "btnScreenMode_Click");
                DataGrid grid = (DataGrid)Field<object>(frm, "dataGridCriteria");
                // The first column's edit box belongs to the cell in row 0, column 0, so that cell
                // is made current before typing.
                grid.CurrentCell = new DataGridCell(0, 0);
                ((DataGridTextBoxColumn)grid.TableStyles[0].GridColumnStyles[0]).TextBox.Text = "SALES";
                // Moving the current cell away commits the edit box's text into the table, so only
                // after this does row 0 hold SALES.
                grid.CurrentCell = new DataGridCell(0, 2);
                Assert.Equal("SALES", ((DataTable)grid.DataSource).Rows[0][0]);
                // Operator index 0 and 1 appear in the Direct clauses below as > and <
                // respectively.
                int sales = Count(frm, new object[] { "SALES", 1, "5B", 0 });
                int eps = Count(frm, new object[] { "EPS", 0, "1.5", 0 });
                // The last column joins a row to the next one: 0 gives AND here, 1 gives OR on the
                // next line. The last row's value has no following row.
                int both = Count(frm, new object[] { "SALES", 1, "5B", 0 }, new object[] { "EPS", 0, "1.5", 0 });
                int either = Count(frm, new object[] { "SALES", 1, "5B", 1 }, new object[] { "EPS", 0, "1.5", 0 });
                // The AND count lies strictly between zero and the SALES count, and the OR count
                // exceeds each single criterion's count.
                Assert.True(0 < both && both < sales && sales < either && eps < either);
                // Inclusion and exclusion: if SALES matched 5 stocks, EPS 4 and both 2, OR must
                // match 5 + 4 - 2 = 7.
                Assert.Equal(sales + eps - both, either);

                // Parentheses typed into the item and value cells group the first two rows, giving
                // (SALES > 1000M or EPS > 1) and PRICE < 50. 1000M is sent as 1000000000.
                int grouped = Count(frm, new object[] { "(SALES", 0, "1000M", 1 }, new object[] { "EPS", 0, "1)", 0 }, new object[] { "PRICE", 1, "50", 0 });
                Assert.Equal(Direct("({6001[0]} > 1000000000 or {6003[0]} > 1) and {6020[0]} < 50"), grouped);
                // The other grouping must give a different count, which shows the parentheses
                // changed the result rather than being dropped.
                Assert.NotEqual(Direct("{6001[0]} > 1000000000 or ({6003[0]} > 1 and {6020[0]} < 50)"), grouped);

                // A calc name in the item cell is expanded into its formula in the clause.
                Assert.Equal(Direct("{6001[0]} / {6004[0]} > 10"), Count(frm, new object[] { "SALESPS", 0, "10", 0 }));
                // A value naming an item with a trailing 1 compares against that item's [1]
                // history value instead of its [0] value.
                Assert.Equal(Direct("{6001[0]} > {6001[1]}"), Count(frm, new object[] { "SALES", 0, "SALES1", 0 }));

                // Grouping parentheses on a calc and after a quoted text stay in the where clause.
                Assert.Equal(Direct("({6001[0]} / {6004[0]} > 10 or {6020[0]} < {6001[0]} / {6004[0]}) and {6003[0]} > 1"),
                    Count(frm, new object[] { "(SALESPS", 0, "10", 1 }, new object[] { "PRICE", 1, "SALESPS)", 0 }, new object[] { "EPS", 0, "1", 0 }));
                // Operator 2 with quoted symbols joined by OR must match exactly the two named
                // stocks.
                Assert.Equal(2, Count(frm, new object[] { "(SYMBOL", 2, "'BRMI'", 1 }, new object[] { "SYMBOL", 2, "'CALV')", 0 }));

                // Go to Item Definition finds a history item written in parentheses.
                DataGridTextColumn column = (DataGridTextColumn)grid.TableStyles[0].GridColumnStyles[0];
                // Set by the column's GotoItemDefinition event to the item the menu command
                // resolved; it stays null if the event never fires.
                CustomItem found = null;
                column.GotoItemDefinition += item => found = item;
                column.TextBox.Text = "(SALES1)";
                // No message box may appear, and the text in parentheses must resolve to the SALES
                // item.
                Assert.Empty(Answer(() => Call(column, "mnuTxtDef_Click", null, EventArgs.Empty)));
                Assert.Equal("SALES", found.Symbol);

                // The stock count is shown on the form's own thread.
                TextBox stockCount = (TextBox)Field<object>(frm, "txtStockCount");
                // Stays 0 until TextChanged fires, so 0 after the loop also means the count never
                // arrived.
                int thread = 0;
                stockCount.TextChanged += (s, e) => thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
                Call(frm, "btnStockCount_Click", null, EventArgs.Empty);
                // Pumps messages for up to 300 × 50 ms, about 15 seconds, so work sent back to the
                // form can run on this thread. The loop stops early once TextChanged has fired.
                for (int i = 0; i < 300 && thread == 0; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                // The test thread created the form, so equal ids mean the text box was updated on
                // the form's own thread.
                Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, thread);

                // With no rows, the grid is cleared and every stock the universe admits is
                // counted.
                int all = Count(frm);
                ((TextBox)Field<object>(frm, "txtSymbol")).Text = "BRMI, CALV";
                // Excluding two symbols must lower the count by exactly two.
                Call(frm, "btnExclude_Click");
                Assert.Equal(all - 2, Count(frm));
                ((TextBox)Field<object>(frm, "txtSymbol")).Text = "ORVB, HLWK";
                // Including two other symbols must leave a count of exactly 2.
                Call(frm, "btnInclude_Click");
                Assert.Equal(2, Count(frm));
                frm.Dispose();
            }
        }

        [Fact]
        public void RunWritesTopStocksSortedAtTheTargetCellAndSaveReloadsInTheBuilder()
        {
            using (AddInHost host = new AddInHost())
            {
                server.SignIn();
                FrmScreenBuilder frm = new FrmScreenBuilder();
                frm.Show();
                // A new builder starts with SYMBOL and CONAME as its first two report items.
                Assert.Equal(new[] { "SYMBOL", "CONAME" }, new[] { ((ListView)Field<object>(frm, "lstRepItems")).Items[0].Text, ((ListView)Field<object>(frm, "lstRepItems")).Items[1].Text });
                ((TextBox)Field<object>(frm, "txtItemSymbol")).Text = "SALES1";
                // Adds SALES1 as a third report item; the reloaded builder below expects three.
                Call(frm, "btnAddItem_Click");
                DataTable sort = (DataTable)((DataGrid)Field<object>(frm, "dataGridLayoutSort")).DataSource;
                // Sorts by SALES1 with SortOrders 1, which the expected statement writes as DESC.
                sort.Rows[0]["SortItem"] = "SALES1";
                sort.Rows[0]["SortOrders"] = 1;
                ((ComboBox)Field<object>(frm, "cmbTop")).SelectedIndex = 1;
                ((NumericUpDown)Field<object>(frm, "cmbNumRows")).Value = 3;
                ((TextBox)Field<object>(frm, "txtTargetCell")).Text = "B2";
                ((TextBox)Field<object>(frm, "txtSymbol")).Text = "QRWE";
                // QRWE is excluded from the universe; the reloaded screen must still list it in
                // lstExclude.
                Call(frm, "btnExclude_Click");

                bool done = false;
                // RunScreenCompleted is static, so the flag is set by whichever run completes. The
                // loop below waits up to about 15 seconds for it.
                ScreenBuilder.Screen.RunScreenCompleted += (s, e) => done = true;
                Call(frm, "btnRun_Click", null, EventArgs.Empty);
                for (int i = 0; i < 300 && !done; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                // Fails when the run has not completed in that time, before any cell is read.
                Assert.True(done);

                var sheet = (Microsoft.Office.Interop.Excel.Worksheet)host.App.ActiveSheet;
                // With target cell B2, the header goes in row 2, column 2, and the data rows
                // follow below it.
                Assert.Equal("Symbol", sheet.Cells(2, 2).Value2);
                // The server's own answer to the same query, top 3 with a descending sort and the
                // exclusion, gives the values expected in rows 3 to 5 of column B.
                DataTable expected = VantageData.VantageDB.VantageWebSvc.ScreenRun("demo", 0,
                    "Select top 3 isnull(convert(varchar(10), ({6160})),'N/A') from x where {6162} not in (1006) and {6027} = 1 order by {6001[1]} DESC").Tables[0];
                for (int r = 0; r < 3; r++)
                    Assert.Equal(expected.Rows[r][0], sheet.Cells(3 + r, 2).Value2);
                // Row 6 stays empty because Top with 3 rows stops after three.
                Assert.Null(sheet.Cells(6, 2).Value2);

                // A fresh name for each run, because screens saved on the server persist while it
                // runs.
                string name = "Test screen " + Guid.NewGuid().ToString("N");
                bool added = false;
                // Records whether NewScreen fired during Save.
                frm.NewScreen += s => added = true;
                // Starts with ItemId 0; the cached copy after Save must carry an id above 0.
                frm.Screen = new ScreenList(0, name, "Top sellers", "0");
                object[] args = { name, "Top sellers", null };
                // args[2], which Save may fill, becomes the assertion's message when Save returns
                // false.
                Assert.True((bool)Call(frm, "Save", args), (string)args[2]);
                // After Save, the HTScreens cache holds the screen under its name.
                ScreenList saved = (ScreenList)VantageData.HTScreens[name];
                Assert.True(added && saved.ItemId > 0);
                frm.Dispose();

                FrmScreenBuilder edit = new FrmScreenBuilder();
                // The builder gets the server's stored copy before Show, so what it shows was
                // reloaded rather than kept from the first form.
                edit.ScreenData = VantageData.VantageDB.VantageWebSvc.GetScreenData(saved.ItemId);
                edit.Screen = saved;
                edit.Show();
                // Each saved setting must come back: three report items, the exclusion, the row
                // count and the sort item.
                Assert.Equal(3, ((ListView)Field<object>(edit, "lstRepItems")).Items.Count);
                Assert.Equal("QRWE", ((ListBox)Field<object>(edit, "lstExclude")).Items[0]);
                Assert.Equal(3m, ((NumericUpDown)Field<object>(edit, "cmbNumRows")).Value);
                Assert.Equal("SALES1", ((DataTable)((DataGrid)Field<object>(edit, "dataGridLayoutSort")).DataSource).Rows[0]["SortItem"]);

                // Save As under a taken name answered No keeps the screen being edited.
                WhenShown<FrmScreenSaveAs>(f => { f.sName = name; f.DialogResult = DialogResult.OK; });
                // The Save As dialog is given the name this screen already has. Exactly one
                // message box follows; it is answered No, which must leave edit.Screen as the same
                // object.
                Assert.Single(Answer(() => Call(edit, "btnSaveAs_Click", null, EventArgs.Empty), DialogResult.No));
                Assert.Same(saved, edit.Screen);

                // A save that the server refuses (the screen is gone there) fails.
                Assert.True(VantageData.VantageDB.VantageWebSvc.ScreenDelete(saved.ItemId));
                // The screen was deleted on the server on the line above, so this Save must return
                // false even though the cache still holds it.
                Assert.False((bool)Call(edit, "Save", args));
                edit.Dispose();
                // Removes the cache entry by hand so later tests do not see the deleted screen.
                VantageData.HTScreens.Remove(name);
            }
        }

        [Fact]
        public void ScreenListRunsEditsRenamesAndDeletesTheSavedScreen()
        {
            // A unique name, as the server keeps saved screens between tests.
            string name = "Screen " + Guid.NewGuid().ToString("N");
            using (AddInHost host = new AddInHost())
            {
                server.SignIn();
                // ShowScreenList creates the list form in the connect object's frmScreenList
                // field, which is read next.
                Call(host.Connect, "ShowScreenList");
                using (FrmScreenList list = (FrmScreenList)Field<object>(host.Connect, "frmScreenList"))
                {
                    ListView screens = (ListView)Field<object>(list, "lvScreens");
                    // A click on the toolbar's separator does nothing.
                    Call(list, "tsScreenList_ItemClicked", null, new ToolStripItemClickedEventArgs((ToolStripItem)Field<object>(list, "toolStripSeparator1")));

                    // New, then Save from the builder: the screen appears in the open list.
                    Call(list, "OnNew");
                    // OnNew stored a new builder in the list's frmScreenBuilder field; the using
                    // disposes it after Save.
                    using (FrmScreenBuilder builder = (FrmScreenBuilder)Field<object>(list, "frmScreenBuilder"))
                    {
                        DataTable sort = (DataTable)((DataGrid)Field<object>(builder, "dataGridLayoutSort")).DataSource;
                        sort.Rows[0]["SortItem"] = "SALES1";
                        sort.Rows[0]["SortOrders"] = 1;
                        ((ComboBox)Field<object>(builder, "cmbTop")).SelectedIndex = 1;
                        ((NumericUpDown)Field<object>(builder, "cmbNumRows")).Value = 3;
                        builder.Screen = new ScreenList(0, name, "Top sellers", "0");
                        object[] args = { name, "Top sellers", null };
                        Assert.True((bool)Call(builder, "Save", args), (string)args[2]);
                    }
                    // The open list shows the saved screen without being reopened.
                    Assert.Contains(screens.Items.Cast<ListViewItem>(), i => i.Text == name);
                    ScreenList saved = (ScreenList)VantageData.HTScreens[name];

                    // Run writes the screen's rows at A1 of the active sheet.
                    screens.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
                    bool done = false;
                    ScreenBuilder.Screen.RunScreenCompleted += (s, e) => done = true;
                    // OnRun runs the selected screen. No target cell is set here, so output starts
                    // at A1.
                    Call(list, "OnRun");
                    for (int i = 0; i < 300 && !done; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                    var sheet = (Microsoft.Office.Interop.Excel.Worksheet)host.App.ActiveSheet;
                    Assert.Equal("Symbol", sheet.Cells(1, 1).Value2);
                    DataTable expected = VantageData.VantageDB.VantageWebSvc.ScreenRun("demo", 0,
                        "Select top 3 isnull(convert(varchar(10), ({6160})),'N/A') from x where {6027} = 1 order by {6001[1]} DESC").Tables[0];
                    // The data rows in rows 2 to 4 of column A must match the server's answer row
                    // by row.
                    Assert.Equal(expected.Rows.Cast<DataRow>().Select(r => r[0]), new[] { 2, 3, 4 }.Select(r => sheet.Cells(r, 1).Value2));

                    // Edit: a builder filled from the server's copy, also while the builder of a New is open.
                    Call(list, "OnNew");
                    // Disposes the builder from this New when the block ends, after OnEdit has put
                    // a second builder in the same field.
                    using ((FrmScreenBuilder)Field<object>(list, "frmScreenBuilder"))
                    {
                        // OnEdit opens the selected screen even though a New builder is already
                        // open.
                        Call(list, "OnEdit");
                        using (FrmScreenBuilder builder = (FrmScreenBuilder)Field<object>(list, "frmScreenBuilder"))
                        {
                            Assert.Equal(3m, ((NumericUpDown)Field<object>(builder, "cmbNumRows")).Value);
                            // The title ends with "-- " followed by the screen name.
                            Assert.EndsWith("-- " + name, builder.Text);
                        }
                    }

                    // Rename through the Save As dialog renames the cached screen and the list row.
                    WhenShown<FrmScreenSaveAs>(f => { f.sName = name + " B"; f.DialogResult = DialogResult.OK; });
                    // Renaming keeps the same ScreenList object, moves it to the new key and
                    // updates the list row.
                    Call(list, "OnRename");
                    Assert.Equal(name + " B", saved.Name);
                    Assert.Same(saved, VantageData.HTScreens[name + " B"]);
                    Assert.Contains(screens.Items.Cast<ListViewItem>(), i => i.Text == name + " B");

                    // Delete asks first; Yes deletes it on the server and from the list.
                    screens.Items.Cast<ListViewItem>().Single(i => i.Text == name + " B").Selected = true;
                    string message = null;
                    // Catches the next form shown, here the confirmation box, records its title
                    // and answers Yes.
                    WhenShown<Form>(m => { message = m.Text; m.DialogResult = DialogResult.Yes; });
                    Call(list, "OnDelete");
                    Assert.Equal("Delete", message);
                    // StartsWith covers both the original and the renamed row.
                    Assert.DoesNotContain(screens.Items.Cast<ListViewItem>(), i => i.Text.StartsWith(name));
                    Assert.False(VantageData.HTScreens.ContainsKey(name + " B"));
                    // The server now refuses the screen's id with a SOAP fault.
                    Assert.Throws<System.Web.Services.Protocols.SoapException>(() => VantageData.VantageDB.VantageWebSvc.GetScreenData(saved.ItemId));
                }
            }
        }

        /// <summary>The next calc editor gets the name and the formula SALES / EPS, then OK, which saves it.</summary>
        static void AnswerCalcEditor(string name)
        {
            // Registers an answer for the next FrmCalcEditor shown. Call this before the action
            // that opens the editor, since the handler runs when the editor appears.
            WhenShown<FrmCalcEditor>(f =>
            {
                ((TextBox)Field<object>(f, "txtName")).Text = name;
                ((TextBox)Field<object>(f, "txtFormula")).Text = "SALES / EPS";
                Call(f, "btnOK_Click", null, EventArgs.Empty);
            });
        }

        [Fact]
        public void CalcsTabSavesRenamesAndDeletesACalcOnTheServer()
        {
            // CALC followed by eight uppercase hex digits of a GUID, unique per run because calcs
            // persist on the server.
            string name = "CALC" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            using (new AddInHost())
            {
                server.SignIn();
                using (FrmScreenBuilder frm = new FrmScreenBuilder())
                {
                    frm.Show();
                    ((TabControl)Field<object>(frm, "tabScreenBuilder")).SelectedTab = (TabPage)Field<object>(frm, "tpCriteria");
                    // The Criteria tab is selected first; its data item list holds the calc tree
                    // used below.
                    UsrDataItemList items = (UsrDataItemList)Field<object>(frm, "usrDataSelectCriteria");
                    TreeView calcs = (TreeView)Field<object>(items, "tvCalcs");

                    // New: the editor's OK saves the calc; it joins the calcs, the tree and the next data list.
                    AnswerCalcEditor(name);
                    Call(items, "OnNew");
                    // The symbol-keyed cache holds the new calc with an id above 0 assigned on
                    // saving.
                    CalcItem calc = (CalcItem)VantageData.HTCalcsSymbol[name];
                    Assert.True(calc.ItemId > 0);
                    TreeNode node = calcs.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
                    // Signing in again reloads the calcs from the server, so the formula checked
                    // next is the server's copy, not the object saved above.
                    server.SignIn();
                    Assert.Equal("SALES / EPS", ((CalcItem)VantageData.HTCalcsSymbol[name]).Formula);

                    // Rename by editing the tree's label.
                    calcs.SelectedNode = node;
                    // A label edit renames the calc: the same object moves to the new key and the
                    // old key is removed.
                    Call(items, "tvCalcs_AfterLabelEdit", null, new NodeLabelEditEventArgs(node, name + "B"));
                    Assert.Same(calc, VantageData.HTCalcsSymbol[name + "B"]);
                    Assert.False(VantageData.HTCalcsSymbol.ContainsKey(name));

                    // Delete asks first; Yes deletes it from the calcs, the tree and the server.
                    string message = null;
                    WhenShown<Form>(m => { message = m.Text; m.DialogResult = DialogResult.Yes; });
                    Call(items, "OnDelete");
                    Assert.Equal("Delete", message);
                    Assert.False(VantageData.HTCalcsSymbol.ContainsKey(name + "B"));
                    Assert.DoesNotContain(calcs.Nodes.Cast<TreeNode>(), n => n.Text.StartsWith(name));
                    // Re-signing in shows that the server no longer returns any calc with this
                    // prefix.
                    server.SignIn();
                    Assert.DoesNotContain(VantageData.HTCalcs.Values.Cast<CalcItem>(), c => c.Name.StartsWith(name));

                    // Search for any of the words, with extra spaces, lists only names holding one of them.
                    ((TextBox)Field<object>(items, "txtSearch")).Text = " sales   eps ";
                    ((ComboBox)Field<object>(items, "cmbSearchOption")).SelectedIndex = 1;
                    // Option 1 searches for any of the words. The extra spaces must not add empty
                    // words, so each of the 5 names found holds sales or eps, ignoring case.
                    Call(items, "StartSearch");
                    ListView found = (ListView)Field<object>(items, "lstSearch");
                    Assert.Equal(5, found.Items.Count);
                    Assert.All(found.Items.Cast<ListViewItem>(), i => Assert.Matches("(?i)sales|eps", i.Text));
                }
            }

            // The history window only hides when the user closes it; an exit closes it.
            using (FrmHistoryItem history = new FrmHistoryItem())
            {
                // A UserClosing close must be cancelled so the window only hides; an
                // ApplicationExitCall close must be let through.
                FormClosingEventArgs user = new FormClosingEventArgs(CloseReason.UserClosing, false), exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                Call(history, "FrmHistoryItem_Closing", null, user);
                Call(history, "FrmHistoryItem_Closing", null, exit);
                Assert.True(user.Cancel);
                Assert.False(exit.Cancel);
            }
        }

        [Fact]
        public void CalcListDeletesAndRenamesCalcsInTheCalcs()
        {
            string name = "CALC" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            using (new AddInHost())
            {
                server.SignIn();
                using (FrmCalcList frm = new FrmCalcList())
                {
                    frm.Show();
                    ListView list = (ListView)Field<object>(frm, "lvCalcs");
                    // Saves two calcs, with suffixes A and B, each through its own editor answer.
                    foreach (string n in new[] { name + "A", name + "B" })
                    {
                        AnswerCalcEditor(n);
                        Call(frm, "OnNew");
                    }
                    CalcItem a = (CalcItem)VantageData.HTCalcsSymbol[name + "A"], b = (CalcItem)VantageData.HTCalcsSymbol[name + "B"];
                    // Finds a calc's row by its Tag object; it returns null once the row is gone.
                    Func<CalcItem, ListViewItem> row = c => list.Items.Cast<ListViewItem>().SingleOrDefault(i => i.Tag == c);

                    // Delete answered Yes removes the calc from the calcs, so the list that the next edit reloads leaves it out.
                    row(a).Selected = true;
                    // Yes answers the delete confirmation for a.
                    WhenShown<Form>(m => m.DialogResult = DialogResult.Yes);
                    Call(frm, "OnDelete");
                    row(b).Selected = true;
                    // Editing b with an unchanged OK reloads the list, which must now leave a out.
                    WhenShown<FrmCalcEditor>(f => Call(f, "btnOK_Click", null, EventArgs.Empty));
                    Call(frm, "OnEdit");
                    Assert.Null(row(a));
                    // a must be gone from both caches, the one keyed by id and the one keyed by
                    // symbol.
                    Assert.False(VantageData.HTCalcs.ContainsKey(a.ItemId) || VantageData.HTCalcsSymbol.ContainsKey(name + "A"));

                    // Rename may take the deleted calc's name; the calc is then found under it.
                    row(b).Selected = true;
                    // Renaming b to a's freed name must show no message box.
                    Assert.Empty(Answer(() => Call(frm, "lvCalcs_AfterLabelEdit", null, new LabelEditEventArgs(row(b).Index, name + "A"))));
                    Assert.Same(b, VantageData.HTCalcsSymbol[name + "A"]);
                    Assert.False(VantageData.HTCalcsSymbol.ContainsKey(name + "B"));

                    // A rename that the server refuses (the calc is gone there) is cancelled.
                    Assert.True(VantageData.VantageDB.VantageWebSvc.CalcDelete(b.ItemId));
                    // b was deleted on the server on the line above, so this rename must fail
                    // there.
                    LabelEditEventArgs e = new LabelEditEventArgs(row(b).Index, name + "C");
                    Call(frm, "lvCalcs_AfterLabelEdit", null, e);
                    // CancelEdit tells the list view to keep the old label.
                    Assert.True(e.CancelEdit);
                }
            }
        }
    }
}
