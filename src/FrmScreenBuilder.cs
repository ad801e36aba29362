/*
 * Drives a three-tab wizard that builds a stock screen: the Universe tab collects symbols to
 * include or exclude, the Criteria tab edits comparison rows in a DataGrid, and the Layout tab
 * picks display items, sort order and a row limit. The Construct* methods read the controls and
 * fill shared fields (strWhere, strUniverse, xmlCriteria, xmlSort, xmlUniverse, xmlLayout,
 * itemList), so they must run before GenerateSelect or GetSaveXml reads those fields. Errors
 * travel as strings starting with "###", and each build stops at the first one. A stored screen
 * arrives through ScreenData and is loaded by InitializeForm via ReadScreenData. Saving goes
 * through Save; running goes through ScreenBuilder.Screen.RunScreen, whose completion event
 * re-enables the Run button.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;

namespace DALNORIA.Vantage.AddIn
{
	/// <summary>
	/// Summary description for FrmScreenBuilder.
	/// </summary>

	[System.Runtime.InteropServices.ComVisible(false)]
	public class FrmScreenBuilder : System.Windows.Forms.Form
	{
		/// <summary>
		/// Not referenced.
		/// </summary>
		private const string stateScreenRun = "Screen Run";

		#region Designer Variables
		private System.Windows.Forms.TabPage tpUniverse;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabPage tpLayout;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private UsrDataItemList usrDataSelectCriteria;
		private UsrDataItemList usrDataItemLayout;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox txtSymbol;
		private System.Windows.Forms.Button btnExclude;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnInclude;
		private System.Windows.Forms.ListBox lstExclude;
		private System.Windows.Forms.ListBox lstInclude;
		private DataGridSB dataGridCriteria;
		private System.Windows.Forms.Button btnUniverseNext;
		private System.Windows.Forms.TabPage tpCriteria;
		private System.Windows.Forms.Button btnCriteriaNext;
		private System.Windows.Forms.TabControl tabScreenBuilder;
		private System.Windows.Forms.Button btnCriteriaBack;
		private System.Windows.Forms.Button btnLayoutBack;
		private System.Windows.Forms.Button btnUniverseCancel;
		private System.Windows.Forms.Button btnCriteriaCancel;
		private System.Windows.Forms.Button btnLayoutCancel;
		private System.Windows.Forms.Button btnRemoveItem;
		private System.Windows.Forms.Button btnAddItem;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox txtItemSymbol;
		private System.Windows.Forms.Button btnSaveAsU;
		private System.Windows.Forms.Button btnSaveAsC;
		private System.Windows.Forms.Button btnSaveC;
		private System.Windows.Forms.Button btnSaveU;
		private System.Windows.Forms.Button btnSaveL;
		private System.Windows.Forms.Button btnSaveAsL;
		private System.Windows.Forms.NumericUpDown cmbNumRows;
		private System.Windows.Forms.ComboBox cmbTop;
		private System.Windows.Forms.TextBox txtTargetCell;
		private System.Windows.Forms.Button btnRun;
		private System.Windows.Forms.Button btnInsCriteria;
		private System.Windows.Forms.Panel pnlIncExc;
		private System.Windows.Forms.Panel pnlSymbolButtons;
		private System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.Panel pnlSymbols;
		private System.Windows.Forms.Panel pnlRight;
		private UsrStockList usrStockList;
		private System.Windows.Forms.Panel pnlUniverse;
		private System.Windows.Forms.Panel pnlCriteria;
		private System.Windows.Forms.Panel pnlButtonC;
		private System.Windows.Forms.Button btnStockCount;
		private System.Windows.Forms.TextBox txtCriteria;
		private System.Windows.Forms.Button btnScreenMode;
		private System.Windows.Forms.TextBox txtStockCount;
		private System.Windows.Forms.Panel pnlMiddleC;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel pnlFillerAdvC;
		private System.Windows.Forms.Panel pnlRefreshFillerC;
		private DataGridSB dataGridLayoutSort;
		private System.Windows.Forms.ListView lstRepItems;
		private System.Windows.Forms.ColumnHeader colSymbol;
		private System.Windows.Forms.ColumnHeader colDescription;
		private System.Windows.Forms.Button btnDataItemsDown;
		private System.Windows.Forms.Button btnDataItemsUp;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button btnAddToSort;
		private System.Windows.Forms.Panel pnlFiller1L;
		private System.Windows.Forms.Panel pnlTopL;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Panel pnlItemsL;
		private System.Windows.Forms.Panel pnlSortOptions;
		private System.Windows.Forms.Panel pnlSortItemsL;
		private System.Windows.Forms.Panel pnlOptionsL;
		private System.Windows.Forms.Panel pnlSortL;
		private System.Windows.Forms.Panel pnlLayout;
		private System.Windows.Forms.Panel pnlItemSymbol;
		private System.Windows.Forms.Panel pnlButtonsL;
		private System.Windows.Forms.Panel pnlUpDwL;
		private System.Windows.Forms.Label Total;
		private System.Windows.Forms.TextBox txtInc;
		private System.Windows.Forms.TextBox txtExc;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Panel pnlIncludeStocks;
		private System.Windows.Forms.Panel pnlExcludeStock;
		private System.Windows.Forms.Panel pnlIncTotal;
		private System.Windows.Forms.Panel pnlExcTotal;
		private System.Windows.Forms.Panel pnlIncLabel;
		private System.Windows.Forms.Button btnRefreshActiveCell;
		private System.Windows.Forms.Label lblStocks;
		private System.Windows.Forms.Panel pnlExcLabel;
		#endregion
		#region Private Variables
		/// <summary>
		/// X offset of cell (0,0), taken once in InitializeForm; the grid sizing methods subtract
		/// it so the columns share only the width right of it.
		/// </summary>
		private int headerWidthCriteria;
		private int headerWidthSort;
		/// <summary>
		/// 0 shows the AND/OR column and reads each row's LogicalOps; 1 hides that column, gives
		/// its width to the item columns and joins every row with AND. The button text names the
		/// mode it would switch to, so it reads "Simple" while the value is 0.
		/// </summary>
		private int m_iScreenMode;
		/// <summary>
		/// Filled by ConstructCriteria and starts as " where ", which is 7 characters. The Length
		/// &gt; 7 checks elsewhere use this to tell whether any criteria were added. On failure it
		/// holds the "###" message instead.
		/// </summary>
		private string strWhere;
		

		/// <summary>
		/// Fragments rebuilt by the Construct* methods and read by GetSaveXml. Each Construct* call
		/// resets its own fragment first, so a fragment reflects only the latest build.
		/// </summary>
		private string xmlCriteria;
		private string xmlSort;
		private string xmlUniverse;
		/// <summary>
		/// Condition built by ConstructUniverse; it is empty when both stock lists are empty or
		/// none of their symbols is known.
		/// </summary>
		private string strUniverse;
		private string xmlLayout;
		
		/// <summary>
		/// Set only at the end of a successful load. Until then btnScreenMode_Click toggles without
		/// prompting, SizeChanged resizing is skipped, and btnAddItem_Click leaves the list
		/// selection alone.
		/// </summary>
		private bool formLoaded;
		#endregion

        /// <summary>
        /// Comma-joined display symbols that ConstructSelect builds only while genItemList is true;
        /// btnRun_Click passes them to RunScreen.
        /// </summary>
        private string itemList = "";

		/// <summary>
		/// Index of the AND/OR column in the criteria table style;
		/// dataGridCriteria_CurrentCellChanged skips this column while it has zero width.
		/// </summary>
		private int HIDDENCOLUMN = 3;
     
		public FrmScreenBuilder ()
		{
			//
			// Required for Windows Form Designer support
			//
			formLoaded = false;
			// formLoaded is cleared before this call, so events raised while the controls are
			// built, such as the grid's SizeChanged, take their pre-load paths.
			InitializeComponent();
		}
		#region clean up
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Removes the handler attached in FrmScreenBuilder_Load, so a run that finishes
				// after disposal no longer reaches this form.
				ScreenBuilder.Screen.RunScreenCompleted -= new System.EventHandler(Screen_RunScreenCompleted);
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region Designer Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.tabScreenBuilder = new System.Windows.Forms.TabControl();
			this.tpUniverse = new System.Windows.Forms.TabPage();
			this.pnlUniverse = new System.Windows.Forms.Panel();
			this.usrStockList = new UsrStockList();
			this.lblStocks = new System.Windows.Forms.Label();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.pnlSymbols = new System.Windows.Forms.Panel();
			this.pnlIncExc = new System.Windows.Forms.Panel();
			this.pnlIncludeStocks = new System.Windows.Forms.Panel();
			this.lstInclude = new System.Windows.Forms.ListBox();
			this.pnlIncTotal = new System.Windows.Forms.Panel();
			this.txtInc = new System.Windows.Forms.TextBox();
			this.Total = new System.Windows.Forms.Label();
			this.pnlIncLabel = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.pnlExcludeStock = new System.Windows.Forms.Panel();
			this.lstExclude = new System.Windows.Forms.ListBox();
			this.pnlExcTotal = new System.Windows.Forms.Panel();
			this.label10 = new System.Windows.Forms.Label();
			this.txtExc = new System.Windows.Forms.TextBox();
			this.pnlExcLabel = new System.Windows.Forms.Panel();
			this.label7 = new System.Windows.Forms.Label();
			this.pnlSymbolButtons = new System.Windows.Forms.Panel();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnExclude = new System.Windows.Forms.Button();
			this.label11 = new System.Windows.Forms.Label();
			this.txtSymbol = new System.Windows.Forms.TextBox();
			this.btnInclude = new System.Windows.Forms.Button();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnUniverseCancel = new System.Windows.Forms.Button();
			this.btnSaveAsU = new System.Windows.Forms.Button();
			this.btnUniverseNext = new System.Windows.Forms.Button();
			this.label13 = new System.Windows.Forms.Label();
			this.btnSaveU = new System.Windows.Forms.Button();
			this.tpCriteria = new System.Windows.Forms.TabPage();
			this.dataGridCriteria = new DataGridSB();
			this.pnlCriteria = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.pnlMiddleC = new System.Windows.Forms.Panel();
			this.btnScreenMode = new System.Windows.Forms.Button();
			this.btnStockCount = new System.Windows.Forms.Button();
			this.pnlRefreshFillerC = new System.Windows.Forms.Panel();
			this.txtStockCount = new System.Windows.Forms.TextBox();
			this.pnlFillerAdvC = new System.Windows.Forms.Panel();
			this.txtCriteria = new System.Windows.Forms.TextBox();
			this.pnlButtonC = new System.Windows.Forms.Panel();
			this.btnCriteriaBack = new System.Windows.Forms.Button();
			this.btnSaveC = new System.Windows.Forms.Button();
			this.btnSaveAsC = new System.Windows.Forms.Button();
			this.btnCriteriaCancel = new System.Windows.Forms.Button();
			this.btnCriteriaNext = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.usrDataSelectCriteria = new UsrDataItemList();
			this.tpLayout = new System.Windows.Forms.TabPage();
			this.pnlLayout = new System.Windows.Forms.Panel();
			this.pnlItemsL = new System.Windows.Forms.Panel();
			this.lstRepItems = new System.Windows.Forms.ListView();
			this.colSymbol = new System.Windows.Forms.ColumnHeader();
			this.colDescription = new System.Windows.Forms.ColumnHeader();
			this.pnlTopL = new System.Windows.Forms.Panel();
			this.btnInsCriteria = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.panel5 = new System.Windows.Forms.Panel();
			this.pnlSortL = new System.Windows.Forms.Panel();
			this.pnlSortItemsL = new System.Windows.Forms.Panel();
			this.dataGridLayoutSort = new DataGridSB();
			this.pnlSortOptions = new System.Windows.Forms.Panel();
			this.btnAddToSort = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.pnlOptionsL = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnRefreshActiveCell = new System.Windows.Forms.Button();
			this.txtTargetCell = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbNumRows = new System.Windows.Forms.NumericUpDown();
			this.cmbTop = new System.Windows.Forms.ComboBox();
			this.pnlUpDwL = new System.Windows.Forms.Panel();
			this.btnDataItemsDown = new System.Windows.Forms.Button();
			this.btnDataItemsUp = new System.Windows.Forms.Button();
			this.pnlItemSymbol = new System.Windows.Forms.Panel();
			this.btnRemoveItem = new System.Windows.Forms.Button();
			this.btnAddItem = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.txtItemSymbol = new System.Windows.Forms.TextBox();
			this.pnlButtonsL = new System.Windows.Forms.Panel();
			this.btnSaveAsL = new System.Windows.Forms.Button();
			this.btnLayoutBack = new System.Windows.Forms.Button();
			this.btnRun = new System.Windows.Forms.Button();
			this.btnLayoutCancel = new System.Windows.Forms.Button();
			this.btnSaveL = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.pnlFiller1L = new System.Windows.Forms.Panel();
			this.usrDataItemLayout = new UsrDataItemList();
			this.tabScreenBuilder.SuspendLayout();
			this.tpUniverse.SuspendLayout();
			this.pnlUniverse.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.pnlSymbols.SuspendLayout();
			this.pnlIncExc.SuspendLayout();
			this.pnlIncludeStocks.SuspendLayout();
			this.pnlIncTotal.SuspendLayout();
			this.pnlIncLabel.SuspendLayout();
			this.pnlExcludeStock.SuspendLayout();
			this.pnlExcTotal.SuspendLayout();
			this.pnlExcLabel.SuspendLayout();
			this.pnlSymbolButtons.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.tpCriteria.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridCriteria)).BeginInit();
			this.pnlCriteria.SuspendLayout();
			this.pnlMiddleC.SuspendLayout();
			this.pnlButtonC.SuspendLayout();
			this.tpLayout.SuspendLayout();
			this.pnlLayout.SuspendLayout();
			this.pnlItemsL.SuspendLayout();
			this.pnlTopL.SuspendLayout();
			this.pnlSortL.SuspendLayout();
			this.pnlSortItemsL.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridLayoutSort)).BeginInit();
			this.pnlSortOptions.SuspendLayout();
			this.pnlOptionsL.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cmbNumRows)).BeginInit();
			this.pnlUpDwL.SuspendLayout();
			this.pnlItemSymbol.SuspendLayout();
			this.pnlButtonsL.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabScreenBuilder
			// 
			this.tabScreenBuilder.Controls.Add(this.tpUniverse);
			this.tabScreenBuilder.Controls.Add(this.tpCriteria);
			this.tabScreenBuilder.Controls.Add(this.tpLayout);
			this.tabScreenBuilder.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabScreenBuilder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tabScreenBuilder.Location = new System.Drawing.Point(0, 0);
			this.tabScreenBuilder.Name = "tabScreenBuilder";
			this.tabScreenBuilder.SelectedIndex = 0;
			this.tabScreenBuilder.Size = new System.Drawing.Size(777, 428);
			this.tabScreenBuilder.TabIndex = 0;
			this.tabScreenBuilder.Click += new System.EventHandler(this.tabScreenBuilder_Click);
			// 
			// tpUniverse
			// 
			this.tpUniverse.BackColor = System.Drawing.Color.Transparent;
			this.tpUniverse.Controls.Add(this.pnlUniverse);
			this.tpUniverse.Controls.Add(this.pnlRight);
			this.tpUniverse.Controls.Add(this.pnlButtons);
			this.tpUniverse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tpUniverse.Location = new System.Drawing.Point(4, 24);
			this.tpUniverse.Name = "tpUniverse";
			this.tpUniverse.Padding = new System.Windows.Forms.Padding(0, 0, 3, 3);
			this.tpUniverse.Size = new System.Drawing.Size(769, 400);
			this.tpUniverse.TabIndex = 1;
			this.tpUniverse.Text = "Universe";
			this.tpUniverse.UseVisualStyleBackColor = true;
			// 
			// pnlUniverse
			// 
			this.pnlUniverse.Controls.Add(this.usrStockList);
			this.pnlUniverse.Controls.Add(this.lblStocks);
			this.pnlUniverse.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlUniverse.Location = new System.Drawing.Point(0, 0);
			this.pnlUniverse.Name = "pnlUniverse";
			this.pnlUniverse.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
			this.pnlUniverse.Size = new System.Drawing.Size(320, 358);
			this.pnlUniverse.TabIndex = 21;
			// 
			// usrStockList
			// 
			this.usrStockList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.usrStockList.Location = new System.Drawing.Point(8, 22);
			this.usrStockList.Name = "usrStockList";
			this.usrStockList.Padding = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.usrStockList.Size = new System.Drawing.Size(312, 336);
			this.usrStockList.TabIndex = 15;
			this.usrStockList.StockChange += new DALNORIA.Vantage.AddIn.UsrStockList.StockChange_EventHandler(this.usrStockList_StockChange);
			// 
			// lblStocks
			// 
			this.lblStocks.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblStocks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblStocks.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblStocks.Location = new System.Drawing.Point(8, 0);
			this.lblStocks.Name = "lblStocks";
			this.lblStocks.Size = new System.Drawing.Size(312, 22);
			this.lblStocks.TabIndex = 16;
			this.lblStocks.Text = "Stock Lists";
			this.lblStocks.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.pnlSymbols);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlRight.Location = new System.Drawing.Point(320, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			this.pnlRight.Size = new System.Drawing.Size(446, 358);
			this.pnlRight.TabIndex = 20;
			// 
			// pnlSymbols
			// 
			this.pnlSymbols.Controls.Add(this.pnlIncExc);
			this.pnlSymbols.Controls.Add(this.pnlSymbolButtons);
			this.pnlSymbols.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSymbols.Location = new System.Drawing.Point(1, 0);
			this.pnlSymbols.Name = "pnlSymbols";
			this.pnlSymbols.Size = new System.Drawing.Size(445, 360);
			this.pnlSymbols.TabIndex = 19;
			// 
			// pnlIncExc
			// 
			this.pnlIncExc.Controls.Add(this.pnlIncludeStocks);
			this.pnlIncExc.Controls.Add(this.pnlExcludeStock);
			this.pnlIncExc.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlIncExc.Location = new System.Drawing.Point(211, 0);
			this.pnlIncExc.Name = "pnlIncExc";
			this.pnlIncExc.Padding = new System.Windows.Forms.Padding(0, 0, 8, 0);
			this.pnlIncExc.Size = new System.Drawing.Size(234, 360);
			this.pnlIncExc.TabIndex = 16;
			// 
			// pnlIncludeStocks
			// 
			this.pnlIncludeStocks.Controls.Add(this.lstInclude);
			this.pnlIncludeStocks.Controls.Add(this.pnlIncTotal);
			this.pnlIncludeStocks.Controls.Add(this.pnlIncLabel);
			this.pnlIncludeStocks.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlIncludeStocks.Location = new System.Drawing.Point(0, 0);
			this.pnlIncludeStocks.Name = "pnlIncludeStocks";
			this.pnlIncludeStocks.Size = new System.Drawing.Size(226, 176);
			this.pnlIncludeStocks.TabIndex = 19;
			// 
			// lstInclude
			// 
			this.lstInclude.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstInclude.Location = new System.Drawing.Point(0, 24);
			this.lstInclude.Name = "lstInclude";
			this.lstInclude.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstInclude.Size = new System.Drawing.Size(226, 121);
			this.lstInclude.TabIndex = 4;
			this.lstInclude.SelectedIndexChanged += new System.EventHandler(this.lstInclude_SelectedIndexChanged);
			this.lstInclude.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstInclude_KeyDown);
			// 
			// pnlIncTotal
			// 
			this.pnlIncTotal.Controls.Add(this.txtInc);
			this.pnlIncTotal.Controls.Add(this.Total);
			this.pnlIncTotal.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlIncTotal.Location = new System.Drawing.Point(0, 152);
			this.pnlIncTotal.Name = "pnlIncTotal";
			this.pnlIncTotal.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.pnlIncTotal.Size = new System.Drawing.Size(226, 24);
			this.pnlIncTotal.TabIndex = 17;
			// 
			// txtInc
			// 
			this.txtInc.BackColor = System.Drawing.SystemColors.Control;
			this.txtInc.Dock = System.Windows.Forms.DockStyle.Right;
			this.txtInc.Location = new System.Drawing.Point(175, 0);
			this.txtInc.Name = "txtInc";
			this.txtInc.ReadOnly = true;
			this.txtInc.Size = new System.Drawing.Size(49, 20);
			this.txtInc.TabIndex = 16;
			// 
			// Total
			// 
			this.Total.Dock = System.Windows.Forms.DockStyle.Left;
			this.Total.Location = new System.Drawing.Point(0, 0);
			this.Total.Name = "Total";
			this.Total.Size = new System.Drawing.Size(168, 24);
			this.Total.TabIndex = 15;
			this.Total.Text = "Total:";
			this.Total.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// pnlIncLabel
			// 
			this.pnlIncLabel.Controls.Add(this.label5);
			this.pnlIncLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlIncLabel.Location = new System.Drawing.Point(0, 0);
			this.pnlIncLabel.Name = "pnlIncLabel";
			this.pnlIncLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
			this.pnlIncLabel.Size = new System.Drawing.Size(226, 24);
			this.pnlIncLabel.TabIndex = 18;
			// 
			// label5
			// 
			this.label5.Dock = System.Windows.Forms.DockStyle.Top;
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(0, 2);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(226, 16);
			this.label5.TabIndex = 13;
			this.label5.Text = "Included Stocks";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlExcludeStock
			// 
			this.pnlExcludeStock.Controls.Add(this.lstExclude);
			this.pnlExcludeStock.Controls.Add(this.pnlExcTotal);
			this.pnlExcludeStock.Controls.Add(this.pnlExcLabel);
			this.pnlExcludeStock.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlExcludeStock.Location = new System.Drawing.Point(0, 184);
			this.pnlExcludeStock.Name = "pnlExcludeStock";
			this.pnlExcludeStock.Size = new System.Drawing.Size(226, 176);
			this.pnlExcludeStock.TabIndex = 20;
			// 
			// lstExclude
			// 
			this.lstExclude.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstExclude.Location = new System.Drawing.Point(0, 24);
			this.lstExclude.Name = "lstExclude";
			this.lstExclude.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstExclude.Size = new System.Drawing.Size(226, 121);
			this.lstExclude.TabIndex = 5;
			this.lstExclude.SelectedIndexChanged += new System.EventHandler(this.lstExclude_SelectedIndexChanged);
			this.lstExclude.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstExclude_KeyDown);
			// 
			// pnlExcTotal
			// 
			this.pnlExcTotal.Controls.Add(this.label10);
			this.pnlExcTotal.Controls.Add(this.txtExc);
			this.pnlExcTotal.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlExcTotal.Location = new System.Drawing.Point(0, 152);
			this.pnlExcTotal.Name = "pnlExcTotal";
			this.pnlExcTotal.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.pnlExcTotal.Size = new System.Drawing.Size(226, 24);
			this.pnlExcTotal.TabIndex = 19;
			// 
			// label10
			// 
			this.label10.Dock = System.Windows.Forms.DockStyle.Left;
			this.label10.Location = new System.Drawing.Point(0, 0);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(168, 24);
			this.label10.TabIndex = 17;
			this.label10.Text = "Total:   ";
			this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// txtExc
			// 
			this.txtExc.Dock = System.Windows.Forms.DockStyle.Right;
			this.txtExc.Location = new System.Drawing.Point(175, 0);
			this.txtExc.Name = "txtExc";
			this.txtExc.ReadOnly = true;
			this.txtExc.Size = new System.Drawing.Size(49, 20);
			this.txtExc.TabIndex = 18;
			// 
			// pnlExcLabel
			// 
			this.pnlExcLabel.Controls.Add(this.label7);
			this.pnlExcLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlExcLabel.Location = new System.Drawing.Point(0, 0);
			this.pnlExcLabel.Name = "pnlExcLabel";
			this.pnlExcLabel.Size = new System.Drawing.Size(226, 24);
			this.pnlExcLabel.TabIndex = 20;
			// 
			// label7
			// 
			this.label7.Dock = System.Windows.Forms.DockStyle.Top;
			this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label7.Location = new System.Drawing.Point(0, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(226, 16);
			this.label7.TabIndex = 14;
			this.label7.Text = "Excluded Stocks";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlSymbolButtons
			// 
			this.pnlSymbolButtons.Controls.Add(this.btnRemove);
			this.pnlSymbolButtons.Controls.Add(this.btnExclude);
			this.pnlSymbolButtons.Controls.Add(this.label11);
			this.pnlSymbolButtons.Controls.Add(this.txtSymbol);
			this.pnlSymbolButtons.Controls.Add(this.btnInclude);
			this.pnlSymbolButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlSymbolButtons.Location = new System.Drawing.Point(0, 0);
			this.pnlSymbolButtons.Name = "pnlSymbolButtons";
			this.pnlSymbolButtons.Size = new System.Drawing.Size(445, 360);
			this.pnlSymbolButtons.TabIndex = 17;
			// 
			// btnRemove
			// 
			this.btnRemove.Enabled = false;
			this.btnRemove.Location = new System.Drawing.Point(68, 175);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.Text = "<< Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnExclude
			// 
			this.btnExclude.Enabled = false;
			this.btnExclude.Location = new System.Drawing.Point(68, 142);
			this.btnExclude.Name = "btnExclude";
			this.btnExclude.Size = new System.Drawing.Size(75, 23);
			this.btnExclude.TabIndex = 2;
			this.btnExclude.Text = "Exclude ";
			this.btnExclude.Click += new System.EventHandler(this.btnExclude_Click);
			// 
			// label11
			// 
			this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label11.Location = new System.Drawing.Point(68, 60);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(75, 16);
			this.label11.TabIndex = 12;
			this.label11.Text = "Symbol";
			this.label11.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// txtSymbol
			// 
			this.txtSymbol.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtSymbol.Location = new System.Drawing.Point(68, 77);
			this.txtSymbol.Name = "txtSymbol";
			this.txtSymbol.Size = new System.Drawing.Size(75, 20);
			this.txtSymbol.TabIndex = 0;
			this.txtSymbol.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSymbol_KeyPress);
			this.txtSymbol.TextChanged += new System.EventHandler(this.txtSymbol_TextChanged);
			// 
			// btnInclude
			// 
			this.btnInclude.Enabled = false;
			this.btnInclude.Location = new System.Drawing.Point(68, 109);
			this.btnInclude.Name = "btnInclude";
			this.btnInclude.Size = new System.Drawing.Size(75, 24);
			this.btnInclude.TabIndex = 1;
			this.btnInclude.Text = "Include ";
			this.btnInclude.Click += new System.EventHandler(this.btnInclude_Click);
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnUniverseCancel);
			this.pnlButtons.Controls.Add(this.btnSaveAsU);
			this.pnlButtons.Controls.Add(this.btnUniverseNext);
			this.pnlButtons.Controls.Add(this.label13);
			this.pnlButtons.Controls.Add(this.btnSaveU);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 358);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Padding = new System.Windows.Forms.Padding(10, 0, 0, 3);
			this.pnlButtons.Size = new System.Drawing.Size(766, 39);
			this.pnlButtons.TabIndex = 18;
			// 
			// btnUniverseCancel
			// 
			this.btnUniverseCancel.Location = new System.Drawing.Point(401, 5);
			this.btnUniverseCancel.Name = "btnUniverseCancel";
			this.btnUniverseCancel.Size = new System.Drawing.Size(56, 33);
			this.btnUniverseCancel.TabIndex = 7;
			this.btnUniverseCancel.Text = "Close";
			this.btnUniverseCancel.Click += new System.EventHandler(this.btnUniverseCancel_Click);
			// 
			// btnSaveAsU
			// 
			this.btnSaveAsU.Location = new System.Drawing.Point(461, 5);
			this.btnSaveAsU.Name = "btnSaveAsU";
			this.btnSaveAsU.Size = new System.Drawing.Size(56, 33);
			this.btnSaveAsU.TabIndex = 8;
			this.btnSaveAsU.Text = "Save As";
			this.btnSaveAsU.Click += new System.EventHandler(this.btnSaveAs_Click);
			// 
			// btnUniverseNext
			// 
			this.btnUniverseNext.Location = new System.Drawing.Point(710, 5);
			this.btnUniverseNext.Name = "btnUniverseNext";
			this.btnUniverseNext.Size = new System.Drawing.Size(56, 33);
			this.btnUniverseNext.TabIndex = 10;
			this.btnUniverseNext.Text = "Next >";
			this.btnUniverseNext.Click += new System.EventHandler(this.btnUniverseNext_Click);
			// 
			// label13
			// 
			this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label13.Location = new System.Drawing.Point(326, 12);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(70, 17);
			this.label13.TabIndex = 6;
			this.label13.Text = "Step 1 of 3";
			// 
			// btnSaveU
			// 
			this.btnSaveU.Location = new System.Drawing.Point(521, 5);
			this.btnSaveU.Name = "btnSaveU";
			this.btnSaveU.Size = new System.Drawing.Size(56, 33);
			this.btnSaveU.TabIndex = 9;
			this.btnSaveU.Text = "Save";
			this.btnSaveU.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// tpCriteria
			// 
			this.tpCriteria.BackColor = System.Drawing.Color.Transparent;
			this.tpCriteria.Controls.Add(this.dataGridCriteria);
			this.tpCriteria.Controls.Add(this.pnlCriteria);
			this.tpCriteria.Controls.Add(this.pnlMiddleC);
			this.tpCriteria.Controls.Add(this.pnlButtonC);
			this.tpCriteria.Controls.Add(this.panel3);
			this.tpCriteria.Controls.Add(this.usrDataSelectCriteria);
			this.tpCriteria.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tpCriteria.Location = new System.Drawing.Point(4, 24);
			this.tpCriteria.Name = "tpCriteria";
			this.tpCriteria.Padding = new System.Windows.Forms.Padding(0, 0, 3, 3);
			this.tpCriteria.Size = new System.Drawing.Size(769, 400);
			this.tpCriteria.TabIndex = 4;
			this.tpCriteria.Text = "Criteria";
			this.tpCriteria.UseVisualStyleBackColor = true;
			this.tpCriteria.Visible = false;
			// 
			// dataGridCriteria
			// 
			this.dataGridCriteria.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
			this.dataGridCriteria.CaptionVisible = false;
			this.dataGridCriteria.DataMember = "";
			this.dataGridCriteria.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridCriteria.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridCriteria.Location = new System.Drawing.Point(321, 22);
			this.dataGridCriteria.Name = "dataGridCriteria";
			this.dataGridCriteria.ParentRowsBackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.dataGridCriteria.ParentRowsVisible = false;
			this.dataGridCriteria.RowHeadersVisible = false;
			this.dataGridCriteria.Size = new System.Drawing.Size(445, 254);
			this.dataGridCriteria.TabIndex = 0;
			this.dataGridCriteria.SizeChanged += new System.EventHandler(this.dataGridCriteria_SizeChanged);
			this.dataGridCriteria.CurrentCellChanged += new System.EventHandler(this.dataGridCriteria_CurrentCellChanged);
			this.dataGridCriteria.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dataGridCriteria_MouseMove);
			// 
			// pnlCriteria
			// 
			this.pnlCriteria.Controls.Add(this.label2);
			this.pnlCriteria.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlCriteria.Location = new System.Drawing.Point(321, 0);
			this.pnlCriteria.Name = "pnlCriteria";
			this.pnlCriteria.Size = new System.Drawing.Size(445, 22);
			this.pnlCriteria.TabIndex = 296;
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Left;
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(47, 22);
			this.label2.TabIndex = 157;
			this.label2.Text = "Criteria";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlMiddleC
			// 
			this.pnlMiddleC.Controls.Add(this.btnScreenMode);
			this.pnlMiddleC.Controls.Add(this.btnStockCount);
			this.pnlMiddleC.Controls.Add(this.pnlRefreshFillerC);
			this.pnlMiddleC.Controls.Add(this.txtStockCount);
			this.pnlMiddleC.Controls.Add(this.pnlFillerAdvC);
			this.pnlMiddleC.Controls.Add(this.txtCriteria);
			this.pnlMiddleC.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlMiddleC.Location = new System.Drawing.Point(321, 276);
			this.pnlMiddleC.Name = "pnlMiddleC";
			this.pnlMiddleC.Size = new System.Drawing.Size(445, 82);
			this.pnlMiddleC.TabIndex = 298;
			// 
			// btnScreenMode
			// 
			this.btnScreenMode.Dock = System.Windows.Forms.DockStyle.Left;
			this.btnScreenMode.Location = new System.Drawing.Point(0, 56);
			this.btnScreenMode.Name = "btnScreenMode";
			this.btnScreenMode.Size = new System.Drawing.Size(65, 26);
			this.btnScreenMode.TabIndex = 3;
			this.btnScreenMode.Text = "Advanced";
			this.btnScreenMode.Click += new System.EventHandler(this.btnScreenMode_Click);
			// 
			// btnStockCount
			// 
			this.btnStockCount.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnStockCount.Location = new System.Drawing.Point(230, 56);
			this.btnStockCount.Name = "btnStockCount";
			this.btnStockCount.Size = new System.Drawing.Size(140, 26);
			this.btnStockCount.TabIndex = 4;
			this.btnStockCount.Text = "Refresh Stock Count  >>";
			this.btnStockCount.Click += new System.EventHandler(this.btnStockCount_Click);
			// 
			// pnlRefreshFillerC
			// 
			this.pnlRefreshFillerC.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlRefreshFillerC.Location = new System.Drawing.Point(370, 56);
			this.pnlRefreshFillerC.Name = "pnlRefreshFillerC";
			this.pnlRefreshFillerC.Size = new System.Drawing.Size(15, 26);
			this.pnlRefreshFillerC.TabIndex = 200;
			// 
			// txtStockCount
			// 
			this.txtStockCount.Dock = System.Windows.Forms.DockStyle.Right;
			this.txtStockCount.Location = new System.Drawing.Point(385, 56);
			this.txtStockCount.Name = "txtStockCount";
			this.txtStockCount.ReadOnly = true;
			this.txtStockCount.Size = new System.Drawing.Size(60, 20);
			this.txtStockCount.TabIndex = 198;
			// 
			// pnlFillerAdvC
			// 
			this.pnlFillerAdvC.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFillerAdvC.Location = new System.Drawing.Point(0, 41);
			this.pnlFillerAdvC.Name = "pnlFillerAdvC";
			this.pnlFillerAdvC.Size = new System.Drawing.Size(445, 15);
			this.pnlFillerAdvC.TabIndex = 199;
			// 
			// txtCriteria
			// 
			this.txtCriteria.Dock = System.Windows.Forms.DockStyle.Top;
			this.txtCriteria.Location = new System.Drawing.Point(0, 0);
			this.txtCriteria.Multiline = true;
			this.txtCriteria.Name = "txtCriteria";
			this.txtCriteria.ReadOnly = true;
			this.txtCriteria.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtCriteria.Size = new System.Drawing.Size(445, 41);
			this.txtCriteria.TabIndex = 186;
			// 
			// pnlButtonC
			// 
			this.pnlButtonC.Controls.Add(this.btnCriteriaBack);
			this.pnlButtonC.Controls.Add(this.btnSaveC);
			this.pnlButtonC.Controls.Add(this.btnSaveAsC);
			this.pnlButtonC.Controls.Add(this.btnCriteriaCancel);
			this.pnlButtonC.Controls.Add(this.btnCriteriaNext);
			this.pnlButtonC.Controls.Add(this.label3);
			this.pnlButtonC.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtonC.Location = new System.Drawing.Point(321, 358);
			this.pnlButtonC.Name = "pnlButtonC";
			this.pnlButtonC.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.pnlButtonC.Size = new System.Drawing.Size(445, 39);
			this.pnlButtonC.TabIndex = 297;
			// 
			// btnCriteriaBack
			// 
			this.btnCriteriaBack.Location = new System.Drawing.Point(329, 5);
			this.btnCriteriaBack.Name = "btnCriteriaBack";
			this.btnCriteriaBack.Size = new System.Drawing.Size(56, 33);
			this.btnCriteriaBack.TabIndex = 8;
			this.btnCriteriaBack.Text = "< Back";
			this.btnCriteriaBack.Click += new System.EventHandler(this.btnCriteriaBack_Click);
			// 
			// btnSaveC
			// 
			this.btnSaveC.Location = new System.Drawing.Point(200, 5);
			this.btnSaveC.Name = "btnSaveC";
			this.btnSaveC.Size = new System.Drawing.Size(56, 33);
			this.btnSaveC.TabIndex = 7;
			this.btnSaveC.Text = "Save";
			this.btnSaveC.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnSaveAsC
			// 
			this.btnSaveAsC.Location = new System.Drawing.Point(140, 5);
			this.btnSaveAsC.Name = "btnSaveAsC";
			this.btnSaveAsC.Size = new System.Drawing.Size(56, 33);
			this.btnSaveAsC.TabIndex = 6;
			this.btnSaveAsC.Text = "Save As";
			this.btnSaveAsC.Click += new System.EventHandler(this.btnSaveAs_Click);
			// 
			// btnCriteriaCancel
			// 
			this.btnCriteriaCancel.Location = new System.Drawing.Point(80, 5);
			this.btnCriteriaCancel.Name = "btnCriteriaCancel";
			this.btnCriteriaCancel.Size = new System.Drawing.Size(56, 33);
			this.btnCriteriaCancel.TabIndex = 5;
			this.btnCriteriaCancel.Text = "Close";
			this.btnCriteriaCancel.Click += new System.EventHandler(this.btnCriteriaCancel_Click);
			// 
			// btnCriteriaNext
			// 
			this.btnCriteriaNext.Location = new System.Drawing.Point(389, 5);
			this.btnCriteriaNext.Name = "btnCriteriaNext";
			this.btnCriteriaNext.Size = new System.Drawing.Size(56, 33);
			this.btnCriteriaNext.TabIndex = 9;
			this.btnCriteriaNext.Text = "Next >";
			this.btnCriteriaNext.Click += new System.EventHandler(this.btnCriteriaNext_Click);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(5, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(70, 17);
			this.label3.TabIndex = 295;
			this.label3.Text = "Step 2 of 3";
			// 
			// panel3
			// 
			this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel3.Location = new System.Drawing.Point(312, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(9, 397);
			this.panel3.TabIndex = 299;
			// 
			// usrDataSelectCriteria
			// 
			this.usrDataSelectCriteria.Dock = System.Windows.Forms.DockStyle.Left;
			this.usrDataSelectCriteria.IsReports = false;
			this.usrDataSelectCriteria.IsScreens = true;
			this.usrDataSelectCriteria.Location = new System.Drawing.Point(0, 0);
			this.usrDataSelectCriteria.Name = "usrDataSelectCriteria";
			this.usrDataSelectCriteria.Size = new System.Drawing.Size(312, 397);
			this.usrDataSelectCriteria.TabIndex = 1;
			this.usrDataSelectCriteria.ItemSelected += new UsrDataItemList.ItemChange_EventHandler(this.usrDataSelectCriteria_ItemSelected);
			// 
			// tpLayout
			// 
			this.tpLayout.Controls.Add(this.pnlLayout);
			this.tpLayout.Controls.Add(this.pnlUpDwL);
			this.tpLayout.Controls.Add(this.pnlItemSymbol);
			this.tpLayout.Controls.Add(this.pnlButtonsL);
			this.tpLayout.Controls.Add(this.pnlFiller1L);
			this.tpLayout.Controls.Add(this.usrDataItemLayout);
			this.tpLayout.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tpLayout.Location = new System.Drawing.Point(4, 24);
			this.tpLayout.Name = "tpLayout";
			this.tpLayout.Padding = new System.Windows.Forms.Padding(0, 0, 3, 3);
			this.tpLayout.Size = new System.Drawing.Size(769, 400);
			this.tpLayout.TabIndex = 5;
			this.tpLayout.Text = "Layout";
			this.tpLayout.UseVisualStyleBackColor = true;
			this.tpLayout.Visible = false;
			// 
			// pnlLayout
			// 
			this.pnlLayout.Controls.Add(this.pnlItemsL);
			this.pnlLayout.Controls.Add(this.pnlTopL);
			this.pnlLayout.Controls.Add(this.pnlSortL);
			this.pnlLayout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlLayout.Location = new System.Drawing.Point(416, 0);
			this.pnlLayout.Name = "pnlLayout";
			this.pnlLayout.Size = new System.Drawing.Size(302, 362);
			this.pnlLayout.TabIndex = 311;

		    this.pnlItemsL.Controls.Add(this.lstRepItems);
		    this.pnlItemsL.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.pnlItemsL.Location = new System.Drawing.Point(0, 27);
		    this.pnlItemsL.Name = "pnlItemsL";
		    this.pnlItemsL.Size = new System.Drawing.Size(302, 127);
		    this.pnlItemsL.TabIndex = 306;

		    this.lstRepItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                this.colSymbol,
                                                                                this.colDescription});
		    this.lstRepItems.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.lstRepItems.FullRowSelect = true;
		    this.lstRepItems.HideSelection = false;
		    this.lstRepItems.Location = new System.Drawing.Point(0, 0);
		    this.lstRepItems.Name = "lstRepItems";
		    this.lstRepItems.Size = new System.Drawing.Size(302, 127);
		    this.lstRepItems.TabIndex = 3;
		    this.lstRepItems.UseCompatibleStateImageBehavior = false;
		    this.lstRepItems.View = System.Windows.Forms.View.Details;
		    this.lstRepItems.DoubleClick += new System.EventHandler(this.lstRepItems_DoubleClick);
		    this.lstRepItems.SelectedIndexChanged += new System.EventHandler(this.lstRepItems_SelectedIndexChanged);
		    
            this.colSymbol.Text = "Symbol";
            this.colSymbol.Width = 100;

		    this.colDescription.Text = "Description";
		    this.colDescription.Width = 320;

		    this.pnlTopL.Controls.Add(this.btnInsCriteria);
		    this.pnlTopL.Controls.Add(this.label6);
		    this.pnlTopL.Controls.Add(this.panel5);
		    this.pnlTopL.Dock = System.Windows.Forms.DockStyle.Top;
		    this.pnlTopL.Location = new System.Drawing.Point(0, 0);
		    this.pnlTopL.Name = "pnlTopL";
		    this.pnlTopL.Size = new System.Drawing.Size(302, 27);
		    this.pnlTopL.TabIndex = 305;

		    this.btnInsCriteria.Dock = System.Windows.Forms.DockStyle.Right;
		    this.btnInsCriteria.Location = new System.Drawing.Point(212, 5);
		    this.btnInsCriteria.Name = "btnInsCriteria";
		    this.btnInsCriteria.Size = new System.Drawing.Size(90, 22);
		    this.btnInsCriteria.TabIndex = 4;
		    this.btnInsCriteria.Text = "Insert Criteria";
		    this.btnInsCriteria.Click += new System.EventHandler(this.btnInsCriteria_Click);

		    this.label6.Dock = System.Windows.Forms.DockStyle.Left;
		    this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		    this.label6.Location = new System.Drawing.Point(0, 5);
		    this.label6.Name = "label6";
		    this.label6.Size = new System.Drawing.Size(90, 22);
		    this.label6.TabIndex = 3;
		    this.label6.Text = "Display Items";
		    
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
		    this.panel5.Location = new System.Drawing.Point(0, 0);
		    this.panel5.Name = "panel5";
		    this.panel5.Size = new System.Drawing.Size(302, 5);
		    this.panel5.TabIndex = 306;

		    this.pnlSortL.Controls.Add(this.pnlSortItemsL);
		    this.pnlSortL.Controls.Add(this.pnlSortOptions);
		    this.pnlSortL.Controls.Add(this.pnlOptionsL);
		    this.pnlSortL.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.pnlSortL.Location = new System.Drawing.Point(0, 154);
		    this.pnlSortL.Name = "pnlSortL";
		    this.pnlSortL.Size = new System.Drawing.Size(302, 208);
		    this.pnlSortL.TabIndex = 310;

		    this.pnlSortItemsL.Controls.Add(this.dataGridLayoutSort);
		    this.pnlSortItemsL.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.pnlSortItemsL.Location = new System.Drawing.Point(0, 48);
		    this.pnlSortItemsL.Name = "pnlSortItemsL";
		    this.pnlSortItemsL.Size = new System.Drawing.Size(302, 105);
		    this.pnlSortItemsL.TabIndex = 308;

		    this.dataGridLayoutSort.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
		    this.dataGridLayoutSort.CaptionVisible = false;
		    this.dataGridLayoutSort.DataMember = "";
		    this.dataGridLayoutSort.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.dataGridLayoutSort.HeaderForeColor = System.Drawing.SystemColors.ControlText;
		    this.dataGridLayoutSort.Location = new System.Drawing.Point(0, 0);
		    this.dataGridLayoutSort.Name = "dataGridLayoutSort";
		    this.dataGridLayoutSort.RowHeadersVisible = false;
		    this.dataGridLayoutSort.Size = new System.Drawing.Size(302, 105);
		    this.dataGridLayoutSort.TabIndex = 8;

		    this.pnlSortOptions.Controls.Add(this.btnAddToSort);
		    this.pnlSortOptions.Controls.Add(this.label9);
		    this.pnlSortOptions.Dock = System.Windows.Forms.DockStyle.Top;
		    this.pnlSortOptions.Location = new System.Drawing.Point(0, 0);
		    this.pnlSortOptions.Name = "pnlSortOptions";
		    this.pnlSortOptions.Size = new System.Drawing.Size(302, 48);
		    this.pnlSortOptions.TabIndex = 307;

		    this.btnAddToSort.ForeColor = System.Drawing.Color.Transparent;
		    this.btnAddToSort.Image = DALNORIA.Vantage.AddIn.Properties.Resources.ItemAddDown;
		    this.btnAddToSort.Location = new System.Drawing.Point(130, 5);
		    this.btnAddToSort.Name = "btnAddToSort";
		    this.btnAddToSort.Size = new System.Drawing.Size(40, 40);
		    this.btnAddToSort.TabIndex = 7;
		    this.btnAddToSort.Click += new System.EventHandler(this.btnAddToSort_Click);

		    this.label9.Location = new System.Drawing.Point(5, 16);
		    this.label9.Name = "label9";
		    this.label9.Size = new System.Drawing.Size(72, 17);
		    this.label9.TabIndex = 5;
		    this.label9.Text = "Sort Options";
		    
            this.pnlOptionsL.Controls.Add(this.groupBox1);
		    this.pnlOptionsL.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.pnlOptionsL.Location = new System.Drawing.Point(0, 153);
		    this.pnlOptionsL.Name = "pnlOptionsL";
		    this.pnlOptionsL.Size = new System.Drawing.Size(302, 55);
		    this.pnlOptionsL.TabIndex = 309;
		    this.groupBox1.Controls.Add(this.btnRefreshActiveCell);
			this.groupBox1.Controls.Add(this.txtTargetCell);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.cmbNumRows);
			this.groupBox1.Controls.Add(this.cmbTop);
			this.groupBox1.Location = new System.Drawing.Point(0, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(302, 48);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Options";
			// 
			// btnRefreshActiveCell
			// 
			this.btnRefreshActiveCell.FlatAppearance.BorderSize = 0;
			this.btnRefreshActiveCell.Image = DALNORIA.Vantage.AddIn.Properties.Resources.TargetCellRefresh;
			this.btnRefreshActiveCell.Location = new System.Drawing.Point(267, 19);
			this.btnRefreshActiveCell.Name = "btnRefreshActiveCell";
			this.btnRefreshActiveCell.Size = new System.Drawing.Size(22, 22);
			this.btnRefreshActiveCell.TabIndex = 4;
			this.btnRefreshActiveCell.Click += new System.EventHandler(this.btnRefreshActiveCell_Click);
			// 
			// txtTargetCell
			// 
			this.txtTargetCell.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtTargetCell.Location = new System.Drawing.Point(224, 20);
			this.txtTargetCell.Name = "txtTargetCell";
			this.txtTargetCell.Size = new System.Drawing.Size(40, 20);
			this.txtTargetCell.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(152, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Target Cell";
			// 
			// cmbNumRows
			// 
			this.cmbNumRows.Location = new System.Drawing.Point(72, 20);
			this.cmbNumRows.Maximum = new decimal(new int[] {
																2000,
																0,
																0,
																0});
			this.cmbNumRows.Name = "cmbNumRows";
			this.cmbNumRows.Size = new System.Drawing.Size(56, 20);
			this.cmbNumRows.TabIndex = 1;
			this.cmbNumRows.Value = new decimal(new int[] {
															  10,
															  0,
															  0,
															  0});
			// 
			// cmbTop
			// 
			this.cmbTop.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTop.Items.AddRange(new object[] {
														"All",
														"Top",
														"Top %"});
			this.cmbTop.Location = new System.Drawing.Point(8, 20);
			this.cmbTop.Name = "cmbTop";
			this.cmbTop.Size = new System.Drawing.Size(56, 21);
			this.cmbTop.TabIndex = 0;
			this.cmbTop.SelectedIndexChanged += new System.EventHandler(this.cmbTop_SelectedIndexChanged);
			// 
			// pnlUpDwL
			// 
			this.pnlUpDwL.Controls.Add(this.btnDataItemsDown);
			this.pnlUpDwL.Controls.Add(this.btnDataItemsUp);
			this.pnlUpDwL.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlUpDwL.Location = new System.Drawing.Point(718, 0);
			this.pnlUpDwL.Name = "pnlUpDwL";
			this.pnlUpDwL.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.pnlUpDwL.Size = new System.Drawing.Size(48, 362);
			this.pnlUpDwL.TabIndex = 314;
			// 
			// btnDataItemsDown
			// 
			this.btnDataItemsDown.ForeColor = System.Drawing.Color.Transparent;
			this.btnDataItemsDown.Image = DALNORIA.Vantage.AddIn.Properties.Resources.ItemMoveDown;
			this.btnDataItemsDown.Location = new System.Drawing.Point(5, 96);
			this.btnDataItemsDown.Name = "btnDataItemsDown";
			this.btnDataItemsDown.Size = new System.Drawing.Size(40, 40);
			this.btnDataItemsDown.TabIndex = 6;
			this.btnDataItemsDown.Click += new System.EventHandler(this.btnDataItemsDown_Click);
			// 
			// btnDataItemsUp
			// 
			this.btnDataItemsUp.ForeColor = System.Drawing.Color.Transparent;
			this.btnDataItemsUp.Image = DALNORIA.Vantage.AddIn.Properties.Resources.ItemMoveUp;
			this.btnDataItemsUp.Location = new System.Drawing.Point(5, 44);
			this.btnDataItemsUp.Name = "btnDataItemsUp";
			this.btnDataItemsUp.Size = new System.Drawing.Size(40, 40);
			this.btnDataItemsUp.TabIndex = 5;
			this.btnDataItemsUp.Click += new System.EventHandler(this.btnDataItemsUp_Click);
			// 
			// pnlItemSymbol
			// 
			this.pnlItemSymbol.Controls.Add(this.btnRemoveItem);
			this.pnlItemSymbol.Controls.Add(this.btnAddItem);
			this.pnlItemSymbol.Controls.Add(this.label8);
			this.pnlItemSymbol.Controls.Add(this.txtItemSymbol);
			this.pnlItemSymbol.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlItemSymbol.Location = new System.Drawing.Point(321, 0);
			this.pnlItemSymbol.Name = "pnlItemSymbol";
			this.pnlItemSymbol.Size = new System.Drawing.Size(95, 362);
			this.pnlItemSymbol.TabIndex = 312;
			// 
			// btnRemoveItem
			// 
			this.btnRemoveItem.Enabled = false;
			this.btnRemoveItem.Location = new System.Drawing.Point(10, 99);
			this.btnRemoveItem.Name = "btnRemoveItem";
			this.btnRemoveItem.Size = new System.Drawing.Size(75, 23);
			this.btnRemoveItem.TabIndex = 2;
			this.btnRemoveItem.Text = "<< Remove";
			this.btnRemoveItem.Click += new System.EventHandler(this.btnRemoveItem_Click);
			// 
			// btnAddItem
			// 
			this.btnAddItem.Enabled = false;
			this.btnAddItem.Location = new System.Drawing.Point(10, 71);
			this.btnAddItem.Name = "btnAddItem";
			this.btnAddItem.Size = new System.Drawing.Size(75, 22);
			this.btnAddItem.TabIndex = 1;
			this.btnAddItem.Text = "Add >>";
			this.btnAddItem.Click += new System.EventHandler(this.btnAddItem_Click);
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point(5, 22);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(80, 16);
			this.label8.TabIndex = 303;
			this.label8.Text = "Item Symbol";
			// 
			// txtItemSymbol
			// 
			this.txtItemSymbol.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtItemSymbol.Location = new System.Drawing.Point(5, 49);
			this.txtItemSymbol.Name = "txtItemSymbol";
			this.txtItemSymbol.Size = new System.Drawing.Size(85, 20);
			this.txtItemSymbol.TabIndex = 0;
			this.txtItemSymbol.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtItemSymbol_KeyPress);
			this.txtItemSymbol.TextChanged += new System.EventHandler(this.txtItemSymbol_TextChanged);
			// 
			// pnlButtonsL
			// 
			this.pnlButtonsL.Controls.Add(this.btnSaveAsL);
			this.pnlButtonsL.Controls.Add(this.btnLayoutBack);
			this.pnlButtonsL.Controls.Add(this.btnRun);
			this.pnlButtonsL.Controls.Add(this.btnLayoutCancel);
			this.pnlButtonsL.Controls.Add(this.btnSaveL);
			this.pnlButtonsL.Controls.Add(this.label4);
			this.pnlButtonsL.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtonsL.Location = new System.Drawing.Point(321, 362);
			this.pnlButtonsL.Name = "pnlButtonsL";
			this.pnlButtonsL.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.pnlButtonsL.Size = new System.Drawing.Size(445, 35);
			this.pnlButtonsL.TabIndex = 313;
			// 
			// btnSaveAsL
			// 
			this.btnSaveAsL.Location = new System.Drawing.Point(140, 1);
			this.btnSaveAsL.Name = "btnSaveAsL";
			this.btnSaveAsL.Size = new System.Drawing.Size(56, 33);
			this.btnSaveAsL.TabIndex = 12;
			this.btnSaveAsL.Text = "Save As";
			this.btnSaveAsL.Click += new System.EventHandler(this.btnSaveAs_Click);
			// 
			// btnLayoutBack
			// 
			this.btnLayoutBack.Location = new System.Drawing.Point(329, 1);
			this.btnLayoutBack.Name = "btnLayoutBack";
			this.btnLayoutBack.Size = new System.Drawing.Size(56, 33);
			this.btnLayoutBack.TabIndex = 14;
			this.btnLayoutBack.Text = "< Back";
			this.btnLayoutBack.Click += new System.EventHandler(this.btnLayoutBack_Click);
			// 
			// btnRun
			// 
			this.btnRun.Location = new System.Drawing.Point(389, 1);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(56, 33);
			this.btnRun.TabIndex = 15;
			this.btnRun.Text = "Run";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// btnLayoutCancel
			// 
			this.btnLayoutCancel.Location = new System.Drawing.Point(80, 1);
			this.btnLayoutCancel.Name = "btnLayoutCancel";
			this.btnLayoutCancel.Size = new System.Drawing.Size(56, 33);
			this.btnLayoutCancel.TabIndex = 11;
			this.btnLayoutCancel.Text = "Close";
			this.btnLayoutCancel.Click += new System.EventHandler(this.btnLayoutCancel_Click);
			// 
			// btnSaveL
			// 
			this.btnSaveL.Location = new System.Drawing.Point(200, 1);
			this.btnSaveL.Name = "btnSaveL";
			this.btnSaveL.Size = new System.Drawing.Size(56, 33);
			this.btnSaveL.TabIndex = 13;
			this.btnSaveL.Text = "Save";
			this.btnSaveL.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(5, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(70, 16);
			this.label4.TabIndex = 295;
			this.label4.Text = "Step 3 of 3";
			// 
			// pnlFiller1L
			// 
			this.pnlFiller1L.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlFiller1L.Location = new System.Drawing.Point(312, 0);
			this.pnlFiller1L.Name = "pnlFiller1L";
			this.pnlFiller1L.Size = new System.Drawing.Size(9, 397);
			this.pnlFiller1L.TabIndex = 304;
			// 
			// usrDataItemLayout
			// 
			this.usrDataItemLayout.Dock = System.Windows.Forms.DockStyle.Left;
			this.usrDataItemLayout.IsReports = false;
			this.usrDataItemLayout.IsScreens = true;
			this.usrDataItemLayout.Location = new System.Drawing.Point(0, 0);
			this.usrDataItemLayout.Name = "usrDataItemLayout";
			this.usrDataItemLayout.Size = new System.Drawing.Size(312, 397);
			this.usrDataItemLayout.TabIndex = 16;
			this.usrDataItemLayout.ItemSelected += new UsrDataItemList.ItemChange_EventHandler(this.usrDataItemLayout_ItemSelected);
			this.usrDataItemLayout.ItemChange += new UsrDataItemList.ItemChange_EventHandler(this.usrDataItemLayout_ItemChange);
			this.usrDataItemLayout.CalcRenamed += new UsrDataItemList.CalcRenamed_EventHandler(this.usrDataItemLayout_CalcRenamed);
			// 
			// FrmScreenBuilder
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(777, 428);
			this.Controls.Add(this.tabScreenBuilder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FrmScreenBuilder";
			this.ShowInTaskbar = false;
			this.Text = "Screen Builder";
			this.Closed += new System.EventHandler(this.FrmScreenBuilder_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmScreenBuilder_Closing);
			this.Load += new System.EventHandler(this.FrmScreenBuilder_Load);
			this.tabScreenBuilder.ResumeLayout(false);
			this.tpUniverse.ResumeLayout(false);
			this.pnlUniverse.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.pnlSymbols.ResumeLayout(false);
			this.pnlIncExc.ResumeLayout(false);
			this.pnlIncludeStocks.ResumeLayout(false);
			this.pnlIncTotal.ResumeLayout(false);
			this.pnlIncTotal.PerformLayout();
			this.pnlIncLabel.ResumeLayout(false);
			this.pnlExcludeStock.ResumeLayout(false);
			this.pnlExcTotal.ResumeLayout(false);
			this.pnlExcTotal.PerformLayout();
			this.pnlExcLabel.ResumeLayout(false);
			this.pnlSymbolButtons.ResumeLayout(false);
			this.pnlSymbolButtons.PerformLayout();
			this.pnlButtons.ResumeLayout(false);
			this.tpCriteria.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridCriteria)).EndInit();
			this.pnlCriteria.ResumeLayout(false);
			this.pnlMiddleC.ResumeLayout(false);
			this.pnlMiddleC.PerformLayout();
			this.pnlButtonC.ResumeLayout(false);
			this.tpLayout.ResumeLayout(false);
			this.pnlLayout.ResumeLayout(false);
			this.pnlItemsL.ResumeLayout(false);
			this.pnlTopL.ResumeLayout(false);
			this.pnlSortL.ResumeLayout(false);
			this.pnlSortItemsL.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridLayoutSort)).EndInit();
			this.pnlSortOptions.ResumeLayout(false);
			this.pnlOptionsL.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cmbNumRows)).EndInit();
			this.pnlUpDwL.ResumeLayout(false);
			this.pnlItemSymbol.ResumeLayout(false);
			this.pnlItemSymbol.PerformLayout();
			this.pnlButtonsL.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
        
		#region Form Events
		private void FrmScreenBuilder_Load(object sender, System.EventArgs e)
		{	
			// This check only warns; loading carries on even when the database layer reports it is
			// not initialized.
			if(!VantageData.VantageDB.Initialized)
			{
				MessageBox.Show("VELTETRA Vantage is not yet initialized. Please wait", "VELTETRA Vantage - Screen Builder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}

			try 
            {
				txtItemSymbol.Text = XL.GetSelectedSymbols();				

				// Any exception from InitializeForm, for example a malformed stored screen in
				// ReadScreenData, lands in the catch below. formLoaded then stays false and the
				// completion handler is never attached.
				InitializeForm();
                txtInc.Text = lstInclude.Items.Count.ToString();
                txtExc.Text = lstExclude.Items.Count.ToString();
				formLoaded = true;
                
                // Attached only after a successful initialization; Dispose removes it.
                ScreenBuilder.Screen.RunScreenCompleted += new System.EventHandler(Screen_RunScreenCompleted);  
			}
			catch( Exception ex)
			{
				MessageBox.Show("Error Initializing Screen Builder" + Environment.NewLine + ex.Message, "VELTETRA Vantage - Screen Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Turns white pixels transparent in the four image buttons; the cast assumes each Image is
		/// a Bitmap.
		/// </summary>
		private void MakeButtonImagesTransparent()
		{
			Button[] buttons = new Button[] {btnDataItemsUp, btnDataItemsDown, btnAddToSort, btnRefreshActiveCell};
			
			foreach(Button button in buttons)
			{
				if(button.Image != null)
				{
					((System.Drawing.Bitmap) button.Image).MakeTransparent(Color.White);
				}
			}
		}

		/// <summary>
		/// The order of steps matters. The grid handle must exist before binding, the tables are
		/// bound before stored data is read, AllowNew is turned off once a row exists, and the
		/// header offset is measured from cell (0,0), which needs a row. m_iScreenMode is reset to
		/// 0 first so that ReadScreenData can raise it to 1 when a stored row uses OR.
		/// </summary>
		public void InitializeForm()
		{
			m_iScreenMode = 0;
			MakeButtonImagesTransparent();
			// Mono sets a grid's CurrentCell only once its window exists; the criteria tab is not shown yet.
			IntPtr criteriaHandle = dataGridCriteria.Handle;
			
			// bind hard-coded tables
			BindCriteriaDataGrid();
			BindSortOptionDataGrid();

			// read stored data
			if(screenData != null)
			{
				ReadScreenData();
			}
			// Rows are only added through InsertNewCriteriaRow, never by the grid's blank new-row
			// line. Set after the first row is in: Mono's grid, bound to an empty list without that
			// line, fails to move to the first row and then ignores every cell edit.
			((DataTable)dataGridCriteria.DataSource).DefaultView.AllowNew = false;

			// BindCriteriaDataGrid or ReadScreenData has always added at least one criteria row by
			// this point, so cell (0,0) exists.
			headerWidthCriteria = dataGridCriteria.GetCellBounds(0, 0).X;
			headerWidthSort = dataGridCriteria.GetCellBounds(0, 0).X;

			// The mode toggle that follows runs with formLoaded false, so it flips the mode
			// without prompting. A stored OR (mode 1 from ReadScreenData) becomes 0, which shows
			// the AND/OR column and labels the button "Simple". Otherwise 0 becomes 1, which hides
			// the column and labels the button "Advanced". The toggle also sizes the criteria
			// grid.
			SizeSortOptionGrid(dataGridLayoutSort.TableStyles[0]);

			// special initialization for Advanced Mode
            btnScreenMode_Click();
			// A new screen, or a stored one with no layout rows, starts with SYMBOL and CONAME as
			// display items. Each goes through the shared symbol box and btnAddItem_Click's
			// validation.
			if(lstRepItems.Items.Count == 0)
			{
				txtItemSymbol.Text = "SYMBOL";
				btnAddItem_Click();
				txtItemSymbol.Text = "CONAME";
				btnAddItem_Click();
			}
			
			// The default "All" keeps cmbNumRows disabled, matching cmbTop_SelectedIndexChanged.
			if(cmbTop.SelectedItem == null) cmbTop.SelectedIndex = 0;

			if(cmbTop.SelectedIndex == 0) cmbNumRows.Enabled = false;

			txtTargetCell.Text = XL.ActiveCellAddress;

			txtSymbol.Select();
			txtSymbol.Focus();
			// The tooltip must exist before the SetToolTip calls below and before
			// dataGridCriteria_MouseMove uses it.
			CreateToolTip();

			toolTip1.SetToolTip(this.btnInsCriteria, "Insert criteria data items into the layout");
			toolTip1.SetToolTip(this.btnRefreshActiveCell, "Refresh Target Cell");
		}

		/// <summary>
		/// Trims spaces and any trailing commas, so " AAA,BBB,, " becomes "AAA,BBB". Setting the
		/// text enables Include and Exclude through txtSymbol_TextChanged.
		/// </summary>
		public void SetInputStockSymbols(string szInputSymbols)
		{
			txtSymbol.Text = szInputSymbols.Trim().TrimEnd(',');
		}

		System.Windows.Forms.ToolTip toolTip1;

		/// <summary>
		/// The tooltip appears after 500 ms, stays 6 seconds, and shows even when the form is
		/// inactive.
		/// </summary>
		private void CreateToolTip()
		{
			toolTip1 = new ToolTip();
			toolTip1.AutoPopDelay = 6000;
			toolTip1.InitialDelay = 500;
			toolTip1.ReshowDelay = 500;
			toolTip1.ShowAlways = true;
		}

		/// <summary>
		/// Copies the chosen item's symbol into the layout symbol box without adding it. Data
		/// dictionary items are copied only when IsUsedInScreens is set; calc items are always
		/// copied.
		/// </summary>
		private void usrDataItemLayout_ItemChange(object sender, object itemSelected)
		{
			if(itemSelected != null)
			{
				if(itemSelected is DataDictItem)
				{
					DataDictItem selectedItem = itemSelected as DataDictItem;
					
					if(selectedItem.IsUsedInScreens)
					{
						txtItemSymbol.Text = selectedItem.Symbol;
					}
				}

				if(itemSelected is CalcItem)
				{
					CalcItem selectedCalcItem = itemSelected as CalcItem;
					
					txtItemSymbol.Text = selectedCalcItem.Symbol;					
				}
			}
		}

		/// <summary>
		/// Writes the picked symbol into the criteria grid's current cell, using the same
		/// IsUsedInScreens filter as the layout tree.
		/// </summary>
		private void usrDataSelectCriteria_ItemSelected(object sender, object itemSelected)
		{
			if(itemSelected!=null)
			{
				if(itemSelected is DataDictItem)
				{
					DataDictItem selectedItem = itemSelected as DataDictItem;
					
					if(selectedItem.IsUsedInScreens)
					{
						InsertItemToCurCell(selectedItem.Symbol);
					}
				}

				if(itemSelected is CalcItem)
				{
					CalcItem selectedCalcItem = itemSelected as CalcItem;
					
					InsertItemToCurCell(selectedCalcItem.Symbol);					
				}
			}
		}

		/// <summary>
		/// Adds whatever txtItemSymbol holds at that moment; usrDataItemLayout_ItemChange fills
		/// that box from the tree.
		/// </summary>
		private void usrDataItemLayout_ItemSelected(object sender, object itemSelected)
		{
			btnAddItem_Click();
     	}
		
		/// <summary>
		/// After a calc is renamed, the symbol box takes the calc's new Name.
		/// </summary>
		private void usrDataItemLayout_CalcRenamed(object sender, object calcRenamed)
		{
			if(calcRenamed != null)
			{
				if(calcRenamed is CalcItem)
				{
					CalcItem ccItem = calcRenamed as CalcItem;

					txtItemSymbol.Text = ccItem.Name;					
				}
			}
		}
		

		#endregion

		#region Private Methods
		/// <summary>
		/// Only the text columns (Item 1 and Item 2) accept a symbol; combo and button cells are
		/// left alone. The style's column index is used directly as the DataTable column index,
		/// which holds because CreateCriteriaTableStyle adds the styles in the table's column
		/// order.
		/// </summary>
		private void InsertItemToCurCell(string sItemSymbol)
		{
			int col = dataGridCriteria.CurrentCell.ColumnNumber;
			int row = dataGridCriteria.CurrentCell.RowNumber;

			if(dataGridCriteria.TableStyles[0].GridColumnStyles[col] is DataGridTextColumn)
			{
				DataTable dt = (DataTable)dataGridCriteria.DataSource;
				DataRow dr = dt.Rows[row];

				dr[col] = sItemSymbol;
				dt.AcceptChanges();
			}
		}

		/// <summary>
		/// The table name must equal the style's MappingName, "CriteriaSelection", for the custom
		/// columns to apply. RelOps and LogicalOps hold combo positions. DeleteRow and InsertRow
		/// hold the "x" and "+" marks, and only the last row carries "+".
		/// </summary>
		private void BindCriteriaDataGrid()
		{
			DataTable tableSelection = new DataTable("CriteriaSelection");			
			tableSelection.Columns.Add(new DataColumn("Criteria1", typeof(string)));
			tableSelection.Columns.Add(new DataColumn("RelOps", typeof(int)));
			tableSelection.Columns.Add(new DataColumn("Criteria2", typeof(string)));
			tableSelection.Columns.Add(new DataColumn("LogicalOps", typeof(int)));
			tableSelection.Columns.Add(new DataColumn("DeleteRow"));
			tableSelection.Columns.Add(new DataColumn("InsertRow"));			
						
			dataGridCriteria.DataSource = tableSelection;
			dataGridCriteria.TableStyles.Add(CreateCriteriaTableStyle());
            // With no stored screen the grid starts with one blank row; otherwise ReadScreenData
            // fills it.
            if(screenData == null)InsertNewCriteriaRow(-1);
        }

		/// <summary>
		/// Follows the same pattern as the criteria grid. SortOrders holds a combo position (0 ASC,
		/// 1 DESC), and a new screen starts sorted by CONAME.
		/// </summary>
		private void BindSortOptionDataGrid()
		{
			DataTable tableSelection = new DataTable("SortOption");			
			tableSelection.Columns.Add(new DataColumn("SortItem", typeof(string)));
			tableSelection.Columns.Add(new DataColumn("SortOrders", typeof(int)));
			tableSelection.Columns.Add(new DataColumn("DeleteRow"));
						
			dataGridLayoutSort.DataSource = tableSelection;
			tableSelection.DefaultView.AllowNew = false;
			dataGridLayoutSort.TableStyles.Add(CreateSortOptionTableStyle());
            if(screenData == null)InsertNewSortOptionRow(null);
        }

		/// <summary>
		/// Builds six column styles in the same order as the DataTable columns. Both item columns
		/// uppercase typed text and report edits through CriteriaChanged, which keeps the formula
		/// text current. The two button columns route clicks to DeleteCriteriaRow_Click and
		/// InsertCriteriaRow_Click.
		/// </summary>
		private DataGridTableStyle CreateCriteriaTableStyle()
		{
			DataGridTableStyle ts1 = new DataGridTableStyle();
			ts1.MappingName = "CriteriaSelection";
							
			DataGridTextColumn tbCell = new DataGridTextColumn();
			tbCell.MappingName = "Criteria1";
			tbCell.NullText = "";
			tbCell.TextBox.CharacterCasing = CharacterCasing.Upper;
			tbCell.HeaderText = "Item 1";
			tbCell.GotoItemDefinition += new DALNORIA.Vantage.AddIn.DataGridTextColumn.GotoItemDefinition_EventHandler(dtCriteria_GotoItemDefinition);
			tbCell.CriteriaChanged += new DALNORIA.Vantage.AddIn.DataGridTextColumn.LostFocus_EventHandler(dtCriteria_CriteriaChanged);
						         
			// The chosen position is stored in RelOps; ConstructCriteria maps positions 0 to 5
			// back to these operators in this order.
			DataGridComboBoxColumn coCell = new DataGridComboBoxColumn(">,<,=,>=,<=,<>,");
			coCell.MappingName = "RelOps";
			coCell.HeaderText = "Comp Op";
			coCell.CriteriaChanged += new DALNORIA.Vantage.AddIn.DataGridComboBoxColumn.SelectedIndexChanged_EventHandler(dtCriteria_CriteriaChanged);
						
			DataGridTextColumn tbCell2 = new DataGridTextColumn();
			tbCell2.MappingName = "Criteria2";
			tbCell2.NullText = "";
			tbCell2.TextBox.CharacterCasing = CharacterCasing.Upper;
			tbCell2.HeaderText = "Item 2";	
			tbCell2.GotoItemDefinition += new DALNORIA.Vantage.AddIn.DataGridTextColumn.GotoItemDefinition_EventHandler(dtCriteria_GotoItemDefinition);
			tbCell2.CriteriaChanged += new DALNORIA.Vantage.AddIn.DataGridTextColumn.LostFocus_EventHandler(dtCriteria_CriteriaChanged);
						         
			DataGridComboBoxColumn coCell2 = new DataGridComboBoxColumn("AND,OR,");
			coCell2.MappingName = "LogicalOps";
			coCell2.HeaderText = "AND/OR";
			coCell2.CriteriaChanged += new DALNORIA.Vantage.AddIn.DataGridComboBoxColumn.SelectedIndexChanged_EventHandler(dtCriteria_CriteriaChanged);
			
			DataGridButtonColumn buCell = new DataGridButtonColumn();
			buCell.Click += new DALNORIA.Vantage.AddIn.DataGridButtonColumn.ButtonColumnClickHandler(DeleteCriteriaRow_Click);
			buCell.MappingName = "DeleteRow";		
			buCell.HeaderText = "Del";
						
			DataGridButtonColumn buCell2 = new DataGridButtonColumn();
			buCell2.Click += new DALNORIA.Vantage.AddIn.DataGridButtonColumn.ButtonColumnClickHandler(InsertCriteriaRow_Click);
			buCell2.MappingName = "InsertRow";		
			buCell2.HeaderText = "Ins";
						
			ts1.GridColumnStyles.Add(tbCell);
			ts1.GridColumnStyles.Add(coCell);
			ts1.GridColumnStyles.Add(tbCell2);
			ts1.GridColumnStyles.Add(coCell2);
			ts1.GridColumnStyles.Add(buCell);
			ts1.GridColumnStyles.Add(buCell2);

			return ts1;
		}
		
		/// <summary>
		/// The item text box is disabled, so sort items come only from btnAddToSort_Click. Order
		/// positions 0 and 1 become ASC and DESC in ConstructOrder.
		/// </summary>
		private DataGridTableStyle CreateSortOptionTableStyle()
		{
			DataGridTableStyle ts1 = new DataGridTableStyle();
			ts1.MappingName = "SortOption";
			
			DataGridTextColumn tbCell = new DataGridTextColumn();
			tbCell.MappingName = "SortItem";
			tbCell.Width = 160;
			tbCell.NullText = "";
			tbCell.TextBox.CharacterCasing = CharacterCasing.Upper;
			tbCell.TextBox.Enabled = false;
			tbCell.HeaderText = "Item";
			tbCell.GotoItemDefinition += new DALNORIA.Vantage.AddIn.DataGridTextColumn.GotoItemDefinition_EventHandler(dtLayout_GotoItemDefinition);
			tbCell.CriteriaChanged += new DALNORIA.Vantage.AddIn.DataGridTextColumn.LostFocus_EventHandler(dtCriteria_CriteriaChanged);

			DataGridComboBoxColumn coCell = new DataGridComboBoxColumn("ASC, DESC,");			
			coCell.MappingName = "SortOrders";
			coCell.HeaderText = "Order";
			coCell.CriteriaChanged += new DALNORIA.Vantage.AddIn.DataGridComboBoxColumn.SelectedIndexChanged_EventHandler(dtCriteria_CriteriaChanged);
                           			
			DataGridButtonColumn buCell = new DataGridButtonColumn();
			buCell.Click += new DALNORIA.Vantage.AddIn.DataGridButtonColumn.ButtonColumnClickHandler(DeleteSortOptionRow_Click);
			buCell.MappingName = "DeleteRow";		
			buCell.HeaderText = "Del";

			ts1.GridColumnStyles.Add(tbCell);		
			ts1.GridColumnStyles.Add(coCell);
			ts1.GridColumnStyles.Add(buCell);

			return ts1;
		}

		/// <summary>
		/// InsertNewCriteriaRow adds a row only when the clicked row is the last one and both its
		/// items are filled; the formula text is then refreshed.
		/// </summary>
		private void InsertCriteriaRow_Click(ButtonColumnEventArgs e)
		{
			InsertNewCriteriaRow(e.Row);
			SetCriteriaFormulaText();
		}

		private void dtCriteria_CriteriaChanged()
		{
			SetCriteriaFormulaText();
		}

		/// <summary>
		/// After the delete, the last remaining row gets the "+" mark back, because the removed row
		/// may have carried it.
		/// </summary>
		private void DeleteCriteriaRow_Click(ButtonColumnEventArgs e)
		{
			DeleteCriteriaRow(e.Row);
			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;
			DataRow dr = drc[drc.Count-1];
			dr["InsertRow"] = "+";
			SetCriteriaFormulaText();
		}

		private void InsertSortOptionRow_Click(ButtonColumnEventArgs e)
		{
		}

		private void DeleteSortOptionRow_Click(ButtonColumnEventArgs e)
		{
			DeleteSortOptionRow(e.Row);
		}

		/// <summary>
		/// Loads a stored screen from the five tables of screenData: 0 definition, 1 universe, 2
		/// layout, 3 criteria, 4 sort. This is the same order in which GetSaveXml writes its
		/// sections. Invalid criteria items are reported one by one but still loaded, so they can
		/// be corrected in the grid.
		/// </summary>
		private void ReadScreenData()
		{
			int i, count;

			DataTable dtCriteria = (DataTable)dataGridCriteria.DataSource;
			DataTable dt;

			dt = screenData.Tables[3]; // read criteria
			DataRowCollection drDt = dtCriteria.Rows;
			DataRowCollection drCriteria = dt.Rows;
			count = drCriteria.Count;

			string token1, token3, item1Type, item2Type;
			DataRow dr;
			string errMsg;
			for(i=0; i<count; i++)
			{				
				dr = dtCriteria.NewRow();

				token1 = (string) drCriteria[i].ItemArray.GetValue(0);
				token3 = (string) drCriteria[i].ItemArray.GetValue(2);
                // Both types stay "Int32" when ValidateCriteriaItem accepts a quoted literal,
                // because that path returns without setting the type.
                item1Type = "Int32";
                item2Type = "Int32";

                if(!ValidateCriteriaItem(token1, ref item1Type))
				{
					errMsg = string.Format("{0} is an invalid item", token1);
					ShowErrMsg(errMsg);
				}
                    
				dr["Criteria1"] = token1;
				
				dr["RelOps"] = drCriteria[i].ItemArray.GetValue(1);

				// An unknown right side is accepted when the left item is a String: quotes are
				// trimmed from both ends and one pair is re-added, so 'ABC becomes 'ABC'.
				if(!ValidateCriteriaItem(token3, ref item2Type))
				{
                    if (item1Type == "String")
       				{
                        token3 = token3.TrimStart('\''); // in case of string format, corrects usage of string
                        token3 = token3.TrimEnd('\'');
                        token3 = "'" + token3 + "'";
                    }
                    else
                    {
                        errMsg = string.Format("{0} is an invalid item", token3);
                        ShowErrMsg(errMsg);
                    }
				}
                    
				dr["Criteria2"] = token3;
				
				// The last row's joiner is forced to AND because nothing follows it.
				if(i == count - 1)
					dr["LogicalOps"] = 0; // AND
				else
					dr["LogicalOps"] = drCriteria[i].ItemArray.GetValue(3);

				// Any stored OR sets mode 1; the toggle in InitializeForm then flips it to 0, the
				// mode that shows the AND/OR column.
				if(dr["LogicalOps"].ToString().CompareTo("1") == 0) // an OR condition
					m_iScreenMode = 1;

				dr["DeleteRow"] = "x";
				dr["InsertRow"] = "+";

				drDt.Add(dr);
			}

			// Every loaded row was given "+". The mark is cleared and left only on the last row;
			// InsertNewCriteriaRow(count-1) then appends a blank row, and moves the mark to it,
			// only when that last row has both items.
			if(count>0)
			{
				// clear the insert marker on all rows
				foreach(DataRow dr2 in drDt)
				{
					dr2["InsertRow"] = "";
				}


				// mark the last row and add empty row to end
				DataRow drLast = drDt[count-1];
				drLast["InsertRow"] = "+";
				InsertNewCriteriaRow(count-1);
			}
			else
				InsertNewCriteriaRow(-1);

			dtCriteria.AcceptChanges();

			//////////////********layout*****////////////
			DataTable dtLayout = (DataTable)dataGridLayoutSort.DataSource;
			dt = screenData.Tables[4]; // read layout + sortorder
			
			drDt = dtLayout.Rows;
			drCriteria = dt.Rows;
			count = drCriteria.Count;

			for(i=0; i<count; i++)
			{
				dr = dtLayout.NewRow();

				dr["SortItem"] = drCriteria[i].ItemArray.GetValue(0);
				dr["SortOrders"] = drCriteria[i].ItemArray.GetValue(1);				

				dr["DeleteRow"] = "x";

				drDt.Add(dr);
			}

			// An empty stored sort still leaves one blank row, so the grid has a row to show and
			// InsertNewSortOptionRow can reuse row 0.
			if(count==0)
			{
				dr = dtLayout.NewRow();

				dr["SortItem"] = "";
				dr["SortOrders"] = 0;				

				dr["DeleteRow"] = "x";

				drDt.Add(dr);
			}						

			dtLayout.AcceptChanges();			
           
			
            // read universe table after screen symbols are instantiated
			// read universe	
			int indexInclude, indexStock;
			string symbol;
		
			// Each universe row holds an include flag (1 means include, anything else exclude) and
			// a key into HTStocks. Keys that are not found are dropped silently, and symbols
			// already listed are skipped.
			dt = screenData.Tables[1]; // read universe
			
			count = dt.Rows.Count;

			StockItem si;
            for(i=0; i<count; i++)
			{
				indexInclude = int.Parse(dt.Rows[i].ItemArray.GetValue(0).ToString());
				indexStock = int.Parse(dt.Rows[i].ItemArray.GetValue(1).ToString());
                if (VantageData.HTStocks.ContainsKey(indexStock))
				{
					si = VantageData.HTStocks[indexStock] as StockItem;
					symbol = si.Symbol;
				
					if(indexInclude == 1)
					{
						if(!lstInclude.Items.Contains(symbol)) lstInclude.Items.Add(symbol);
					}
					else
					{
						if(!lstExclude.Items.Contains(symbol)) lstExclude.Items.Add(symbol);
					}
                }
            }	
		
    		dt = screenData.Tables[2]; // read layout
			
			count = dt.Rows.Count;

			// Each stored layout symbol goes through btnAddItem_Click, which validates it and
			// skips duplicates. formLoaded is still false here, so the list selection is left
			// alone.
			for(i=0; i<count; i++)
			{				
                this.txtItemSymbol.Text = dt.Rows[i].ItemArray[0].ToString();
                this.btnAddItem_Click();
			}	

			// Row 0 of the definition holds the formula text, the cmbTop index and the row count,
			// in that column order. A missing row or a non-numeric value throws out to
			// FrmScreenBuilder_Load's catch.
			dt = screenData.Tables[0]; // read screen definition
					
			txtCriteria.Text = dt.Rows[0].ItemArray.GetValue(0).ToString();
			cmbTop.SelectedIndex = int.Parse(dt.Rows[0].ItemArray.GetValue(1).ToString());
			cmbNumRows.Value = int.Parse(dt.Rows[0].ItemArray.GetValue(2).ToString());

		}

		private void btnScreenMode_Click(object sender, System.EventArgs e)
		{
			btnScreenMode_Click();
		}

		/// <summary>
		/// Toggles m_iScreenMode and resizes the grid. After load, leaving mode 0 asks for
		/// confirmation only when some row uses OR, and then CheckOrCriteria rewrites every filled
		/// row to AND; going back to 0 needs no prompt. Before load the method just flips the value
		/// so InitializeForm can set the starting mode.
		/// </summary>
		private void btnScreenMode_Click()
		{
			bool bHasOr;
			DialogResult dr = DialogResult.None;

			if(formLoaded)
			{
				if(m_iScreenMode == 0)
				{
					string msg = "Switching to simple mode will cause all the OR conditions to switch to AND.  Continue?";
					
					// The assignment records whether any OR exists. When none does, dr stays None
					// and the !bHasOr test lets the switch through.
					if (bHasOr = CheckOrCriteria())
					{
						dr = MessageBox.Show(msg, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					}
					
					if(dr == DialogResult.Yes || !bHasOr)
					{
						btnScreenMode.Text = "Advanced";
						m_iScreenMode = 1;
						CheckOrCriteria();
					}
				}
				else
				{
					btnScreenMode.Text = "Simple";
					m_iScreenMode = 0;
					CheckOrCriteria();
				}
			}
			else
			{
				if(m_iScreenMode == 0)
				{
					btnScreenMode.Text = "Advanced";
					m_iScreenMode = 1;
				}
				else
				{
					btnScreenMode.Text = "Simple";
					m_iScreenMode = 0;
				}
			}

			SizeCriteriaGrid(dataGridCriteria.TableStyles[0]);
		}

		/// <summary>
		/// Splits the usable width W into rest = W/4 for each item column, rest2 for each combo and
		/// rest3 for Del; Ins takes what is left, so the widths sum to exactly W. With W = 400:
		/// rest is 100, rest2 is (400-200)/3 = 66, rest3 is (400-200-132)/2 = 34, and Ins is
		/// 400-200-132-34 = 34. In mode 1 the AND/OR column gets 0 and each item column gets 100 +
		/// 33 = 133, which still totals 400.
		/// </summary>
		private void SizeCriteriaGrid(DataGridTableStyle ts)
		{
			if(ts == null) return;
			int columnCount;
			GridColumnStylesCollection gcsc = ts.GridColumnStyles;
			columnCount = ts.GridColumnStyles.Count;

			int dataGridWidth = dataGridCriteria.Size.Width - headerWidthCriteria - 6;

			if(IsScrollBarVisible(dataGridCriteria)) dataGridWidth -= SystemInformation.VerticalScrollBarWidth;

			int hidden = columnCount - 1;
			// The last column is zeroed here, but the Ins step at the end gives it its real width
			// again.
			gcsc[hidden].Width = 0;

			int colWidth = dataGridWidth / columnCount;
			int rest = dataGridWidth / 4;
			int rest2 = (dataGridWidth - (rest*2)) / 3;
			int rest3 = (dataGridWidth - (rest*2) - rest2*2) / 2;

			if(m_iScreenMode == 0)
			{
				gcsc[0].Width = rest; 
				gcsc[2].Width = rest; 
			}
			else
			{
				gcsc[0].Width = rest + rest2/2; 
				gcsc[2].Width = rest + rest2/2; 
			}

			DataGridComboBoxColumn cbc;
			cbc = (DataGridComboBoxColumn)gcsc[1];
			cbc.ComboBox.Width = rest2 - (cbc.Padding.Left + cbc.Padding.Right);
			cbc.Width = rest2;

			cbc = (DataGridComboBoxColumn)gcsc[3]; // and/or cells
			if(m_iScreenMode == 0) // advanced mode, show
			{
				cbc.ComboBox.Width = rest2 - (cbc.Padding.Left + cbc.Padding.Right);
				cbc.Width = rest2;				
			}
			else // simple mode, hide
			{
				cbc.ComboBox.Width = 0;
				cbc.Width = 0;
			}

			DataGridButtonColumn bc;
			
			bc = (DataGridButtonColumn)gcsc[4]; // del cell
			bc.ControlSize = new Size(rest3 - (bc.Padding.Left + bc.Padding.Right), 24);
			bc.Width = rest3;
			
			bc = (DataGridButtonColumn)gcsc[columnCount-1]; // ins cell
			bc.ControlSize = new Size(dataGridWidth - 2*rest - 2*rest2 - rest3 - (bc.Padding.Left + bc.Padding.Right), 24);
			bc.Width = dataGridWidth - 2*rest - 2*rest2 - rest3;
		}
		
		/// <summary>
		/// The item column gets half the width, the order combo two thirds of the rest, and Del the
		/// remainder. For example, W = 300 gives 150, (150*2)/3 = 100 and 50.
		/// </summary>
		private void SizeSortOptionGrid(DataGridTableStyle ts)
		{
			if(ts == null) return;
			int columnCount;
			GridColumnStylesCollection gcsc = ts.GridColumnStyles;
			columnCount = ts.GridColumnStyles.Count;

			int dataGridWidth = dataGridLayoutSort.Size.Width - headerWidthSort - 3;

			if(IsScrollBarVisible(dataGridLayoutSort)) dataGridWidth -= SystemInformation.VerticalScrollBarWidth;

			int hidden = columnCount - 1;
			gcsc[hidden].Width = 0;

			int colWidth = dataGridWidth / columnCount;
			int rest = dataGridWidth / 2; // half for the first column
			int rest2 = ((dataGridWidth - rest)* 2) / 3;
			
			gcsc[0].Width = rest; 

			DataGridComboBoxColumn cbc;
			cbc = (DataGridComboBoxColumn)gcsc[1];
			cbc.ComboBox.Width = rest2 - (cbc.Padding.Left + cbc.Padding.Right);
			cbc.Width = rest2;

			DataGridButtonColumn bc;
			
			bc = (DataGridButtonColumn)gcsc[columnCount-1]; // del cell
			bc.ControlSize = new Size(dataGridWidth - rest - rest2 - (bc.Padding.Left + bc.Padding.Right), 24);
			bc.Width = dataGridWidth - rest - rest2;
		}

		/// <summary>
		/// Looks for a VScrollBar among the grid's child controls and reports its visibility;
		/// returns false when there is none.
		/// </summary>
		private bool IsScrollBarVisible(Control aControl)
		{
			foreach(Control c in aControl.Controls)
			{

				if(c.GetType().Equals(typeof(VScrollBar)))
				{
					return c.Visible;
				}
			}
			return false;
		}

		/// <summary>
		/// An index of -1 always inserts at position 0. Any other index inserts after that row only
		/// when it is the last row and both its items are filled, so "+" on an earlier or
		/// incomplete row does nothing. The new row defaults to "&lt;" (RelOps 1) and AND, takes
		/// the single "+" mark, and becomes the current cell at column 0 before the grid is
		/// resized.
		/// </summary>
		private void InsertNewCriteriaRow(int iRowIndex)
		{
			bool bInsert = true;
			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;

			if(iRowIndex != -1)
			{
				int count = drc.Count;
				if(RowHasData(iRowIndex) && iRowIndex == count-1)
					bInsert = true;
				else
					bInsert = false;
			}

			if(bInsert)
			{	
				DataRow dr = dt.NewRow();
				dr["RelOps"] = 1;
				dr["LogicalOps"] = 0;
				dr["DeleteRow"] = "x";
				dr["InsertRow"] = "+";
				drc.InsertAt(dr, iRowIndex + 1);
				// Clears the mark on every row, the new one included, and then sets it back only
				// on the new row.
				foreach(DataRow dr2 in drc)
				{
					dr2["InsertRow"] = "";
				}
				dr["InsertRow"] = "+";
				dt.AcceptChanges();
				dataGridCriteria.CurrentCell = new DataGridCell(iRowIndex + 1, 0); // set cell focus to first column of new row			
				SizeCriteriaGrid(dataGridCriteria.TableStyles[0]);
			}
		}

		/// <summary>
		/// A null item adds a CONAME row with ASC. A named item fills row 0 in place when that
		/// row's item is blank; otherwise it is appended. Row 0 must exist, because SortRowHasData
		/// indexes it.
		/// </summary>
		private void InsertNewSortOptionRow(string sItem)
		{
			DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
			DataRow dr = dt.NewRow();
			dr["SortOrders"] = 0;
			dr["DeleteRow"] = "x";

			DataRowCollection drc = dt.Rows;

			if(sItem == null)
			{
				dr["SortItem"] = "CONAME"; // default CONAME			
				drc.Add(dr);
			}
			else
			{
                if(SortRowHasData(0))
				{
					dr["SortItem"] = sItem;
					drc.Add(dr);
				}
				else	// "" is already there, no sense appending another '""'
					drc[0]["SortItem"] = sItem;
            }

            dt.AcceptChanges();
			SizeSortOptionGrid(dataGridLayoutSort.TableStyles[0]);
		}

		/// <summary>
		/// The grid never drops to zero rows: deleting the only row blanks its two items instead
		/// and keeps its operators.
		/// </summary>
		private void DeleteCriteriaRow(int iRowIndex)
		{
			int count;
			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;
			count = drc.Count;

			if(iRowIndex == count) // hack to prevent deleting last row generated from '+' button click
			{	
				return;
			}

			if(count != 1)
			{
				drc.RemoveAt(iRowIndex);			
			}
			else
			{
				drc[iRowIndex]["Criteria1"] = "";
				drc[iRowIndex]["Criteria2"] = "";
			}

			dt.AcceptChanges();
		}

		/// <summary>
		/// Follows the same rules as DeleteCriteriaRow: the only remaining row is blanked rather
		/// than removed.
		/// </summary>
		private void DeleteSortOptionRow(int iRowIndex)
		{
			int count;
			DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
			DataRowCollection drc = dt.Rows;
			count = drc.Count;
		
			if(iRowIndex == count) // hack to prevent deleting last row generated from '+' button click			
				return;
		
			if(count != 1)
			{
				drc.RemoveAt(iRowIndex);			
			}
			else
			{
				drc[iRowIndex]["SortItem"] = "";				
			}

			dt.AcceptChanges();
		}

		/// <summary>
		/// A row counts as filled only when Item 1 (column 0) and Item 2 (column 2) are both
		/// non-empty; DBNull reads as empty through ToString.
		/// </summary>
		private bool RowHasData(int iRowIndex)
		{
			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;

			if((drc[iRowIndex].ItemArray.GetValue(0).ToString() != "") &&				
				(drc[iRowIndex].ItemArray.GetValue(2).ToString() != ""))
				return true;
			else
				return false;
		}

		private bool SortRowHasData(int iRowIndex)
		{
			DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
			DataRowCollection drc = dt.Rows;

			if((drc[iRowIndex].ItemArray.GetValue(0).ToString() != ""))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Past the last row this reports true, so the last row is treated as if data follows it.
		/// </summary>
		private bool NextRowHasData(int iRowIndex)
		{
			int iNextRow;
			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;

			iNextRow = iRowIndex + 1;
			if(iNextRow >= drc.Count) return true;

			if((drc[iNextRow].ItemArray.GetValue(0).ToString() != "") &&				
				(drc[iNextRow].ItemArray.GetValue(2).ToString() != ""))
				return true;
			else
				return false;
		}

		/// <summary>
		/// ConstructCriteria also refreshes strWhere and xmlCriteria as a side effect of this
		/// display update.
		/// </summary>
		private void SetCriteriaFormulaText()
		{
			string sCriteria = ConstructCriteria();
			txtCriteria.Text = sCriteria;
		}

		/// <summary>
		/// Walks the filled rows twice. The first pass collects the item texts, the operator text
		/// and the joiner; the joiner is always AND in mode 1. The second pass resolves items: calc
		/// symbols become $id$, data items become {id} (or {id[0]} when TimeBack exceeds 1), and
		/// trailing-digit symbols become {id[n]}. A leading '(' on Item 1 and a trailing ')' on
		/// Item 2 are kept. The method returns the readable formula, or the first "###" error,
		/// which it also leaves in strWhere.
		/// </summary>
		private string ConstructCriteria()
		{
			string[] token1, token3, tmp1, tmp3;		

			string token2, strWhereCriteria, xmlRow;
			string where = "";
			string sCriteria = "";
			strWhere = "";
			xmlCriteria = "";
		
			int i, relOp, totRow, logOpSel;

			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			dt.AcceptChanges();
			DataRowCollection drc = dt.Rows;
			totRow = drc.Count;

			strWhere = " where ";

			if(totRow > 0)
			{
				token1 = new string[totRow];
				token3 = new string[totRow];
				tmp1 = new string[totRow];
				tmp3 = new string[totRow];
		
				int k = 0;
								
				for(i=0; i<totRow;i++)
				{	
					if((drc[i].ItemArray.GetValue(0).ToString() != "") &&				
						(drc[i].ItemArray.GetValue(2).ToString() != ""))
					{
						// Only the first filled row opens '(' and the last row's format closes it,
						// giving for example " where ({a} < 15 AND {b} > 3000)".
						if(k == 0) strWhere += "(";
						token1[k] = drc[i].ItemArray.GetValue(0).ToString().Trim();										

						relOp = (int)drc[i].ItemArray.GetValue(1);
						token3[k] = drc[i].ItemArray.GetValue(2).ToString().Trim();
						
						if(m_iScreenMode == 0) // advanced
						{
							logOpSel = (int)drc[i].ItemArray.GetValue(3);
							if(logOpSel == 0) tmp1[k] = "AND";
							else tmp1[k] = "OR";
						}
						else
							tmp1[k] = "AND";

						switch(relOp)
						{
							case 0:
								tmp3[k] = ">";
								break;
							case 1:
								tmp3[k] = "<";
								break;
							case 2:
								tmp3[k] = "=";
								break;
							case 3:
								tmp3[k] = ">=";
								break;
							case 4:
								tmp3[k] = "<=";
								break;
							case 5:
								tmp3[k] = "<>";
								break;							
						}						

						k++;					
					}
				}

				string type = "";
				CalcItem ccItem = new CalcItem();
				int itemID;
				
				for(i=0; i<k; i++) // for all load rows
				{
					string str = token1[i];
					string str1;
					string str3;

					str = str.TrimStart('(');
					if(VantageData.HTCalcsSymbol.ContainsKey(str))
					{
						ccItem = VantageData.HTCalcsSymbol[str] as CalcItem;			
						itemID = ccItem.ItemId;
						where = string.Format("${0}$", itemID);
						if(token1[i].StartsWith("(")) where = string.Format("({0}", where);
						type = "Int32";					
					}
					else
					{
						// This overload also reports the left item's type, which decides below
						// whether an unknown right side is quoted as a string or parsed as a
						// number. A calc on the left counts as Int32.
						str1 = CheckHistoricalItem(str, ref type); // checks validity of item
						if(!str1.StartsWith("###"))
						{
							where = str1;
							if(token1[i].StartsWith("(")) where = string.Format("({0}", where);
						}
						else
						{
							strWhere = str1;
							return str1;
						}
					}
				
					str = token3[i];
					str = str.TrimEnd(')');
					if(VantageData.HTCalcsSymbol.ContainsKey(str))
					{
						ccItem = VantageData.HTCalcsSymbol[str] as CalcItem;			
						itemID = ccItem.ItemId;
						str3 = string.Format("${0}$", itemID);							
						if(token3[i].EndsWith(")")) str3 = string.Format("{0})", str3);
					}
					else
					{
						str1 = CheckHistoricalItem(str, false); // checks validity of item
						if(!str1.StartsWith("###"))
						{
							str3 = str1;
							if(token3[i].EndsWith(")")) str3 = string.Format("{0})", str3);
						}
						else
						{
							// For a string item, an unknown right-hand side, less its closing
							// parentheses, becomes a quoted literal. Embedded quotes are doubled,
							// except one in first position after trimming.
							if(type == "String")
							{									
								str3 = str;									
								str3 = str3.TrimStart('\'');
								str3 = str3.TrimEnd('\'');
								// O'NEIL has its quote at index 1, so it becomes 'O''NEIL'.
								int strCnt = str3.IndexOf('\'');
								if(strCnt>0)
								{
									str3 = str3.Replace("'", "''");
								}
								str3 = string.Format("{0}{1}{0}", "'", str3);
							}
							else
							{
								try 
								{
									// A suffix scales the literal: 5M gives 5000000, 2B gives
									// 2000000000 and 3T gives 3000, while a plain number keeps
									// scale 1. Anything double.Parse rejects becomes an
									// "###Invalid Item" error.
									int iScale = 1;
									str = str.ToUpper();
									if(str.EndsWith("M"))
									{
										str = str.TrimEnd('M');
										iScale = 1000000;
									}
									else if(str.EndsWith("B"))
									{
										str = str.TrimEnd('B');
										iScale = 1000000000;
									}
									else if (str.EndsWith("T"))
									{
										str = str.TrimEnd('T');
										iScale = 1000;
									}
									double dVal = double.Parse(str);
									dVal = dVal * iScale;									
									str3 = dVal.ToString();
								} 
								catch(FormatException) 
								{
									strWhere = string.Format("###Invalid Item: {0}", token3[i]);
									return strWhere;
								}
							}

							if(token3[i].EndsWith(")")) str3 = string.Format("{0})", str3);
						}						
					}

					// The last filled row drops its joiner and closes the '(' opened before the
					// first row. Every row also yields an XML row element, with seq counted from
					// 1, escaped values, and an empty crop on the last row.
					if(i == k - 1)
					{
						token2 = string.Format("{0} {1} {2}", token1[i], tmp3[i], token3[i]);						
						strWhereCriteria = string.Format("{0} {1} {2})", where, tmp3[i], str3);
						xmlRow = string.Format("seq = \"{0}\" iteml = \"{1}\" itemop = \"{2}\" itemr = \"{3}\" crop = \"\"", 
							i+1, EscapeXMLChars(token1[i]), EscapeXMLChars(tmp3[i]), EscapeXMLChars(token3[i]));						
					}
					else
					{
						token2 = string.Format("{0} {1} {2} {3} ", token1[i], tmp3[i], token3[i], tmp1[i]);
						strWhereCriteria = string.Format("{0} {1} {2} {3} ", where, tmp3[i], str3, tmp1[i]);
						xmlRow = string.Format("seq = \"{0}\" iteml = \"{1}\" itemop = \"{2}\" itemr = \"{3}\" crop = \"{4}\"", 
							i+1, EscapeXMLChars(token1[i]), EscapeXMLChars(tmp3[i]), EscapeXMLChars(token3[i]), EscapeXMLChars(tmp1[i]));
					}
					xmlRow = string.Format("<row {0} ></row>", xmlRow);
					
					sCriteria += token2;
					strWhere += strWhereCriteria;	
					xmlCriteria += xmlRow;			
				}
			}
			return sCriteria;
		}

		/// <summary>
		/// In mode 0, reports whether any filled row joins with OR. In mode 1, it instead resets
		/// LogicalOps to AND on every filled row. In both modes it rewrites txtCriteria with the
		/// raw item text, without id translation, but only when at least one row is filled.
		/// </summary>
		private bool CheckOrCriteria()
		{
			string[] token1, token3, tmp1, tmp3;		

			string token2;
			bool bHasOr = false;
			string sCriteria = "";
		
			int i, relOp, totRow, logOpSel;

			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;
			totRow = drc.Count;

			if(totRow > 0)
			{
				token1 = new string[totRow];
				token3 = new string[totRow];
				tmp1 = new string[totRow];
				tmp3 = new string[totRow];
		
				int k = 0;
								
				for(i=0; i<totRow;i++)
				{	
					if((drc[i].ItemArray.GetValue(0).ToString() != "") &&
						(drc[i].ItemArray.GetValue(2).ToString() != ""))
					{
						token1[k] = drc[i].ItemArray.GetValue(0).ToString();										

						relOp = (int)drc[i].ItemArray.GetValue(1);
						token3[k] = drc[i].ItemArray.GetValue(2).ToString();
						
						if(m_iScreenMode == 0) // advanced
						{
							logOpSel = (int)drc[i].ItemArray.GetValue(3);
							if(logOpSel == 0) tmp1[k] = "AND";
							else 
							{
								tmp1[k] = "OR";
								bHasOr = true;
							}
						}
						else // simple
						{
							drc[i]["LogicalOps"] = 0; // 0 == AND
							tmp1[k] = "AND";
						}
						
						switch(relOp)
						{
							case 0:
								tmp3[k] = ">";
								break;
							case 1:
								tmp3[k] = "<";
								break;
							case 2:
								tmp3[k] = "=";
								break;
							case 3:
								tmp3[k] = ">=";
								break;
							case 4:
								tmp3[k] = "<=";
								break;
							case 5:
								tmp3[k] = "<>";
								break;							
						}						

						k++;					
					}
				}

				dt.AcceptChanges();
				for(i=0; i<k; i++) // for all load rows
				{					
					if(i==k - 1)
					{
						token2 = string.Format("{0} {1} {2}", token1[i], tmp3[i], token3[i]);						
					}
					else
					{
						token2 = string.Format("{0} {1} {2} {3} ", token1[i], tmp3[i], token3[i], tmp1[i]);
					}
					
					sCriteria += token2;
					txtCriteria.Text = sCriteria;
				}
			}

			return bHasOr;
		}

		/// <summary>
		/// Returns "" when row 0 has no item, so a blank sort adds nothing. Otherwise it returns "
		/// order by " plus the resolved items, such as " order by  {a} DESC, {b} ASC", and fills
		/// xmlSort with sorder 0 for ASC and 1 for DESC. The first "###" error is returned
		/// unchanged.
		/// </summary>
		private string ConstructOrder()
		{
			string[] token1, tmp3;
		
			string token2 = "";
			string xmlItem = "";
            string str1 = "";
            string where = "";
			xmlSort = "";

			int i, relOp, totRow;

			DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
			DataRowCollection drc = dt.Rows;
			totRow = drc.Count;
			if(totRow > 0 && drc[0].ItemArray.GetValue(0).ToString() != "")
			{
				where = " order by ";
				token1 = new string[totRow];			
				tmp3 = new string[totRow];
				int k = 0;
			
				for(i=0; i<totRow;i++)
				{	
					if(drc[i].ItemArray.GetValue(0).ToString() != "" && 
						drc[i].ItemArray.GetValue(1).ToString() != "")
					{
						token1[k] = drc[i].ItemArray.GetValue(0).ToString();										
						relOp = (int)drc[i].ItemArray.GetValue(1);										
						if(relOp == 0) tmp3[k] = "ASC"; else tmp3[k] = "DESC";
						k++;					
					}
				}
				
				for(i=0; i<k; i++) // for all load rows
				{
					string str3;
					CalcItem ccItem;
					int itemID;
					
					if(VantageData.HTCalcsSymbol.ContainsKey(token1[i]))
					{
						ccItem = new CalcItem();			
						ccItem = VantageData.HTCalcsSymbol[token1[i]] as CalcItem;			
						itemID = ccItem.ItemId;
						str1 = string.Format("${0}$", itemID);							
					}
					else
					{					
						str3 = CheckHistoricalItem(token1[i], false); // checks validity of item
						if(!str3.StartsWith("###"))
						{
							str1 = str3;
						}
						else
						{
							return str3;
						}
					}

					string temp = "";
					if(i>0) temp = ","; // separator

					token2 = string.Format("{0} {1} {2}", temp, str1, tmp3[i]);
					string tmpOp;
					if(tmp3[i].CompareTo("ASC") == 0) tmpOp = "0"; else tmpOp = "1";
					xmlItem = string.Format(" seq = \"{0}\" sitem = \"{1}\" sorder = \"{2}\"", i+1, EscapeXMLChars(token1[i]), tmpOp);
                    where += token2;
					xmlItem = string.Format("<item {0} ></item>", xmlItem);
                    xmlSort += xmlItem;			
				}
			}
			return where;
		}

		/// <summary>
		/// Builds strUniverse from the include and exclude lists using each known symbol's OSID,
		/// skipping symbols not found in HTStocksSymbol. Two included stocks with OSIDs 11 and 12
		/// give " {6162} in ( 11, 12)". When both lists are used, the two parts are joined with "
		/// and ". Each stock also adds a stock element with ieflag 1 or 0 to xmlUniverse.
		/// </summary>
		private void ConstructUniverse()
		{
			string item, str;
		
			string where1 = "";
			string where2 = "";
			xmlUniverse = "";
			int itemID;
			StockItem ssItem;

			if(lstInclude.Items.Count > 0)
			{
				where1 = " {6162} in (";
				for(int i=0; i<lstInclude.Items.Count; i++)
				{
					item = lstInclude.Items[i].ToString();
					if(VantageData.HTStocksSymbol.ContainsKey(item))
					{
						ssItem = VantageData.HTStocksSymbol[item] as StockItem;			
						itemID = ssItem.OSID;
						if(i>0) where1 += ",";
						where1 = string.Format("{0} {1}", where1, itemID);
						str = string.Format("ieflag=\"1\" osid = \"{0}\"", itemID);
						str = string.Format("<stock {0} ></stock>", str);
						xmlUniverse += str;
					}
				}
				where1 += ")";
			}

			if(lstExclude.Items.Count > 0)
			{
				where2 = " {6162} not in (";

				for(int i=0; i<lstExclude.Items.Count; i++)
				{
					item = lstExclude.Items[i].ToString();
					if(VantageData.HTStocksSymbol.ContainsKey(item))
					{
						ssItem = VantageData.HTStocksSymbol[item] as StockItem;			
						itemID = ssItem.OSID;
						if(i>0) where2 += ",";
						where2 = string.Format("{0} {1}", where2, itemID);
						str = string.Format("ieflag=\"0\" osid = \"{0}\"", itemID);
						str = string.Format("<stock {0} ></stock>", str);
						xmlUniverse += str;
					}
				}

				where2 += ")";
			}

			if(where1.Length > 1 && where2.Length > 1)
				strUniverse = string.Format("{0} and {1}", where1, where2);			
			else if(where1.Length > 1)
                strUniverse = where1;
			else if(where2.Length > 1)
                strUniverse = where2;
			else
				strUniverse = "";

		}


		/// <summary>
		/// Skipped until load finishes; before that, InitializeForm sizes the grid through the mode
		/// toggle.
		/// </summary>
		private void dataGridCriteria_SizeChanged(object sender, System.EventArgs e)
		{
			if(formLoaded)
				SizeCriteriaGrid(dataGridCriteria.TableStyles[0]);
		}

		private void btnInclude_Click(object sender, System.EventArgs e)
		{
            btnInclude_Click();
		}

		/// <summary>
		/// Copies each criteria row's Item 1, less a leading '(', into the layout list. Item 2,
		/// less a trailing ')', is added only when ValidateItem resolves it, so numeric and quoted
		/// literals stay out. btnAddItem_Click ignores blanks and duplicates.
		/// </summary>
		private void btnInsCriteria_Click(object sender, System.EventArgs e)
		{
			DataTable dt = (DataTable)dataGridCriteria.DataSource;
			DataRowCollection drc = dt.Rows;
			CustomItem ddItem = new CustomItem();
			
			for(int i=0; i<drc.Count; i++)
			{
				txtItemSymbol.Text = drc[i].ItemArray.GetValue(0).ToString().TrimStart('(');
				btnAddItem_Click();
				string symbol = drc[i].ItemArray.GetValue(2).ToString().TrimEnd(')');

				bool bIsKeyExist = ValidateItem(symbol, ref ddItem);
				if(bIsKeyExist)
				{
					txtItemSymbol.Text = symbol;
					btnAddItem_Click();
				}
			}
		}

        /// <summary>
        /// Runs the builders in a fixed order (ConstructSelect, ConstructCriteria, ConstructOrder,
        /// ConstructUniverse) and stops at the first "###" result. It then appends the universe and
        /// the noDeletedStocks condition to strWhere, using " and " only when strWhere is longer
        /// than the 7-character " where ". The result is the select list, " from x", the where
        /// clause and the order clause.
        /// </summary>
        private string GenerateSelect()
        {
            string str = ConstructSelect();
            if (str.StartsWith("###"))
            {
                return str;
            }

            string msg = ConstructCriteria();
            if (msg.StartsWith("###"))
            {
                return msg;
            }

            txtCriteria.Text = msg;

            string order = ConstructOrder();
            if (order.StartsWith("###"))
            {
                return order;
            }

            ConstructUniverse();

            if (strUniverse.Length > 0)
            {
                if (strWhere.Length > 7)
                    strWhere = strWhere + " and " + strUniverse;
                else
                    strWhere += strUniverse;
            }

            string noDeletedStocks = "{6027} = 1";
            if (strWhere.Length > 7)
                strWhere = strWhere + " and " + noDeletedStocks;
            else
                strWhere += noDeletedStocks;

            str = string.Format("{0} from x {1} {2}", str, strWhere, order);

            return str;
        }

		/// <summary>
		/// Run stays disabled until Screen_RunScreenCompleted fires, and is re-enabled at once when
		/// the build fails. genItemList is set only around GenerateSelect, so ConstructSelect fills
		/// itemList for this call alone.
		/// </summary>
		private void btnRun_Click(object sender, System.EventArgs e)
		{
            btnRun.Enabled = false;

            genItemList = true;
			string strSelect = GenerateSelect(); // get symbolList
            genItemList = false;
			
            if (strSelect.StartsWith("###"))
            {
                btnRun.Enabled = true;
                ShowErrMsg(strSelect);
                return;
            }
            string activeCellAddress = txtTargetCell.Text;

			ScreenBuilder.Screen.RunScreen(VantageUser.UserDetails.UserId, 0, strSelect, itemList, activeCellAddress);
        }

        private void Screen_RunScreenCompleted(object sender, System.EventArgs e)
        {
            btnRun.Enabled = true;
        }

		/// <summary>
		/// Any selection change, including clearing the selection, enables Remove, Up, Down and Add
		/// to sort.
		/// </summary>
		private void lstRepItems_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnRemoveItem.Enabled = true;
			btnDataItemsUp.Enabled = true;
			btnDataItemsDown.Enabled = true;
			btnAddToSort.Enabled = true;
		}

		/// <summary>
		/// Pressing Enter in the item box adds the item.
		/// </summary>
		private void txtItemSymbol_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				btnAddItem_Click();
			}
		}

		private void cmbTop_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(cmbTop.SelectedIndex == 0) cmbNumRows.Enabled = false; else cmbNumRows.Enabled = true;
		}

		/// <summary>
		/// Builds "Select count(*) from x" with the criteria, the noDeletedStocks condition and the
		/// universe, then sends it asynchronously; ShowCount re-enables the button. With no filled
		/// criteria, strWhere is just " where " (7 characters), so the clause becomes " where
		/// {6027} = 1". Unlike GenerateSelect, this does not build the display list or the sort.
		/// </summary>
		private void btnStockCount_Click(object sender, System.EventArgs e)
		{
			btnStockCount.Enabled = false;

			string strStockCount ;
			int result = 0;

			ConstructCriteria();
			string noDeletedStocks = "{6027} = 1";

			if (strWhere.StartsWith("###"))
			{
				btnStockCount.Enabled = true;
				return;
			}

			if (strWhere.Length > 7) 
				noDeletedStocks = strWhere + " and " + noDeletedStocks;
			else
				noDeletedStocks = " where " + noDeletedStocks;
			
			ConstructUniverse();

			if(strUniverse.Length > 0)
			{
				noDeletedStocks = noDeletedStocks + " and " + strUniverse;
			}

			strStockCount = string.Format("Select count(*) from x {0}", noDeletedStocks);

			VantageData.VantageDB.VantageWebSvc.BeginScreenCount(VantageUser.UserDetails.UserId, strStockCount,
				new AsyncCallback(this.ShowCount), result);
		}

		/// <summary>
		/// Errors from EndScreenCount are shown, and the finally block re-enables the button
		/// whether or not a count arrived.
		/// </summary>
		private void ShowCount(IAsyncResult ar)
		{
			// The callback comes on a worker thread; the controls are changed on the form's own.
			if (InvokeRequired) { BeginInvoke(new AsyncCallback(ShowCount), ar); return; }
			try
			{			
				int result = VantageData.VantageDB.VantageWebSvc.EndScreenCount(ar);
				txtStockCount.Text = result.ToString();
			}
			catch(Exception ex)
			{
				XL.ShowWSErrMsg(ex.Message, "Screen Count");
			}
			finally
			{
				btnStockCount.Enabled = true;
			}
		}

		private void txtItemSymbol_TextChanged(object sender, System.EventArgs e)
		{
			if(txtItemSymbol.Text == "")
				btnAddItem.Enabled = false;
			else
				btnAddItem.Enabled = true;
		}

		private void txtSymbol_TextChanged(object sender, System.EventArgs e)
		{
			if(txtSymbol.Text == "")
			{
				btnInclude.Enabled = false;
				btnExclude.Enabled = false;
			}
			else
			{
				btnInclude.Enabled = true;
				btnExclude.Enabled = true;
			}
		}

		/// <summary>
		/// Pressing Enter in the symbol box acts as Include.
		/// </summary>
		private void txtSymbol_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r') btnInclude_Click();
		}

		#region Save Events
		/// <summary>
		/// A blank description falls back to the name. An existing name needs confirmation and then
		/// reuses that screen's ScreenList, so Save keeps its ItemId and overwrites it. A new name
		/// starts with ItemId 0, which Save replaces with the id the service returns. After a
		/// successful save the title shows the name.
		/// </summary>
		private void btnSaveAs_Click(object sender, System.EventArgs e)
		{
			FrmScreenSaveAs frm = new FrmScreenSaveAs();
			if(frm.ShowDialog() == DialogResult.OK)
			{	
				string errMsg = "";
				string description = frm.Description;
                if (description == null || description == "")
                    description = frm.sName;

				if (VantageData.HTScreens.ContainsKey(frm.sName))
				{
					string msg = "A screen with this name already exists.  Would you like to overwrite it?";

					DialogResult dr = MessageBox.Show(msg, "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

					if(dr == DialogResult.Yes)
					{
						screen = VantageData.HTScreens[frm.sName] as ScreenList; // retains screen ID of the screen about to be overwritten
						bool bSaveOk = Save(frm.sName, description, out errMsg);
						if(!bSaveOk)
						{
							ShowErrMsg(errMsg);
						}
						else
						{
							this.Text = string.Format("Screen Builder -- {0}", frm.sName);
							MessageBox.Show(string.Format("{0} has been Saved", frm.sName), "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
				}
				else
				{
					screen = new ScreenList(0, frm.sName, description, "0");
					bool bSaveOk = Save(frm.sName, description, out errMsg);
					if(!bSaveOk)
					{
						ShowErrMsg(errMsg);
					}
					else
					{
						this.Text = string.Format("Screen Builder -- {0}", frm.sName);
						MessageBox.Show(string.Format("{0} has been Saved", frm.sName), "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
			}
		}

		private void ShowErrMsg(string errMsg)
		{
			MessageBox.Show(errMsg, "Screen Builder Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// With no screen yet this acts as Save As; otherwise it saves under the current screen's
		/// name and description.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if( screen == null)
				btnSaveAs_Click(sender, e);
			else
			{
				string errMsg;
				bool bSaveOk = Save(screen.Name, screen.Description, out errMsg);
				if(!bSaveOk)
				{
					ShowErrMsg(errMsg);
				}
				else
				{
					MessageBox.Show(string.Format("{0} has been Saved", screen.Name), "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>
		/// Wraps an item reference so it reads as text, with 'N/A' for nulls. Int32 divides by
		/// IScale and converts to int, Decimal keeps NumDecimal places, and String converts
		/// directly; any other type gives an empty string.
		/// </summary>
		private string ConstructCompleteItem(DataDictItem ddItem, string itemId)
		{
			string str = "";			
			string itemType = ddItem.ItemType;
			switch(itemType)
			{
				case "Int32":
					str = string.Format("isnull(convert(varchar({2}), (convert(int, ({0}/{1})))),'N/A')", itemId, ddItem.IScale, ddItem.Length);
					break;

				case "Decimal":
					str = string.Format("isnull(convert(varchar({0}), (convert(decimal({0}, {1}), ({2}/{3})))),'N/A')", 
						ddItem.Length, ddItem.NumDecimal, itemId, ddItem.IScale);
					break;

				case "String":
					str = string.Format("isnull(convert(varchar({0}), ({1})),'N/A')", ddItem.Length, itemId);
					break;

			}

			return str;
		}

		/// <summary>
		/// Splits a trailing number off the symbol and uses it as iTimeBack, so ABC12 becomes ABC
		/// and 12 and yields {id[12]} when 12 is within the absolute TimeBack of ABC. No trailing
		/// digits, digits only, an unknown base, or a value over the limit each give a "###"
		/// message. ddItem is set whenever the base is known, even when the value is rejected.
		/// </summary>
		private string FindHistoricalItem(string symbol, ref DataDictItem ddItem)
		{
			char[] chrNum = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
			symbol = symbol.Trim();
			string symSel = symbol.TrimEnd(chrNum);
			string itemId;
			int iTimeBack;
			if(symSel.Length <symbol.Length && symSel.Length > 0)
			{
				itemId = symbol.Substring(symSel.Length);
				iTimeBack = int.Parse(itemId);
				if(VantageData.HTItemsSymbol.ContainsKey(symSel))
				{
					ddItem = VantageData.HTItemsSymbol[symSel] as DataDictItem;
					int iMax = Math.Abs(ddItem.TimeBack);
					if(iTimeBack <= iMax)
					{
						string str = string.Format("{{{0}[{1}]}}", ddItem.ItemId, iTimeBack);
						return str;
					}
					else
					{
						string errMsg = string.Format("###The specified timeback for item {0} is incorrect", symSel);
						return errMsg;
					}					
				}
				else
				{
					string errMsg = string.Format("###Invalid Item: {0}", symbol);
					return errMsg;
				}
			}
			else
			{
				string errMsg = string.Format("###Invalid Item: {0}", symbol);
				return errMsg;
			}
		}

		/// <summary>
		/// Resolves a symbol to {id}, or to {id[0]} when the absolute TimeBack exceeds 1, falling
		/// back to FindHistoricalItem. With completeItem set, the result is wrapped by
		/// ConstructCompleteItem for display.
		/// </summary>
		private string CheckHistoricalItem(string symbol, bool completeItem)
		{
			DataDictItem ddItem = new DataDictItem();
			if(VantageData.HTItemsSymbol.ContainsKey(symbol))
			{
				ddItem = VantageData.HTItemsSymbol[symbol] as DataDictItem;
				string str = string.Format("{{{0}}}", ddItem.ItemId);

				if(Math.Abs(ddItem.TimeBack) > 1)
					str = string.Format("{{{0}[0]}}", ddItem.ItemId);

				if(completeItem)
				{
					str = ConstructCompleteItem(ddItem, str);
				}

				return str;
			}
			else
			{
				string str = FindHistoricalItem(symbol, ref ddItem);
				if(str.StartsWith("###"))
					return str;

				if(completeItem)
				{
					str = ConstructCompleteItem(ddItem, str);
				}

				return str;
			}
		}

		/// <summary>
		/// Resolves the same way without wrapping and also reports the item's ItemType; type keeps
		/// its old value on a "###" result.
		/// </summary>
		private string CheckHistoricalItem(string symbol, ref string type)
		{
			DataDictItem ddItem = new DataDictItem();
			if(VantageData.HTItemsSymbol.ContainsKey(symbol))
			{
				ddItem = VantageData.HTItemsSymbol[symbol] as DataDictItem;
				type = ddItem.ItemType;
				string str = string.Format("{{{0}}}", ddItem.ItemId);

				if(Math.Abs(ddItem.TimeBack) > 1)
					str = string.Format("{{{0}[0]}}", ddItem.ItemId);

				return str;
			}
			else
			{
				string str = FindHistoricalItem(symbol, ref ddItem);
				if(str.StartsWith("###"))
					return str;
				
				type = ddItem.ItemType;
				return str;
			}
		}

		/// <summary>
		/// Maps scale names to fixed multipliers; any other scale text is parsed after removing
		/// commas, so "1,000" gives 1000 and non-numeric text throws. Type 0 is shown as
		/// decimal(CalcLength, CalcDecimal) after dividing by the scale, type 1 as text; other
		/// types give an empty string.
		/// </summary>
		private string ConstructCompleteCalc(CalcItem ccItem)
		{
			string str = "";			
			string scale = ccItem.CalcScale;
			string itemId = string.Format("(${0}$)", ccItem.ItemId);
			int iLength = ccItem.CalcLength;
			int iDecimal = ccItem.CalcDecimal;
			int itemType = ccItem.CalcType;
			int iScale;
			string tmpScale;

			switch(scale)
			{
				case "Million":
					iScale = 1000000;
					break;
				case "10 Million":
					iScale = 10000000;
					break;
				case "100 Million":
					iScale = 100000000;
					break;
				default:
					tmpScale = scale.Replace(",", "");
					iScale = int.Parse(tmpScale);
					break;
			}
				
			switch(itemType)
			{
				case 0: //Int32
					str = string.Format("isnull(convert(varchar({0}), (convert(decimal({0}, {1}), ({2}/{3})))),'N/A')", 
						iLength, iDecimal, itemId, iScale);
					break;

				case 1: //String
					str = string.Format("isnull(convert(varchar({0}), ({1})),'N/A')", iLength, itemId);
					break;
			}

			return str;
		}

		/// <summary>
		/// Builds "Select", an optional " top N" and " percent ", then one display expression per
		/// layout item in list order, and fills xmlLayout with seq counted from 1. While
		/// genItemList is set it also builds itemList, so SYMBOL then CONAME gives " SYMBOL,
		/// CONAME". An empty list or an unresolved item returns a "###" message.
		/// </summary>
		private string ConstructSelect()
		{
			string select = "Select";
			if(cmbTop.SelectedIndex > 0) select += " top " + cmbNumRows.Value;
			if(cmbTop.SelectedIndex == 2) select += " percent ";
			string str = "";
			xmlLayout = "";
			int firstFlag = 1;
			itemList = "";
		
			if(lstRepItems.Items.Count > 0)
			{
			    int seqNum = 1;
				foreach(ListViewItem lvitem in lstRepItems.Items)
				{						
					if(firstFlag == 0)
                    {
                        if (genItemList) itemList += ",";
                        select += ",";
                    }
					else
						firstFlag = 0;
					
                    if(genItemList) itemList = string.Format("{0} {1}", itemList, lvitem.Text);

					if(VantageData.HTCalcsSymbol.ContainsKey(lvitem.Text))
					{
						CalcItem ccItem = new CalcItem();
						ccItem = VantageData.HTCalcsSymbol[lvitem.Text] as CalcItem;			
						select = string.Format("{0} {1} ", select, ConstructCompleteCalc(ccItem));
						str = string.Format("seq = \"{0}\" isymbol = \"{1}\"", seqNum, lvitem.Text);
					}
					else
					{
						string strSel = CheckHistoricalItem(lvitem.Text, true);
						if(!strSel.StartsWith("###"))
						{
							select = string.Format(" {0} {1}", select, strSel);
							str = string.Format("seq = \"{0}\" isymbol = \"{1}\"", seqNum, EscapeXMLChars(lvitem.Text));
						}
                        else
                        {
                            select = strSel;
                            return select;
                        }
					}
                    seqNum++;
					str = string.Format("<item {0} ></item>", str);
					xmlLayout += str;					
				}						
			}			
			else
				select = "###Please select at least one item to display";
			return select;
		}

		/// <summary>
		/// &amp; is replaced first, so the ampersands introduced by the later entities are not
		/// escaped a second time.
		/// </summary>
		private string EscapeXMLChars(string xmlIn)
		{
			string strOut = xmlIn;
			strOut = strOut.Replace("&", "&amp;");
			strOut = strOut.Replace( "<", "&lt;");
			strOut = strOut.Replace(">", "&gt;");
			strOut = strOut.Replace("'", "&apos;");
			strOut = strOut.Replace("\"", "&quot;");
			return strOut;
		}

		/// <summary>
		/// Repeats GenerateSelect's build steps, without itemList, and returns either the first
		/// "###" message or a screenData document. The screenDef attributes hold the escaped name,
		/// screen.Description, user id, formula, top index, row count, full select and screen id;
		/// the universe, layout, criteria and sort fragments follow. screen must be set before this
		/// is called.
		/// </summary>
		private string GetSaveXml(int screenID, string screenName)
		{
			string xmlDoc = "<?xml version = \"1.0\" ?><screenData>";
			string tmpXml = " sid = \"{7}\" name=\"{0}\" description=\"{1}\" userid=\"{2}\" formula=\"{3}\" top=\"{4}\" numrows=\"{5}\" select=\"{6}\"";

			string str = ConstructSelect();
			if (str.StartsWith("###"))
			{
				xmlDoc = str;
				return xmlDoc;
			}

			string msg = ConstructCriteria();
			if (msg.StartsWith("###"))
			{
				xmlDoc = msg;
				return xmlDoc;
			}

			txtCriteria.Text = msg;

			string sOrder = ConstructOrder();
			if (sOrder.StartsWith("###"))
			{
				xmlDoc = sOrder;
				return xmlDoc;
			}

			ConstructUniverse();

			if (strUniverse.Length > 0)
			{
				if (strWhere.Length > 7)
					strWhere = strWhere + " and " + strUniverse;
				else
					strWhere += strUniverse;
			}
			
			string noDeletedStocks = "{6027} = 1";
			
			if (strWhere.Length > 7)
				strWhere = strWhere + " and " + noDeletedStocks;
			else
				strWhere += noDeletedStocks;

			str = string.Format("{0} from x {1} {2}", str, strWhere, sOrder);

			tmpXml = string.Format(tmpXml, 
								EscapeXMLChars(screenName), 
								EscapeXMLChars(screen.Description), 
								EscapeXMLChars(VantageUser.UserDetails.UserId), 
								EscapeXMLChars(txtCriteria.Text), 
								cmbTop.SelectedIndex, 
								cmbNumRows.Value, 
								EscapeXMLChars(str),
                                screenID);


			tmpXml = string.Format("<screenDef {0}></screenDef>", tmpXml);

			xmlDoc += tmpXml;

			// universe
			tmpXml = "<universe>\r\n";
			tmpXml += xmlUniverse + "</universe>\r\n";
			xmlDoc += tmpXml;

			// layout
			tmpXml = "<layout>\r\n";
			tmpXml += xmlLayout + "</layout>\r\n";
			xmlDoc += tmpXml;

			// criteria
			tmpXml = "<criteria>\r\n";
			tmpXml += xmlCriteria + "</criteria>\r\n";
			xmlDoc += tmpXml;
			
			//layoutsort
			tmpXml = "<sort>\r\n";
			tmpXml += xmlSort + "</sort>\r\n";
			xmlDoc += tmpXml;

			xmlDoc += "</screenData>";
			
			return xmlDoc;

		}

		/// <summary>
		/// Passes the XML to ScreenSave with screenId by ref and reads the id back. Only a screen
		/// with ItemId 0 counts as new: it takes the returned id, is added to HTScreens under its
		/// name, and raises NewScreen. Exceptions become errMsg, and the cursor is restored in
		/// every case.
		/// </summary>
		private bool Save(string Name, string description, out string errMsg)
		{
			errMsg = "";
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{				
				errMsg = "";
				string xmlDoc = GetSaveXml(screen.ItemId, Name);

				if (xmlDoc.StartsWith("###"))
				{
					errMsg = xmlDoc;
					return false;
				}

                int screenId = screen.ItemId;

                // When the service returns false, nothing is registered and Save fails.
                if (VantageData.VantageDB.VantageWebSvc.ScreenSave(xmlDoc, ref screenId))
                {
                    if (screen.ItemId == 0) // a new screen, so register ItemId
                    {
                        screen.ItemId = screenId;
                        VantageData.HTScreens.Add(screen.Name, screen);
                        newScreen(this); // tell calling form to refresh its list
                    }
                }
                else
                {
                    errMsg = string.Format("{0} could not be saved.", Name);
                    return false;
                }
			}
			catch(Exception ex)
			{
				errMsg = ex.Message;
				return false;
			}
			finally
			{
				this.Cursor = oldCursor;
			}
			return true;
		}

		public delegate void NewScreen_EventHandler(object sender);
		
		private NewScreen_EventHandler newScreen;
		
		/// <summary>
		/// Adding and removing handlers are synchronized on this form instance.
		/// </summary>
		public event NewScreen_EventHandler NewScreen 
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { newScreen += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { newScreen -= value; }
		}
		

		private ScreenList screen;
		/// <summary>
		/// The screen being edited. It is null until a Save As, and GetSaveXml and Save both read
		/// it.
		/// </summary>
		public ScreenList Screen
		{
			get{return screen;}
			set{screen = value;}
		}

		private DataSet screenData;
		/// <summary>
		/// Must be set before the form loads. BindCriteriaDataGrid, BindSortOptionDataGrid and
		/// InitializeForm check it to choose between default rows and ReadScreenData.
		/// </summary>
		public DataSet ScreenData
		{
			get{return screenData;}
			set{screenData = value;}
		}

		#endregion

		#endregion

        /// <summary>
        /// Set by btnRun_Click only around GenerateSelect; ConstructSelect reads it.
        /// </summary>
        private bool genItemList = false;

        #region Private Methods
		/// <summary>
		/// Moves each selected item up one place unless the slot above holds another selected item,
		/// so a selected block stops at the top. With A, B, C and both B and C selected, B moves
		/// above A, giving B, A, C; then C, now at index 2, moves above A, giving B, C, A.
		/// </summary>
		private void btnDataItemsUp_Click(object sender, System.EventArgs e)
		{
			int first = 0, target = 0;

			if(lstRepItems.SelectedItems.Count > 0)
			{
				ListView.SelectedListViewItemCollection orderedItems;
				orderedItems = lstRepItems.SelectedItems;

				lstRepItems.BeginUpdate();
				
				foreach(ListViewItem item in orderedItems)
				{
					target = item.Index - 1;
					if(	target >= first)
					{					
						// if the item in place is not already selected
						if(!lstRepItems.Items[target].Selected)
						{
							lstRepItems.Items.RemoveAt(item.Index);
							lstRepItems.Items.Insert(target, item);
						}
					}					
				}
				
				lstRepItems.EnsureVisible(lstRepItems.SelectedIndices[0]);			
				lstRepItems.EndUpdate();
			}
		}

		/// <summary>
		/// Mirrors the up move, walking the selection from the last item so a lower selected item
		/// moves before the one above it.
		/// </summary>
		private void btnDataItemsDown_Click(object sender, System.EventArgs e)
		{
			//Listview down				
			int first = lstRepItems.Items.Count;
			int target = 0;
			
			if(lstRepItems.Items.Count > 0)
			{
				ListView.SelectedListViewItemCollection orderedItems;
				orderedItems = lstRepItems.SelectedItems;
				if(orderedItems.Count < 1) return;
				for(int i=orderedItems.Count - 1; i>=0 ; i--)
				{
					ListViewItem item = orderedItems[i];

					target = item.Index + 1;
					if(	target < first)
					{
						// if the item in place is not already selected
						if(!lstRepItems.Items[target].Selected)
						{
							lstRepItems.Items.RemoveAt(item.Index);
							lstRepItems.Items.Insert(target, item);
						}
					}
				}

				lstRepItems.EnsureVisible(lstRepItems.SelectedIndices[orderedItems.Count - 1]);			
				
				lstRepItems.EndUpdate();
			}
		}
		#endregion
		
		private void lstRepItems_DoubleClick(object sender, System.EventArgs e)
		{
			btnAddToSort_Click();
		}

		private void btnAddToSort_Click(object sender, System.EventArgs e)
		{
			btnAddToSort_Click();
		}

		/// <summary>
		/// Adds each selected layout item to the sort grid, skipping any item whose text already
		/// matches a sort row exactly.
		/// </summary>
		private void btnAddToSort_Click()
		{
			for(int i=0; i<lstRepItems.SelectedIndices.Count; i++)
			{
				bool bInToList = false;
                DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
                DataRowCollection drc = dt.Rows;
                for(int j=0; j<drc.Count; j++)
				{
					if(drc[j].ItemArray[0].ToString().CompareTo(lstRepItems.SelectedItems[i].Text) == 0)
					{
						bInToList = true;
						break;
					}
				}

				if(!bInToList)
					InsertNewSortOptionRow(lstRepItems.SelectedItems[i].Text);
			}
		}

		/// <summary>
		/// Removes each selected item from the layout list and deletes its matching sort row, if
		/// any; DeleteSortOptionRow blanks the last sort row instead of removing it.
		/// </summary>
		private void btnRemoveItem_Click(object sender, System.EventArgs e)
		{
			if(lstRepItems.SelectedItems != null && lstRepItems.SelectedItems.Count > 0)
			{
				lstRepItems.BeginUpdate();

				foreach(ListViewItem lvi in lstRepItems.SelectedItems)
				{
					lstRepItems.Items.Remove(lvi);
					DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
					DataRowCollection drc = dt.Rows;

					for(int i=0; i<drc.Count; i++)
					{
						if(drc[i].ItemArray[0].ToString().CompareTo(lvi.Text) == 0)
						{
							DeleteSortOptionRow(i);
							break;
						}
					}
				}
				
				lstRepItems.EndUpdate();
				btnRemoveItem.Enabled = false;
			}
		}

		private void btnAddItem_Click(object sender, System.EventArgs e)
		{
			btnAddItem_Click();
		}

		#region Private Methods (Layout Screen)
		/// <summary>
		/// Accepts a quoted literal, a calc symbol (type Int32), a data item or trailing-digit
		/// symbol (type taken from the item), or a number with an optional M, B or T suffix. Empty
		/// or whitespace-only input is invalid, and a quoted literal returns before type is set.
		/// </summary>
		private bool ValidateCriteriaItem(string sItem, ref string type)
		{
			bool bValid = true;
            sItem = sItem.Trim();

            if (sItem != "")
			{
				if (sItem.StartsWith("'") && sItem.EndsWith("'"))
				{
					bValid = true;
					return bValid;
				}

				if(VantageData.HTCalcsSymbol.ContainsKey(sItem))
				{
					type = "Int32";
					bValid = true;
				}
				else
				{					
                    if (VantageData.HTItemsSymbol.ContainsKey(sItem))
                    {
                        DataDictItem ddItem = new DataDictItem();
                        ddItem = VantageData.HTItemsSymbol[sItem] as DataDictItem;
                        type = ddItem.ItemType;
                        bValid = true;
                    }
                    else
                    {
                        DataDictItem ddItem = new DataDictItem();
                        string strSel = FindHistoricalItem(sItem, ref ddItem);
                        type = ddItem.ItemType;
                        if (strSel.StartsWith("###"))
                        {
                            try
                            {
                                sItem = sItem.ToUpper();
                                if (sItem.EndsWith("M"))
                                {
                                    sItem = sItem.TrimEnd('M');
                                }
                                else if (sItem.EndsWith("B"))
                                {
                                    sItem = sItem.TrimEnd('B');
                                }
                                else if (sItem.EndsWith("T"))
                                {
                                    sItem = sItem.TrimEnd('T');
                                }
                                double dVal = double.Parse(sItem);
                                bValid = true;
                            }
                            catch (FormatException)
                            {
                                bValid = false;
                            }
                        }
                    }
                }

				return bValid;
			}
			return false;
		}

		/// <summary>
		/// Stricter than ValidateCriteriaItem: only calc symbols, data items and trailing-digit
		/// symbols pass, and ddItem receives the matched item. Numbers and quoted literals fail.
		/// </summary>
		private bool ValidateItem(string sItem, ref CustomItem ddItem)
		{
			bool bValid = true;
			sItem = sItem.Trim();

			if(sItem != "")
			{
				if(VantageData.HTCalcsSymbol.ContainsKey(sItem))
				{
					ddItem = VantageData.HTCalcsSymbol[sItem] as CalcItem;			
				}
				else
				{
					
						if(VantageData.HTItemsSymbol.ContainsKey(sItem))
						{
							ddItem = VantageData.HTItemsSymbol[sItem] as DataDictItem;			
						}
						else
						{
							DataDictItem ddItem2 = new DataDictItem();
							string strSel = FindHistoricalItem(sItem, ref ddItem2);
						    ddItem = ddItem2;
                            if (strSel.StartsWith("###"))
								bValid = false;
						}
				}
				return bValid;
			}
			return false;
		}

		/// <summary>
		/// Validates txtItemSymbol with ValidateItem and appends the item with its description:
		/// DisplayDescription for data dictionary items, Description otherwise. The item object
		/// goes in Tag. A symbol already listed is not added again, but the box is still cleared.
		/// After load, a new item becomes the only selection and is scrolled into view; an invalid
		/// symbol shows a message and stays selected for editing.
		/// </summary>
		private void btnAddItem_Click()
		{	
			string str;
			string description = "";
			bool bValid = true;
			CustomItem ddItem = new CustomItem();

			str = txtItemSymbol.Text;
			str = str.Trim();

			if(str != "")
			{
				bValid = ValidateItem(str, ref ddItem);
				if(bValid)
				{
					if(ddItem is DataDictItem)
					{
						DataDictItem tmpItem = ddItem as DataDictItem;
						description = tmpItem.DisplayDescription;
					}
					else
						description = ddItem.Description;

					ListViewItem livi = new ListViewItem(str);
					livi.SubItems.Add(description);
					bool bAlreadyIn = false;


					foreach(ListViewItem tmp in lstRepItems.Items)
					{
						if(tmp.Text.CompareTo(str) == 0)
						{
							bAlreadyIn = true;
							break;
						}
					}

					if(!bAlreadyIn)
					{
						lstRepItems.Items.Add(livi);					
						livi.Tag = ddItem;

						if(formLoaded)
						{
							// unselect all
							foreach(ListViewItem lvi in lstRepItems.SelectedItems)
							{
								lvi.Selected = false;
							}
							
							lstRepItems.Items[lstRepItems.Items.Count - 1].Selected = true;
							lstRepItems.Items[lstRepItems.Items.Count - 1].EnsureVisible();
							lstRepItems.HideSelection = false;
						}
					}

					txtItemSymbol.Text = "";
				}
				else
				{					
					string errMsg = string.Format("{0} is an invalid item", str);
					MessageBox.Show(errMsg, "Invalid Symbol", MessageBoxButtons.OK, MessageBoxIcon.Error);
					txtItemSymbol.SelectAll();
				}
				
				txtItemSymbol.Focus();
			}
		}

		/// <summary>
		/// Moves each selected sort row up one place unless the row above is also selected. It
		/// removes the row and inserts a new row holding the same values at the target index, then
		/// refreshes the binding.
		/// </summary>
		private void btnSortItemMoveUp_Click(object sender, System.EventArgs e)
		{
			int first = 0, target = 0;
			int selCnt = 0;
			object dataGridSource = dataGridLayoutSort.DataSource; 
			string dataGridMember = dataGridLayoutSort.DataMember;
			CurrencyManager myCurrencyManager =  (CurrencyManager)dataGridLayoutSort.BindingContext[dataGridSource]; 

			DataTable dt = (DataTable)dataGridLayoutSort.DataSource;
			DataRowCollection drc = dt.Rows;

			for(int i=0; i<myCurrencyManager.Count-1; i++)
			{
				if (dataGridLayoutSort.IsSelected(i) == true)
				{
					object[] ia = drc[i].ItemArray;

					target = i-1;
					if(	target >= first)
					{					
						if(!dataGridLayoutSort.IsSelected(target))
						{
							drc.RemoveAt(i);
							DataRow dr = dt.NewRow();
							dr.ItemArray = ia;
							drc.InsertAt(dr, target);						
						}
					}
					selCnt++;
				}
		    }
			dt.AcceptChanges();
			myCurrencyManager.Refresh();
		}

		private void btnSortItemMoveDn_Click(object sender, System.EventArgs e)
		{

		}

		#endregion
		
		#region Nav Controls

        private void btnUniverseCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btnCriteriaCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btnLayoutCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Every close, including the three Close buttons, asks for confirmation, and any answer
		/// but Yes cancels the close.
		/// </summary>
		private void FrmScreenBuilder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to close the Screen Builder?", "Close Screen Builder", 
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					e.Cancel = false; 
			else
				e.Cancel = true;
		}

		private void FrmScreenBuilder_Closed(object sender, System.EventArgs e)
		{
			XL.SetFocus();
		}

		private void btnLayoutBack_Click(object sender, System.EventArgs e)
		{
			tabScreenBuilder.SelectedTab = tpCriteria;
		}

		private void btnCriteriaBack_Click(object sender, System.EventArgs e)
		{
			tabScreenBuilder.SelectedTab = tpUniverse;
		}

		private void btnCriteriaNext_Click(object sender, System.EventArgs e)
		{
			tabScreenBuilder.SelectedTab = tpLayout;
		}

		/// <summary>
		/// The Next and Back buttons only switch tabs; no data is checked between steps.
		/// </summary>
		private void btnUniverseNext_Click(object sender, System.EventArgs e)
		{
			tabScreenBuilder.SelectedTab = tpCriteria;		
		}
		#endregion


		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			btnRemove_Click();
		}

		/// <summary>
		/// Acts on the include list when it has a selection and otherwise on the exclude list.
		/// Indices are removed from the highest down so the remaining indices stay valid, and the
		/// matching total is updated.
		/// </summary>
		private void btnRemove_Click()
		{
			int i = 0;
			
			if(lstInclude.SelectedItems != null && lstInclude.SelectedItems.Count > 0)
			{
				lstInclude.BeginUpdate();
				
				for(i=lstInclude.SelectedIndices.Count - 1; i>=0; i--)
					lstInclude.Items.RemoveAt(lstInclude.SelectedIndices[i]);

				lstInclude.EndUpdate();
                txtInc.Text = lstInclude.Items.Count.ToString();
            }
			else if(lstExclude.SelectedItems != null && lstExclude.SelectedItems.Count > 0)
			{
				lstExclude.BeginUpdate();
				
				for(i=lstExclude.SelectedIndices.Count - 1; i>=0; i--)
					lstExclude.Items.RemoveAt(lstExclude.SelectedIndices[i]);

				lstExclude.EndUpdate();
                txtExc.Text = lstExclude.Items.Count.ToString();
            }
			
			btnRemove.Enabled = false;
		}

		private void lstInclude_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete)
				btnRemove_Click();
		}

		private void lstExclude_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete)
				btnRemove_Click();		
		}

		/// <summary>
		/// Clearing the other list keeps selections in one list at a time, which btnRemove_Click
		/// relies on.
		/// </summary>
		private void lstExclude_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int i = lstExclude.SelectedIndex;

			lstInclude.ClearSelected();
			lstExclude.SelectedIndex = i;
			
			btnRemove.Enabled = true;
		}

		private void lstInclude_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int i = lstInclude.SelectedIndex;

			lstExclude.ClearSelected();
			lstInclude.SelectedIndex = i;

			btnRemove.Enabled = true;
		}

		private void btnExclude_Click(object sender, System.EventArgs e)
		{
			btnExclude_Click();
		}

		/// <summary>
		/// Splits the text on commas, maps each known symbol to its StockItem.Symbol, and collects
		/// new ones without duplicates. Sorting is switched off for the single AddRange and back on
		/// afterwards, so the list is sorted once. Unknown symbols trigger one message and leave
		/// the text for correction; otherwise the box is cleared.
		/// </summary>
		private void btnExclude_Click()
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			string str = txtSymbol.Text.Trim();
			string badSymbols = "";
			string incSymbols = "";
			string[] arrSymbol;

			//Only need to parse if have data
			var arrNewSymbolsAdded = new System.Collections.ArrayList();
			if (str != "")
			{
				arrSymbol = str.Split(',');
				foreach (string symbol in arrSymbol)
				{
					string sy = symbol.Trim();
					if (sy != "")
					{
						if (VantageData.HTStocksSymbol.ContainsKey(sy))
						{
							StockItem ssItem = VantageData.HTStocksSymbol[sy] as StockItem;
							string newSymbol = ssItem.Symbol;

							if (lstExclude.Items.Contains(newSymbol) == false)
							{
								if (arrNewSymbolsAdded.Contains(newSymbol) == false)
								{
									arrNewSymbolsAdded.Add(newSymbol);
								}
							}
						}
                        else
                        {
                            badSymbols += sy + " "; // continues compiling badsymbols if entered text has many
                        }
                    }
				}
			}

			//Only need to update control just ONCE if add anything
			if (arrNewSymbolsAdded.Count > 0)
			{
				lstExclude.BeginUpdate();

				lstExclude.Sorted = false;

				lstExclude.Items.AddRange((string[]) arrNewSymbolsAdded.ToArray(typeof (string)));

				lstExclude.Sorted = true;

				lstExclude.EndUpdate();
			}

			System.Windows.Forms.Cursor.Current = Cursors.Default;
			txtExc.Text = lstExclude.Items.Count.ToString();
            if (badSymbols != "")
			{
                MessageBox.Show("Invalid Symbol. Please type in a valid symbol or select from the list", "Invalid Symbol",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtSymbol.SelectAll();
            }

            if (badSymbols == "" && incSymbols == "")
				txtSymbol.Text = "";

			txtSymbol.Focus();
		}

		/// <summary>
		/// Parses the text like btnExclude_Click, but a symbol already in the exclude list is
		/// reported instead of added. The box is cleared only when every symbol was known and none
		/// was in the exclude list.
		/// </summary>
		private void btnInclude_Click()
		{
			Cursor.Current = Cursors.WaitCursor;
			string symbol = txtSymbol.Text.Trim();
		
			string badSymbols = "";
			string exclSymbols = "";
			string[] arrSymbol;
			var arrNewSymbolsAdded = new System.Collections.ArrayList();

			if(symbol != "")
			{
				arrSymbol = symbol.Split(',');
				foreach(string strSymbol in arrSymbol)
				{
					string newSymbol = strSymbol.Trim();

					if(newSymbol != "")
					{
						if(VantageData.HTStocksSymbol.ContainsKey(newSymbol))
						{
							StockItem ssItem = VantageData.HTStocksSymbol[newSymbol] as StockItem;	
						
							string symbolChecked =  ssItem.Symbol;

							if(lstExclude.Items.Contains(symbolChecked))
								exclSymbols += newSymbol + " ";
							else
							{
								if (lstInclude.Items.Contains(symbolChecked) == false)
								{
									if (arrNewSymbolsAdded.Contains(symbolChecked) == false)
									{
										arrNewSymbolsAdded.Add(symbolChecked);
									}
								}
							}
						}
                        else
                        {
                            badSymbols += newSymbol + " ";
                        }
                    }
				}
			}

			//Only need to update control if found new symbols
			if (arrNewSymbolsAdded.Count > 0)
			{
				lstInclude.BeginUpdate();

				lstInclude.Sorted = false;

				lstInclude.Items.AddRange((string[]) arrNewSymbolsAdded.ToArray(typeof (string)));

				lstInclude.Sorted = true;

				lstInclude.EndUpdate();
			}

			System.Windows.Forms.Cursor.Current = Cursors.Default;

			txtInc.Text = lstInclude.Items.Count.ToString();

            if (badSymbols != "")
            {
                MessageBox.Show("Invalid Symbol. Please type in a valid symbol or select from the list", "Invalid Symbol",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtSymbol.SelectAll();
            }

			if (exclSymbols != "")
			{
				string msg = string.Format("The following symbols are already in the Exclude List: {0}", exclSymbols      );
                MessageBox.Show(msg, "Include Symbol Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

            if (badSymbols == "" && exclSymbols == "")
                txtSymbol.Text = "";

			//If had exclude symbols will leave for re-examination
			txtSymbol.Focus();
		}
		#region clean

		private void dtCriteria_GotoItemDefinition(CustomItem item)
		{
			usrDataSelectCriteria.SelectItemNode(item);
			
		}

		private void dtLayout_GotoItemDefinition(CustomItem item)
		{
			usrDataItemLayout.SelectItemNode(item);
		}

		/// <summary>
		/// The stock list's selection replaces the symbol box text, which updates Include and
		/// Exclude through txtSymbol_TextChanged.
		/// </summary>
		private void usrStockList_StockChange(object sender, string stocksSelected)
		{
			txtSymbol.Text = stocksSelected;
		}
		#endregion

		/// <summary>
		/// In mode 1 the AND/OR column has zero width, so landing on it moves the current cell one
		/// column right, to Del.
		/// </summary>
		private void dataGridCriteria_CurrentCellChanged(object sender, System.EventArgs e)
		{
			if(dataGridCriteria.CurrentCell.ColumnNumber == HIDDENCOLUMN && m_iScreenMode == 1)
				dataGridCriteria.CurrentCell = new DataGridCell(dataGridCriteria.CurrentCell.RowNumber, dataGridCriteria.CurrentCell.ColumnNumber + 1);
		}

		/// <summary>
		/// Over a filled text cell, the tooltip shows the item's description; over anything else,
		/// or over an unknown item, the tooltip is cleared.
		/// </summary>
		private void dataGridCriteria_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Drawing.Point pt = new Point(e.X, e.Y);
			DataGrid.HitTestInfo hit = dataGridCriteria.HitTest(pt);

			if(hit.Type == DataGrid.HitTestType.Cell && 
				dataGridCriteria.TableStyles[0].GridColumnStyles[hit.Column] is DataGridTextColumn)
			{
				string str;
				str = dataGridCriteria[hit.Row, hit.Column].ToString();				
				if(str!=null && str!="")
				{
					string desc = GetItemDescription(str);

					if(desc != "")
					{
						toolTip1.SetToolTip(dataGridCriteria, desc);
					}
					else
					{
						toolTip1.SetToolTip(dataGridCriteria, null);
					}
				}
				else
					toolTip1.SetToolTip(dataGridCriteria, null);
			}
			else
				toolTip1.SetToolTip(dataGridCriteria, null);
		}

		/// <summary>
		/// Strips parentheses, then returns a calc's Formula or a data item's DisplayDescription.
		/// For data items it cuts CheckHistoricalItem's result back to the id, so {42[3]} becomes
		/// 42, which keys HTItems. Any failure yields "".
		/// </summary>
		private string GetItemDescription(string symbol)
		{
			char[] chrNum = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
			string sDesc = "";

			try
			{
				DataDictItem ddItem = new DataDictItem();
				CalcItem ccItem = new CalcItem();
				symbol = symbol.TrimStart('(');
				symbol = symbol.TrimEnd(')');

				if(VantageData.HTCalcsSymbol.ContainsKey(symbol))
				{
					ccItem = VantageData.HTCalcsSymbol[symbol] as CalcItem;
					sDesc = ccItem.Formula;
				}
				else
				{
					string str = CheckHistoricalItem(symbol, false);
					if(!str.StartsWith("###"))
					{
						str = str.Replace("{", "");
						str = str.Replace("}", "");

						int iBrckt = str.IndexOf('[');
						if(iBrckt>-1) str = str.Substring(0, iBrckt);
						ddItem = VantageData.HTItems[int.Parse(str)] as DataDictItem;
						sDesc = ddItem.DisplayDescription;
					}
				}
			}
			catch
			{
				sDesc = "";
			}

			return sDesc;
		}

        /// <summary>
        /// Clicking the Universe or Layout tab puts the cursor in that tab's symbol box.
        /// </summary>
        private void tabScreenBuilder_Click(object sender, System.EventArgs e)
        {
            if (tabScreenBuilder.SelectedTab == tpUniverse)
            {
                txtSymbol.Select();
                txtSymbol.Focus();
            }
            if (tabScreenBuilder.SelectedTab == tpLayout)
            {
                txtItemSymbol.Select();
                txtItemSymbol.Focus();
            }
        }

        private void btnRefreshActiveCell_Click(object sender, System.EventArgs e)
        {
            txtTargetCell.Text = XL.ActiveCellAddress;
        }
    }
}
