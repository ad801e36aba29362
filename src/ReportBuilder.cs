/*
 * Fetches report data on a BackgroundWorker and turns it into one HTML page of Excel formulas laid
 * out as bordered tables. RunReport packs its arguments for bwThread_DoWork, XL.WSRequestCancelled
 * can abort the fetch, and bwThread_RunWorkerCompleted hands a DataSet result to ShowReport.
 * GenerateHTML chooses axis roles and sort orders from reportType, then builds tables for
 * TimeBackType 2, 1 and 0 with either GenerateHTMLTableDown or GenerateHTMLTableAcross, passing
 * the worksheet row forward by reference, and appends the pre-rendered values of the fifth table.
 * htSymbolAddress is recreated in each GenerateHTML call and lets later cells refer back to the
 * first cell that holds a symbol.
 */
#region Using System, System.Data, System.Windows.Forms, Microsoft.Office.Interop.Excel, DALNORIA.Vantage.Data
using System;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;
using DALNORIA.Vantage.Core.Util;
using Excel = Microsoft.Office.Interop.Excel;
using DALNORIA.Vantage.VantageData;
#endregion

namespace DALNORIA.Vantage.AddIn
{
	public sealed partial class ReportBuilder
	{				
		/// <summary>
		/// The private constructor makes this the only instance, so layout settings set through the
		/// properties carry over from one run to the next.
		/// </summary>
		public static readonly ReportBuilder Report = new ReportBuilder();
		
		private const string stateReportRun		= "Report Run";
		/// <summary>
		/// symbolNode, itemNode and dateNode are column names read from each result row; the table
		/// builders also compare their axis-name arguments against them to decide whether a heading
		/// shows a date, a symbol reference or plain text.
		/// </summary>
		private const string symbolNode			= "symbol";
		private const string itemNode			= "itemName";
		private const string dateNode			= "dateFormula";
		private Excel.DocEvents_ChangeEventHandler EventDel_Change;
		public event EventHandler RunReportCompleted;
		/// <summary>
		/// Replaced on each RunReport call; bwThread_DoWork and XL_WSRequestCancelled read this
		/// field rather than the sender, so they act on the most recently started worker.
		/// </summary>
		private BackgroundWorker bwThread = null;
		
		private bool bOldest;
		private bool bDownRows;
		private bool bMultSheets;
		private string reportType;
		private string targetCell;

		/// <summary>
		/// Maps a symbol value to the "=" address formula of the first cell where GetSymbolAddress
		/// placed it.
		/// </summary>
		private System.Collections.Hashtable htSymbolAddress;

		/// <summary>
		/// Defaults: report type "1", oldest dates first, the down layout, one sheet, and output
		/// anchored at A1.
		/// </summary>
		private ReportBuilder(){
			targetCell		= "A1";
			bOldest			= true;
			bDownRows		= true;
			reportType		= "1";
			bMultSheets		= false;
		}

		/// <summary>
		/// When true, GenerateHTML sorts DateOrder and the as-reported ReportDate ascending; when
		/// false, descending.
		/// </summary>
		public bool BOldest
		{
			get { return bOldest;}
			set { bOldest = value;}
		}
		/// <summary>
		/// Chooses GenerateHTMLTableDown (true) or GenerateHTMLTableAcross (false) for every
		/// TimeBackType table.
		/// </summary>
		public bool BDownRows
		{
			get { return bDownRows;}
			set { bDownRows = value;}
		}
		/// <summary>
		/// When true, each z group becomes its own bordered table with a repeated header instead of
		/// sharing one table.
		/// </summary>
		public bool BMultiSheets
		{
			get { return bMultSheets;}
			set { bMultSheets = value;}
		}
		/// <summary>
		/// GenerateHTML recognises only "1" to "6"; any other string leaves its sort strings empty,
		/// so rows come back without an explicit sort order.
		/// </summary>
		public string ReportType
		{
			get { return reportType;}
			set { reportType = value;}
		}
		/// <summary>
		/// The report id travels as a string inside the argument array and is parsed back with
		/// int.Parse in bwThread_DoWork. The cancel handler is added on every call and removed in
		/// bwThread_RunWorkerCompleted, so a finished run leaves no subscription behind.
		/// </summary>
		public void RunReport(int reportId, string tickerList, string itemList, string rptParams, string cell)
		{
			targetCell = cell;			
			XL.WSRequestCancelled += new EventHandler(XL_WSRequestCancelled);

			bwThread = new BackgroundWorker();
			// WorkerSupportsCancellation must be true, or CancelAsync in XL_WSRequestCancelled
			// would throw (and be swallowed there).
			bwThread.WorkerSupportsCancellation = true;
			bwThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwThread_RunWorkerCompleted);
			bwThread.DoWork += new DoWorkEventHandler(bwThread_DoWork);
			bwThread.RunWorkerAsync(new string[] {reportId.ToString(),tickerList,itemList,rptParams});
		}

		private void bwThread_DoWork(object sender, DoWorkEventArgs e)
		{
			// args holds the id, ticker list, item list and report parameters in the order
			// RunReport packed them.
			string[] args = e.Argument as string[];			
			// The worker itself is passed along with the arguments; whatever FetchReportData
			// returns becomes e.Result.
			e.Result = VantageData.VantageDB.FetchReportData(bwThread, int.Parse(args[0]), args[1], args[2],args[3]);	
			
			// A cancel requested while the fetch ran marks the run cancelled, so the completion
			// handler ignores the result even if one came back.
			if(bwThread.CancellationPending)
			{
				e.Cancel = true;				
			}
		}
		
		private void XL_WSRequestCancelled(object sender, EventArgs e)
		{
			// Acts only while the worker is busy: the web service request is aborted, then
			// cancellation is requested, which bwThread_DoWork checks once the fetch returns; any
			// exception from either call is discarded.
			if (bwThread != null)
				if (bwThread.IsBusy)
				{
					try
					{
						VantageData.VantageDB.VantageWebSvc.Abort(); 
						bwThread.CancelAsync();
					}
					catch
					{
					}
					finally 
					{
					}
				}
		}
		
