// Stand-in for Excel (the host): its window, with the command bars as menu and tool strips, a
// formula bar and a grid of the active sheet.
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class MainForm : Form
    {
        const string menuBarName = "Worksheet Menu Bar";
        /// <summary>
        /// Only these 60 rows and 20 columns are shown, while Excel's grid covers the whole sheet.
        /// Cells past them get no grid cell, and a selection that starts past them is not mirrored
        /// in the grid.
        /// </summary>
        const int rowCount = 60, columnCount = 20;

        readonly Application app;
        MenuStrip menu;
        Panel pnlToolBars;
        Panel pnlFormula;
        Label lblAddress;
        TextBox txtFormula;
        DataGridView grid;
        ToolStrip tsSheets;
        int barsPending, contentPending;
        bool syncing;
        string sheetsShown;
        string editFormula;

        public MainForm(Application app)
        {
            this.app = app;
            InitializeComponent();
            for (int c = 1; c <= columnCount; c++)
            {
                string name = Address.Of(1, c);
                name = name.Substring(0, name.Length - 1);
                this.grid.Columns.Add(name, name);
                this.grid.Columns[c - 1].MinimumWidth = 64;
            }
            this.grid.Rows.Add(rowCount);
            for (int r = 0; r < rowCount; r++) this.grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            BuildBars();
            ShowContent();
            app.CommandBars.BarsChanged += CommandBars_BarsChanged;
            app.ContentChanged += Application_ContentChanged;
        }

        void InitializeComponent()
        {
            this.menu = new MenuStrip();
            this.pnlToolBars = new Panel();
            this.pnlFormula = new Panel();
            this.lblAddress = new Label();
            this.txtFormula = new TextBox();
            this.grid = new DataGridView();
            this.tsSheets = new ToolStrip();
            this.SuspendLayout();
            //
            // menu
            //
            this.menu.Dock = DockStyle.Top;
            this.menu.Name = "menu";
            //
            // pnlToolBars
            //
            this.pnlToolBars.AutoSize = true;
            this.pnlToolBars.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlToolBars.Dock = DockStyle.Top;
            this.pnlToolBars.Name = "pnlToolBars";
            //
            // pnlFormula
            //
            this.pnlFormula.Controls.Add(this.txtFormula);
            this.pnlFormula.Controls.Add(this.lblAddress);
            this.pnlFormula.Dock = DockStyle.Top;
            this.pnlFormula.Height = 24;
            this.pnlFormula.Name = "pnlFormula";
            //
            // lblAddress
            //
            this.lblAddress.BorderStyle = BorderStyle.Fixed3D;
            this.lblAddress.Dock = DockStyle.Left;
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.TextAlign = ContentAlignment.MiddleLeft;
            this.lblAddress.Width = 80;
            //
            // txtFormula
            //
            this.txtFormula.Dock = DockStyle.Fill;
            this.txtFormula.Name = "txtFormula";
            this.txtFormula.KeyDown += new KeyEventHandler(this.txtFormula_KeyDown);
            //
            // grid
            //
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.AllowUserToResizeRows = false;
            this.grid.BackgroundColor = SystemColors.Window;
            this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.grid.Dock = DockStyle.Fill;
            this.grid.Name = "grid";
            this.grid.RowHeadersWidth = 50;
            this.grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.grid.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.grid_CellBeginEdit);
            this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
            this.grid.SelectionChanged += new EventHandler(this.grid_SelectionChanged);
            //
            // tsSheets
            //
            this.tsSheets.Dock = DockStyle.Bottom;
            this.tsSheets.GripStyle = ToolStripGripStyle.Hidden;
            this.tsSheets.Name = "tsSheets";
            //
            // MainForm
            //
            this.ClientSize = new Size(1000, 700);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.tsSheets);
            this.Controls.Add(this.pnlFormula);
            this.Controls.Add(this.pnlToolBars);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        Worksheet Sheet { get { return app.ActiveSheet as Worksheet; } }

        /// <summary>Changes come from any thread and in bursts: one redraw on the UI thread for each burst.</summary>
        void Later(ref int pending, MethodInvoker action)
        {
            if (!this.IsHandleCreated || this.IsDisposed) return;
            if (Interlocked.Exchange(ref pending, 1) == 1) return;
            this.BeginInvoke(action);
        }

        void CommandBars_BarsChanged(object sender, EventArgs e)
        {
            Later(ref barsPending, () => { barsPending = 0; BuildBars(); });
        }

        void Application_ContentChanged(object sender, EventArgs e)
        {
            Later(ref contentPending, () => { contentPending = 0; ShowContent(); });
        }

        void BuildBars()
        {
            this.SuspendLayout();
            this.menu.Items.Clear();
            Control[] old = new Control[this.pnlToolBars.Controls.Count];
            this.pnlToolBars.Controls.CopyTo(old, 0);
            this.pnlToolBars.Controls.Clear();
            foreach (Control c in old) c.Dispose();
            foreach (CommandBar bar in app.CommandBars)
            {
                if (bar.Name == menuBarName)
                {
                    foreach (CommandBarControl c in bar.Controls) AddItem(this.menu.Items, c, true);
                    continue;
                }
                if (!bar.Visible) continue;
                ToolStrip strip = new ToolStrip();
                strip.Dock = DockStyle.Top;
                strip.Text = bar.Name;
                foreach (CommandBarControl c in bar.Controls) AddItem(strip.Items, c, false);
                // In front of the earlier bars, so it docks below them.
                this.pnlToolBars.Controls.Add(strip);
                strip.BringToFront();
            }
            this.ResumeLayout(true);
        }

        void AddItem(ToolStripItemCollection items, CommandBarControl control, bool inMenu)
        {
            if (!control.Visible) return;
            if (control.BeginGroup && items.Count > 0) items.Add(new ToolStripSeparator());
            ToolStripItem item;
            CommandBarPopup popup = control as CommandBarPopup;
            if (popup != null)
            {
                ToolStripDropDownItem drop = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
                foreach (CommandBarControl c in popup.Controls) AddItem(drop.DropDownItems, c, true);
                item = drop;
            }
            else
            {
                CommandBarButton button = (CommandBarButton)control;
                if (inMenu)
                    item = new ToolStripMenuItem { Checked = button.State == MsoButtonState.msoButtonDown };
                else
                {
                    item = new ToolStripButton { Checked = button.State == MsoButtonState.msoButtonDown };
                    bool icon = button.Face != null && button.Style != MsoButtonStyle.msoButtonCaption;
                    bool caption = button.Face == null || button.Style == MsoButtonStyle.msoButtonCaption || button.Style == MsoButtonStyle.msoButtonIconAndCaption;
                    item.DisplayStyle = icon && caption ? ToolStripItemDisplayStyle.ImageAndText : icon ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
                }
                item.Image = button.Face;
                // After the strip has finished with the click, as the button's code may open windows.
                item.Click += (s, e) => this.BeginInvoke((MethodInvoker)button.Execute);
            }
            item.Text = control.Caption;
            if (!string.IsNullOrEmpty(control.TooltipText)) item.ToolTipText = control.TooltipText;
            item.Enabled = control.Enabled;
            items.Add(item);
        }

        /// <summary>Shows the active sheet's cells, selection and the sheet tabs.</summary>
        void ShowContent()
        {
            Worksheet ws = Sheet;
            this.Text = app.Caption + (app.ActiveWorkbook == null ? "" : " - " + app.ActiveWorkbook.Name);
            ShowSheets();
            bool changed = false;
            for (int r = 1; r <= rowCount; r++)
                for (int c = 1; c <= columnCount; c++)
                {
                    DataGridViewCell cell = this.grid.Rows[r - 1].Cells[c - 1];
                    if (cell.IsInEditMode) continue;
                    Cell data = ws == null ? null : ws.GetCell(r, c, false);
                    // Dates show in the current culture's short date format and other values as
                    // their plain text, without the cell number formats that Excel applies.
                    string text = data == null ? null : data.IsDate ? DateTime.FromOADate((double)data.Value).ToShortDateString() : Convert.ToString(data.Value, CultureInfo.CurrentCulture);
                    if ((string)cell.Value != text) { cell.Value = text; changed = true; }
                }
            if (changed) this.grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            if (ws == null) return;
            Range sel = ws.Selection;
            int r1, c1, r2, c2;
            GridSelection(out r1, out c1, out r2, out c2);
            this.syncing = true;
            if (sel.Row <= rowCount && sel.Column <= columnCount && !this.grid.IsCurrentCellInEditMode
                && (sel.Row != r1 || sel.Column != c1 || sel.Row2 != r2 || sel.Column2 != c2))
            {
                this.grid.CurrentCell = this.grid.Rows[sel.Row - 1].Cells[sel.Column - 1];
                this.grid.ClearSelection();
                for (int r = sel.Row; r <= Math.Min(sel.Row2, rowCount); r++)
                    for (int c = sel.Column; c <= Math.Min(sel.Column2, columnCount); c++)
                        this.grid.Rows[r - 1].Cells[c - 1].Selected = true;
            }
            this.syncing = false;
            this.lblAddress.Text = sel.Address;
            if (!this.txtFormula.Focused) this.txtFormula.Text = ws.ActiveCell.Formula;
        }

        /// <summary>A button per sheet of the active workbook and a list of the open workbooks.</summary>
        void ShowSheets()
        {
            string shown = "";
            foreach (Workbook wb in app.Workbooks)
            {
                shown += (wb == app.ActiveWorkbook ? "*" : "") + wb.Name + ":";
                if (wb == app.ActiveWorkbook)
                    foreach (Worksheet ws in wb.Worksheets) shown += (ws == wb.ActiveSheet ? "*" : "") + ws.Name + ",";
            }
            if (shown == this.sheetsShown) return;
            this.sheetsShown = shown;
            this.tsSheets.Items.Clear();
            ToolStripComboBox books = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (Workbook wb in app.Workbooks) books.Items.Add(wb.Name);
            books.SelectedIndex = books.Items.IndexOf(app.ActiveWorkbook == null ? "" : app.ActiveWorkbook.Name);
            books.SelectedIndexChanged += (s, e) => app.Activate(app.Workbooks[books.SelectedIndex + 1]);
            this.tsSheets.Items.Add(books);
            if (app.ActiveWorkbook == null) return;
            foreach (Worksheet ws in app.ActiveWorkbook.Worksheets)
            {
                Worksheet sheet = ws;
                ToolStripButton tab = new ToolStripButton(ws.Name) { Checked = ws == app.ActiveWorkbook.ActiveSheet };
                tab.Click += (s, e) => { sheet.Parent.ActiveSheet = sheet; app.OnContentChanged(); };
                this.tsSheets.Items.Add(tab);
            }
        }

        /// <summary>The 1-based bounds of the grid's selected cells.</summary>
        void GridSelection(out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = int.MaxValue;
            r2 = c2 = 0;
            foreach (DataGridViewCell cell in this.grid.SelectedCells)
            {
                r1 = Math.Min(r1, cell.RowIndex + 1); r2 = Math.Max(r2, cell.RowIndex + 1);
                c1 = Math.Min(c1, cell.ColumnIndex + 1); c2 = Math.Max(c2, cell.ColumnIndex + 1);
            }
        }

        void grid_SelectionChanged(object sender, EventArgs e)
        {
            Worksheet ws = Sheet;
            if (this.syncing || ws == null || this.grid.SelectedCells.Count == 0) return;
            int r1, c1, r2, c2;
            GridSelection(out r1, out c1, out r2, out c2);
            Range sel = ws.Selection;
            if (sel.Row == r1 && sel.Column == c1 && sel.Row2 == r2 && sel.Column2 == c2) return;
            new Range(ws, r1, c1, r2, c2).Select();
        }

        void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            Worksheet ws = Sheet;
            if (ws == null) { e.Cancel = true; return; }
            this.editFormula = ws.Cells(e.RowIndex + 1, e.ColumnIndex + 1).Formula;
            this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = this.editFormula;
        }

        void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            string text = Convert.ToString(this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
            // Leaving the cell with its text unchanged, as after Esc or a confirm without edits,
            // raises no Change here. Excel raises Change whenever an edit is confirmed with Enter,
            // even when the text is the same.
            if (text == this.editFormula) { ShowContent(); return; }
            // Later, when the grid has left edit mode, as the Change handlers may touch the sheet.
            this.BeginInvoke((MethodInvoker)(() => EnterCell(e.RowIndex + 1, e.ColumnIndex + 1, text)));
        }

        void txtFormula_KeyDown(object sender, KeyEventArgs e)
        {
            Worksheet ws = Sheet;
            if (e.KeyCode != Keys.Enter || ws == null) return;
            e.SuppressKeyPress = true;
            EnterCell(ws.Selection.Row, ws.Selection.Column, this.txtFormula.Text);
            this.grid.Focus();
        }

        /// <summary>What typing into a cell does: the cell takes the text, then the sheet raises Change.</summary>
        void EnterCell(int row, int column, string text)
        {
            Worksheet ws = Sheet;
            if (ws == null) return;
            ws.SetCell(row, column, text);
            ws.OnChange(ws.Cells(row, column));
        }

        /// <summary>Closes the workbooks as Excel does on exit; a BeforeClose handler may cancel.</summary>
        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            while (app.Workbooks.Count > 0)
                if (!app.Close(app.Workbooks[app.Workbooks.Count])) { e.Cancel = true; return; }
        }

        void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            app.CommandBars.BarsChanged -= CommandBars_BarsChanged;
            app.ContentChanged -= Application_ContentChanged;
        }
    }
}
