namespace DALNORIA.Vantage.AddIn
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// work around to disable column resize
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DataGridSB : DataGrid
	{
		public DataGridSB() : base()
			{
			}

		/// <summary>
		/// Swallows clicks on headers too, which also stops header-click sorting.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
			{
			HitTestInfo hitinfo = this.HitTest(new Point(e.X, e.Y));
			
			//disable the column resizing:
			if (hitinfo.Type == HitTestType.ColumnHeader ||
				hitinfo.Type == HitTestType.ColumnResize)
				{
				// do nothing
				}
			else
				base.OnMouseDown(e);
			}

		/// <summary>
		/// Blocks only drags over a resize border; other movement, such as the hover cursor, still
		/// reaches the base grid.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
			{
			HitTestInfo hitinfo = this.HitTest(new Point(e.X, e.Y));
			//disable the resize of the columns:
			if ((hitinfo.Type == HitTestType.ColumnResize))
				{
				// do nothing
				}
			else
				base.OnMouseMove(e);
			}
	}
}