		/// <summary>
		/// The finally block makes XL.HideMessage run and RunReportCompleted fire even when
		/// ShowReport throws; subscribers receive the RunWorkerCompletedEventArgs and can inspect
		/// Error or Cancelled.
		/// </summary>
		private void bwThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{			
			// Removing with a new delegate works because delegates compare equal by target and
			// method; after this, a cancel request no longer reaches this run.
			XL.WSRequestCancelled -= new EventHandler(XL_WSRequestCancelled);
			try
			{				
				// Reading e.Result on a cancelled or failed run throws, so a failure is shown and
				// the result is only read when the run neither failed nor was cancelled.
				if (e.Error != null)
					MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				else if (!e.Cancelled)
				{				
					// A result of any other type, or null, is dropped without a message.
					DataSet ds = e.Result as DataSet;
					if (ds != null)
					{
						ShowReport(ds);
					}
				}
			}
			finally 
			{
				XL.HideMessage();
				if (RunReportCompleted != null) RunReportCompleted(this,e);
			}
		}

	
		#region ShowReport()
		private string GenerateHTML(DataSet ds, ref int totRowCnt, ref int totColCnt)
		{
			string sHTML="";
			try
			{				
				string tickerPrefix	= " TickerOrder Asc";	
				string itemPrefix	= " ItemOrder Asc, DPFlag Asc";
				string datePrefix	= " DateOrder Desc";	
				// bOldest flips only the date ordering; ticker and item ordering stay ascending,
				// with DPFlag breaking ties inside an item.
				if (bOldest) 
				{
					datePrefix		= " DateOrder Asc";	
				}
			
				string xNode		= "dateInfo";
				string zNode		= "itemSymbol";
				string yNode		= symbolNode;
				// Each sort string joins three prefixes; for type "1" with bOldest, sortString is
				// " TickerOrder Asc,  ItemOrder Asc, DPFlag Asc,  DateOrder Asc", which
				// DataTable.Select accepts despite the extra spaces.
				string zOrder		= "{0}, {1}, {2}";
				string sortString	= "";
				string sortString2	= "";
				string sortString3	= "";
				// xAxis and yAxis name the axis holding the symbol and the date respectively and
				// are passed on as stockAxis and dateAxis; in type "1" the symbol is the outer
				// group (Z) and the date runs across (X), in type "4" the date groups (Z) and the
				// symbol runs across (X).
				char xAxis			= 'Z';
				char yAxis			= 'Y';				
				switch (reportType)
				{
					// In each case sortString orders rows for the down layout as z, y, x;
					// sortString3 orders them for the across layout as x, z, y so each row is one
					// x value; sortString2 orders them z, x, y for one sheet per z group.
					case "1" : 						
						yNode		= symbolNode;
						zNode		= itemNode;
						xNode		= dateNode;
						sortString	= string.Format(zOrder,tickerPrefix,itemPrefix,datePrefix);
						sortString3	= string.Format(zOrder,datePrefix,tickerPrefix,itemPrefix);
						sortString2	= string.Format(zOrder,tickerPrefix,datePrefix,itemPrefix);
						xAxis		= 'Z';
						yAxis		= 'X'; //between iAxis and Z;
						break;
					case "2" : 
						yNode		= symbolNode;
						zNode		= dateNode;
						xNode		= itemNode;
						xAxis		= 'Z';
						yAxis		= 'Y';
						sortString	= string.Format(zOrder,tickerPrefix,datePrefix,itemPrefix);
						sortString3	= string.Format(zOrder,itemPrefix,tickerPrefix,datePrefix);
						sortString2	= string.Format(zOrder,tickerPrefix,itemPrefix,datePrefix);
						break;
					case "3" : 
						yNode		= dateNode;
						zNode		= symbolNode;
						xNode		= itemNode;
						xAxis		= 'Y';
						yAxis		= 'Z';
						sortString	= string.Format(zOrder,datePrefix,tickerPrefix,itemPrefix);
						sortString3	= string.Format(zOrder,itemPrefix,datePrefix,tickerPrefix);
						sortString2	= string.Format(zOrder,datePrefix,itemPrefix,tickerPrefix);
						break;
					case "4" : 
						yNode		= dateNode;
						zNode		= itemNode;
						xNode		= symbolNode;
						sortString	= string.Format(zOrder,datePrefix,itemPrefix,tickerPrefix);
						sortString3	= string.Format(zOrder,tickerPrefix,datePrefix,itemPrefix);
						sortString2	= string.Format(zOrder,datePrefix,tickerPrefix,itemPrefix);
						xAxis		= 'X';
						yAxis		= 'Z';
						break;
					case "5": 
						yNode		= itemNode;
						zNode		= symbolNode;
						xNode		= dateNode;
						xAxis		= 'Y';
						yAxis		= 'X';
						sortString	= string.Format(zOrder,itemPrefix,tickerPrefix,datePrefix);
						sortString3	= string.Format(zOrder,datePrefix,itemPrefix,tickerPrefix);
						sortString2	= string.Format(zOrder,itemPrefix,datePrefix,tickerPrefix);
						 break;
					case "6":
						yNode		= itemNode;
						zNode		= dateNode;
						xNode		= symbolNode;
						xAxis		= 'X';
						yAxis		= 'Y';
						sortString	= string.Format(zOrder,itemPrefix,datePrefix,tickerPrefix);
						sortString3	= string.Format(zOrder,tickerPrefix,itemPrefix,datePrefix);
						sortString2	= string.Format(zOrder,itemPrefix,tickerPrefix,datePrefix);
						 break;
					default : break; 
				}

				// Recreated per report so no symbol address from an earlier report is reused;
				// GetSymbolAddress needs it to exist before any table is built.
				htSymbolAddress = new System.Collections.Hashtable();
					
				// The target cell fixes the worksheet row and column every computed address counts
				// from; for A1 both are 1.
				Excel.Range cell		= XL.ActiveSheet.get_Range(targetCell,Type.Missing);
				int curRow				= cell.Row;
				int curCol				= cell.Column;
				string sTableHTML		= "";							//keep an blank string to get started
				// Passed to every builder, which only ever raises it to the widest header cell
				// count it built.
				int initiateColspan		= 7;
				int rowCount			= 0;
				int colCount			= 0;

								
				// With one sheet per z group the z value heads each table, so the across layout
				// must sort z first.
				if (bMultSheets) 
				{
					sortString3 = sortString2;//multiple sheets dont need item symbol
				}
				
				// Tables are built for TimeBackType 2, then 1, then 0; curRow is passed by
				// reference so each table starts on the row after the previous one ended.
				if (bDownRows) 
				{
					// The builders declare their node parameters as z, y, x, so GenerateHTML's
					// yNode becomes their z group and its zNode their y value.
					sHTML = GenerateHTMLTableDown(ds,2,sortString,yNode,zNode,xNode,xAxis,yAxis, ref curRow, curCol, bMultSheets, ref initiateColspan, ref rowCount, ref colCount);
				}
				else
				{
					sHTML = GenerateHTMLTableAcross(ds,2,sortString3,yNode,zNode,xNode,xAxis,yAxis, ref curRow, curCol, bMultSheets, ref initiateColspan, ref rowCount, ref colCount);
				}
				
				if (sHTML != "") 
				{
					sTableHTML = sHTML; 
					sTableHTML += "<br></br>";//'Line Break
					// One row is skipped for the <br></br> spacer, and rowCount + 1 counts the
					// same spacer; a table reporting 10 rows adds 11 to totRowCnt.
					curRow++;
					totRowCnt	= totRowCnt + (rowCount + 1);
					if (colCount > totColCnt) totColCnt = colCount;
					// Each block zeroes the counts because GenerateHTMLAsRptData adds to rowCount
					// instead of overwriting it, while the builders overwrite both.
					rowCount	= 0;
					colCount	= 0;
				}
									
				if (bDownRows) 
				{
					sHTML = GenerateHTMLTableDown(ds,1,sortString,yNode,zNode,xNode,xAxis,yAxis, ref curRow, curCol, bMultSheets, ref initiateColspan, ref rowCount, ref colCount);
				}
				else
				{
					sHTML = GenerateHTMLTableAcross(ds,1,sortString3,yNode,zNode,xNode,xAxis,yAxis,ref curRow, curCol, bMultSheets, ref initiateColspan, ref rowCount, ref colCount);
				}

				if (sHTML != "") 
				{
					sTableHTML += sHTML; 
					sTableHTML += "<br></br>";//'Line Break
					curRow++;
					totRowCnt	= totRowCnt + (rowCount + 1);
					if (colCount > totColCnt) totColCnt = colCount;
					rowCount	= 0;
					colCount	= 0;
				}
						
				if (bDownRows) 
				{
					sHTML = GenerateHTMLTableDown(ds,0,sortString,yNode,zNode,xNode,xAxis,yAxis, ref curRow, curCol, bMultSheets, ref initiateColspan, ref rowCount, ref colCount);
				}
				else
				{
					sHTML = GenerateHTMLTableAcross(ds,0,sortString3,yNode,zNode,xNode,xAxis,yAxis, ref curRow, curCol, bMultSheets, ref initiateColspan, ref rowCount, ref colCount);
				}
				
				// The last table does not advance curRow, since nothing after it is positioned by
				// row.
				if (sHTML != "") 
				{
					sTableHTML += sHTML; 
					sTableHTML += "<br></br>";//'Line Break
					totRowCnt	= totRowCnt + (rowCount + 1);
					if (colCount > totColCnt) totColCnt = colCount;
					rowCount	= 0;
					colCount	= 0;
				}

				//As Reported
				if (bOldest)
				{
					// As-reported rows are always ordered by ticker and item ascending; only
					// ReportDate follows bOldest.
					sHTML = GenerateHTMLAsRptData(ds,"TickerOrder Asc, ItemOrder Asc, ReportDate Asc",ref rowCount,ref colCount);
				}
				else
				{
					sHTML = GenerateHTMLAsRptData(ds,"TickerOrder Asc, ItemOrder Asc, ReportDate Desc",ref rowCount,ref colCount);
				}
				if (sHTML != "") 
				{
					sTableHTML += sHTML; 
					sTableHTML += "<br></br>";//'Line Break
					totRowCnt	= totRowCnt + (rowCount + 1);
					if (colCount > totColCnt) totColCnt = colCount;
				}				
				
				sTableHTML += "<table><tr><td colspan='10'>Copyright © 2006 Example Research Co. All Rights Reserved. Not for redistribution.<td></tr></table>";
				// Counts the footer table's single row.
				totRowCnt ++;
				
				// The stylesheet text is fetched from the web service on every call; any
				// "mm/dd/yyyy" in it is replaced by the short date pattern of XL.CurrentCulture,
				// for example dd.MM.yyyy when that is the pattern.
				string cssText = "<head><style>"+ VantageData.VantageDB.VantageWebSvc.GetStyleSheetText() +"</style></head>";
				cssText = cssText.Replace("mm/dd/yyyy",XL.CurrentCulture.DateTimeFormat.ShortDatePattern);
				sTableHTML	= "<html>" + cssText + "<body>" +sTableHTML	+"</body></html>";
				return sTableHTML;
			}
			catch (Exception ex)
			{
				// Any failure, such as a parse error in the as-reported section or a failed
				// stylesheet fetch, shows a message and yields an empty page; totRowCnt and
				// totColCnt keep whatever was already added.
				MessageBox.Show(ex.Message,"Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return "";
			}											
		}	

		// date nodes start with WONDATE formula
		private bool IsDateNode(string nodeVal)
		{			
			// The comparison is case-sensitive and requires the opening parenthesis, so a bare
			// =WONDATE returns false.
			if (nodeVal.StartsWith("=WONDATE(")) return true;
			else return false;
		}

		// As Reported agg data sits in the last table
		private string GenerateHTMLAsRptData(DataSet dsRptData, string sortStr, ref int asRptRowCnt, ref int asRptColCnt)
		{
			// Returns an empty string when the DataSet has no fifth table, leaving both counts
			// unchanged.
			if (dsRptData.Tables.Count <= 4) return "";
			DataTable dtRptData			= dsRptData.Tables[4];						
			// The sort names TickerOrder, ItemOrder and ReportDate, so Select throws if table 4
			// lacks any of them; GenerateHTML catches that.
			DataRow []drRptData			= dtRptData.Select("",sortStr);
			System.Text.StringBuilder sRptData		= new System.Text.StringBuilder();
			int highestCol				= 0;
			foreach (DataRow aggRow in drRptData)			
			{								
				// Each value is pre-rendered HTML copied into the page unchanged, followed by a
				// spacer.
				string rptDataStr = aggRow["value"].ToString();				
				sRptData.Append(rptDataStr + "<br></br>");							
				// A value may carry its size in a leading comment such as <!--3;5-->: the text
				// before the first --> loses its <!-- and is split on ';', giving 3 rows and 5
				// columns, so asRptRowCnt grows by 3 + 1 = 4 (the extra row is the spacer) and
				// asRptColCnt rises to 5 if it was smaller. Values without --> add nothing to the
				// counts.
				int rptLoc		= rptDataStr.IndexOf("-->"); 
				if (rptLoc != -1)
				{
					string rptInfo	= rptDataStr.Substring(0,rptDataStr.IndexOf("-->"));
					rptInfo = rptInfo.Replace("<!--","");
					rptInfo = rptInfo.Replace("-->","");				
					string [] rowColInfo = rptInfo.Split(';');									
					// Convert.ToInt32 throws on a non-numeric part, and a missing ';' leaves no
					// second element; both end up in GenerateHTML's catch.
					asRptRowCnt	= asRptRowCnt + (Convert.ToInt32(rowColInfo[0])+1);
					highestCol = Convert.ToInt32(rowColInfo[1]);
					if (highestCol > asRptColCnt) asRptColCnt = highestCol;
				}	
			}
			return sRptData.ToString();
		}
		
		// get address of the Symbol on excel
		// symbols are not visible
		private string GetSymbolAddress(string nodeVal, int curRow, int curCol)
		{
			// The address formula is built before the lookup but stored only the first time a
			// symbol is seen.
			string tTickerAddr	= "="+ XL.GetA1StyleAddress(curCol) + curRow.ToString();
			
			// Later requests return the stored formula, so every other cell for that symbol points
			// at the first one; if the first call used row 5 and a column written as B, later
			// calls return =B5.
			if (htSymbolAddress!=null && htSymbolAddress.ContainsKey(nodeVal))
			{
				return htSymbolAddress[nodeVal].ToString();
			}
			
			// The first occurrence returns the symbol text itself, so that cell holds the literal
			// value the others refer to.
			htSymbolAddress.Add(nodeVal,tTickerAddr);
			return nodeVal;
		}
		
		private string GetDateNodeVal(string nodeVal, string symNodeVal, string stockCellAddr)
		{
			DateTime tDateTime		= DateTime.Now;
			string datFormula		= "";
			// A node that parses as a date becomes plain text in the short date pattern; anything
			// else is treated as a formula whose quoted symbol is replaced by the stock cell
			// address, so =F("ABC") with address $A5 becomes =F($A5).
			if (VantageDate.Date.HasValidDate(nodeVal,ref tDateTime))
			{
				datFormula			= tDateTime.ToString(XL.CurrentCulture.DateTimeFormat.ShortDatePattern);
			}
			else
			{
				datFormula			= nodeVal.Replace("\"" + symNodeVal + "\"",stockCellAddr);
			}
			return datFormula;
		}
				
		// Down reports has stocks down the first column headers
		private string GenerateHTMLTableDown(DataSet dsDictItems, int tbType, string sortStr, string zNodeName, string yNodeName, string xNodeName, char stockAxis, char dateAxis, ref int xlStartRow, int xlStartCol, bool multipleSheets, ref int colSpan, ref int rowCnt, ref int colCnt)
		{
			// Lays out one TimeBackType slice with z values as row groups (a rowspan cell on the
			// left), each y value as a row and x values as columns under one header row.
			// xlStartRow comes back as the row after the last one used, and rowCnt and colCnt
			// report the rows used and header cells built.
			DataTable dtDict			= dsDictItems.Tables[2];
			DataTable dtResult			= dsDictItems.Tables[3];			
			// Only rows of this TimeBackType are used; if none match, the method returns before
			// touching any ref argument.
			string strFilter			= "TimeBackType=" + tbType.ToString();
			DataRow[] drResult			= dtResult.Select(strFilter,sortStr);

			if (drResult.Length <=0) return "";

			System.Text.StringBuilder tableRowHTML	= new System.Text.StringBuilder();		
			string tBody				= "<tr>{0}</tr>";
			string tZStyle				= "<td rowspan='{0}' class='z-style-down'>{1}</td>";	//tZStyle
			string tZStyleY				= "<td class='y-style'>{0}</td>";						//tZStylexNode
			string tZStyleX				= "<td class='x-style'>{0}</td>";						//tZStyleX
			string tZStyleTmp			= "<td class='x-style'></td>";							//tZStyleTmp
			string tZStyleNum			= "<td align='right'>{0}</td>";							//tZStyleNum
			string tZStyleVal			= "<td>{0}</td>";										//tZStyleVal
			string dZStyle				= "<td rowspan='{0}' class='z-style-down'><div class='date-value'>{1}</div></td>";//dZStyle
			string dYStyle				= "<td class='y-style'><div class='date-value'>{0}</div></td>";			//dYStyle
			string dxStyle				= "<td class='x-style'><div class='date-value'>{0}</div></td>";			//dxStyle
			string tUsePercentage		= "<div class='percentage-value'>{0}</div>";							//for perecentage display

			string tableBody			= "";					//Holds the header row of the table
			string oldTableBody			= "";					//Holds the header row for the next sheet
			string prevZValue			= "";					//Holds the recently displayed z node value			
			string prevYValue			= "";					//Holds the recently displayed y node value

			System.Text.StringBuilder zRowsHTML		= new System.Text.StringBuilder();		//Holds the rows of the current z node
			System.Text.StringBuilder rowCellsHTML	= new System.Text.StringBuilder();		//Holds the cells of the current row

			int yRowCount				= 0;
			int xColCount				= 0;
			int zRowCount				= 0;
			int sheetStartRow			= 0;					//first row of the current sheet
			int zColSpan				= 0;
			int headerRowCount			= 0;
			int xNodeCellCount			= 0;					//indicates header cell count
			int startRow				= 0;
			int curRowNumber			= 1;
			int curColNumber			= 1;

			// All counters are worksheet positions: yRowCount is the row of the current y row,
			// zRowCount the first row of the current z group, sheetStartRow the header row of the
			// current table, and xColCount the column of the current value.
			startRow					= xlStartRow;
			yRowCount					= xlStartRow;			
			xColCount					= xlStartCol;
			zRowCount					= xlStartRow;			
			sheetStartRow				= xlStartRow;
			curRowNumber				= xlStartRow;
			curColNumber				= xlStartCol;

			int zNodeColSpanTotal		= 0;					/* The number of rows under the current z node*/
			bool bFirstRowLoaded		= true;					//First Row loaded?
			bool bFirstLoop				= true;					//First Executing loop?
			DataRow drDataRow			= null;					//holds the current row
			string zCellHTML			= "";					//z node cell of the current group
			string yCellHTML			= "";					//y node cell of the current row
			string zNodeVal				= "";
			string yNodeVal				= "";
			string xNodeVal				= "";
			string excelFormula			= "";					//holds the excelformula for value
			int yNodeDPFlag				= 0;					//dpflag of the current y node
			bool emptyDbacknodeLog		= false;				//flag to show empty dbacknode for the ticker			
			bool emptySheet				= false;				//flag to check if its an empty sheet
			string tGT					= "";					//resulting html
			string xlZCellAddress		= "";					//Address of current stock cell
			string tDatFormula			= "";					//holds the excelformula for date
			string stockNodeVal			= "";					//the stock node value for the formula parsing	
			string itemSym				= "";
			string rowAbs				= "";
			string colAbs				= "";

			Excel.Worksheet activeSheet	= XL.ActiveSheet;

			DataDictItem dictItem	= null;

			// The loop runs one pass past the last row with blank node values, so the last row and
			// last z group are closed by the same change checks as all others; drDataRow still
			// holds the last real row during that pass, which the dateInfo read relies on.
			for (int i=0 ; i <= drResult.Length;i++ )
			{
				if (i < drResult.Length)
				{
					// get node values
					drDataRow			= drResult[i];														//Get the Current row			
					zNodeVal			= drDataRow[zNodeName].ToString().Trim();
					yNodeVal			= drDataRow[yNodeName].ToString();
					xNodeVal			= drDataRow[xNodeName].ToString();
					itemSym			    = drDataRow["ItemSymbol"].ToString();
					excelFormula		= drDataRow["Formula"].ToString();
					yNodeDPFlag			= Convert.ToInt32(drDataRow["DPFlag"].ToString());
				}
				else
				{
					// last row in DBackResult is almost blank
					emptyDbacknodeLog	= true;
					zNodeVal			= "";
					yNodeVal			= "";
					xNodeVal			= "";
					excelFormula		= "";
					yNodeDPFlag			= 0;
				}

				zCellHTML		= "";
				yCellHTML		= "";
				
				// set the header cells
				if (bFirstLoop)
				{
					// The header gets one blank label cell for the y column, plus one for the z
					// column when both exist; with start column 1 and both present, zColSpan is 1
					// and, after the increment further down, the first value lands in column 3.
					prevZValue		= zNodeVal;
					prevYValue		= yNodeVal;
					bFirstLoop		= false;
					
					if (xNodeVal != "")
					{
						if (yNodeVal != "" && zNodeVal != "") 
						{
							tableBody = tableBody + tZStyleTmp;
							zColSpan++;
							xNodeCellCount++;
						}
						tableBody = tableBody + tZStyleTmp;
						xNodeCellCount++;
						headerRowCount++;
						// The single header row pushes the data down; with a start row of 1,
						// values begin on row 2.
						yRowCount	= yRowCount + headerRowCount;
						zRowCount	= yRowCount;
					}								
					xColCount	= xlStartCol + zColSpan;
					
					// If the first row has no z value in multi-sheet mode, per-group tables are
					// skipped and one table is emitted at the end.
					if (multipleSheets && zNodeVal == "") emptySheet = true;

					// The blank label cells are kept so each new sheet's header can start again
					// from them.
					oldTableBody	= tableBody;												//preserve the header for later sheets
				}
				
				// a new y value starts a new row
				if (prevYValue != yNodeVal || prevZValue != zNodeVal)
				{
					// A change of y or z closes the row built so far: its label comes from the
					// previous y value and the position computed on the previous pass, and the row
					// goes into zRowsHTML. The first pass never enters because both previous
					// values were just set.
					if (prevYValue != "")
					{
						if (yNodeName == dateNode)
						{
							yCellHTML	= string.Format(dYStyle,GetDateNodeVal(prevYValue,stockNodeVal,xlZCellAddress));
						}
						else if (yNodeName == symbolNode)
						{
							yCellHTML	= string.Format(tZStyleY,GetSymbolAddress(prevYValue,curRowNumber,curColNumber));
						}
						else
						{
							yCellHTML	= string.Format(tZStyleY,prevYValue);
						}
					}
					
					prevYValue			= yNodeVal;

					// Counts the rows of the current z group, which becomes the rowspan of its z
					// cell.
					zNodeColSpanTotal++;														
					zRowsHTML.Append(string.Format(tBody,(yCellHTML + rowCellsHTML.ToString())));
					rowCellsHTML		= new System.Text.StringBuilder();	//newrow					
					bFirstRowLoaded		= false;
					yRowCount++;
					// Each new row restarts its value columns right after the label columns.
					xColCount	= xlStartCol + zColSpan;
				}

				// a new z value closes the current group
				if (prevZValue != zNodeVal || zNodeVal == "")
				{
					// The z cell is built only now, once the group's row count is known; a blank z
					// value closes a group on every pass, including the final one.
					if (prevZValue	!= "")
					{
						if (zNodeName == dateNode)
						{							
							zCellHTML	= string.Format(dZStyle,zNodeColSpanTotal,GetDateNodeVal(prevZValue,stockNodeVal,xlZCellAddress));													
						}
						else if (zNodeName == symbolNode)
						{
							zCellHTML	= string.Format(tZStyle,zNodeColSpanTotal,GetSymbolAddress(prevZValue,curRowNumber,xlStartCol));
						}
						else
						{
							zCellHTML	= string.Format(tZStyle,zNodeColSpanTotal,prevZValue);
						}
					}

					string zRows		= zRowsHTML.ToString();
					if (zRows != "")
					{
						// The group's first <tr> is cut off and rebuilt with the z cell in front,
						// so the rowspan cell sits in the group's first row; a group of two rows
						// gets rowspan='2'.
						zRows			= zRows.Substring(zRows.IndexOf("<tr>") + 4);						
						tableRowHTML.Append("<tr>" + zCellHTML + zRows);
					}

					prevZValue			= zNodeVal;			
					// Moves the group start down by the group's row count.
					zRowCount			= zRowCount + zNodeColSpanTotal;

					if (multipleSheets && !emptySheet)
					{
						// Each z group becomes its own table with the header and its rows; one
						// spacer row is counted, and the next header row follows unless this is
						// the final pass.
						tGT += "<table border='1'>";					//start table

						//body
						tGT				= tGT + tableBody; 
						tGT				= tGT + tableRowHTML.ToString() +"</table><br></br>";		//end of table
						tableRowHTML	= new System.Text.StringBuilder();

						yRowCount++;
						sheetStartRow	= yRowCount;
						if (!emptyDbacknodeLog) yRowCount	= yRowCount + headerRowCount;
						zRowCount			= yRowCount;
						bFirstRowLoaded		= true;
						// bFirstRowLoaded is set back and the header reset to its blank label
						// cells, so the next group's first row rebuilds the x headings.
						tableBody			= oldTableBody;
						xNodeCellCount		= 0;
					}

					zNodeColSpanTotal		= 0;
					zRowsHTML				= new System.Text.StringBuilder();
				}
				xColCount++;
				string dStr = excelFormula;
				// Finds the cell that shows the symbol so the formula can reference it: the z cell
				// at the group's first row, the y label cell (one column right of the start when a
				// z column exists), or the header cell above the current column.
				switch (stockAxis)
				{
					case 'Z'	: curRowNumber	= zRowCount; curColNumber = xlStartCol;				stockNodeVal = zNodeVal;			break;
					case 'Y'	: curRowNumber	= yRowCount; curColNumber = xlStartCol; if (zNodeVal != "") curColNumber++;	stockNodeVal = yNodeVal;	break;
					case 'X'	: curRowNumber	= sheetStartRow; curColNumber = xColCount;			stockNodeVal = xNodeVal;			break;
					default		: break;
				}
				//get xl cell address for the current stock
				rowAbs			= "";
				colAbs			= "";							
				// A symbol running across the header gets its row fixed ($ before the row number)
				// so the reference stays on the header; in any other position its column is fixed.
				if (xNodeName == symbolNode) 
				{
					rowAbs		= "$";
				}
				else
				{
					colAbs		= "$";
				}
				xlZCellAddress = string.Format("{0}{1}{2}{3}",colAbs,XL.GetA1StyleAddress(curColNumber),rowAbs,curRowNumber.ToString());

				//Date formula
				int dateRow		= 1;
				int dateCol		= 1;
				// Locates the cell showing the date label the same way: the z cell, the y label
				// cell at start column + 1, or the header cell above the value.
				switch (dateAxis)
				{
					case 'Z'	: 	dateRow	= zRowCount;
									dateCol	= xlStartCol;
									break;
					case 'Y'	: 	if (zNodeVal != "") curColNumber++;
									dateRow	= yRowCount;
									dateCol	= xlStartCol + 1;
									break;
					case 'X'	: 	dateRow	= sheetStartRow;
									dateCol	= xColCount;
									break;
					default		: break;
				}
				string tDateTitle = drDataRow["dateInfo"].ToString();
				rowAbs		= "";
				colAbs		= "";
				// As with the symbol, a date on the header row gets its row fixed and in any other
				// position its column.
				if (xNodeName == dateNode) 
				{
					rowAbs		= "$";
				}
				else
				{
					colAbs		= "$";
				}
				tDatFormula = string.Format("{0}{1}{2}{3}",colAbs,XL.GetA1StyleAddress(dateCol),rowAbs,dateRow.ToString());
				//header cells are only built for the first row of a sheet
				if (xNodeVal != "" && bFirstRowLoaded == true)
				{
					if (xNodeName == dateNode)
					{
						tableBody	+= string.Format(dxStyle,GetDateNodeVal(xNodeVal,stockNodeVal,xlZCellAddress));
					}
					else if (xNodeName == symbolNode)
					{
						tableBody	+= string.Format(tZStyleX,GetSymbolAddress(xNodeVal,curRowNumber,xColCount));
					}
					else
					{
						tableBody	+= string.Format(tZStyleX,xNodeVal);
					}
					
					xNodeCellCount		= xNodeCellCount + 1;
				}

				// Every quoted occurrence of the stock value in the row's formula becomes the
				// stock cell reference, so =F("ABC") with address $A5 turns into =F($A5).
				excelFormula = dStr.Replace("\"" + stockNodeVal + "\"", xlZCellAddress);

				// Splits dateInfo at its first - or + to get a text prefix: "FY-1" gives "FY-", a
				// title with no sign such as "Q" gives "Q-", and a title ending in its sign, or an
				// empty one, is left alone. The quoted title in the formula is then replaced by
				// the prefix joined with & to the date cell, e.g. "FY-"&C$1.
				char[] sChar = {'-','+'};
				int signIdx = tDateTitle.IndexOfAny(sChar);
				signIdx += 1;
				string sign = "";
				if (signIdx < tDateTitle.Length)
				{
					if (signIdx == 0)
					{
						sign = tDateTitle;
						sign += "-";
					}
					else
					{
						sign = tDateTitle.Substring(0, signIdx);
					}
					tDatFormula = string.Format("\"{0}\"&{1}",sign,tDatFormula);
					excelFormula = excelFormula.Replace("\"" + tDateTitle + "\"", tDatFormula);
				}

				// A non-zero DPFlag wraps the formula in the percentage div and also forces right
				// alignment below.
				if (yNodeDPFlag !=0)
				{
					excelFormula	= string.Format(tUsePercentage,excelFormula);			
				}

				string tCell	= tZStyleVal;
				// Right alignment also applies to items whose dictionary entry, looked up by item
				// symbol, reports IsDecimalType; unknown symbols keep the plain cell.
				if (VantageData.HTItemsSymbol.Contains(itemSym))
				{
					dictItem	= VantageData.HTItemsSymbol[itemSym] as DataDictItem;
					if (dictItem != null)
					{
						if (yNodeDPFlag != 0 || dictItem.IsDecimalType)
						{
							tCell	= tZStyleNum;
						}
					}
				}
				rowCellsHTML.Append(string.Format(tCell,excelFormula));
			}
			// Hands back the row after the last one used, so the next table starts below this one.
			xlStartRow	= yRowCount;
			// In single-sheet mode, or when the first row had no z value, everything goes into one
			// table with the header row first; otherwise tGT already holds the per-group tables.
			if (!multipleSheets || emptySheet)
			{
				tGT = "<table border='1'>";			
				if (tableBody != "")
				{
					tGT = tGT + "<tr>"+tableBody + "</tr>"; //Finish the Table Header
				}
				tGT = tGT + tableRowHTML.ToString()+"</table>";
			}		
			// colSpan only grows, so across all tables it keeps the widest header count.
			if (xNodeCellCount > colSpan)
			{
				colSpan		= xNodeCellCount;
			}
			// rowCnt counts the worksheet rows used since the start row, header and spacer rows
			// included.
			rowCnt		= yRowCount - startRow;
			colCnt		= xNodeCellCount;
			return tGT;			
		}		
		//Across reports, first stock is on the vertical header first (again down)
		private string GenerateHTMLTableAcross(DataSet dsDictItems, int tbType, string sortStr, string zNodeName, string yNodeName, string xNodeName, char stockAxis, char dateAxis, ref int xlStartRow, int xlStartCol, bool multipleSheets, ref int colSpan, ref int rowCnt, ref int colCnt)
		{
			// Lays out the slice the other way: x values become rows with a label cell on the
			// left, y values become column headings, and z values group those columns under a
			// colspan header row, or with multiple sheets each z value gets its own table. Rows
			// must arrive ordered x, z, y (z, x, y for multiple sheets), which is why GenerateHTML
			// passes sortString3 or sortString2.
			DataTable dtDict			= dsDictItems.Tables[2];
			DataTable dtResult			= dsDictItems.Tables[3];			
			string strFilter			= "TimeBackType=" + tbType.ToString();
			DataRow[] drResult			= dtResult.Select(strFilter,sortStr);

			if (drResult.Length <=0) return "";

			System.Text.StringBuilder tableRowHTML	= new System.Text.StringBuilder();		//Holds the table rows
			string tBody				= "<tr>{0}</tr>";
			string tZStyle				= "<td colspan='{0}' class='z-style-down'>{1}</td>";	//zNodeval
			string tZStyleX				= "<td class='x-style'>{0}</td>";						//yNodeval
			string tZStyleY				= "<td class='y-style'>{0}</td>";						//xNodeval
			string tZStyleZ				= "<td class='z-style'></td>";							//zNodeTmp
			string tZStyle1				= "<td class='x-style'></td>";							//yNodeTmp
			string tZStyleNum			= "<td align='right'>{0}</td>";							//zStyleNum
			string tZStyleVal			= "<td>{0}</td>";										//zStyleVal
			string dZStyle				= "<td colspan='{0}' class='z-style'><div class='date-value'>{1}</div></td>";//dateZ
			string dYStyle				= "<td class='x-style'><div class='date-value'>{0}</div></td>";			//dateY
			string dxStyle				= "<td class='y-style'><div class='date-value'>{0}</div></td>";			//dateX
			string tUsePercentage		= "<div class='percentage-value'>{0}</div>";									//usepercentage
			string tBlank				= "";					//Holds the z node header row
			string tableBody			= "";					//Holds the y node header row
			string oldTableBody			= "";					//Holds the y node header row for the next sheet
			string prevZValue			= "";					//Holds the recently displayed z node value
			string prevXValue			= "";					//Holds the recently displayed x node value
			System.Text.StringBuilder rowCellsHTML	= new System.Text.StringBuilder();		//Holds the cells of the current row
			
			int yRowCount				= 0;
			int xColCount				= 0;
			int sheetStartRow			= 0;					//first row of the current sheet
			int initialXPos				= 0;
			int labelColCount			= 0;					//number of label columns in front of the values
			int headerRowCount			= 0;
			int yNodeCellCount			= 0;					/* The total number of headings that needs to be displayed at the top*/
			int startRow				= 0;
			int curRowNumber			= 1;
			int curColNumber			= 1;

			// tBlank builds the z header row and tableBody the y header row; initialXPos is the
			// first column of the current z group, which z-axis stock and date addresses point at.
			startRow					= xlStartRow;
			yRowCount					= xlStartRow;
			xColCount					= xlStartCol;
			sheetStartRow				= xlStartRow;
			initialXPos					= xlStartCol;
			curRowNumber				= xlStartRow;
			curColNumber				= xlStartCol;

			int zNodeCellCount			= 0;					//indicates z node cell count
			bool bFirstRowLoaded		= true;					//First Row to be Loaded
			bool bFirstLoop				= true;					//First Executing the loop? 
			bool emptySheet				= false;				//flag to check if its an empty sheet
			string zStockCellAddress	= "";					//xl cell address of the current stock
			string tDatFormula			= "";					//excel formula date	
			string stockNodeVal			= "";					//stock node value for the formula parsing
			string itemSym				= "";
			DataRow drDataRow			= null;					//holds the current row
			string zCellHTML			= "";					//z node cell
			string xCellHTML			= "";					//x node cell of the current row
			string zNodeVal				= "";
			string yNodeVal				= "";
			string xNodeVal				= "";
			string excelFormula			= "";					//holds the excelformula for value
			int yNodeDPFlag				= 0;
			bool emptyDbacknodeLog		= false;
			bool bNewRow				= false;
			string tGT					= "";					//resulting html
			DataDictItem dictItem		= null;
			string rowAbs				= "";
			string colAbs				= "";

			Excel.Worksheet activeSheet	= XL.ActiveSheet;

			// As in the down layout, the extra final pass with blank values closes the last row
			// and group, and drDataRow keeps the last real row for the dateInfo read.
			for (int i = 0 ; i <= drResult.Length;i++ )
			{
				if (i < drResult.Length)
				{
					// get node values
					drDataRow			= drResult[i];														//Get the Current row			
					zNodeVal			= drDataRow[zNodeName].ToString().Trim();
					yNodeVal			= drDataRow[yNodeName].ToString();
					xNodeVal			= drDataRow[xNodeName].ToString();
					itemSym				= drDataRow["itemSymbol"].ToString();
					excelFormula		= drDataRow["Formula"].ToString();
					yNodeDPFlag			= Convert.ToInt32(drDataRow["DPFlag"].ToString());
				}
				else
				{
					// last row in DBackResult is almost blank
					emptyDbacknodeLog	= true;
					zNodeVal			= "";
					yNodeVal			= "";
					xNodeVal			= "";
					excelFormula		= "";
					yNodeDPFlag			= 0;
				}

				zCellHTML		= "";
				xCellHTML		= "";

				// set the header cells
				if (bFirstLoop)
				{
					// One label column is reserved for x values; in single-sheet mode with a z
					// value the z header row gets a blank cell over it and the first group starts
					// one column right. Each present z or y header row pushes the data down, so
					// with start row 1 and both present, yRowCount is 3 while the first data row
					// is built.
					prevZValue			= zNodeVal;
					prevXValue			= xNodeVal;
					bFirstLoop			= false;
					labelColCount		= 0;
					bFirstRowLoaded		= true;
					zNodeCellCount		= 0;
					
					if (xNodeVal != "")
					{
						labelColCount++;
						if (multipleSheets)			//no date nodes with itemname header for multiple sheets
						{
							initialXPos	= xlStartCol;
						}
						else
						{
							if (zNodeVal != "")
							{
								tBlank		= tZStyleZ;
								initialXPos	= xlStartCol + 1;
							}
						}

						if (yNodeVal != "")
						{
							tableBody	= tZStyle1;
						}

						if (multipleSheets && zNodeVal == "") emptySheet = true;
					}
					if (zNodeVal != "") headerRowCount++;
					if (yNodeVal != "") headerRowCount++;
					xColCount		= xlStartCol + labelColCount;
					yRowCount		= xlStartRow + headerRowCount;
					oldTableBody	= tableBody;
				}

				// a new x value starts a new row
				if (prevXValue != xNodeVal || emptyDbacknodeLog || multipleSheets && zNodeVal != "" && prevZValue != zNodeVal)
				{
					// A change of x, the final pass, or in multi-sheet mode a new z value closes
					// the current row; && binds tighter than ||, so the z test applies only with
					// multiple sheets. The label uses the previous x value and the position
					// computed on the previous pass.
					if (prevXValue != "")
					{
						if (xNodeName == dateNode)
						{
							xCellHTML	= string.Format(dxStyle,GetDateNodeVal(prevXValue,stockNodeVal,zStockCellAddress));
						}
						else if (xNodeName == symbolNode)
						{
							xCellHTML	= string.Format(tZStyleY,GetSymbolAddress(prevXValue,curRowNumber,curColNumber));
						}
						else
						{
							xCellHTML	= string.Format(tZStyleY,prevXValue);
						}
					}
					prevXValue		= xNodeVal;
					tableRowHTML.Append(string.Format(tBody,(xCellHTML + rowCellsHTML.ToString())));
					rowCellsHTML	= new System.Text.StringBuilder();
					bNewRow			= true;
					yRowCount++;
					xColCount		= xlStartCol + labelColCount;
					if (!multipleSheets)
					{
						// Single-sheet rows restart their z groups right after the label column.
						initialXPos	= xlStartCol + labelColCount;
					}
				}

				if (prevZValue != zNodeVal || zNodeVal == "" || (!multipleSheets && bNewRow))
				{
					// The finished z group is written as its own table: a z header spanning its
					// value cells (at least 1) plus the label column, the y header, then its rows;
					// one spacer row is counted and the next table's header rows follow unless
					// this is the final pass.
					if (multipleSheets)
					{
						if (!emptySheet)
						{
							int zColSpan	= zNodeCellCount > 0 ? zNodeCellCount : 1;
							if (xNodeVal != "" || emptyDbacknodeLog) zColSpan = zColSpan + labelColCount;
							if (prevZValue !="")
							{
								if (zNodeName == dateNode)
								{
									zCellHTML = string.Format(dZStyle,zColSpan,GetDateNodeVal(prevZValue,stockNodeVal,zStockCellAddress));
								}
								else if (zNodeName == symbolNode)
								{
									zCellHTML = string.Format(tZStyle,zColSpan,GetSymbolAddress(prevZValue,curRowNumber,curColNumber));
								}
								else
								{
									zCellHTML = string.Format(tZStyle,zColSpan,prevZValue);
								}
							}

							tGT	+= "<table border='1'>";					//start table

							//body
							if (zCellHTML != "")
								tGT	= tGT +"<tr>"+ zCellHTML +"</tr>";
							if (tableBody != "")
								tGT	= tGT +"<tr>"+ tableBody +"</tr>";
							tGT		= tGT + tableRowHTML.ToString() +"</table><br></br>";		//end of table
							
							tableRowHTML		= new System.Text.StringBuilder();
							
							yRowCount++;
							sheetStartRow		= yRowCount;
							if (!emptyDbacknodeLog) yRowCount	= yRowCount + headerRowCount;
							bNewRow				= false;
							bFirstRowLoaded		= true;
							zNodeCellCount		= 0;
							tableBody			= oldTableBody;
							yNodeCellCount		= 0;
						}
					}
					else
					{
						// In one table, z header cells are built only while the first row is open,
						// each spanning that group's value cells; bNewRow lets the last group of
						// the first row close here before bFirstRowLoaded is cleared. Groups of 2
						// and 1 cells give colspan='2' and colspan='1'.
						if (prevZValue != "" && bFirstRowLoaded)
						{
							if (zNodeName == dateNode)
							{
								zCellHTML	= string.Format(dZStyle,zNodeCellCount,GetDateNodeVal(prevZValue,stockNodeVal,zStockCellAddress));
							}
							else if (zNodeName == symbolNode)
							{
								zCellHTML	= string.Format(tZStyle,zNodeCellCount,GetSymbolAddress(prevZValue,curRowNumber,curColNumber));
							}
							else
							{
								zCellHTML	= string.Format(tZStyle,zNodeCellCount,prevZValue);
							}
							tBlank	+= zCellHTML;
						}
						//shift the col for the next z node values.
						if (!bNewRow)
						{
							initialXPos	= initialXPos + zNodeCellCount;
						}
					}
					
					prevZValue			= zNodeVal;
					zNodeCellCount		= 0;			
				}

				// The first closed row ends heading building for this table, and the z cell count
				// restarts for the new row.
				if (bNewRow)
				{
					bFirstRowLoaded		= false;
					bNewRow				= false;
					zNodeCellCount		= 0;
				}
				zNodeCellCount = zNodeCellCount + 1;
				string dStr = excelFormula;

				// Finds the symbol's cell: the z header above the group, the y header (one row
				// lower when a z header row exists) above the current column, or the x label cell
				// at the start column of the current row.
				switch (stockAxis)
				{
					case 'Z'	: curRowNumber = sheetStartRow; curColNumber = initialXPos; stockNodeVal = zNodeVal; break;
					case 'Y'	: curRowNumber = sheetStartRow; if (zNodeVal != "" && yNodeVal != "") curRowNumber++; curColNumber = xColCount; stockNodeVal = yNodeVal; break;
					case 'X'	: curRowNumber = yRowCount; curColNumber = xlStartCol; stockNodeVal = xNodeVal; break;
					default		: break;
				}
				//get xl cell address for the current stock
				rowAbs		= "";
				colAbs		= "";
				// Here a symbol in the x label column gets its column fixed, such as $A7, while a
				// symbol in a header row gets its row fixed, the reverse of the down layout.
				if (xNodeName == symbolNode) 
				{
					colAbs		= "$";
				}
				else
				{
					rowAbs		= "$";
				}
				zStockCellAddress = string.Format("{0}{1}{2}{3}",colAbs,XL.GetA1StyleAddress(curColNumber),rowAbs,curRowNumber.ToString());
				
				//Date formula
				int dateRow		= 1;
				int dateCol		= 1;
				// The date label is located the same way as the symbol and gets its column or row
				// fixed by the same rule.
				switch (dateAxis)
				{
					case 'Z'	: dateRow = sheetStartRow; dateCol = initialXPos; break;
					case 'Y'	: dateRow = sheetStartRow; if (zNodeVal != "" && yNodeVal !="") dateRow++; dateCol = xColCount; break;
					case 'X'	: dateRow = yRowCount; dateCol = xlStartCol; break;
					default		: break;
				}
				string tDateTitle	= drDataRow["dateInfo"].ToString();
				rowAbs		= "";
				colAbs		= "";
				if (xNodeName == dateNode) 
				{
					colAbs		= "$";
				}
				else
				{
					rowAbs		= "$";
				}
				tDatFormula = string.Format("{0}{1}{2}{3}",colAbs,XL.GetA1StyleAddress(dateCol),rowAbs,dateRow.ToString());

				//header cells are only built for the first row of a sheet
				if (yNodeVal != "" && bFirstRowLoaded == true)
				{
					// y headings are collected only while the first row of a table is open, so
					// that row's y values define the columns; yNodeCellCount then feeds colSpan
					// and colCnt.
					if ( yNodeName == dateNode)
					{
						tableBody	+= string.Format(dYStyle,GetDateNodeVal(yNodeVal,stockNodeVal,zStockCellAddress));
					}
					else if (yNodeName == symbolNode)
					{
						tableBody	+= string.Format(tZStyleX,GetSymbolAddress(yNodeVal,curRowNumber,curColNumber));
					}
					else
					{
						tableBody	+= string.Format(tZStyleX,yNodeVal);
					}
					yNodeCellCount = yNodeCellCount + 1;
				}

				// Quoted stock values and the date title are replaced exactly as in the down
				// layout.
				excelFormula = dStr.Replace("\"" + stockNodeVal + "\"", zStockCellAddress);
				char[] sChar = {'-','+'};
				int signIdx = tDateTitle.IndexOfAny(sChar);
				signIdx += 1;
				string sign = "";
				if (signIdx < tDateTitle.Length)
				{
					if (signIdx == 0)
					{
						sign = tDateTitle;
						sign += "-";
					}
					else
					{
						sign = tDateTitle.Substring(0, signIdx);
					}
					tDatFormula = string.Format("\"{0}\"&{1}",sign,tDatFormula);
					excelFormula = excelFormula.Replace("\"" + tDateTitle + "\"", tDatFormula);
				}

				
				// Percentage wrapping and right alignment follow the same rules as the down
				// layout.
				if (yNodeDPFlag != 0)
				{
					excelFormula	= string.Format(tUsePercentage,excelFormula);			
				}

				string tCell	= tZStyleVal;
				if (VantageData.HTItemsSymbol.Contains(itemSym))
				{
					dictItem	= VantageData.HTItemsSymbol[itemSym] as DataDictItem;
					if (dictItem != null)
					{
						if (yNodeDPFlag != 0 || dictItem.IsDecimalType)
						{
							tCell	= tZStyleNum;
						}
					}
				}
				
				rowCellsHTML.Append(string.Format(tCell,excelFormula));
				// xColCount advances after each value here, whereas the down layout advances it
				// before computing addresses.
				xColCount++;
			}
			xlStartRow		= yRowCount;
			// Single-sheet output is one table: z header row, y header row, then the value rows.
			if (!multipleSheets || emptySheet)
			{
				tGT = "<table border='1'>";			
				if (tBlank != "")
					tGT = tGT + "<tr>"+tBlank + "</tr>";
				if (tableBody != "")
					tGT = tGT + "<tr>"+tableBody + "</tr>";
				tGT = tGT + tableRowHTML.ToString()+"</table>";
			}		
			if (yNodeCellCount > colSpan)
			{
				colSpan		= yNodeCellCount;
			}
			// rowCnt counts every worksheet row used since the start row, headers and spacers
			// included.
			rowCnt			= yRowCount - startRow;
			colCnt			= yNodeCellCount;
			return tGT;			
		}	

		
		#endregion


		/// <summary>
		/// Autofits the columns of the changed range; any exception from AutoFit is discarded, so
		/// the handler never throws.
		/// </summary>
		private void xlSheet_Change(Excel.Range Target)
		{
			try
			{
				Target.Columns.AutoFit();	//Autofit the columns
			}
			catch
			{
			}
		}
	}
}
