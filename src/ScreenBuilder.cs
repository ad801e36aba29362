using System;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace DALNORIA.Vantage.AddIn
{
	/// <summary>
	/// Runs a screen on the server in the background and writes the matching stocks, one row each
	/// under a header row, at the target cell of the active sheet.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ScreenBuilder
	{
		public static readonly ScreenBuilder Screen = new ScreenBuilder();

		public event EventHandler RunScreenCompleted;
		private Excel.DocEvents_ChangeEventHandler EventDel_Change;
		private BackgroundWorker bwThread = null;
		private string itemList;
		private string targetCell;

		private ScreenBuilder()
		{
			targetCell = "A1";
		}

		/// <summary>
		/// select is the full statement, or "" with screenId &gt; 0 to run a saved screen. itemList
		/// is the comma list of the layout's symbols, one per result column, or "" when the
		/// columns are named by their symbols.
		/// </summary>
		public void RunScreen(string userId, int screenId, string select, string itemList, string targetCell)
		{
			this.itemList = itemList;
			this.targetCell = targetCell;
			XL.WSRequestCancelled += new EventHandler(XL_WSRequestCancelled);
			XL.ShowMessage("Retrieving Data. Please Wait", true);

			bwThread = new BackgroundWorker();
			bwThread.WorkerSupportsCancellation = true;
			bwThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwThread_RunWorkerCompleted);
			bwThread.DoWork += new DoWorkEventHandler(bwThread_DoWork);
			bwThread.RunWorkerAsync(new object[] {userId, screenId, select});
		}

		private void bwThread_DoWork(object sender, DoWorkEventArgs e)
		{
			object[] args = e.Argument as object[];
			e.Result = VantageData.VantageDB.VantageWebSvc.ScreenRun((string)args[0], (int)args[1], (string)args[2]);

			if (bwThread.CancellationPending)
			{
				e.Cancel = true;
			}
		}

		private void XL_WSRequestCancelled(object sender, EventArgs e)
		{
			if (bwThread != null && bwThread.IsBusy)
			{
				try
				{
					VantageData.VantageDB.VantageWebSvc.Abort();
					bwThread.CancelAsync();
				}
				catch
				{
				}
			}
		}

		private void bwThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			XL.WSRequestCancelled -= new EventHandler(XL_WSRequestCancelled);
			try
			{
				XL.HideMessage();
				if (e.Cancelled)
					return;
				if (e.Error != null)
				{
					if (!XL.IsWebRequestCancelled())
						MessageBox.Show("Error running the screen" + Environment.NewLine + e.Error.Message, "VELTETRA Vantage - Screen Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				DataSet ds = e.Result as DataSet;
				if (ds != null && ds.Tables.Count > 0)
				{
					ShowScreen(ds.Tables[0]);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "VELTETRA Vantage - Screen Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				if (RunScreenCompleted != null) RunScreenCompleted(this, e);
			}
		}

		/// <summary>
		/// Header of a result column: the item's name or the calc's header (its name when it has
		/// none); any other symbol as it is.
		/// </summary>
		private string GetHeader(string symbol)
		{
			DataDictItem ddItem = VantageData.HTItemsSymbol[symbol] as DataDictItem;
			if (ddItem != null)
				return ddItem.Name;
			CalcItem calc = VantageData.HTCalcsSymbol[symbol] as CalcItem;
			if (calc != null)
				return calc.Header != null && calc.Header != "" ? calc.Header : calc.Name;
			return symbol;
		}

		private void ShowScreen(DataTable dt)
		{
			Excel.Worksheet xlSheet = XL.ActiveSheet;
			if (xlSheet == null)
			{
				MessageBox.Show("Cannot run the screen because no Excel Sheet is open", "VELTETRA Vantage - Screen Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			string[] symbols = itemList.Split(',');
			StringBuilder html = new StringBuilder("<table>");

			html.Append("<tr>");
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				string symbol = i < symbols.Length && symbols[i].Trim() != "" ? symbols[i].Trim() : dt.Columns[i].ColumnName;
				html.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(GetHeader(symbol)));
			}
			html.Append("</tr>");

			foreach (DataRow dr in dt.Rows)
			{
				html.Append("<tr>");
				foreach (object value in dr.ItemArray)
					html.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(Convert.ToString(value)));
				html.Append("</tr>");
			}
			html.Append("</table>");

			if (XL.SheetHasContents(dt.Rows.Count + 1, dt.Columns.Count, targetCell))
				if (MessageBox.Show("Would you like to overwrite existing contents on current sheet?", "Screen Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;

			xlSheet.get_Range(targetCell, targetCell).Select();

			EventDel_Change = new Excel.DocEvents_ChangeEventHandler(xlSheet_Change);
			xlSheet.Change += EventDel_Change;
			XL.PasteData(html.ToString());
			xlSheet.Change -= EventDel_Change;
		}

		private void xlSheet_Change(Excel.Range Target)
		{
			try
			{
				Target.Columns.AutoFit();
			}
			catch
			{
			}
		}
	}
}
