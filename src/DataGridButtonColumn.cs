/*
 * A DataGridColumnStyle that draws a push button in each cell and reports clicks on it. The grid's
 * mouse events are hooked lazily from Paint through HookGrid. MouseDown records pressedRow when
 * the left button lands inside a button. MouseUp clears pressedRow and raises Click only if the
 * release is over that same row's button. Paint draws the pressed row's button pushed and stores
 * the CurrencyManager, which MouseUp then uses to read the row's text. Edit, Commit and Abort do
 * nothing, so cells are never edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Grid column that paints a button showing the cell's text and raises Click with the row when
    /// the button is pressed and released over the same cell.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataGridButtonColumn : DataGridColumnStyle
    {
        public delegate void ButtonColumnClickHandler(ButtonColumnEventArgs e);
        public event ButtonColumnClickHandler Click;

        /// <summary>
        /// Requested button size; GetButtonBounds clips it to the cell minus padding.
        /// </summary>
        private Size controlSize = new Size(20, 20);
        private Padding padding = new Padding(1);
        private DataGrid grid = null;
        /// <summary>
        /// The source from the last Paint; until the first paint it is null and the Click text is
        /// empty.
        /// </summary>
        private CurrencyManager source = null;
        /// <summary>
        /// -1 means no press is in progress.
        /// </summary>
        private int pressedRow = -1;

        public DataGridButtonColumn()
        {
        }

        public Size ControlSize
        {
            get { return this.controlSize; }
            set { this.controlSize = value; }
        }

        public Padding Padding
        {
            get { return this.padding; }
            set { this.padding = value; }
        }

        /// <summary>
        /// The grid is known only once the table style is attached, so the mouse handlers are
        /// hooked on the first paint.
        /// </summary>
        private void HookGrid()
        {
            DataGrid dg = this.DataGridTableStyle == null ? null : this.DataGridTableStyle.DataGrid;
            // Returns early when the grid is unchanged, so repeated paints do not subscribe the
            // handlers again; if the table style moves to another grid, the handlers move with it.
            if (dg == this.grid) return;

            if (this.grid != null)
            {
                this.grid.MouseDown -= new MouseEventHandler(grid_MouseDown);
                this.grid.MouseUp -= new MouseEventHandler(grid_MouseUp);
            }
            this.grid = dg;
            if (this.grid != null)
            {
                this.grid.MouseDown += new MouseEventHandler(grid_MouseDown);
                this.grid.MouseUp += new MouseEventHandler(grid_MouseUp);
            }
        }

        private int ColumnIndex
        {
            get { return this.DataGridTableStyle.GridColumnStyles.IndexOf(this); }
        }

        private Rectangle GetButtonBounds(Rectangle cell)
        {
            // Example: a 100×18 cell at (0,0) with padding 1 and size 20×20 gives (1, 1,
            // min(20,98)=20, min(20,16)=16). A cell narrower than its padding yields zero or
            // negative size.
            return new Rectangle(cell.X + this.padding.Left, cell.Y + this.padding.Top,
                Math.Min(this.controlSize.Width, cell.Width - (this.padding.Left + this.padding.Right)),
                Math.Min(this.controlSize.Height, cell.Height - (this.padding.Top + this.padding.Bottom)));
        }

        /// <summary>
        /// Row of the button under the point, or -1.
        /// </summary>
        private int ButtonRowAt(int x, int y)
        {
            DataGrid.HitTestInfo hti = this.grid.HitTest(x, y);
            // Only cells of this column count, and a zero-width (hidden) column never reports a
            // button.
            if (hti.Type != DataGrid.HitTestType.Cell || hti.Column != this.ColumnIndex || this.Width <= 0)
                return -1;
            // Presses on the padding, or past controlSize in a large cell, do not count as hitting
            // the button.
            if (!GetButtonBounds(this.grid.GetCellBounds(hti.Row, hti.Column)).Contains(x, y))
                return -1;
            return hti.Row;
        }

        private void InvalidateRow(int row)
        {
            // Repaints only this cell, so it switches between the pushed and normal drawing.
            if (row >= 0)
                this.grid.Invalidate(this.grid.GetCellBounds(row, this.ColumnIndex));
        }

        private void grid_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a press; other buttons leave pressedRow as it was.
            if (e.Button != MouseButtons.Left) return;
            // A press outside every button stores -1, and InvalidateRow then does nothing.
            this.pressedRow = ButtonRowAt(e.X, e.Y);
            InvalidateRow(this.pressedRow);
        }

        private void grid_MouseUp(object sender, MouseEventArgs e)
        {
            int row = this.pressedRow;
            if (row < 0) return;

            // Cleared before Click is raised, so the repaint and the handler both see the button
            // released.
            this.pressedRow = -1;
            InvalidateRow(row);
            // Dragging off the button before releasing cancels the click.
            if (ButtonRowAt(e.X, e.Y) == row && Click != null)
                Click(new ButtonColumnEventArgs(row, this.ColumnIndex, GetText(this.source, row)));
        }

        private string GetText(CurrencyManager source, int rowNum)
        {
            // A missing source or a row past Count, such as the grid's new-row line, gives empty
            // text.
            if (source == null || rowNum >= source.Count) return "";
            object value = GetColumnValueAtRow(source, rowNum);
            if (value == null || value == DBNull.Value) return "";
            return value.ToString();
        }

        /// <summary>
        /// Left empty on purpose in effect: button cells are never edited.
        /// </summary>
        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
        {
        }

        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            // Nothing is ever edited, so there is nothing to save and the commit always succeeds.
            return true;
        }

        protected override void Abort(int rowNum)
        {
        }

        protected override Size GetPreferredSize(Graphics g, object value)
        {
            // Width is the button plus side padding, e.g. 20 + 1 + 1 = 22.
            return new Size(this.controlSize.Width + this.padding.Left + this.padding.Right, GetMinimumHeight());
        }

        protected override int GetMinimumHeight()
        {
            return this.controlSize.Height + this.padding.Top + this.padding.Bottom;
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
            // Hooked here because the owning grid is only certain once the column is being
            // painted.
            HookGrid();
            this.source = source;

            g.FillRectangle(backBrush, bounds);
            Rectangle button = GetButtonBounds(bounds);
            // When the cell has no room for a button, only the background is filled.
            if (button.Width <= 0 || button.Height <= 0) return;

            ControlPaint.DrawButton(g, button, rowNum == this.pressedRow ? ButtonState.Pushed : ButtonState.Normal);
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // The cell's text is centered on the button without wrapping, in the grid's font.
            g.DrawString(GetText(source, rowNum), this.grid.Font, SystemBrushes.ControlText, button, format);
        }
    }
}
