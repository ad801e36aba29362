/*
 * A DataGridColumnStyle for a column that stores an int index into a fixed list built from a
 * comma-separated string, and displays that entry's text. Edit places one shared, initially hidden
 * ComboBox over the edited cell, adding it to the grid on first use, and sets inEdit. While inEdit
 * is set, each selection change writes the index straight to the row and raises CriteriaChanged.
 * Commit writes the index once more and hides the box, and Abort and ConcedeFocus hide it too.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Grid column whose cell holds the index of an entry of a fixed list and shows its text; a
    /// combo box over the cell edits it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataGridComboBoxColumn : DataGridColumnStyle
    {
        public delegate void SelectedIndexChanged_EventHandler();
        public event SelectedIndexChanged_EventHandler CriteriaChanged;

        private ComboBox comboBox;
        private Padding padding = new Padding(1);
        private CurrencyManager editSource;
        private int editRow = -1;
        /// <summary>
        /// Gates the write-back in comboBox_SelectedIndexChanged, so selection changes made by code
        /// while loading a cell do not alter the data.
        /// </summary>
        private bool inEdit = false;

        /// <summary>
        /// items is the comma-separated list, e.g. "AND,OR,"; empty entries are skipped.
        /// </summary>
        public DataGridComboBoxColumn(string items)
        {
            this.comboBox = new ComboBox();
            this.comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox.Visible = false;
            // Example: "AND,OR," splits into "AND", "OR" and "", giving items AND at index 0 and
            // OR at index 1; blank or space-only entries are dropped and the rest are trimmed.
            foreach (string item in items.Split(','))
            {
                if (item.Trim().Length > 0)
                    this.comboBox.Items.Add(item.Trim());
            }
            this.comboBox.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
        }

        public ComboBox ComboBox
        {
            get { return this.comboBox; }
        }

        public Padding Padding
        {
            get { return this.padding; }
            set { this.padding = value; }
        }

        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while Edit is loading the cell (inEdit is false then) and when the selection
            // is cleared.
            if (!this.inEdit || this.comboBox.SelectedIndex < 0) return;

            // The row is updated at once, not only at Commit, so CriteriaChanged handlers already
            // see the new value.
            SetColumnValueAtRow(this.editSource, this.editRow, this.comboBox.SelectedIndex);
            if (CriteriaChanged != null) CriteriaChanged();
        }

        private string GetText(CurrencyManager source, int rowNum)
        {
            object value = GetColumnValueAtRow(source, rowNum);
            // Values that are not int, such as DBNull, and indexes outside the list display as
            // empty.
            if (value is int && (int)value >= 0 && (int)value < this.comboBox.Items.Count)
                return this.comboBox.Items[(int)value].ToString();
            return "";
        }

        private void HideComboBox()
        {
            this.inEdit = false;
            // The grid is repainted only when the box was actually showing, to reveal the painted
            // cell beneath it.
            if (this.comboBox.Visible)
            {
                this.comboBox.Visible = false;
                if (this.DataGridTableStyle != null && this.DataGridTableStyle.DataGrid != null)
                    this.DataGridTableStyle.DataGrid.Invalidate();
            }
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
        {
            // Cleared first so that setting SelectedIndex below is not written back to the row.
            this.inEdit = false;
            this.editSource = source;
            this.editRow = rowNum;

            object value = GetColumnValueAtRow(source, rowNum);
            // A stored value that is not an int, or one past the end of the list, leaves the box
            // with no selection.
            if (value is int && (int)value < this.comboBox.Items.Count)
                this.comboBox.SelectedIndex = (int)value;
            else
                this.comboBox.SelectedIndex = -1;

            // For read-only, off-screen or zero-width cells the box stays hidden and inEdit stays
            // false, so Commit writes nothing.
            if (readOnly || !cellIsVisible || this.Width <= 0)
            {
                this.comboBox.Visible = false;
                return;
            }

            DataGrid grid = this.DataGridTableStyle.DataGrid;
            // The same box is added to the grid once and reused for every later edit.
            if (this.comboBox.Parent != grid)
                grid.Controls.Add(this.comboBox);

            this.comboBox.Location = new Point(bounds.X + this.padding.Left, bounds.Y + this.padding.Top);
            // Only the width follows the cell; the drop-down list keeps its own height, which
            // GetMinimumHeight allows for.
            this.comboBox.Width = bounds.Width - (this.padding.Left + this.padding.Right);
            this.comboBox.Visible = true;
            this.comboBox.BringToFront();
            this.comboBox.Focus();
            // Set last, once the box is showing, so only user choices from here on reach the data.
            this.inEdit = true;
        }

        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            // With no selection the row keeps its old value.
            if (this.inEdit && this.comboBox.SelectedIndex >= 0)
                SetColumnValueAtRow(dataSource, rowNum, this.comboBox.SelectedIndex);
            HideComboBox();
            return true;
        }

        protected override void Abort(int rowNum)
        {
            HideComboBox();
        }

        /// <summary>
        /// Hides the box when the grid moves focus away from this column.
        /// </summary>
        protected override void ConcedeFocus()
        {
            HideComboBox();
        }

        protected override Size GetPreferredSize(Graphics g, object value)
        {
            int width = 0;
            // Example: widest item 30 px plus a scroll bar width of 17 plus padding 1 + 1 gives 49
            // px; the scroll bar width leaves room for the drop-down arrow.
            foreach (object item in this.comboBox.Items)
                width = Math.Max(width, (int)g.MeasureString(item.ToString(), this.comboBox.Font).Width);
            return new Size(width + SystemInformation.VerticalScrollBarWidth + this.padding.Left + this.padding.Right,
                GetMinimumHeight());
        }

        protected override int GetMinimumHeight()
        {
            return this.comboBox.PreferredHeight + this.padding.Top + this.padding.Bottom;
        }

        protected override int GetPreferredHeight(Graphics g, object value)
        {
            return GetMinimumHeight();
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            Paint(g, bounds, source, rowNum, false);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
        {
            Paint(g, bounds, source, rowNum, SystemBrushes.Window, SystemBrushes.WindowText, alignToRight);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            g.FillRectangle(backBrush, bounds);
            // The text area is the cell minus padding, shifted 2 px further in from the left.
            Rectangle textBounds = new Rectangle(bounds.X + this.padding.Left + 2, bounds.Y + this.padding.Top,
                bounds.Width - (this.padding.Left + this.padding.Right + 2), bounds.Height - (this.padding.Top + this.padding.Bottom));
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
            format.LineAlignment = StringAlignment.Center;
            // Unlike the button column, the text uses the grid's foreground brush.
            g.DrawString(GetText(source, rowNum), this.DataGridTableStyle.DataGrid.Font, foreBrush, textBounds, format);
        }
    }
}
