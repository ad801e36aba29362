/*
 * Pastes a report's data set as HTML at the target cell of the active sheet, asking first when
 * that area already holds contents.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace DALNORIA.Vantage.AddIn
{
	public sealed partial class ReportBuilder
	{
		private void ShowReport(DataSet ds)
		{
			int rowCount = 0;
			int colCount = 0;
			string html = GenerateHTML(ds, ref rowCount, ref colCount);
			if (html == "")
				return;

			// GenerateHTML fills rowCount and colCount, which size the area this check covers.
			if (XL.SheetHasContents(rowCount, colCount, targetCell))
				if (MessageBox.Show("Would you like to overwrite existing contents on current sheet?", "Report Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;

			Excel.Worksheet xlSheet = XL.ActiveSheet;
			xlSheet.get_Range(targetCell, Type.Missing).Select();

			// Pasted cells raise Change, which fits their columns.
			EventDel_Change = new Excel.DocEvents_ChangeEventHandler(xlSheet_Change);
			xlSheet.Change += EventDel_Change;
			XL.PasteData(html);
			xlSheet.Change -= EventDel_Change;
		}
	}
}
