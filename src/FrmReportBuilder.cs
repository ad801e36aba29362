/*
 * A three-step wizard form lets the user pick stocks, then data items, then frequency, time-back,
 * ordering and layout options, and then either runs a report through ReportBuilder.Report or saves
 * the definition through VantageData.VantageDB.VantageWebSvc. Both ListViews carry the chosen
 * StockItem and DataDictItem objects in each row's Tag. CreateReport, Preview and GetSaveXml all
 * read the selections back from there, in list order. Entering the Layout tab calls SetLayoutTab
 * and then Preview, which writes an XML file that points at a downloaded XSL file and shows it in
 * the embedded browser. To edit an existing report, ReportData (and usually Report) must be set
 * before the form loads.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Drawing;
using DALNORIA.Vantage.Win32;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Keeps this form out of the assembly's COM-visible surface.
    /// </summary>
    [ComVisibleAttribute(false)]
    public class FrmReportBuilder : System.Windows.Forms.Form
    {
        #region private variables

        /// <summary>
        /// Holds the pages in wizard order: Ticker, Data, Layout. Its SelectedIndexChanged handler
        /// moves focus and rebuilds the layout preview.
        /// </summary>
        private System.Windows.Forms.TabControl tabReport;
        private System.Windows.Forms.TabPage tpTicker;
        private System.Windows.Forms.TabPage tpData;
        private System.Windows.Forms.Label lblSymbols;
        private System.Windows.Forms.Label lblStocks;
        private System.Windows.Forms.Label lblSelectedStocks;
        private System.Windows.Forms.Button btnAddStock;
        private System.Windows.Forms.Button btnRemoveStock;
        /// <summary>
        /// Holds the chosen stocks. Each row's Tag is the StockItem, and the row order is the order
        /// in which stocks are sent to RunReport and given seq numbers when saved.
        /// </summary>
        private System.Windows.Forms.ListView lstSelStocks;
        /// <summary>
        /// Holds the chosen data items. Each row's Tag is the DataDictItem. SetLayoutTab, Preview,
        /// CreateReport and ConstructXMLDataItemList all read the Tags back in row order.
        /// </summary>
        private System.Windows.Forms.ListView lstSelDataItems;
        private System.Windows.Forms.Label lblDataSelected;
        private System.Windows.Forms.Button btnStockLookup;
        private System.Windows.Forms.GroupBox groupBox47;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.GroupBox groupBox25;
        private System.Windows.Forms.GroupBox groupBox26;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.GroupBox groupBox28;
        private System.Windows.Forms.GroupBox groupBox29;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TabPage tpLayout;
        private System.Windows.Forms.RadioButton radReport1;
        private System.Windows.Forms.RadioButton radReport3;
        private System.Windows.Forms.RadioButton radReport5;
        private System.Windows.Forms.RadioButton radReport2;
        private System.Windows.Forms.RadioButton radReport4;
        private System.Windows.Forms.TextBox txtSymbol;
        private System.Windows.Forms.Button btnTickerCancel;
        private System.Windows.Forms.Button btnTickerNext;
        private System.Windows.Forms.Button btnDataPrevious;
        private System.Windows.Forms.Button btnDataCancel;
        private System.Windows.Forms.Button btnDataNext;
        private System.Windows.Forms.Button btnTickerDown;
        private System.Windows.Forms.Button btnTickerUp;
        private System.Windows.Forms.Button btnDataItemsDown;
        private System.Windows.Forms.Button btnDataItemsUp;
        /// <summary>
        /// With radAbsolute, forms the time-back choice. When checked, dates count back a number of
        /// periods from today; otherwise the two date pickers bound the range.
        /// </summary>
        private System.Windows.Forms.RadioButton radRelative;
        private System.Windows.Forms.RadioButton radAbsolute;
        private System.Windows.Forms.RadioButton radMonthly;
        private System.Windows.Forms.RadioButton radWeekly;
        private System.Windows.Forms.RadioButton radDaily;
        private System.Windows.Forms.RadioButton radAnnually;
        private System.Windows.Forms.RadioButton radQuarterly;
        private System.Windows.Forms.TextBox txtTarget;
        private System.Windows.Forms.RadioButton radReport6;
        private System.Windows.Forms.RadioButton radMostRecent;
        private System.Windows.Forms.RadioButton radOldest;
        private System.Windows.Forms.RadioButton radDownRows;
        private System.Windows.Forms.RadioButton radAcrossColumns;
        private System.Windows.Forms.DateTimePicker dtStartDate;
        private System.Windows.Forms.DateTimePicker dtEndDate;
        private System.Windows.Forms.ColumnHeader colSelStocks;
        private System.Windows.Forms.ColumnHeader colSelDataItems;
        /// <summary>
        /// The designer limits this to 1 through 2600. In relative mode it is the number of periods
        /// sent to RunReport and saved as LastPeriods.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numLastPeriod;
        private System.Windows.Forms.GroupBox grpFrequency;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlLayoutTop;
        private UsrDataItemList usrDataSelect;
        private Panel pnlLayoutBottom;
        private UsrStockList usrStockSelect;
        private VantageDB.FetchReportDataDelegate fetchReportDataDelegate = null;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ImageList imgButtons;
        private System.Windows.Forms.Button btnRefreshTargeCell;
        private Panel pnlLayoutOptions;
        private System.Windows.Forms.Button btnDone;
        private System.Windows.Forms.Button btnLayoutCancel;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Button btnLayoutPrevious;
        private System.Windows.Forms.Panel pnlPreview;
        private System.Windows.Forms.Label lblPreview;
        private System.Windows.Forms.Button btnPreviewZoom;
        private System.Windows.Forms.Panel pnlLayoutButtons;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button button3;
        private Button btnTickerSaveAs;
        private Button btnTickerSave;
        private Button btnDataSave;
        private Button btnDataSaveAs;
        private Button btnLayoutSave;
        private Button btnLayoutSaveAs;
        private WebBrowser webPreview;
        private Panel pnlTickerBottom;
        private Panel pnlStockLists;
        private Panel pnlTickerSelectedLeft;
        private Panel pnlTickerCenter;
        private Panel pnlTickerSelected;
        private Panel panel1;
        private Panel pnlDataCenter;
        private Panel pnlDataSelected;
        private Panel pnlDataSelectedRight;
        private Button btnRemoveDataItem;
        private Button btnAddDataItem;
        private Label lblItems;
        private TextBox txtDataItem;
        private Panel pnlPreviewTop;
        private Panel pnlPreviewTop2;
        private ImageList imgArrows;
        #endregion private variables
        #region Constructor
        /// <summary>
        /// Builds the controls, then replaces the designer's fixed date format on both pickers with
        /// the ShortDatePattern of XL.CurrentCulture's DateTimeFormat, so the dates display in that
        /// pattern.
        /// </summary>
        public FrmReportBuilder()
        {
            InitializeComponent();
            // Stores a delegate bound to VantageData.VantageDB.FetchReportData in
            // fetchReportDataDelegate.
            fetchReportDataDelegate = new VantageDB.FetchReportDataDelegate(VantageData.VantageDB.FetchReportData);
            this.dtStartDate.CustomFormat = XL.CurrentCulture.DateTimeFormat.ShortDatePattern;
            this.dtEndDate.CustomFormat = XL.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Raised from Save only when a draft report (ItemId 0) is stored for the first time and
        /// receives its new id. Subscribers receive this form as sender.
        /// </summary>
        public event NewReport_EventHandler NewReport
        {
            // Synchronized accessors serialize subscribe and unsubscribe calls on this instance,
            // because += and -= on a delegate field are read-modify-write steps.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { newReport += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { newReport -= value; }
        }

        /// <summary>
        /// The report definition being edited. Save As replaces it with a stored or new ReportList,
        /// and Save writes through its ItemId, Name and Description.
        /// </summary>
        public ReportList Report
        {
            get { return this.report; }
            set { this.report = value; }
        }
        /// <summary>
        /// Backing field for Report. A null value means the definition has not been saved under a
        /// name, so btnSave_Click falls back to Save As. Save reads its ItemId to tell a draft (0)
        /// from a stored report.
        /// </summary>
        private ReportList report;

        /// <summary>
        /// Loaded report contents. ReadReportData reads row 0 of table 0 for the settings, and the
        /// first column of every row of tables 1 and 2 for stock and item ids.
        /// </summary>
        public System.Data.DataSet ReportData
        {
            get { return this.reportData; }
            set { this.reportData = value; }
        }
        /// <summary>
        /// Backing field for ReportData. When it is non-null at Load, ReadReportData fills every
        /// control from its first three tables.
        /// </summary>
        private System.Data.DataSet reportData;

        #endregion Properties
        #region Member variables
        /// <summary>
        /// Preview fills placeholders 0 to 5 with the report type, the down-rows flag "1"/"0", the
        /// multiple-sheets flag, and the concatenated Stock, Item and Date node strings.
        /// </summary>
        private const string xmlRootNode = "<Report ReportType=\"{0}\" downRows=\"{1}\" multipleSheets=\"{2}\"><Stocks>{3}</Stocks><Items>{4}</Items><Dates>{5}</Dates></Report>";
        private const string xmlStockNode = "<Stock>{0}</Stock>\r\n";
        /// <summary>
        /// Preview puts the item's TimeBackType in tbType and the escaped item name in the body.
        /// </summary>
        private const string xmlItemNode = "<Item tbType=\"{0}\">{1}</Item>\r\n";
        /// <summary>
        /// GetDatesList and Preview put the date kind in tbType (0, 1, or 2 for the single empty
        /// common-size node) and a formatted date string in the body.
        /// </summary>
        private const string xmlDateNode = "<Date tbType=\"{0}\">{1}</Date>\r\n";
        private const string xmlDataNode = "<Data tbType=\"{0}\"><Stock ord=\"{1}\">{2}</Stock><Item Symbol=\"{3}\" DPFlag=\"{4}\" ord=\"{5}\">{6}</Item><Date ord=\"{7}\">{8}</Date><Value>{9}</Value></Data>";
        private const string xslStockNode = "//Stocks/Stock";
        private const string xslItemNode = "//Items/Item[@timeBack=1]";
        private const string xslDateNode = "//Dates/Date";
        private const string xslStock = "Stock";
        private const string xslItem = "Item";
        private const string xslDate = "Date";
        /// <summary>
        /// Set as a side effect of GetFrequency, from the stock count at that moment. It decides
        /// between the fiscal and calendar quarterly and annual codes.
        /// </summary>
        private bool multipleStocks = false;
        /// <summary>
        /// The paths are joined by plain concatenation, so XL.ApplicationDataPath must end with a
        /// directory separator for the files to land inside that folder.
        /// </summary>
        private string RptPreviewXSLFileName = XL.ApplicationDataPath + "RptPreview.xsl";
        private string RptPreviewXMLFileName = XL.ApplicationDataPath + "RptPreview.xml";
        /// <summary>
        /// While true, SetLayoutTab resets the time-back, order, layout, target and report-type
        /// controls to defaults once. Load clears it when an existing report is read, so the loaded
        /// values survive.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// Set by tabReport_SelectedIndexChanged around SetLayoutTab. Radio changes made there then
        /// return from Preview at once instead of rewriting the preview file for each change.
        /// </summary>
        private bool initializing = false;
        /// <summary>
        /// A zoomed preview window. It is created lazily by btnPreviewZoom_Click and refreshed by
        /// Preview only while visible.
        /// </summary>
        private FrmPreview frmPreview = null;
        #endregion Member variables

        #region Designer Generate Code

        #region Dispose
        /// <summary>
        /// Removes the RunReportCompleted subscription added in Load. A fresh delegate for the same
        /// target and method compares equal, so -= finds the earlier one. Without this,
        /// ReportBuilder.Report would keep a reference to this form after disposal.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                ReportBuilder.Report.RunReportCompleted -= new EventHandler(this.Report_RunReportCompleted);
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion Dispose

        #region InitializeComponent
        /// <summary>
        /// Designer layout code. Each GroupBox forms its own exclusive radio group. radReport1
        /// raises Preview from CheckedChanged, while radReport2 to radReport6 use Click. The Layout
        /// page's visible Back button is button3, wired to btnLayoutPrevious_Click. usrDataSelect's
        /// IsScreens set here is overridden to false in Load.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmReportBuilder));
            this.tabReport = new System.Windows.Forms.TabControl();
            this.tpTicker = new System.Windows.Forms.TabPage();
            this.pnlTickerCenter = new System.Windows.Forms.Panel();
            this.lblSymbols = new System.Windows.Forms.Label();
            this.txtSymbol = new System.Windows.Forms.TextBox();
            this.btnAddStock = new System.Windows.Forms.Button();
            this.btnRemoveStock = new System.Windows.Forms.Button();
            this.pnlStockLists = new System.Windows.Forms.Panel();
            this.usrStockSelect = new DALNORIA.Vantage.AddIn.UsrStockList();
            this.lblStocks = new System.Windows.Forms.Label();
            this.pnlTickerSelected = new System.Windows.Forms.Panel();
            this.lstSelStocks = new System.Windows.Forms.ListView();
            this.colSelStocks = new System.Windows.Forms.ColumnHeader();
            this.lblSelectedStocks = new System.Windows.Forms.Label();
            this.pnlTickerSelectedLeft = new System.Windows.Forms.Panel();
            this.btnTickerUp = new System.Windows.Forms.Button();
            this.btnTickerDown = new System.Windows.Forms.Button();
            this.pnlTickerBottom = new System.Windows.Forms.Panel();
            this.btnTickerSave = new System.Windows.Forms.Button();
            this.btnStockLookup = new System.Windows.Forms.Button();
            this.imgButtons = new System.Windows.Forms.ImageList(this.components);
            this.btnTickerSaveAs = new System.Windows.Forms.Button();
            this.btnTickerNext = new System.Windows.Forms.Button();
            this.btnTickerCancel = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.tpData = new System.Windows.Forms.TabPage();
            this.pnlDataCenter = new System.Windows.Forms.Panel();
            this.btnRemoveDataItem = new System.Windows.Forms.Button();
            this.btnAddDataItem = new System.Windows.Forms.Button();
            this.lblItems = new System.Windows.Forms.Label();
            this.txtDataItem = new System.Windows.Forms.TextBox();
            this.pnlDataSelected = new System.Windows.Forms.Panel();
            this.lstSelDataItems = new System.Windows.Forms.ListView();
            this.colSelDataItems = new System.Windows.Forms.ColumnHeader();
            this.lblDataSelected = new System.Windows.Forms.Label();
            this.pnlDataSelectedRight = new System.Windows.Forms.Panel();
            this.btnDataItemsUp = new System.Windows.Forms.Button();
            this.btnDataItemsDown = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnDataSave = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.btnDataSaveAs = new System.Windows.Forms.Button();
            this.btnDataNext = new System.Windows.Forms.Button();
            this.btnDataCancel = new System.Windows.Forms.Button();
            this.btnDataPrevious = new System.Windows.Forms.Button();
            this.usrDataSelect = new DALNORIA.Vantage.AddIn.UsrDataItemList();
            this.tpLayout = new System.Windows.Forms.TabPage();
            this.pnlLayoutBottom = new System.Windows.Forms.Panel();
            this.pnlLayoutOptions = new System.Windows.Forms.Panel();
            this.groupBox47 = new System.Windows.Forms.GroupBox();
            this.btnRefreshTargeCell = new System.Windows.Forms.Button();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.label39 = new System.Windows.Forms.Label();
            this.groupBox29 = new System.Windows.Forms.GroupBox();
            this.radDownRows = new System.Windows.Forms.RadioButton();
            this.radAcrossColumns = new System.Windows.Forms.RadioButton();
            this.groupBox25 = new System.Windows.Forms.GroupBox();
            this.radReport6 = new System.Windows.Forms.RadioButton();
            this.radReport3 = new System.Windows.Forms.RadioButton();
            this.radReport5 = new System.Windows.Forms.RadioButton();
            this.radReport2 = new System.Windows.Forms.RadioButton();
            this.radReport4 = new System.Windows.Forms.RadioButton();
            this.radReport1 = new System.Windows.Forms.RadioButton();
            this.groupBox28 = new System.Windows.Forms.GroupBox();
            this.radMostRecent = new System.Windows.Forms.RadioButton();
            this.radOldest = new System.Windows.Forms.RadioButton();
            this.pnlLayoutTop = new System.Windows.Forms.Panel();
            this.groupBox26 = new System.Windows.Forms.GroupBox();
            this.numLastPeriod = new System.Windows.Forms.NumericUpDown();
            this.dtStartDate = new System.Windows.Forms.DateTimePicker();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.dtEndDate = new System.Windows.Forms.DateTimePicker();
            this.label28 = new System.Windows.Forms.Label();
            this.radRelative = new System.Windows.Forms.RadioButton();
            this.label29 = new System.Windows.Forms.Label();
            this.radAbsolute = new System.Windows.Forms.RadioButton();
            this.grpFrequency = new System.Windows.Forms.GroupBox();
            this.radMonthly = new System.Windows.Forms.RadioButton();
            this.radWeekly = new System.Windows.Forms.RadioButton();
            this.radDaily = new System.Windows.Forms.RadioButton();
            this.radAnnually = new System.Windows.Forms.RadioButton();
            this.radQuarterly = new System.Windows.Forms.RadioButton();
            this.pnlPreview = new System.Windows.Forms.Panel();
            this.webPreview = new System.Windows.Forms.WebBrowser();
            this.pnlPreviewTop2 = new System.Windows.Forms.Panel();
            this.pnlPreviewTop = new System.Windows.Forms.Panel();
            this.lblPreview = new System.Windows.Forms.Label();
            this.btnPreviewZoom = new System.Windows.Forms.Button();
            this.pnlLayoutButtons = new System.Windows.Forms.Panel();
            this.btnLayoutSave = new System.Windows.Forms.Button();
            this.btnLayoutSaveAs = new System.Windows.Forms.Button();
            this.btnDone = new System.Windows.Forms.Button();
            this.btnLayoutCancel = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label15 = new System.Windows.Forms.Label();
            this.btnLayoutPrevious = new System.Windows.Forms.Button();
            this.imgArrows = new System.Windows.Forms.ImageList(this.components);
            this.tabReport.SuspendLayout();
            this.tpTicker.SuspendLayout();
            this.pnlTickerCenter.SuspendLayout();
            this.pnlStockLists.SuspendLayout();
            this.pnlTickerSelected.SuspendLayout();
            this.pnlTickerSelectedLeft.SuspendLayout();
            this.pnlTickerBottom.SuspendLayout();
            this.tpData.SuspendLayout();
            this.pnlDataCenter.SuspendLayout();
            this.pnlDataSelected.SuspendLayout();
            this.pnlDataSelectedRight.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tpLayout.SuspendLayout();
            this.pnlLayoutBottom.SuspendLayout();
            this.pnlLayoutOptions.SuspendLayout();
            this.groupBox47.SuspendLayout();
            this.groupBox29.SuspendLayout();
            this.groupBox25.SuspendLayout();
            this.groupBox28.SuspendLayout();
            this.pnlLayoutTop.SuspendLayout();
            this.groupBox26.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLastPeriod)).BeginInit();
            this.grpFrequency.SuspendLayout();
            this.pnlPreview.SuspendLayout();
            this.pnlPreviewTop.SuspendLayout();
            this.pnlLayoutButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabReport
            // 
            this.tabReport.Controls.Add(this.tpTicker);
            this.tabReport.Controls.Add(this.tpData);
            this.tabReport.Controls.Add(this.tpLayout);
            this.tabReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabReport.ItemSize = new System.Drawing.Size(89, 18);
            this.tabReport.Location = new System.Drawing.Point(0, 0);
            this.tabReport.Name = "tabReport";
            this.tabReport.SelectedIndex = 0;
            this.tabReport.Size = new System.Drawing.Size(746, 430);
            this.tabReport.TabIndex = 0;
            this.tabReport.SelectedIndexChanged += new System.EventHandler(this.tabReport_SelectedIndexChanged);
            // 
            // tpTicker
            // 
            this.tpTicker.BackColor = System.Drawing.Color.Transparent;
            this.tpTicker.Controls.Add(this.pnlTickerCenter);
            this.tpTicker.Controls.Add(this.pnlStockLists);
            this.tpTicker.Controls.Add(this.pnlTickerSelected);
            this.tpTicker.Controls.Add(this.pnlTickerBottom);
            this.tpTicker.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpTicker.Location = new System.Drawing.Point(4, 22);
            this.tpTicker.Name = "tpTicker";
            this.tpTicker.Size = new System.Drawing.Size(738, 404);
            this.tpTicker.TabIndex = 0;
            this.tpTicker.Text = "Ticker Selection";
            this.tpTicker.UseVisualStyleBackColor = true;
            // 
            // pnlTickerCenter
            // 
            this.pnlTickerCenter.Controls.Add(this.lblSymbols);
            this.pnlTickerCenter.Controls.Add(this.txtSymbol);
            this.pnlTickerCenter.Controls.Add(this.btnAddStock);
            this.pnlTickerCenter.Controls.Add(this.btnRemoveStock);
            this.pnlTickerCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTickerCenter.Location = new System.Drawing.Point(312, 0);
            this.pnlTickerCenter.Name = "pnlTickerCenter";
            this.pnlTickerCenter.Size = new System.Drawing.Size(120, 370);
            this.pnlTickerCenter.TabIndex = 299;
            // 
            // lblSymbols
            // 
            this.lblSymbols.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblSymbols.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSymbols.Location = new System.Drawing.Point(14, 40);
            this.lblSymbols.Name = "lblSymbols";
            this.lblSymbols.Size = new System.Drawing.Size(88, 16);
            this.lblSymbols.TabIndex = 3;
            this.lblSymbols.Text = "Symbol(s)";
            this.lblSymbols.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtSymbol
            // 
            this.txtSymbol.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSymbol.Location = new System.Drawing.Point(14, 64);
            this.txtSymbol.Name = "txtSymbol";
            this.txtSymbol.Size = new System.Drawing.Size(88, 20);
            this.txtSymbol.TabIndex = 0;
            this.txtSymbol.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSymbol_KeyPress);
            // 
            // btnAddStock
            // 
            this.btnAddStock.BackColor = System.Drawing.Color.Transparent;
            this.btnAddStock.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnAddStock.ForeColor = System.Drawing.Color.Transparent;
            this.btnAddStock.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemAdd;
            this.btnAddStock.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnAddStock.Location = new System.Drawing.Point(38, 152);
            this.btnAddStock.Name = "btnAddStock";
            this.btnAddStock.Size = new System.Drawing.Size(40, 40);
            this.btnAddStock.TabIndex = 1;
            this.btnAddStock.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAddStock.UseVisualStyleBackColor = false;
            this.btnAddStock.Click += new System.EventHandler(this.btnAddStock_Click);
            // 
            // btnRemoveStock
            // 
            this.btnRemoveStock.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnRemoveStock.ForeColor = System.Drawing.Color.Transparent;
            this.btnRemoveStock.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemRemove;
            this.btnRemoveStock.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnRemoveStock.Location = new System.Drawing.Point(38, 224);
            this.btnRemoveStock.Name = "btnRemoveStock";
            this.btnRemoveStock.Size = new System.Drawing.Size(40, 40);
            this.btnRemoveStock.TabIndex = 2;
            this.btnRemoveStock.Click += new System.EventHandler(this.btnRemoveStock_Click);
            // 
            // pnlStockLists
            // 
            this.pnlStockLists.Controls.Add(this.usrStockSelect);
            this.pnlStockLists.Controls.Add(this.lblStocks);
            this.pnlStockLists.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlStockLists.Location = new System.Drawing.Point(0, 0);
            this.pnlStockLists.Name = "pnlStockLists";
            this.pnlStockLists.Padding = new System.Windows.Forms.Padding(8, 0, 0, 8);
            this.pnlStockLists.Size = new System.Drawing.Size(312, 370);
            this.pnlStockLists.TabIndex = 298;
            // 
            // usrStockSelect
            // 
            this.usrStockSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrStockSelect.Location = new System.Drawing.Point(8, 22);
            this.usrStockSelect.Name = "usrStockSelect";
            this.usrStockSelect.Size = new System.Drawing.Size(304, 340);
            this.usrStockSelect.TabIndex = 0;
            this.usrStockSelect.StockSelected += new DALNORIA.Vantage.AddIn.UsrStockList.StockChange_EventHandler(this.usrStockSelect_StockSelected);
            this.usrStockSelect.StockChange += new DALNORIA.Vantage.AddIn.UsrStockList.StockChange_EventHandler(this.usrStockSelect_StockChange);
            // 
            // lblStocks
            // 
            this.lblStocks.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStocks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblStocks.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblStocks.Location = new System.Drawing.Point(8, 0);
            this.lblStocks.Name = "lblStocks";
            this.lblStocks.Size = new System.Drawing.Size(304, 22);
            this.lblStocks.TabIndex = 7;
            this.lblStocks.Text = "Stock Lists";
            this.lblStocks.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlTickerSelected
            // 
            this.pnlTickerSelected.Controls.Add(this.lstSelStocks);
            this.pnlTickerSelected.Controls.Add(this.lblSelectedStocks);
            this.pnlTickerSelected.Controls.Add(this.pnlTickerSelectedLeft);
            this.pnlTickerSelected.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlTickerSelected.Location = new System.Drawing.Point(432, 0);
            this.pnlTickerSelected.Name = "pnlTickerSelected";
            this.pnlTickerSelected.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.pnlTickerSelected.Size = new System.Drawing.Size(306, 370);
            this.pnlTickerSelected.TabIndex = 300;
            // 
            // lstSelStocks
            // 
            this.lstSelStocks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSelStocks});
            this.lstSelStocks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstSelStocks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstSelStocks.HideSelection = false;
            this.lstSelStocks.Location = new System.Drawing.Point(0, 22);
            this.lstSelStocks.Name = "lstSelStocks";
            this.lstSelStocks.Size = new System.Drawing.Size(258, 340);
            this.lstSelStocks.TabIndex = 0;
            this.lstSelStocks.UseCompatibleStateImageBehavior = false;
            this.lstSelStocks.View = System.Windows.Forms.View.Details;
            this.lstSelStocks.DoubleClick += new System.EventHandler(this.lstSelStocks_DoubleClick);
            this.lstSelStocks.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstSelStocks_KeyDown);
            // 
            // colSelStocks
            // 
            this.colSelStocks.Text = "";
            this.colSelStocks.Width = 215;
            // 
            // lblSelectedStocks
            // 
            this.lblSelectedStocks.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSelectedStocks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblSelectedStocks.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSelectedStocks.Location = new System.Drawing.Point(0, 0);
            this.lblSelectedStocks.Name = "lblSelectedStocks";
            this.lblSelectedStocks.Size = new System.Drawing.Size(258, 22);
            this.lblSelectedStocks.TabIndex = 7;
            this.lblSelectedStocks.Text = "Selected Items";
            this.lblSelectedStocks.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlTickerSelectedLeft
            // 
            this.pnlTickerSelectedLeft.Controls.Add(this.btnTickerUp);
            this.pnlTickerSelectedLeft.Controls.Add(this.btnTickerDown);
            this.pnlTickerSelectedLeft.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlTickerSelectedLeft.Location = new System.Drawing.Point(258, 0);
            this.pnlTickerSelectedLeft.Name = "pnlTickerSelectedLeft";
            this.pnlTickerSelectedLeft.Size = new System.Drawing.Size(48, 362);
            this.pnlTickerSelectedLeft.TabIndex = 301;
            // 
            // btnTickerUp
            // 
            this.btnTickerUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnTickerUp.ForeColor = System.Drawing.Color.Transparent;
            this.btnTickerUp.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemMoveUp;
            this.btnTickerUp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnTickerUp.Location = new System.Drawing.Point(4, 152);
            this.btnTickerUp.Name = "btnTickerUp";
            this.btnTickerUp.Size = new System.Drawing.Size(40, 40);
            this.btnTickerUp.TabIndex = 0;
            this.btnTickerUp.Click += new System.EventHandler(this.btnTickerUp_Click);
            // 
            // btnTickerDown
            // 
            this.btnTickerDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnTickerDown.ForeColor = System.Drawing.Color.Transparent;
            this.btnTickerDown.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemMoveDown;
            this.btnTickerDown.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnTickerDown.Location = new System.Drawing.Point(4, 224);
            this.btnTickerDown.Name = "btnTickerDown";
            this.btnTickerDown.Size = new System.Drawing.Size(40, 40);
            this.btnTickerDown.TabIndex = 1;
            this.btnTickerDown.Click += new System.EventHandler(this.btnTickerDown_Click);
            // 
            // pnlTickerBottom
            // 
            this.pnlTickerBottom.Controls.Add(this.btnTickerSave);
            this.pnlTickerBottom.Controls.Add(this.btnStockLookup);
            this.pnlTickerBottom.Controls.Add(this.btnTickerSaveAs);
            this.pnlTickerBottom.Controls.Add(this.btnTickerNext);
            this.pnlTickerBottom.Controls.Add(this.btnTickerCancel);
            this.pnlTickerBottom.Controls.Add(this.label13);
            this.pnlTickerBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlTickerBottom.Location = new System.Drawing.Point(0, 370);
            this.pnlTickerBottom.Name = "pnlTickerBottom";
            this.pnlTickerBottom.Size = new System.Drawing.Size(738, 34);
            this.pnlTickerBottom.TabIndex = 297;
            // 
            // btnTickerSave
            // 
            this.btnTickerSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTickerSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTickerSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnTickerSave.Location = new System.Drawing.Point(548, 1);
            this.btnTickerSave.Name = "btnTickerSave";
            this.btnTickerSave.Size = new System.Drawing.Size(55, 32);
            this.btnTickerSave.TabIndex = 3;
            this.btnTickerSave.Text = "&Save";
            this.btnTickerSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnStockLookup
            // 
            this.btnStockLookup.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnStockLookup.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStockLookup.ImageIndex = 0;
            this.btnStockLookup.ImageList = this.imgButtons;
            this.btnStockLookup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnStockLookup.Location = new System.Drawing.Point(8, 1);
            this.btnStockLookup.Name = "btnStockLookup";
            this.btnStockLookup.Size = new System.Drawing.Size(104, 32);
            this.btnStockLookup.TabIndex = 0;
            this.btnStockLookup.Text = "     Stock &Lookup";
            this.btnStockLookup.Click += new System.EventHandler(this.btnStockLookup_Click);
            // 
            // imgButtons
            // 
            this.imgButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgButtons.ImageStream")));
            this.imgButtons.TransparentColor = System.Drawing.Color.Silver;
            this.imgButtons.Images.SetKeyName(0, "");
            this.imgButtons.Images.SetKeyName(1, "");
            // 
            // btnTickerSaveAs
            // 
            this.btnTickerSaveAs.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTickerSaveAs.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTickerSaveAs.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnTickerSaveAs.Location = new System.Drawing.Point(490, 1);
            this.btnTickerSaveAs.Name = "btnTickerSaveAs";
            this.btnTickerSaveAs.Size = new System.Drawing.Size(55, 32);
            this.btnTickerSaveAs.TabIndex = 2;
            this.btnTickerSaveAs.Text = "Save &As";
            this.btnTickerSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // btnTickerNext
            // 
            this.btnTickerNext.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTickerNext.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnTickerNext.Location = new System.Drawing.Point(675, 1);
            this.btnTickerNext.Name = "btnTickerNext";
            this.btnTickerNext.Size = new System.Drawing.Size(55, 32);
            this.btnTickerNext.TabIndex = 4;
            this.btnTickerNext.Text = "&Next >";
            this.btnTickerNext.Click += new System.EventHandler(this.btnTickerNext_Click);
            // 
            // btnTickerCancel
            // 
            this.btnTickerCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTickerCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTickerCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnTickerCancel.Location = new System.Drawing.Point(432, 1);
            this.btnTickerCancel.Name = "btnTickerCancel";
            this.btnTickerCancel.Size = new System.Drawing.Size(55, 32);
            this.btnTickerCancel.TabIndex = 1;
            this.btnTickerCancel.Text = "&Close";
            this.btnTickerCancel.Click += new System.EventHandler(this.btnTickerCancel_Click);
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(336, 9);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(80, 16);
            this.label13.TabIndex = 293;
            this.label13.Text = "Step 1 of 3";
            // 
            // tpData
            // 
            this.tpData.Controls.Add(this.pnlDataCenter);
            this.tpData.Controls.Add(this.pnlDataSelected);
            this.tpData.Controls.Add(this.panel1);
            this.tpData.Controls.Add(this.usrDataSelect);
            this.tpData.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpData.Location = new System.Drawing.Point(4, 22);
            this.tpData.Name = "tpData";
            this.tpData.Size = new System.Drawing.Size(738, 404);
            this.tpData.TabIndex = 1;
            this.tpData.Text = "Data";
            this.tpData.UseVisualStyleBackColor = true;
            // 
            // pnlDataCenter
            // 
            this.pnlDataCenter.Controls.Add(this.btnRemoveDataItem);
            this.pnlDataCenter.Controls.Add(this.btnAddDataItem);
            this.pnlDataCenter.Controls.Add(this.lblItems);
            this.pnlDataCenter.Controls.Add(this.txtDataItem);
            this.pnlDataCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDataCenter.Location = new System.Drawing.Point(312, 0);
            this.pnlDataCenter.Name = "pnlDataCenter";
            this.pnlDataCenter.Size = new System.Drawing.Size(120, 370);
            this.pnlDataCenter.TabIndex = 300;
            // 
            // btnRemoveDataItem
            // 
            this.btnRemoveDataItem.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnRemoveDataItem.ForeColor = System.Drawing.Color.Transparent;
            this.btnRemoveDataItem.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemRemove;
            this.btnRemoveDataItem.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnRemoveDataItem.Location = new System.Drawing.Point(38, 224);
            this.btnRemoveDataItem.Name = "btnRemoveDataItem";
            this.btnRemoveDataItem.Size = new System.Drawing.Size(40, 40);
            this.btnRemoveDataItem.TabIndex = 2;
            this.btnRemoveDataItem.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRemoveDataItem.Click += new System.EventHandler(this.btnRemoveDataItem_Click);
            // 
            // btnAddDataItem
            // 
            this.btnAddDataItem.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnAddDataItem.ForeColor = System.Drawing.Color.Transparent;
            this.btnAddDataItem.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemAdd;
            this.btnAddDataItem.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnAddDataItem.Location = new System.Drawing.Point(38, 152);
            this.btnAddDataItem.Name = "btnAddDataItem";
            this.btnAddDataItem.Size = new System.Drawing.Size(40, 40);
            this.btnAddDataItem.TabIndex = 1;
            this.btnAddDataItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAddDataItem.Click += new System.EventHandler(this.btnAddDataItem_Click);
            // 
            // lblItems
            // 
            this.lblItems.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblItems.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblItems.Location = new System.Drawing.Point(14, 40);
            this.lblItems.Name = "lblItems";
            this.lblItems.Size = new System.Drawing.Size(88, 16);
            this.lblItems.TabIndex = 11;
            this.lblItems.Text = "Item(s)";
            this.lblItems.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtDataItem
            // 
            this.txtDataItem.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtDataItem.Location = new System.Drawing.Point(14, 64);
            this.txtDataItem.Name = "txtDataItem";
            this.txtDataItem.Size = new System.Drawing.Size(88, 20);
            this.txtDataItem.TabIndex = 0;
            this.txtDataItem.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDataItem_KeyPress);
            // 
            // pnlDataSelected
            // 
            this.pnlDataSelected.Controls.Add(this.lstSelDataItems);
            this.pnlDataSelected.Controls.Add(this.lblDataSelected);
            this.pnlDataSelected.Controls.Add(this.pnlDataSelectedRight);
            this.pnlDataSelected.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlDataSelected.Location = new System.Drawing.Point(432, 0);
            this.pnlDataSelected.Name = "pnlDataSelected";
            this.pnlDataSelected.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.pnlDataSelected.Size = new System.Drawing.Size(306, 370);
            this.pnlDataSelected.TabIndex = 301;
            // 
            // lstSelDataItems
            // 
            this.lstSelDataItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSelDataItems});
            this.lstSelDataItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstSelDataItems.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstSelDataItems.HideSelection = false;
            this.lstSelDataItems.Location = new System.Drawing.Point(0, 22);
            this.lstSelDataItems.Name = "lstSelDataItems";
            this.lstSelDataItems.Size = new System.Drawing.Size(258, 340);
            this.lstSelDataItems.TabIndex = 0;
            this.lstSelDataItems.UseCompatibleStateImageBehavior = false;
            this.lstSelDataItems.View = System.Windows.Forms.View.Details;
            this.lstSelDataItems.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstSelDataItems_KeyDown);
            this.lstSelDataItems.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lstSelDataItems_MouseMove);
            // 
            // colSelDataItems
            // 
            this.colSelDataItems.Text = "";
            this.colSelDataItems.Width = 209;
            // 
            // lblDataSelected
            // 
            this.lblDataSelected.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDataSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblDataSelected.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblDataSelected.Location = new System.Drawing.Point(0, 0);
            this.lblDataSelected.Name = "lblDataSelected";
            this.lblDataSelected.Size = new System.Drawing.Size(258, 22);
            this.lblDataSelected.TabIndex = 11;
            this.lblDataSelected.Text = "Selected Items";
            this.lblDataSelected.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlDataSelectedRight
            // 
            this.pnlDataSelectedRight.Controls.Add(this.btnDataItemsUp);
            this.pnlDataSelectedRight.Controls.Add(this.btnDataItemsDown);
            this.pnlDataSelectedRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlDataSelectedRight.Location = new System.Drawing.Point(258, 0);
            this.pnlDataSelectedRight.Name = "pnlDataSelectedRight";
            this.pnlDataSelectedRight.Size = new System.Drawing.Size(48, 362);
            this.pnlDataSelectedRight.TabIndex = 0;
            // 
            // btnDataItemsUp
            // 
            this.btnDataItemsUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnDataItemsUp.ForeColor = System.Drawing.Color.Transparent;
            this.btnDataItemsUp.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemMoveUp;
            this.btnDataItemsUp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataItemsUp.Location = new System.Drawing.Point(4, 152);
            this.btnDataItemsUp.Name = "btnDataItemsUp";
            this.btnDataItemsUp.Size = new System.Drawing.Size(40, 40);
            this.btnDataItemsUp.TabIndex = 0;
            this.btnDataItemsUp.Click += new System.EventHandler(this.btnDataItemsUp_Click);
            // 
            // btnDataItemsDown
            // 
            this.btnDataItemsDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnDataItemsDown.ForeColor = System.Drawing.Color.Transparent;
            this.btnDataItemsDown.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ItemMoveDown;
            this.btnDataItemsDown.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataItemsDown.Location = new System.Drawing.Point(4, 224);
            this.btnDataItemsDown.Name = "btnDataItemsDown";
            this.btnDataItemsDown.Size = new System.Drawing.Size(40, 40);
            this.btnDataItemsDown.TabIndex = 1;
            this.btnDataItemsDown.Click += new System.EventHandler(this.btnDataItemsDown_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnDataSave);
            this.panel1.Controls.Add(this.label12);
            this.panel1.Controls.Add(this.btnDataSaveAs);
            this.panel1.Controls.Add(this.btnDataNext);
            this.panel1.Controls.Add(this.btnDataCancel);
            this.panel1.Controls.Add(this.btnDataPrevious);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(312, 370);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(426, 34);
            this.panel1.TabIndex = 299;
            // 
            // btnDataSave
            // 
            this.btnDataSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnDataSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDataSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataSave.Location = new System.Drawing.Point(236, 1);
            this.btnDataSave.Name = "btnDataSave";
            this.btnDataSave.Size = new System.Drawing.Size(55, 32);
            this.btnDataSave.TabIndex = 2;
            this.btnDataSave.Text = "&Save";
            this.btnDataSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // label12
            // 
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(24, 9);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(80, 16);
            this.label12.TabIndex = 292;
            this.label12.Text = "Step 2 of 3";
            // 
            // btnDataSaveAs
            // 
            this.btnDataSaveAs.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnDataSaveAs.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDataSaveAs.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataSaveAs.Location = new System.Drawing.Point(178, 1);
            this.btnDataSaveAs.Name = "btnDataSaveAs";
            this.btnDataSaveAs.Size = new System.Drawing.Size(55, 32);
            this.btnDataSaveAs.TabIndex = 1;
            this.btnDataSaveAs.Text = "Save &As";
            this.btnDataSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // btnDataNext
            // 
            this.btnDataNext.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataNext.Location = new System.Drawing.Point(363, 1);
            this.btnDataNext.Name = "btnDataNext";
            this.btnDataNext.Size = new System.Drawing.Size(55, 32);
            this.btnDataNext.TabIndex = 4;
            this.btnDataNext.Text = "&Next >";
            this.btnDataNext.Click += new System.EventHandler(this.btnDataNext_Click);
            // 
            // btnDataCancel
            // 
            this.btnDataCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDataCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataCancel.Location = new System.Drawing.Point(120, 1);
            this.btnDataCancel.Name = "btnDataCancel";
            this.btnDataCancel.Size = new System.Drawing.Size(55, 32);
            this.btnDataCancel.TabIndex = 0;
            this.btnDataCancel.Text = "&Close";
            this.btnDataCancel.Click += new System.EventHandler(this.btnDataCancel_Click);
            // 
            // btnDataPrevious
            // 
            this.btnDataPrevious.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDataPrevious.Location = new System.Drawing.Point(305, 1);
            this.btnDataPrevious.Name = "btnDataPrevious";
            this.btnDataPrevious.Size = new System.Drawing.Size(55, 32);
            this.btnDataPrevious.TabIndex = 3;
            this.btnDataPrevious.Text = "< &Back";
            this.btnDataPrevious.Click += new System.EventHandler(this.btnDataPrevious_Click);
            // 
            // usrDataSelect
            // 
            this.usrDataSelect.BackColor = System.Drawing.Color.Transparent;
            this.usrDataSelect.Dock = System.Windows.Forms.DockStyle.Left;
            this.usrDataSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.usrDataSelect.IsReports = true;
            this.usrDataSelect.IsScreens = true;
            this.usrDataSelect.Location = new System.Drawing.Point(0, 0);
            this.usrDataSelect.Name = "usrDataSelect";
            this.usrDataSelect.Size = new System.Drawing.Size(312, 404);
            this.usrDataSelect.TabIndex = 293;
            // 
            // tpLayout
            // 
            this.tpLayout.Controls.Add(this.pnlLayoutBottom);
            this.tpLayout.Controls.Add(this.groupBox25);
            this.tpLayout.Controls.Add(this.groupBox28);
            this.tpLayout.Controls.Add(this.pnlLayoutTop);
            this.tpLayout.Controls.Add(this.pnlPreview);
            this.tpLayout.Controls.Add(this.pnlLayoutButtons);
            this.tpLayout.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpLayout.Location = new System.Drawing.Point(4, 22);
            this.tpLayout.Name = "tpLayout";
            this.tpLayout.Size = new System.Drawing.Size(738, 404);
            this.tpLayout.TabIndex = 4;
            this.tpLayout.Text = "Layout";
            this.tpLayout.UseVisualStyleBackColor = true;
            // 
            // pnlLayoutBottom
            // 
            this.pnlLayoutBottom.Controls.Add(this.pnlLayoutOptions);
            this.pnlLayoutBottom.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLayoutBottom.Location = new System.Drawing.Point(0, 277);
            this.pnlLayoutBottom.Name = "pnlLayoutBottom";
            this.pnlLayoutBottom.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.pnlLayoutBottom.Size = new System.Drawing.Size(312, 87);
            this.pnlLayoutBottom.TabIndex = 299;
            // 
            // pnlLayoutOptions
            // 
            this.pnlLayoutOptions.Controls.Add(this.groupBox47);
            this.pnlLayoutOptions.Controls.Add(this.groupBox29);
            this.pnlLayoutOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLayoutOptions.Location = new System.Drawing.Point(0, 0);
            this.pnlLayoutOptions.Name = "pnlLayoutOptions";
            this.pnlLayoutOptions.Size = new System.Drawing.Size(312, 75);
            this.pnlLayoutOptions.TabIndex = 290;
            // 
            // groupBox47
            // 
            this.groupBox47.Controls.Add(this.btnRefreshTargeCell);
            this.groupBox47.Controls.Add(this.txtTarget);
            this.groupBox47.Controls.Add(this.label39);
            this.groupBox47.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox47.Location = new System.Drawing.Point(141, 0);
            this.groupBox47.Name = "groupBox47";
            this.groupBox47.Size = new System.Drawing.Size(171, 75);
            this.groupBox47.TabIndex = 1;
            this.groupBox47.TabStop = false;
            this.groupBox47.Text = "Excel";
            // 
            // btnRefreshTargeCell
            // 
            this.btnRefreshTargeCell.FlatAppearance.BorderSize = 0;
            this.btnRefreshTargeCell.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.TargetCellRefresh;
            this.btnRefreshTargeCell.Location = new System.Drawing.Point(115, 26);
            this.btnRefreshTargeCell.Name = "btnRefreshTargeCell";
            this.btnRefreshTargeCell.Size = new System.Drawing.Size(22, 22);
            this.btnRefreshTargeCell.TabIndex = 2;
            this.btnRefreshTargeCell.Click += new System.EventHandler(this.btnRefreshTargeCell_Click);
            this.btnRefreshTargeCell.MouseMove += new System.Windows.Forms.MouseEventHandler(this.btnRefreshTargeCell_MouseMove);
            // 
            // txtTarget
            // 
            this.txtTarget.Location = new System.Drawing.Point(72, 27);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(40, 20);
            this.txtTarget.TabIndex = 1;
            // 
            // label39
            // 
            this.label39.Location = new System.Drawing.Point(15, 30);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(48, 16);
            this.label39.TabIndex = 0;
            this.label39.Text = "Target";
            // 
            // groupBox29
            // 
            this.groupBox29.Controls.Add(this.radDownRows);
            this.groupBox29.Controls.Add(this.radAcrossColumns);
            this.groupBox29.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox29.Location = new System.Drawing.Point(0, 0);
            this.groupBox29.Name = "groupBox29";
            this.groupBox29.Size = new System.Drawing.Size(141, 75);
            this.groupBox29.TabIndex = 0;
            this.groupBox29.TabStop = false;
            this.groupBox29.Text = "Layout Options";
            // 
            // radDownRows
            // 
            this.radDownRows.Location = new System.Drawing.Point(12, 51);
            this.radDownRows.Name = "radDownRows";
            this.radDownRows.Size = new System.Drawing.Size(80, 16);
            this.radDownRows.TabIndex = 1;
            this.radDownRows.Text = "Down rows";
            this.radDownRows.CheckedChanged += new System.EventHandler(this.radLayoutOptions_CheckedChanged);
            // 
            // radAcrossColumns
            // 
            this.radAcrossColumns.Location = new System.Drawing.Point(12, 21);
            this.radAcrossColumns.Name = "radAcrossColumns";
            this.radAcrossColumns.Size = new System.Drawing.Size(112, 24);
            this.radAcrossColumns.TabIndex = 0;
            this.radAcrossColumns.Text = "Across columns";
            this.radAcrossColumns.CheckedChanged += new System.EventHandler(this.radLayoutOptions_CheckedChanged);
            // 
            // groupBox25
            // 
            this.groupBox25.Controls.Add(this.radReport6);
            this.groupBox25.Controls.Add(this.radReport3);
            this.groupBox25.Controls.Add(this.radReport5);
            this.groupBox25.Controls.Add(this.radReport2);
            this.groupBox25.Controls.Add(this.radReport4);
            this.groupBox25.Controls.Add(this.radReport1);
            this.groupBox25.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox25.Location = new System.Drawing.Point(0, 199);
            this.groupBox25.Name = "groupBox25";
            this.groupBox25.Size = new System.Drawing.Size(312, 78);
            this.groupBox25.TabIndex = 1;
            this.groupBox25.TabStop = false;
            this.groupBox25.Text = "Report View";
            // 
            // radReport6
            // 
            this.radReport6.Location = new System.Drawing.Point(210, 49);
            this.radReport6.Name = "radReport6";
            this.radReport6.Size = new System.Drawing.Size(80, 16);
            this.radReport6.TabIndex = 5;
            this.radReport6.Tag = "6";
            this.radReport6.Text = "Report 6";
            this.radReport6.Click += new System.EventHandler(this.radReport_CheckedChanged);
            // 
            // radReport3
            // 
            this.radReport3.Location = new System.Drawing.Point(210, 18);
            this.radReport3.Name = "radReport3";
            this.radReport3.Size = new System.Drawing.Size(80, 24);
            this.radReport3.TabIndex = 2;
            this.radReport3.Tag = "3";
            this.radReport3.Text = "Report 3";
            this.radReport3.Click += new System.EventHandler(this.radReport_CheckedChanged);
            // 
            // radReport5
            // 
            this.radReport5.Location = new System.Drawing.Point(106, 49);
            this.radReport5.Name = "radReport5";
            this.radReport5.Size = new System.Drawing.Size(80, 16);
            this.radReport5.TabIndex = 4;
            this.radReport5.Tag = "5";
            this.radReport5.Text = "Report 5";
            this.radReport5.Click += new System.EventHandler(this.radReport_CheckedChanged);
            // 
            // radReport2
            // 
            this.radReport2.Location = new System.Drawing.Point(106, 18);
            this.radReport2.Name = "radReport2";
            this.radReport2.Size = new System.Drawing.Size(80, 24);
            this.radReport2.TabIndex = 1;
            this.radReport2.Tag = "2";
            this.radReport2.Text = "Report 2";
            this.radReport2.Click += new System.EventHandler(this.radReport_CheckedChanged);
            // 
            // radReport4
            // 
            this.radReport4.Location = new System.Drawing.Point(12, 49);
            this.radReport4.Name = "radReport4";
            this.radReport4.Size = new System.Drawing.Size(72, 16);
            this.radReport4.TabIndex = 3;
            this.radReport4.Tag = "4";
            this.radReport4.Text = "Report 4";
            this.radReport4.Click += new System.EventHandler(this.radReport_CheckedChanged);
            // 
            // radReport1
            // 
            this.radReport1.Location = new System.Drawing.Point(12, 18);
            this.radReport1.Name = "radReport1";
            this.radReport1.Size = new System.Drawing.Size(72, 24);
            this.radReport1.TabIndex = 0;
            this.radReport1.Tag = "1";
            this.radReport1.Text = "Report 1";
            this.radReport1.CheckedChanged += new System.EventHandler(this.radReport_CheckedChanged);
            // 
            // groupBox28
            // 
            this.groupBox28.Controls.Add(this.radMostRecent);
            this.groupBox28.Controls.Add(this.radOldest);
            this.groupBox28.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox28.Location = new System.Drawing.Point(0, 154);
            this.groupBox28.Name = "groupBox28";
            this.groupBox28.Size = new System.Drawing.Size(312, 45);
            this.groupBox28.TabIndex = 0;
            this.groupBox28.TabStop = false;
            this.groupBox28.Text = "Date Order";
            // 
            // radMostRecent
            // 
            this.radMostRecent.Location = new System.Drawing.Point(160, 16);
            this.radMostRecent.Name = "radMostRecent";
            this.radMostRecent.Size = new System.Drawing.Size(104, 24);
            this.radMostRecent.TabIndex = 1;
            this.radMostRecent.Text = "Descending";
            this.radMostRecent.CheckedChanged += new System.EventHandler(this.radOrder_CheckedChanged);
            // 
            // radOldest
            // 
            this.radOldest.Location = new System.Drawing.Point(12, 16);
            this.radOldest.Name = "radOldest";
            this.radOldest.Size = new System.Drawing.Size(104, 24);
            this.radOldest.TabIndex = 0;
            this.radOldest.Text = "Ascending";
            this.radOldest.CheckedChanged += new System.EventHandler(this.radOrder_CheckedChanged);
            // 
            // pnlLayoutTop
            // 
            this.pnlLayoutTop.Controls.Add(this.groupBox26);
            this.pnlLayoutTop.Controls.Add(this.grpFrequency);
            this.pnlLayoutTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLayoutTop.Location = new System.Drawing.Point(0, 0);
            this.pnlLayoutTop.Name = "pnlLayoutTop";
            this.pnlLayoutTop.Size = new System.Drawing.Size(312, 154);
            this.pnlLayoutTop.TabIndex = 298;
            // 
            // groupBox26
            // 
            this.groupBox26.Controls.Add(this.numLastPeriod);
            this.groupBox26.Controls.Add(this.dtStartDate);
            this.groupBox26.Controls.Add(this.label26);
            this.groupBox26.Controls.Add(this.label27);
            this.groupBox26.Controls.Add(this.dtEndDate);
            this.groupBox26.Controls.Add(this.label28);
            this.groupBox26.Controls.Add(this.radRelative);
            this.groupBox26.Controls.Add(this.label29);
            this.groupBox26.Controls.Add(this.radAbsolute);
            this.groupBox26.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox26.Location = new System.Drawing.Point(97, 0);
            this.groupBox26.Name = "groupBox26";
            this.groupBox26.Size = new System.Drawing.Size(215, 154);
            this.groupBox26.TabIndex = 283;
            this.groupBox26.TabStop = false;
            this.groupBox26.Text = "Time Back";
            // 
            // numLastPeriod
            // 
            this.numLastPeriod.Location = new System.Drawing.Point(80, 38);
            this.numLastPeriod.Maximum = new decimal(new int[] {
            2600,
            0,
            0,
            0});
            this.numLastPeriod.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numLastPeriod.Name = "numLastPeriod";
            this.numLastPeriod.Size = new System.Drawing.Size(64, 20);
            this.numLastPeriod.TabIndex = 2;
            this.numLastPeriod.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numLastPeriod.ValueChanged += new System.EventHandler(this.numLastPeriod_ValueChanged);
            // 
            // dtStartDate
            // 
            this.dtStartDate.CustomFormat = "MM/dd/yyyy";
            this.dtStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtStartDate.Location = new System.Drawing.Point(80, 91);
            this.dtStartDate.Name = "dtStartDate";
            this.dtStartDate.Size = new System.Drawing.Size(104, 20);
            this.dtStartDate.TabIndex = 6;
            this.dtStartDate.Value = new System.DateTime(2004, 11, 17, 17, 58, 37, 558);
            this.dtStartDate.ValueChanged += new System.EventHandler(this.dtStartDate_ValueChanged);
            // 
            // label26
            // 
            this.label26.Location = new System.Drawing.Point(28, 41);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(40, 16);
            this.label26.TabIndex = 1;
            this.label26.Text = "Last";
            this.label26.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label27
            // 
            this.label27.Location = new System.Drawing.Point(152, 40);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(44, 16);
            this.label27.TabIndex = 3;
            this.label27.Text = "periods";
            this.label27.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dtEndDate
            // 
            this.dtEndDate.CustomFormat = "MM/dd/yyyy";
            this.dtEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtEndDate.Location = new System.Drawing.Point(80, 115);
            this.dtEndDate.Name = "dtEndDate";
            this.dtEndDate.Size = new System.Drawing.Size(104, 20);
            this.dtEndDate.TabIndex = 8;
            this.dtEndDate.Value = new System.DateTime(2004, 11, 17, 17, 58, 37, 573);
            this.dtEndDate.ValueChanged += new System.EventHandler(this.dtEndDate_ValueChanged);
            // 
            // label28
            // 
            this.label28.Location = new System.Drawing.Point(32, 115);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(40, 16);
            this.label28.TabIndex = 7;
            this.label28.Text = "End";
            // 
            // radRelative
            // 
            this.radRelative.Location = new System.Drawing.Point(8, 16);
            this.radRelative.Name = "radRelative";
            this.radRelative.Size = new System.Drawing.Size(80, 24);
            this.radRelative.TabIndex = 0;
            this.radRelative.Text = "Relative";
            this.radRelative.CheckedChanged += new System.EventHandler(this.radTimeBack_CheckedChanged);
            // 
            // label29
            // 
            this.label29.Location = new System.Drawing.Point(32, 91);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(40, 16);
            this.label29.TabIndex = 5;
            this.label29.Text = "Start";
            // 
            // radAbsolute
            // 
            this.radAbsolute.Location = new System.Drawing.Point(8, 67);
            this.radAbsolute.Name = "radAbsolute";
            this.radAbsolute.Size = new System.Drawing.Size(80, 24);
            this.radAbsolute.TabIndex = 4;
            this.radAbsolute.Text = "Absolute";
            this.radAbsolute.CheckedChanged += new System.EventHandler(this.radTimeBack_CheckedChanged);
            // 
            // grpFrequency
            // 
            this.grpFrequency.Controls.Add(this.radMonthly);
            this.grpFrequency.Controls.Add(this.radWeekly);
            this.grpFrequency.Controls.Add(this.radDaily);
            this.grpFrequency.Controls.Add(this.radAnnually);
            this.grpFrequency.Controls.Add(this.radQuarterly);
            this.grpFrequency.Dock = System.Windows.Forms.DockStyle.Left;
            this.grpFrequency.Location = new System.Drawing.Point(0, 0);
            this.grpFrequency.Name = "grpFrequency";
            this.grpFrequency.Size = new System.Drawing.Size(97, 154);
            this.grpFrequency.TabIndex = 282;
            this.grpFrequency.TabStop = false;
            this.grpFrequency.Text = "Frequency";
            // 
            // radMonthly
            // 
            this.radMonthly.Location = new System.Drawing.Point(12, 69);
            this.radMonthly.Name = "radMonthly";
            this.radMonthly.Size = new System.Drawing.Size(64, 24);
            this.radMonthly.TabIndex = 2;
            this.radMonthly.Tag = "M";
            this.radMonthly.Text = "Monthly";
            this.radMonthly.CheckedChanged += new System.EventHandler(this.radFrequency_CheckedChanged);
            // 
            // radWeekly
            // 
            this.radWeekly.Location = new System.Drawing.Point(12, 42);
            this.radWeekly.Name = "radWeekly";
            this.radWeekly.Size = new System.Drawing.Size(64, 24);
            this.radWeekly.TabIndex = 1;
            this.radWeekly.Tag = "W";
            this.radWeekly.Text = "Weekly";
            this.radWeekly.CheckedChanged += new System.EventHandler(this.radFrequency_CheckedChanged);
            // 
            // radDaily
            // 
            this.radDaily.Location = new System.Drawing.Point(12, 16);
            this.radDaily.Name = "radDaily";
            this.radDaily.Size = new System.Drawing.Size(64, 24);
            this.radDaily.TabIndex = 0;
            this.radDaily.Tag = "D";
            this.radDaily.Text = "Daily";
            this.radDaily.CheckedChanged += new System.EventHandler(this.radFrequency_CheckedChanged);
            // 
            // radAnnually
            // 
            this.radAnnually.Location = new System.Drawing.Point(12, 122);
            this.radAnnually.Name = "radAnnually";
            this.radAnnually.Size = new System.Drawing.Size(72, 24);
            this.radAnnually.TabIndex = 4;
            this.radAnnually.Tag = "A";
            this.radAnnually.Text = "Annually";
            this.radAnnually.CheckedChanged += new System.EventHandler(this.radFrequency_CheckedChanged);
            // 
            // radQuarterly
            // 
            this.radQuarterly.Location = new System.Drawing.Point(12, 95);
            this.radQuarterly.Name = "radQuarterly";
            this.radQuarterly.Size = new System.Drawing.Size(72, 24);
            this.radQuarterly.TabIndex = 3;
            this.radQuarterly.Tag = "Q";
            this.radQuarterly.Text = "Quarterly";
            this.radQuarterly.CheckedChanged += new System.EventHandler(this.radFrequency_CheckedChanged);
            // 
            // pnlPreview
            // 
            this.pnlPreview.Controls.Add(this.webPreview);
            this.pnlPreview.Controls.Add(this.pnlPreviewTop2);
            this.pnlPreview.Controls.Add(this.pnlPreviewTop);
            this.pnlPreview.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlPreview.Location = new System.Drawing.Point(312, 0);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Padding = new System.Windows.Forms.Padding(5, 0, 5, 12);
            this.pnlPreview.Size = new System.Drawing.Size(426, 370);
            this.pnlPreview.TabIndex = 302;
            // 
            // webPreview
            // 
            this.webPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webPreview.Location = new System.Drawing.Point(5, 36);
            this.webPreview.MinimumSize = new System.Drawing.Size(20, 20);
            this.webPreview.Name = "webPreview";
            this.webPreview.Size = new System.Drawing.Size(416, 322);
            this.webPreview.TabIndex = 0;
            // 
            // pnlPreviewTop2
            // 
            this.pnlPreviewTop2.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPreviewTop2.Location = new System.Drawing.Point(5, 22);
            this.pnlPreviewTop2.Name = "pnlPreviewTop2";
            this.pnlPreviewTop2.Size = new System.Drawing.Size(416, 14);
            this.pnlPreviewTop2.TabIndex = 298;
            // 
            // pnlPreviewTop
            // 
            this.pnlPreviewTop.Controls.Add(this.lblPreview);
            this.pnlPreviewTop.Controls.Add(this.btnPreviewZoom);
            this.pnlPreviewTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPreviewTop.Location = new System.Drawing.Point(5, 0);
            this.pnlPreviewTop.Name = "pnlPreviewTop";
            this.pnlPreviewTop.Size = new System.Drawing.Size(416, 22);
            this.pnlPreviewTop.TabIndex = 297;
            // 
            // lblPreview
            // 
            this.lblPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPreview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPreview.Location = new System.Drawing.Point(0, 0);
            this.lblPreview.Name = "lblPreview";
            this.lblPreview.Size = new System.Drawing.Size(360, 22);
            this.lblPreview.TabIndex = 1;
            this.lblPreview.Text = "Preview";
            this.lblPreview.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnPreviewZoom
            // 
            this.btnPreviewZoom.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnPreviewZoom.Location = new System.Drawing.Point(360, 0);
            this.btnPreviewZoom.Name = "btnPreviewZoom";
            this.btnPreviewZoom.Size = new System.Drawing.Size(56, 22);
            this.btnPreviewZoom.TabIndex = 0;
            this.btnPreviewZoom.Text = "&Zoom+";
            this.btnPreviewZoom.Click += new System.EventHandler(this.btnPreviewZoom_Click);
            // 
            // pnlLayoutButtons
            // 
            this.pnlLayoutButtons.Controls.Add(this.btnLayoutSave);
            this.pnlLayoutButtons.Controls.Add(this.btnLayoutSaveAs);
            this.pnlLayoutButtons.Controls.Add(this.btnDone);
            this.pnlLayoutButtons.Controls.Add(this.btnLayoutCancel);
            this.pnlLayoutButtons.Controls.Add(this.label6);
            this.pnlLayoutButtons.Controls.Add(this.button3);
            this.pnlLayoutButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlLayoutButtons.Location = new System.Drawing.Point(0, 370);
            this.pnlLayoutButtons.Name = "pnlLayoutButtons";
            this.pnlLayoutButtons.Size = new System.Drawing.Size(738, 34);
            this.pnlLayoutButtons.TabIndex = 2;
            // 
            // btnLayoutSave
            // 
            this.btnLayoutSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnLayoutSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLayoutSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnLayoutSave.Location = new System.Drawing.Point(548, 1);
            this.btnLayoutSave.Margin = new System.Windows.Forms.Padding(0);
            this.btnLayoutSave.Name = "btnLayoutSave";
            this.btnLayoutSave.Size = new System.Drawing.Size(55, 32);
            this.btnLayoutSave.TabIndex = 2;
            this.btnLayoutSave.Text = "&Save";
            this.btnLayoutSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnLayoutSaveAs
            // 
            this.btnLayoutSaveAs.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnLayoutSaveAs.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLayoutSaveAs.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnLayoutSaveAs.Location = new System.Drawing.Point(490, 1);
            this.btnLayoutSaveAs.Margin = new System.Windows.Forms.Padding(0);
            this.btnLayoutSaveAs.Name = "btnLayoutSaveAs";
            this.btnLayoutSaveAs.Size = new System.Drawing.Size(55, 32);
            this.btnLayoutSaveAs.TabIndex = 1;
            this.btnLayoutSaveAs.Text = "Save &As";
            this.btnLayoutSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // btnDone
            // 
            this.btnDone.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDone.Location = new System.Drawing.Point(675, 1);
            this.btnDone.Margin = new System.Windows.Forms.Padding(0);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new System.Drawing.Size(55, 32);
            this.btnDone.TabIndex = 4;
            this.btnDone.Text = "&Run";
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            // 
            // btnLayoutCancel
            // 
            this.btnLayoutCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLayoutCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnLayoutCancel.Location = new System.Drawing.Point(432, 1);
            this.btnLayoutCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btnLayoutCancel.Name = "btnLayoutCancel";
            this.btnLayoutCancel.Size = new System.Drawing.Size(55, 32);
            this.btnLayoutCancel.TabIndex = 0;
            this.btnLayoutCancel.Text = "&Close";
            this.btnLayoutCancel.Click += new System.EventHandler(this.btnLayoutCancel_Click);
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(336, 15);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(80, 16);
            this.label6.TabIndex = 293;
            this.label6.Text = "Step 3 of 3";
            // 
            // button3
            // 
            this.button3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button3.Location = new System.Drawing.Point(617, 1);
            this.button3.Margin = new System.Windows.Forms.Padding(0);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(55, 32);
            this.button3.TabIndex = 3;
            this.button3.Text = "< &Back";
            this.button3.Click += new System.EventHandler(this.btnLayoutPrevious_Click);
            // 
            // label15
            // 
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(0, 14);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(80, 16);
            this.label15.TabIndex = 293;
            this.label15.Text = "Step 3 of 3";
            // 
            // btnLayoutPrevious
            // 
            this.btnLayoutPrevious.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnLayoutPrevious.Location = new System.Drawing.Point(176, 4);
            this.btnLayoutPrevious.Name = "btnLayoutPrevious";
            this.btnLayoutPrevious.Size = new System.Drawing.Size(75, 32);
            this.btnLayoutPrevious.TabIndex = 279;
            this.btnLayoutPrevious.Text = "< &Back";
            // 
            // imgArrows
            // 
            this.imgArrows.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imgArrows.ImageSize = new System.Drawing.Size(16, 16);
            this.imgArrows.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FrmReportBuilder
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(746, 430);
            this.Controls.Add(this.tabReport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmReportBuilder";
            this.ShowInTaskbar = false;
            this.Text = "Report Builder";
            this.Closed += new System.EventHandler(this.FrmReportBuilder_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmReportBuilder_Closing);
            this.Load += new System.EventHandler(this.FrmReportBuilder_Load);
            this.tabReport.ResumeLayout(false);
            this.tpTicker.ResumeLayout(false);
            this.pnlTickerCenter.ResumeLayout(false);
            this.pnlTickerCenter.PerformLayout();
            this.pnlStockLists.ResumeLayout(false);
            this.pnlTickerSelected.ResumeLayout(false);
            this.pnlTickerSelectedLeft.ResumeLayout(false);
            this.pnlTickerBottom.ResumeLayout(false);
            this.tpData.ResumeLayout(false);
            this.pnlDataCenter.ResumeLayout(false);
            this.pnlDataCenter.PerformLayout();
            this.pnlDataSelected.ResumeLayout(false);
            this.pnlDataSelectedRight.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tpLayout.ResumeLayout(false);
            this.pnlLayoutBottom.ResumeLayout(false);
            this.pnlLayoutOptions.ResumeLayout(false);
            this.groupBox47.ResumeLayout(false);
            this.groupBox47.PerformLayout();
            this.groupBox29.ResumeLayout(false);
            this.groupBox25.ResumeLayout(false);
            this.groupBox28.ResumeLayout(false);
            this.pnlLayoutTop.ResumeLayout(false);
            this.groupBox26.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numLastPeriod)).EndInit();
            this.grpFrequency.ResumeLayout(false);
            this.pnlPreview.ResumeLayout(false);
            this.pnlPreviewTop.ResumeLayout(false);
            this.pnlLayoutButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion InitializeComponent
        #endregion Designer Generate Code
        #region Events
        /// <summary>
        /// Load order matters. The item event handlers are wired before ReadReportData runs.
        /// firstTime is cleared only after the saved values are applied, so SetLayoutTab does not
        /// overwrite them later. The XSL download runs last. Any exception, including one rethrown
        /// by PreviewXSLFileDownload, ends the remaining steps and is shown in one message box.
        /// </summary>
        private void FrmReportBuilder_Load(object sender, System.EventArgs e)
        {
            // Only warns. Loading continues even when the database layer reports it is not
            // initialized.
            if (!VantageData.VantageDB.Initialized)
                MessageBox.Show("VELTETRA Vantage is not yet initialized. Please wait", "VELTETRA Vantage - Report Builder", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Runs before the try block, so a failure here is not caught by this handler's message
            // box.
            MakeButtonImagesTransparent();
            try
            {
                // Restricts the data item picker to report items, replacing the designer's
                // IsScreens value.
                this.usrDataSelect.IsReports = true;
                this.usrDataSelect.IsScreens = false;
                this.dtStartDate.Value = System.DateTime.Now;
                this.dtEndDate.Value = System.DateTime.Now;
                // Prefills the symbol box with whatever XL.GetSelectedSymbols returns. Nothing is
                // added until the user presses Enter or the add button, and the add step splits
                // that text on commas.
                this.txtSymbol.Text = XL.GetSelectedSymbols();
                // Initial target cell for the report. SetLayoutTab sets it again on the first
                // visit to the Layout tab.
                this.txtTarget.Text = XL.ActiveCellAddress;
                this.usrDataSelect.ItemChange += new UsrDataItemList.ItemChange_EventHandler(this.usrDataSelect_ItemChange);
                this.usrDataSelect.ItemSelected += new UsrDataItemList.ItemChange_EventHandler(this.usrDataSelect_ItemSelected);
                // Setting radio buttons inside ReadReportData raises their CheckedChanged
                // handlers. Because initializing is false here, each of those calls Preview.
                if (reportData != null)	// Edit existing report
                {
                    ReadReportData();
                    firstTime = false;
                }
                this.txtSymbol.Select();
                this.txtSymbol.Focus();
                // Subscribed here and removed in Dispose. The handler calls ResetButtons when a
                // run finishes.
                ReportBuilder.Report.RunReportCompleted += new EventHandler(this.Report_RunReportCompleted);
                // Fetches the preview stylesheet before the Layout tab can ask the browser to
                // apply it.
                PreviewXSLFileDownload();
            }
            catch (Exception ex)
            {
                // A single catch covers setup, reading an existing report and the XSL download, so
                // any of them shows this one generic message.
                System.Windows.Forms.MessageBox.Show("Error Initializing Report Builder" + Environment.NewLine + ex.Message, "VELTETRA Vantage - Report Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Turns white pixels transparent in the images of the nine icon buttons. Buttons without
        /// an image are skipped. The cast requires each image to be a Bitmap.
        /// </summary>
        private void MakeButtonImagesTransparent()
        {
            Button[] btns = { this.btnAddStock, this.btnRemoveStock, this.btnTickerUp, this.btnTickerDown, this.btnAddDataItem, this.btnRemoveDataItem, this.btnDataItemsUp, this.btnDataItemsDown, this.btnRefreshTargeCell };
            foreach (Button btn in btns)
            {
                if (btn.Image != null)
                    ((Bitmap)btn.Image).MakeTransparent(Color.White);
            }

        }

        /// <summary>
        /// Reads row 0 of table 0 by column position: 0 frequency, 1 time-back type, 2 last
        /// periods, 3 start date, 4 end date, 5 order, 6 report type, 7 layout. Stock and item ids
        /// from tables 1 and 2 are re-added through the same text-box paths the user would use. Ids
        /// missing from the lookup tables are skipped without a message.
        /// </summary>
        private void ReadReportData()
        {
            //Earlier data was saved. So populate all the fields based on the earlier values

            //Report Table
            System.Data.DataTable dt = reportData.Tables[0];

            //frequency
            switch (dt.Rows[0].ItemArray.GetValue(0).ToString())
            {
                // Frequency codes written by GetFrequency map back to radios. Fiscal and calendar
                // variants share one radio. For example, "CA" checks radAnnually.
                case "D": this.radDaily.Checked = true; break;
                case "W": this.radWeekly.Checked = true; break;
                case "M": this.radMonthly.Checked = true; break;
                // FQ and CQ both select quarterly; whether fiscal or calendar is used is decided
                // again by the stock count when the report is run or saved.
                case "FQ":
                case "CQ": this.radQuarterly.Checked = true; break;
                case "FA":
                case "CA": this.radAnnually.Checked = true; break;
                // Any unrecognized frequency code, including an empty one, falls back to
                // quarterly.
                default: this.radQuarterly.Checked = true; break;
            }

            //Time Back Type
            if (dt.Rows[0].ItemArray.GetValue(1).ToString().ToUpper() == "R")
                radRelative.Checked = true;
            else
                radAbsolute.Checked = true;

            //Last period
            if (!dt.Rows[0].IsNull(2))
                numLastPeriod.Value = int.Parse(dt.Rows[0].ItemArray.GetValue(2).ToString());
            else
                numLastPeriod.Value = 3;

            //Start Date
            if (!dt.Rows[0].IsNull(3))
                this.dtStartDate.Value = System.DateTime.Parse(dt.Rows[0].ItemArray.GetValue(3).ToString());
            else
                this.dtStartDate.Value = System.DateTime.Now;

            //End Date
            if (!dt.Rows[0].IsNull(4))
                this.dtEndDate.Value = System.DateTime.Parse(dt.Rows[0].ItemArray.GetValue(4).ToString());
            else
                this.dtEndDate.Value = System.DateTime.Now;

            //Order
            if (dt.Rows[0].ItemArray.GetValue(5).ToString() == "D")
                radMostRecent.Checked = true;
            else
                radOldest.Checked = true;

            //Report Type
            switch (int.Parse(dt.Rows[0].ItemArray.GetValue(6).ToString()))
            {
                // Report types 1 to 6 match the Tag and text of the six report radios.
                // GetSelReportType produces the same strings when saving.
                case 1: radReport1.Checked = true; break;
                case 2: radReport2.Checked = true; break;
                case 3: radReport3.Checked = true; break;
                case 4: radReport4.Checked = true; break;
                case 5: radReport5.Checked = true; break;
                case 6: radReport6.Checked = true; break;
                // An out-of-range type falls back to Report 1. A non-numeric value makes int.Parse
                // throw, which Load's catch reports.
                default: radReport1.Checked = true; break;
            }

            //Layout options
            if (dt.Rows[0].ItemArray.GetValue(7).ToString() == "A")
                radAcrossColumns.Checked = true;
            else
                radDownRows.Checked = true;

            //Stocks Table
            dt = reportData.Tables[1];
            // Table 1 lists the stock ids in their saved order. Re-adding them one by one keeps
            // that order in lstSelStocks.
            int cnt = dt.Rows.Count;
            int val;
            for (int i = 0; i < cnt; i++)
            {
                // int.Parse throws on a non-numeric id. The exception leaves the rest of the
                // tables unread and reaches Load's catch.
                val = int.Parse(dt.Rows[i].ItemArray[0].ToString());
                if (VantageData.HTStocks.ContainsKey(val))
                {
                    StockItem stItem = (StockItem)VantageData.HTStocks[val];
                    // Each saved stock goes through txtSymbol and btnAddStock_Click. A valid
                    // symbol clears the box again, and a duplicate id raises the same duplicate
                    // message box a user would see.
                    this.txtSymbol.Text = stItem.Symbol;
                    this.btnAddStock_Click();
                }
            }

            //DataItems Table
            dt = reportData.Tables[2];
            // Table 2 lists the item ids in their saved order. Each one goes through txtDataItem
            // and btnAddDataItem_Click in that order.
            cnt = dt.Rows.Count;
            for (int i = 0; i < cnt; i++)
            {
                val = int.Parse(dt.Rows[i].ItemArray[0].ToString());
                if (VantageData.HTItems.ContainsKey(val))
                {
                    DataDictItem dItem = (DataDictItem)VantageData.HTItems[val];
                    // Uses the item's Symbol, the same key that btnAddDataItem_Click looks up in
                    // HTItemsSymbol.
                    this.txtDataItem.Text = dItem.Symbol;
                    this.btnAddDataItem_Click();
                }
            }
        }

        /// <summary>
        /// Clears the given tree and fills its top level under a wait cursor. BeginUpdate and
        /// EndUpdate keep the tree from repainting while nodes are added.
        /// </summary>
        private void FillTree(TreeView tv)
        {
            TreeNodeCollection tc = null;
            Cursor.Current = Cursors.WaitCursor;
            tv.BeginUpdate();
            tc = tv.Nodes;
            tc.Clear();
            FillCategoryNodes(tc, null);
            tv.EndUpdate();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Builds one level of the stock category tree. Subcategories come first, then the stock
        /// items of parentCat. A subcategory that has children gets a single "Loading..." child, so
        /// the tree shows an expand box before the real children are built. Any exception is shown
        /// in a plain message box, and the nodes added so far are kept.
        /// </summary>
        private void FillCategoryNodes(TreeNodeCollection nodeCollection, Category parentCat)
        {
            try
            {
                if (VantageData.HTStocksCategories != null && VantageData.HTStocksCategories.Count > 0)
                {
                    TreeNode t = null;
                    TreeNodeCollection tc = nodeCollection;
                    tc.Clear();
                    // A null parentCat means the root level, taken from the category stored under
                    // key 1. If that key is absent, nothing is added.
                    if (parentCat == null && VantageData.HTStocksCategories.ContainsKey(1))	// Top Most Category
                    {
                        parentCat = (Category)VantageData.HTStocksCategories[1];
                    }
                    if (parentCat != null)
                    {
                        ArrayList categories = parentCat.ListOfSubCategories;
                        TreeNode tCat;
                        foreach (Category cat in categories)
                        {
                            t = new TreeNode(cat.Name);
                            t.Tag = cat;
                            // tc now points at the new node's own children. It is used only to
                            // hang the placeholder there, while nodeCollection still receives the
                            // node itself.
                            tc = t.Nodes;
                            t.ImageIndex = 0;
                            t.SelectedImageIndex = 1;
                            if (cat.ListOfSubCategories.Count > 0 || cat.ListOfItems.Count > 0)
                            {
                                tCat = new TreeNode("Loading...");
                                tc.Add(tCat);
                            }
                            nodeCollection.Add(t);
                        }

                        // The foreach casts every entry of ListOfItems to StockItem. Any other
                        // type throws InvalidCastException, which the catch below reports.
                        categories = parentCat.ListOfItems;
                        foreach (StockItem si in categories)
                        {
                            // Stock nodes show "CompanyName(Symbol)" and use image 2 whether
                            // selected or not. Category nodes switch between images 0 and 1.
                            t = nodeCollection.Add(si.CompanyName + ("(" + si.Symbol + ")"));
                            t.Tag = si;
                            t.ImageIndex = 2;
                            t.SelectedImageIndex = 2;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Click wrapper. The parameterless overload is shared with the Enter key, ReadReportData,
        /// the lookup dialog and the stock list control.
        /// </summary>
        private void btnAddStock_Click(object sender, System.EventArgs e)
        {
            btnAddStock_Click();
        }

        /// <summary>
        /// Splits the box on commas, trims each piece, and resolves it through HTStocksSymbol.
        /// Example with an empty list and text "AA, ZZ, AA", where only AA is known: AA is queued,
        /// ZZ is reported as invalid, and the second AA is dropped without a message. One row is
        /// added, and the error box lists ZZ.
        /// </summary>
        private void btnAddStock_Click()
        {
            Cursor.Current = Cursors.WaitCursor;
            // txtSymbol upper-cases typed text through CharacterCasing, so typed symbols reach the
            // lookup in upper case. Text set from code is not changed that way.
            string sText = txtSymbol.Text.Trim();
            string invalidSymbols = "";
            string duplicateSymbols = "";
            bool isValidItem = false;
            ArrayList lvItems = new ArrayList();

            if (sText != "")
            {
                string[] arrS = sText.Split(",".ToCharArray());
                foreach (string sym in arrS)
                {
                    string symbolName = sym.Trim();
                    if (symbolName != "")
                    {
                        if (VantageData.HTStocksSymbol.ContainsKey(symbolName))
                        {
                            StockItem stkItem = (StockItem)VantageData.HTStocksSymbol[symbolName];
                            // This check only sees rows already in lstSelStocks. Repeats within
                            // the same input are caught by the lvItems scan below.
                            if (!IsDuplicateStockItem(stkItem))
                            {
                                isValidItem = true;
                                // A repeat inside the current batch sets isValidItem to false and
                                // is skipped. Unlike a repeat of an existing row, it is not added
                                // to duplicateSymbols.
                                if (lvItems.Count > 0)
                                {
                                    foreach (ListViewItem v in lvItems)
                                    {
                                        if ((StockItem)v.Tag == stkItem)
                                        {
                                            isValidItem = false;
                                            break;
                                        }
                                    }
                                }
                                if (isValidItem)
                                {
                                    string lvItemText = (stkItem.CompanyName + ("(" + stkItem.Symbol + ")"));
                                    ListViewItem lvWatchItem = new ListViewItem(new string[] { lvItemText });
                                    lvWatchItem.Tag = stkItem;
                                    lvItems.Add(lvWatchItem);
                                }
                            }
                            else
                            {
                                duplicateSymbols = duplicateSymbols + symbolName + " ";
                            }
                        }
                        else
                        {
                            invalidSymbols = invalidSymbols + symbolName + " ";
                        }
                    }
                }
            }
            // New rows are added in one AddRange after parsing, inside BeginUpdate and EndUpdate,
            // so the list repaints once for the batch.
            if (lvItems.Count > 0)
            {
                lstSelStocks.BeginUpdate();
                lstSelStocks.Items.AddRange((ListViewItem[])lvItems.ToArray(typeof(ListViewItem)));
                lstSelStocks.EndUpdate();
            }
            Cursor.Current = Cursors.Default;

            string errorMsg = "";
            if (invalidSymbols != "")
            {
                errorMsg = errorMsg + "Invalid Stock Symbols. Please type in a valid symbol or select from the list" + Environment.NewLine
                    + invalidSymbols + Environment.NewLine + Environment.NewLine;
            }
            if (duplicateSymbols != "")
            {
                errorMsg = errorMsg + "Duplicate Stock Symbols. The following Stock Symbols have already been added to the list" + Environment.NewLine
                    + duplicateSymbols;
            }
            // On any error the whole text stays selected for correction, even though valid symbols
            // from it were already added. Adding it again reports those as duplicates. Only a
            // clean run clears the box.
            if (errorMsg != "")
            {
                MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.txtSymbol.Focus();
                this.txtSymbol.SelectAll();
            }
            else
            {
                txtSymbol.Text = "";
            }

        }

        /// <summary>
        /// Linear scan of the stock list's Tags. It is called once per symbol, so the cost grows
        /// with list length times input length.
        /// </summary>
        private bool IsDuplicateStockItem(StockItem stkItem)
        {
            foreach (ListViewItem lv in this.lstSelStocks.Items)
            {
                if ((StockItem)lv.Tag == stkItem)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan for lstSelDataItems. Because btnAddDataItem_Click adds each row at once, this
        /// also catches repeats within one input string.
        /// </summary>
        private bool IsDuplicateDataItem(DataDictItem ddItem)
        {
            foreach (ListViewItem lv in this.lstSelDataItems.Items)
            {
                if ((DataDictItem)lv.Tag == ddItem)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Click wrapper. The Delete key and a double click reach the same removal code.
        /// </summary>
        private void btnRemoveStock_Click(object sender, System.EventArgs e)
        {
            btnRemoveStock_Click();
        }

        /// <summary>
        /// Removes every selected stock row. Nothing happens when no row is selected.
        /// </summary>
        private void btnRemoveStock_Click()
        {
            if (lstSelStocks.SelectedItems != null && lstSelStocks.SelectedItems.Count > 0)
            {
                lstSelStocks.BeginUpdate();
                //each item is selected read from the end
                for (int i = lstSelStocks.SelectedItems.Count - 1; i >= 0; i--)
                {
                    // Removing shrinks SelectedItems, so the loop runs from the last index down.
                    // With two selected rows, i = 1 is removed first and i = 0 is still valid
                    // afterwards.
                    lstSelStocks.Items.Remove(lstSelStocks.SelectedItems[i]);
                }
                lstSelStocks.EndUpdate();
            }
        }

        private void btnAddDataItem_Click(object sender, System.EventArgs e)
        {
            btnAddDataItem_Click();
        }

        /// <summary>
        /// Differs from the stock version: each valid item is added to the ListView at once, with
        /// no batch list, wait cursor or BeginUpdate. Repeats inside the same input are therefore
        /// reported as duplicates. The Tag is set just after Add, before anything reads it.
        /// </summary>
        private void btnAddDataItem_Click()
        {
            string sText = txtDataItem.Text.Trim();
            string invalidSymbols = "";
            string duplicateSymbols = "";
            if (sText != "")
            {
                string[] arrS = sText.Split(",".ToCharArray());
                foreach (string sym in arrS)
                {
                    string symbolName = sym.Trim();
                    if (symbolName != "")
                    {
                        if (VantageData.HTItemsSymbol.ContainsKey(symbolName))
                        {
                            DataDictItem dItem = (DataDictItem)VantageData.HTItemsSymbol[symbolName];
                            if (!IsDuplicateDataItem(dItem))
                            {
                                string lvItemText = dItem.Name + ("(" + dItem.Symbol + ")");
                                ListViewItem lvWatchItem = new ListViewItem(new string[] { lvItemText });
                                this.lstSelDataItems.Items.Add(lvWatchItem);
                                lvWatchItem.Tag = dItem;
                            }
                            else
                            {
                                duplicateSymbols = duplicateSymbols + symbolName + " ";
                            }
                        }
                        else
                        {
                            invalidSymbols = invalidSymbols + symbolName + " ";
                        }
                    }
                }
            }
            string errorMsg = "";
            if (invalidSymbols != "")
            {
                errorMsg = errorMsg + "Invalid Item Symbols. Please type in a valid symbol or select from the list" + Environment.NewLine
                    + invalidSymbols + Environment.NewLine + Environment.NewLine;
            }
            if (duplicateSymbols != "")
            {
                errorMsg = errorMsg + "Duplicate Item Symbols. The following Item Symbols have already been added to the list" + Environment.NewLine
                    + duplicateSymbols;
            }
            if (errorMsg != "")
            {
                MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.txtDataItem.Focus();
                this.txtDataItem.SelectAll();
            }
            else
            {
                txtDataItem.Text = "";
            }
        }

        private void btnRemoveDataItem_Click(object sender, System.EventArgs e)
        {
            btnRemoveDataItem_Click();
        }

        /// <summary>
        /// Removes the selected item rows, iterating from the end for the same reason as the stock
        /// removal.
        /// </summary>
        private void btnRemoveDataItem_Click()
        {
            if (lstSelDataItems.SelectedItems != null && lstSelDataItems.SelectedItems.Count > 0)
            {
                lstSelDataItems.BeginUpdate();
                //each item is selected read from the end
                for (int i = lstSelDataItems.SelectedItems.Count - 1; i >= 0; i--)
                {
                    lstSelDataItems.Items.Remove(lstSelDataItems.SelectedItems[i]);
                }
                lstSelDataItems.EndUpdate();
            }
        }

        /// <summary>
        /// All three Close buttons lead here. Close raises FrmReportBuilder_Closing, which asks for
        /// confirmation and can cancel.
        /// </summary>
        private void OnCancel()
        {
            Close();
        }

        /// <summary>
        /// Returns the base window parameters unchanged.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                return base.CreateParams;
            }
        }

        private void btnTickerCancel_Click(object sender, System.EventArgs e)
        {
            OnCancel();
        }

        private void btnDataCancel_Click(object sender, System.EventArgs e)
        {
            OnCancel();
        }

        private void btnLayoutCancel_Click(object sender, System.EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Changing SelectedTab raises tabReport_SelectedIndexChanged, which puts focus in the next
        /// page's input box.
        /// </summary>
        private void btnTickerNext_Click(object sender, System.EventArgs e)
        {
            this.tabReport.SelectedTab = this.tpData;
        }

        /// <summary>
        /// Moving to Layout runs SetLayoutTab and Preview through the tab-change handler.
        /// </summary>
        private void btnDataNext_Click(object sender, System.EventArgs e)
        {
            this.tabReport.SelectedTab = this.tpLayout;
        }

        private void btnDataPrevious_Click(object sender, System.EventArgs e)
        {
            this.tabReport.SelectedTab = this.tpTicker;
        }

        private void btnLayoutPrevious_Click(object sender, System.EventArgs e)
        {
            this.tabReport.SelectedTab = this.tpData;
        }

        /// <summary>
        /// Runs the lookup modally. Symbols picked there arrive in frmStockLookup_StockSelected and
        /// go through the normal add path. The dialog is disposed once ShowDialog returns.
        /// </summary>
        private void btnStockLookup_Click(object sender, System.EventArgs e)
        {
            FrmStockLookup frmStockLookup = new FrmStockLookup();
            frmStockLookup.StockSelection = true;
            frmStockLookup.StockSelected += new FrmStockLookup.StockSelected_EventHandler(this.frmStockLookup_StockSelected);
            frmStockLookup.ShowDialog();
            frmStockLookup.Dispose();
        }

        private void btnTickerUp_Click(object sender, System.EventArgs e)
        {
            this.MoveUp(this.lstSelStocks);
        }

        private void btnTickerDown_Click(object sender, System.EventArgs e)
        {
            this.MoveDown(this.lstSelStocks);
        }

        private void btnDataItemsUp_Click(object sender, System.EventArgs e)
        {
            this.MoveUp(this.lstSelDataItems);
        }

        private void btnDataItemsDown_Click(object sender, System.EventArgs e)
        {
            this.MoveDown(this.lstSelDataItems);
        }

        /// <summary>
        /// Moves each selected row up one place, walking the selection from the top. A row moves
        /// only when the row above exists and is not selected, so a selected block at the top, such
        /// as rows 0 and 1, stays where it is.
        /// </summary>
        private void MoveUp(ListView lstView)
        {
            lstView.BeginUpdate();
            int iMin = 0;
            int iIndex = 0;

            System.Windows.Forms.ListView.SelectedListViewItemCollection selectedItems = lstView.SelectedItems;
            foreach (ListViewItem lvItem in selectedItems)
            {
                // For the first row iIndex becomes -1, which fails the iMin test, so that row
                // never moves.
                iIndex = lvItem.Index - 1;
                if (iIndex >= iMin)
                {
                    if (!lstView.Items[iIndex].Selected) // this nay not be necessary actually
                    {
                        // Remove then Insert at the index above swaps the row with its unselected
                        // neighbour.
                        lstView.Items.RemoveAt(lvItem.Index);
                        lstView.Items.Insert(iIndex, lvItem);
                    }
                }
            }
            lstView.EndUpdate();
        }

        private void MoveDown(ListView lstView)
        {
            lstView.BeginUpdate();
            int iMax = lstView.Items.Count;
            int iIndex = 0;

            System.Windows.Forms.ListView.SelectedListViewItemCollection selectedItems = lstView.SelectedItems;
            // Walking from the bottom lets a lower selected row move down first. The row above it
            // then sees an unselected neighbour and follows, so an adjacent selected block moves
            // together instead of blocking itself.
            for (int i = selectedItems.Count - 1; i >= 0; i--)  //we have to start from the BOTTON, otherwise
            //it wont work
            {
                ListViewItem lvItem = selectedItems[i];
                // iIndex equals iMax for the last row, so that row never moves past the end.
                iIndex = lvItem.Index + 1;
                if (iIndex < iMax)
                {
                    if (!lstView.Items[iIndex].Selected) // this nay not be necessary actually
                    {
                        lstView.Items.RemoveAt(lvItem.Index);
                        lstView.Items.Insert(iIndex, lvItem);
                    }
                }
            }
            lstView.EndUpdate();
        }

        /// <summary>
        /// A double click removes whatever rows are selected, the same as the remove button.
        /// </summary>
        private void lstSelStocks_DoubleClick(object sender, EventArgs e)
        {
            this.btnRemoveStock_Click();
        }

        /// <summary>
        /// Builds and runs the report only when XL.IsXLSheetAvailable returns true. Otherwise it
        /// shows an error and changes nothing.
        /// </summary>
        private void btnDone_Click(object sender, System.EventArgs e)
        {
            if (XL.IsXLSheetAvailable())
            {
                CreateReport();
            }
            else
            {
                MessageBox.Show("Cannot produce report because no Excel Sheet is open", "ReportBuilder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Validates the selections and joins stock and item symbols into ";"-terminated lists. It
        /// packs the options into a semicolon string and calls ReportBuilder.Report.RunReport. On
        /// success the form stays busy, with the title changed and Run disabled, until
        /// Report_RunReportCompleted calls ResetButtons. Every error path calls ResetButtons
        /// itself.
        /// </summary>
        private void CreateReport()
        {
            try
            {
                XL.ShowMessage("Retrieving Data. Please Wait", true);
                Cursor.Current = Cursors.WaitCursor;
                bool boolOldest, boolMultipleSheets, boolDownRows;
                string reportType;
                string lstStocks = "";
                string lstDataItems = "";
                // Example for quarterly, one stock, relative, 3 periods and one item with
                // TimeBackType 0: "FQ;" becomes "FQ;+3;;;" and then "FQ;+3;;;1;0;0;0;0;0;0;0;"
                // after the fixed trailing fields.
                string frequency = GetFrequency() + ";";
                bool absolute = false;
                bool relative = false;
                StockItem stkItem;
                DataDictItem dItem;
                string errMsg = "";
                foreach (ListViewItem lv in this.lstSelStocks.Items)
                {
                    stkItem = (StockItem)lv.Tag;
                    lstStocks = lstStocks + stkItem.Symbol + ";";
                }
                // Errors accumulate in errMsg so that all problems are shown in one box and
                // RunReport is skipped.
                if (lstStocks == "")
                {
                    errMsg = errMsg + "No Stock Symbols Selected" + Environment.NewLine;
                }
                foreach (ListViewItem lv in this.lstSelDataItems.Items)
                {
                    dItem = (DataDictItem)lv.Tag;
                    // TimeBackType 0 marks relative and any positive value marks absolute. A mix
                    // produces the prefix "+-" in the period field.
                    if (dItem.TimeBackType == 0)
                        relative = true;
                    if (dItem.TimeBackType > 0)        // may be 1 or 3
                        absolute = true;
                    lstDataItems = lstDataItems + dItem.Symbol + ";";
                }
                if (lstDataItems == "")
                {
                    errMsg = errMsg + "No Items Selected" + Environment.NewLine;
                }

                string tbType = "";
                if (relative)
                {
                    tbType = "+";
                }
                if (absolute)
                {
                    tbType = tbType + "-";
                }
                // In relative mode the field is the sign prefix plus the period count, followed by
                // two empty date fields.
                if (this.radRelative.Checked == true)
                {
                    frequency = frequency + tbType + this.numLastPeriod.Value.ToString() + ";" + ";" + ";";
                }
                else
                {
                    // An inverted range only adds an error. The date fields are still built, but
                    // nothing is sent because errMsg is no longer empty.
                    if (this.dtStartDate.Value > this.dtEndDate.Value)
                    {
                        errMsg = errMsg + "Start Date has to be lesser than the End Date" + Environment.NewLine;
                    }
                    // In absolute mode the period field is empty, and the two dates follow as
                    // MM/dd/yyyy date-only strings.
                    frequency = frequency + ";" + dtStartDate.Value.Date.ToString("MM/dd/yyyy") + ";" + dtEndDate.Value.Date.ToString("MM/dd/yyyy") + ";";
                }
                //Period
                frequency = frequency + "1;";
                //Start adjustment Period
                frequency = frequency + "0;";
                //End adjustment period
                frequency = frequency + "0;";
                //Common size %
                frequency = frequency + "0;";
                //Standard growth
                frequency = frequency + "0;";
                //Year ago same period
                frequency = frequency + "0;";
                //Previous period
                frequency = frequency + "0;";
                // An eighth trailing field, always "0".
                frequency = frequency + "0;";
                boolOldest = this.radOldest.Checked;
                boolDownRows = this.radDownRows.Checked;
                // Runs from this form never use multiple sheets.
                boolMultipleSheets = false;
                reportType = GetSelReportType();

                string targetCell = this.txtTarget.Text;
                // The Report properties are set before RunReport, so the run sees the current
                // order, layout and type choices.
                if (errMsg == "")
                {
                    ReportBuilder.Report.BOldest = boolOldest;
                    ReportBuilder.Report.BDownRows = boolDownRows;
                    ReportBuilder.Report.ReportType = reportType;
                    ReportBuilder.Report.BMultiSheets = boolMultipleSheets;
                    ReportBuilder.Report.RunReport(0, lstStocks, lstDataItems, frequency, targetCell);
                }
                else
                {
                    MessageBox.Show(errMsg, "Report Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ResetButtons();
                    return;
                }
                // Busy state stays until Report_RunReportCompleted. If that event is never raised,
                // Run stays disabled.
                this.Text = "Report Builder (Retrieving Data. Please Wait...)";
                this.btnDone.Enabled = false;
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // Any exception during building or running is shown, and the busy state is undone
                // right away.
                MessageBox.Show(ex.Message, "Report Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ResetButtons();
            }
        }

        /// <summary>
        /// Undoes everything CreateReport set to mark a running report: the XL message, the title
        /// text and the disabled Run button.
        /// </summary>
        private void ResetButtons()
        {
            XL.HideMessage();
            this.Text = "Report Builder";
            this.btnDone.Enabled = true;
        }

        /// <summary>
        /// Subscribed in Load and unsubscribed in Dispose.
        /// </summary>
        private void Report_RunReportCompleted(object sender, EventArgs e)
        {
            ResetButtons();
        }

        /// <summary>
        /// Asks the web service for the preview stylesheet and its version time on every call, but
        /// rewrites the local file only when it is missing or older than that version. Any
        /// exception is rethrown to the caller, Load, which reports it.
        /// </summary>
        private void PreviewXSLFileDownload()
        {
            string vXSL = "";
            try
            {
                // get the XSL text each time if version is different
                DateTime version;
                // The text is fetched before the file check, so each call hits the service even
                // when the file is up to date.
                vXSL = VantageData.VantageDB.VantageWebSvc.GetXSLText(out version);
                FileInfo fi = new FileInfo(RptPreviewXSLFileName);
                // write to file only if version is different
                if (!fi.Exists || fi.LastWriteTime.CompareTo(version) < 0)
                {
                    // The second argument false truncates any existing file before the new XSL
                    // text is written.
                    using (StreamWriter sw = new StreamWriter(RptPreviewXSLFileName, false))
                    {
                        sw.Write(vXSL);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the preview XML from the current selections and options, writes it to
        /// RptPreviewXMLFileName, and points the embedded browser at it. Because of the
        /// xml-stylesheet instruction, the browser renders the file with the downloaded XSL. It
        /// returns at once while initializing is set. It does not check that any stock or item is
        /// selected.
        /// </summary>
        private void Preview()
        {
            if (initializing) return;
            string vXML = "";
            string vStocks = "";
            string vRow = "";
            StockItem stkItem;
            foreach (ListViewItem lv in this.lstSelStocks.Items)
            {
                stkItem = (StockItem)lv.Tag;
                // Symbols and item names are escaped before being placed in element text, so
                // characters such as & or < keep the XML well-formed.
                vRow = string.Format(xmlStockNode, EscapeXMLChars(stkItem.Symbol));
                vStocks = vStocks + vRow;
            }

            string vItems = "";
            bool hasRelativeItem = false;
            bool hasAbsoluteItem = false;
            bool hasCommonSizeItem = false;
            DataDictItem dItem;
            foreach (ListViewItem lv in this.lstSelDataItems.Items)
            {
                dItem = (DataDictItem)lv.Tag;
                // Here 0 counts as absolute, 1 and 3 as relative, and 2 as common-size. Any other
                // TimeBackType adds no date set, though the item node is still written.
                switch (dItem.TimeBackType)
                {
                    case 0:     //Absolute type
                        hasAbsoluteItem = true;
                        break;
                    case 1:     //Relative type
                    case 3:
                        hasRelativeItem = true;
                        break;
                    case 2:     //rank
                        hasCommonSizeItem = true;
                        break;
                }

                vRow = string.Format(xmlItemNode, dItem.TimeBackType, EscapeXMLChars(dItem.Name));
                vItems = vItems + vRow;
            }
            string dates = "";

            ArrayList arrRelDates = null;
            ArrayList arrAbsDates = null;
            int tmpPeriods = 0;
            DateTime tmpStartDate;
            DateTime tmpEndDate;

            // In relative mode the range runs from a fixed early start date to today's date,
            // because GetDatesList's relative branches count periods and do not stop at the start
            // date.
            if (radRelative.Checked)
            {
                tmpStartDate = new DateTime(1900, 1, 1);
                tmpEndDate = System.DateTime.Now.Date;
                tmpPeriods = System.Convert.ToInt32(this.numLastPeriod.Value);
            }
            else
            {
                tmpStartDate = dtStartDate.Value;
                tmpEndDate = dtEndDate.Value;
            }
            // Common-size items add a single Date node with tbType 2 and an empty body instead of
            // a date series.
            if (hasCommonSizeItem)
            {
                //%common
                dates = dates + string.Format(xmlDateNode, 2, "");
            }
            if (hasRelativeItem)
            {
                // Relative items use tbType 1, so the list steps backwards from the end date and
                // comes out newest first. Reversing it when radMostRecent is unchecked gives
                // oldest first for Ascending. Example: monthly, 3 periods yields this month, last
                // month and the month before, then reversed.
                GetDatesList(tmpStartDate, tmpEndDate, out arrRelDates, tmpPeriods, 1);     //periods = 3 for -3
                dates = dates + this.GetDatesNodeXML(arrRelDates, !radMostRecent.Checked);
            }
            if (hasAbsoluteItem)
            {
                GetDatesList(tmpStartDate, tmpEndDate, out arrAbsDates, tmpPeriods, 0);
                // The absolute list is reversed when radMostRecent is checked, the opposite of the
                // relative list's rule.
                dates = dates + this.GetDatesNodeXML(arrAbsDates, radMostRecent.Checked);
            }

            string downRows = "0";
            string multiSheets = "0";
            string reportType;

            if (radDownRows.Checked)
            {
                downRows = "1";
            }
            reportType = GetSelReportType();

            // Placeholders in xmlRootNode order: report type, down-rows "1" or "0", multiple
            // sheets "0", then the stock, item and date node strings.
            vXML = (string.Format(xmlRootNode, reportType, downRows, multiSheets, vStocks, vItems, dates));
            // The href holds the raw local path of the XSL file, with no escaping or URI
            // conversion.
            vXML = "<?xml version=\"1.0\"?>" + "<?xml-stylesheet type=\"text/xsl\" href=\"" + this.RptPreviewXSLFileName + "\"?>" + vXML;

            using (StreamWriter sw = new StreamWriter(this.RptPreviewXMLFileName))
            {
                sw.Write(vXML);
            }
            FileInfo fi = new FileInfo(this.RptPreviewXMLFileName);
            // FullName turns the path into an absolute one for Navigate. An open zoom window is
            // refreshed after the file is written, so both views show the same content.
            this.webPreview.Navigate(fi.FullName);
            if (frmPreview != null && frmPreview.Visible)
            {
                frmPreview.Preview();
            }
        }

        /// <summary>
        /// Returns the checked report radio's number as a string, or "0" when none is checked. Its
        /// values match what ReadReportData parses back.
        /// </summary>
        private string GetSelReportType()
        {
            string reportType = "0";
            if (this.radReport1.Checked)
            {
                reportType = "1";
            }
            else if (this.radReport2.Checked)
            {
                reportType = "2";
            }
            else if (this.radReport3.Checked)
            {
                reportType = "3";
            }
            else if (this.radReport4.Checked)
            {
                reportType = "4";
            }
            else if (this.radReport5.Checked)
            {
                reportType = "5";
            }
            else if (this.radReport6.Checked)
            {
                reportType = "6";
            }
            return reportType;
        }

        /// <param name="tbType">0 - Absolute , 1 - Relative</param>
        private void GetDatesList(DateTime startDate, DateTime endDate, out ArrayList selDates, int periods, int tbType)
        {
            // Fills selDates with formatted xmlDateNode strings for the checked frequency.
            // Relative mode is read from radRelative, not from tbType. In relative mode it
            // produces exactly periods entries, stepping back when tbType is 1 and forward
            // otherwise. In absolute mode it walks back from endDate while endDate is not before
            // startDate. If no frequency radio is checked, the list stays empty.
            selDates = new ArrayList();
            // An inverted range returns an empty list. GetDatesNodeXML turns that into an empty
            // string.
            if (startDate > endDate) return;
            string dt = "";
            TimeSpan tspd;
            int tot = 0;
            DateTime tmpDt = new DateTime(1900, 1, 1);
            DateTime origStartDate = startDate;

            bool relative = radRelative.Checked;
            if (radDaily.Checked) // DAILY
            {
                tspd = new TimeSpan(1, 0, 0, 0);
                if (relative)	// Relative case
                {
                    while (tot < periods)
                    {
                        // Weekends are skipped but still stepped over, so periods counts weekdays
                        // only. Example: ending on a Monday with periods 2 and tbType 1 gives
                        // Monday, then skips Sunday and Saturday, then Friday.
                        if (endDate.DayOfWeek != DayOfWeek.Saturday && endDate.DayOfWeek != DayOfWeek.Sunday)
                        {
                            dt = endDate.Date.ToString("MM/dd/yyyy");
                            selDates.Add(string.Format(xmlDateNode, tbType, dt));
                            tot++;
                        }
                        if (tbType == 0)
                            endDate = endDate + tspd;
                        else
                            endDate = endDate - tspd;
                    }
                }
                else // Absolute case
                {
                    while (startDate <= endDate)
                    {
                        // Goes back one day at a time and keeps only weekdays. Both values keep
                        // their time of day, so the loop compares full DateTime values, not dates
                        // alone.
                        if (endDate.DayOfWeek != DayOfWeek.Saturday && endDate.DayOfWeek != DayOfWeek.Sunday)
                        {
                            dt = endDate.Date.ToString("MM/dd/yyyy");
                            selDates.Add(string.Format(xmlDateNode, tbType, dt));
                        }
                        endDate = endDate - tspd;
                    }
                }
            }
            else if (radWeekly.Checked)
            {
                tspd = new TimeSpan(7, 0, 0, 0);
                if (relative)
                {
                    // Steps back to the most recent Friday strictly before the end date. For dow 5
                    // or below, diff = 2 + dow: Wednesday (3) goes back 5 days and Friday itself
                    // goes back 7. Saturday goes back 1 day.
                    int dow = System.Convert.ToInt32(endDate.DayOfWeek);	//0(Sun),1(Mon)...,6(Sat)
                    int diff = 0;
                    if (dow <= 5)
                        diff = 7 - (5 - dow);
                    else
                        diff = dow - 5;
                    endDate = endDate - new TimeSpan(diff, 0, 0, 0);

                    while (tot < periods)
                    {
                        dt = endDate.Date.ToString("MM/dd/yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));
                        tot++;
                        if (tbType == 1)
                            endDate = endDate - tspd;
                        else
                            endDate = endDate + tspd;
                    }
                }
                else
                {
                    // Moves to the Friday of the same Sunday-based week: Sunday goes forward 5
                    // days and Saturday goes back 1. It then steps back a week at a time while the
                    // result is not before startDate.
                    int diff = 5 - System.Convert.ToInt32(endDate.DayOfWeek);
                    endDate = endDate + new TimeSpan(diff, 0, 0, 0);
                    while (startDate <= endDate)
                    {
                        dt = endDate.Date.ToString("MM/dd/yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));
                        endDate = endDate - tspd;
                    }
                }
            }
            else if (radMonthly.Checked)
            {
                if (relative)
                {
                    while (tot < periods)
                    {
                        // Monthly entries are "MM/yyyy". AddMonths clamps the day to the target
                        // month's length, so a day such as the 31st can shrink as it steps.
                        dt = endDate.Date.ToString("MM/yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));
                        tot++;
                        if (tbType == 1)
                            endDate = endDate.AddMonths(-1);
                        else
                            endDate = endDate.AddMonths(1);
                    }
                }
                else
                {
                    // The end date keeps its day of month while stepping back. If the start date's
                    // day is later than the end date's day, the start month itself falls below
                    // startDate and is left out.
                    while (startDate <= endDate)
                    {
                        dt = endDate.Date.ToString("MM/yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));						
                        endDate = endDate.AddMonths(-1);
                    }
                }
            }
            else if (radQuarterly.Checked)
            {
                // mon is 0 for March, June, September and December. Those months are already
                // quarter ends and only the day is set to 1.
                int mon = endDate.Month % 3;
                if (mon == 0)
                {
                    endDate = new DateTime(endDate.Year, endDate.Month, 1);
                }
                else
                {
                    // Rounds the month up to the last month of its calendar quarter. Example: May
                    // gives 5 % 3 = 2, so 5 + 3 - 2 = 6 (June), and February gives 2 + 3 - 2 = 3
                    // (March). Day 1 is used so later AddMonths(-3) steps never hit a short month.
                    endDate = new DateTime(endDate.Year, endDate.Month + 3 - mon, 1);
                }
                // Quarterly entries are "MM/yyyy" for quarter-end months, stepping three months
                // per period from the rounded end date.
                if (relative)
                {
                    while (tot < periods)
                    {
                        dt = endDate.Date.ToString("MM/yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));

                        tot++;
                        if (tbType == 1)
                            endDate = endDate.AddMonths(-3);
                        else
                            endDate = endDate.AddMonths(3);
                    }
                }
                else
                {
                    // Absolute quarters stop once day 1 of a quarter-end month is before
                    // startDate. startDate keeps its own day and is not rounded.
                    while (startDate <= endDate)
                    {
                        dt = endDate.Date.ToString("MM/yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));
                        endDate = endDate.AddMonths(-3);
                    }
                }
            }
            else if (radAnnually.Checked)
            {
                if (relative)
                {
                    // Annual entries are "yyyy". The end date is moved to December 31 of its year
                    // before counting periods.
                    endDate = new DateTime(endDate.Year, 12, 31);
                    while (tot < periods)
                    {
                        dt = endDate.Date.ToString("yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));

                        tot++;
                        if (tbType == 1)
                            endDate = endDate.AddYears(-1);
                        else
                            endDate = endDate.AddYears(1);
                    }
                }
                else
                {
                    // Both ends are moved to December 31, so every year from the start year to the
                    // end year is listed, newest first. A start year Y and end year Y+2 give three
                    // entries.
                    startDate = new DateTime(startDate.Year, 12, 31);
                    endDate = new DateTime(endDate.Year, 12, 31);
                    while (startDate <= endDate)
                    {
                        dt = endDate.Date.ToString("yyyy");
                        selDates.Add(string.Format(xmlDateNode, tbType, dt));
                        endDate = endDate.AddYears(-1);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the checked frequency radio to a code. As a side effect it sets multipleStocks from
        /// the current stock count. Adding a second stock therefore changes a quarterly report from
        /// FQ to CQ the next time it is run or saved. With no frequency radio checked it returns
        /// "FQ".
        /// </summary>
        private string GetFrequency()
        {
            multipleStocks = this.lstSelStocks.Items.Count > 1;
            if (radDaily.Checked)
            {
                return "D";
            }
            else if (radWeekly.Checked)
            {
                return "W";
            }
            else if (radMonthly.Checked)
            {
                return "M";
            }
            else if (radQuarterly.Checked)
            {
                // A single stock gets fiscal codes (FQ/FA) and several stocks get calendar codes
                // (CQ/CA), by the stocks selected now.
                if (!multipleStocks)
                {
                    return "FQ";
                }
                else
                {
                    return "CQ";
                }
            }
            else if (radAnnually.Checked)
            {
                if (!multipleStocks)
                {
                    return "FA";
                }
                else
                {
                    return "CA";
                }
            }
            else
                return "FQ";
        }

        /// <summary>
        /// Concatenates the prepared Date node strings, skipping null or empty entries. When
        /// reverse is true it walks from the last entry to the first. A null or empty list gives
        /// "".
        /// </summary>
        private string GetDatesNodeXML(ArrayList selDates, bool reverse)
        {
            if (selDates == null || selDates.Count == 0)
            {
                return "";
            }
            string retDates = "";
            if (!reverse)
            {
                for (int i = 0; i < selDates.Count; i++)
                {
                    if (selDates[i] != null && selDates[i].ToString() != "")
                    {
                        retDates = retDates + selDates[i];
                    }
                }
            }
            else
            {
                for (int i = selDates.Count - 1; i >= 0; i--)
                {
                    if (selDates[i] != null && selDates[i].ToString() != "")
                    {
                        retDates = retDates + selDates[i];
                    }
                }
            }
            return retDates;
        }

        /// <summary>
        /// Puts focus in the page's input box. On the Layout page, initializing is raised around
        /// SetLayoutTab so that its radio changes do not each rebuild the preview. A single Preview
        /// then runs after it.
        /// </summary>
        private void tabReport_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.tabReport.SelectedTab == this.tpTicker)
            {
                txtSymbol.Select();
                txtSymbol.Focus();
            }
            else if (this.tabReport.SelectedTab == this.tpData)
            {
                txtDataItem.Select();
                txtDataItem.Focus();
            }
            else if (this.tabReport.SelectedTab == this.tpLayout)
            {
                initializing = true;
                SetLayoutTab();
                initializing = false;
                Preview();
            }
        }

        /// <summary>
        /// Checks the frequency radio of the selected item whose frequency category has the highest
        /// DateOrder. It applies the first-visit defaults once. Save also calls it, so saving
        /// before the Layout page was ever shown still applies those defaults.
        /// </summary>
        private void SetLayoutTab()
        {
            FrequencyCategory frqCat = null;
            // Every DateType of a selected item must be between 0 and 8. Both this array and arrRd
            // have nine slots, and a larger value makes the index throw.
            int[] items = new int[9];	// 9 can be any number (only 7 categories are there)
            int cat = 0;
            foreach (ListViewItem lv in this.lstSelDataItems.Items)
            {
                DataDictItem ddItem = lv.Tag as DataDictItem;
                // Each selected item's DateType must have an entry in HTFrequencyCategories. A
                // missing entry leaves tmpFrqCat null, and reading its DateOrder then throws.
                FrequencyCategory tmpFrqCat = VantageData.HTFrequencyCategories[ddItem.DateType] as FrequencyCategory;
                // A strictly greater DateOrder replaces the current winner, so on a tie the
                // earlier row in the list decides.
                if (frqCat == null || tmpFrqCat.DateOrder > frqCat.DateOrder)
                {
                    frqCat = tmpFrqCat;
                }
                cat = ddItem.DateType;
                items[cat] = 1;
            }
            // Indexed by DateType. The null slots 0, 5, 6 and 8 leave the frequency radios
            // unchanged. With no items selected, frqCat stays null and nothing is checked here.
            RadioButton[] arrRd = { null, this.radAnnually, this.radMonthly, this.radWeekly, this.radDaily, null, null, this.radQuarterly, null };
            RadioButton rd = frqCat != null ? arrRd[frqCat.DateType] : null;
            if (rd != null)
            {
                rd.Checked = true;
            }

            // With the form-level initializing flag set by the tab handler, these assignments do
            // not rebuild the preview. When Save calls this method the flag is false, so each
            // radio change there runs Preview.
            if (firstTime)
            {
                this.radRelative.Checked = true;
                numLastPeriod.Value = 3;
                radOldest.Checked = true;
                this.radDownRows.Checked = true;
                this.txtTarget.Text = XL.ActiveCellAddress;
                this.radReport1.Checked = true;

                firstTime = false;
            }
        }

        /// <summary>
        /// Fills the item box but does not add anything. A single item is used only if it is
        /// flagged for reports. A category entry lists the symbols of its report items of the
        /// matching DateType, where -1 matches all of them. Example: items A and B qualify, "A,B,"
        /// is built, and the trailing comma is trimmed to "A,B".
        /// </summary>
        private void usrDataSelect_ItemChange(object sender, object itemSelected)
        {
            if (itemSelected != null)
            {
                if (itemSelected is DataDictItem)
                {
                    DataDictItem dd = itemSelected as DataDictItem;
                    if (dd.IsUsedInReports)
                    {
                        txtDataItem.Text = dd.Symbol;
                    }
                }
                else if (itemSelected is CategoryFrequencyXRef)
                {
                    CategoryFrequencyXRef catXRef = itemSelected as CategoryFrequencyXRef;

                    Category selCat = catXRef.Cat;
                    int dateType = catXRef.DateType;
                    string selItems = "";
                    foreach (DataDictItem dd in selCat.ListOfItems)
                    {
                        if (dd.IsUsedInReports && (dateType == -1 || dd.DateType == dateType))
                        {
                            selItems = selItems + dd.Symbol + ",";
                        }
                    }
                    // TrimEnd removes any trailing commas and spaces. TrimStart with an empty
                    // array trims leading white space.
                    selItems = selItems.TrimEnd(", ".ToCharArray());
                    selItems = selItems.TrimStart(new char[] { });
                    // If no item in the category qualifies, the box keeps its previous text.
                    if (selItems != "")
                    {
                        txtDataItem.Text = selItems;
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to single data items. The box is filled from the selection only when it is
        /// empty. If it already holds text, that text is what btnAddDataItem_Click adds.
        /// </summary>
        private void usrDataSelect_ItemSelected(object sender, object itemSelected)
        {
            if (itemSelected != null && itemSelected is DataDictItem)
            {
                if (txtDataItem.Text == "")
                {
                    usrDataSelect_ItemChange(sender, itemSelected);
                }
                btnAddDataItem_Click();
            }
        }

        /// <summary>
        /// Report radios 2 to 6 reach this through Click, and radReport1 through CheckedChanged, so
        /// the preview is rebuilt after a report type change.
        /// </summary>
        private void radReport_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// CheckedChanged fires for the radio being cleared and for the one being set, so switching
        /// frequency runs Preview twice.
        /// </summary>
        private void radFrequency_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void radOrder_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void radLayoutOptions_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// Switching between relative and absolute changes which range Preview passes to
        /// GetDatesList, so the preview is rebuilt.
        /// </summary>
        private void radTimeBack_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// Each date change rebuilds the preview file. In relative mode the pickers are not used by
        /// Preview, but the file is still rewritten.
        /// </summary>
        private void dtStartDate_ValueChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void dtEndDate_ValueChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void numLastPeriod_ValueChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void chkMultipleWorksheets_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// Ampersands are replaced first, so the entities added for the other characters are not
        /// escaped a second time. Example: "A&amp;B&lt;" becomes "A&amp;amp;B&amp;lt;". A null
        /// input throws at the first Replace.
        /// </summary>
        private string EscapeXMLChars(string xmlIn)
        {
            string xmlOut = xmlIn;
            xmlOut = xmlOut.Replace("&", "&amp;");
            xmlOut = xmlOut.Replace("<", "&lt;");
            xmlOut = xmlOut.Replace(">", "&gt;");
            xmlOut = xmlOut.Replace("'", "&apos;");
            xmlOut = xmlOut.Replace("\"", "&quot;");
            return xmlOut;
        }

        /// <summary>
        /// Keeps one zoom window and recreates it only after it has been disposed. Owner keeps it
        /// tied to this form. Preview refreshes it on each rebuild while it is visible.
        /// </summary>
        private void btnPreviewZoom_Click(object sender, System.EventArgs e)
        {
            if (frmPreview == null || frmPreview.IsDisposed)
            {
                frmPreview = new FrmPreview();
                frmPreview.FilePath = RptPreviewXMLFileName;
                frmPreview.Owner = this;
            }
            frmPreview.Show();
        }

        /// <summary>
        /// A carriage return from Enter adds the typed symbols, the same as the add button.
        /// </summary>
        private void txtSymbol_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                btnAddStock_Click();
            }
        }

        /// <summary>
        /// Enter in the item box adds the typed items.
        /// </summary>
        private void txtDataItem_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                btnAddDataItem_Click();
            }
        }

        /// <summary>
        /// Delete removes the selected item rows.
        /// </summary>
        private void lstSelDataItems_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                btnRemoveDataItem_Click();
            }
        }

        /// <summary>
        /// Delete removes the selected stock rows.
        /// </summary>
        private void lstSelStocks_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                btnRemoveStock_Click();
            }
        }

        private void chkStandard_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void chkYearAgoPeriod_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void chkCommonSize_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        private void chkPreviousPeriod_CheckedChanged(object sender, System.EventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// Symbols chosen in the lookup dialog replace the box text and are added at once. Invalid
        /// or duplicate entries raise the usual message box.
        /// </summary>
        private void frmStockLookup_StockSelected(object sender, string selectedSymbols)
        {
            txtSymbol.Text = selectedSymbols;
            btnAddStock_Click();
        }

        private void btnImport_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("Not Yet Implemented");
        }

        /// <summary>
        /// Changing the selection in the stock list control only prefills the box. Adding happens
        /// in usrStockSelect_StockSelected.
        /// </summary>
        private void usrStockSelect_StockChange(object sender, string stocksSelected)
        {
            this.txtSymbol.Text = stocksSelected;
        }

        /// <summary>
        /// A selection confirmed in the stock list control is added through the normal path.
        /// </summary>
        private void usrStockSelect_StockSelected(object sender, string stocksSelected)
        {
            txtSymbol.Text = stocksSelected;
            btnAddStock_Click();
        }
        #region LisView Tooltip Code

        /// <summary>
        /// Treats the label as cut off when its left edge plus the measured text width plus 4
        /// pixels exceeds the column width. Example: left 20 after shrinking, text 190, so 20 + 190
        /// + 4 = 214, which exceeds 209 and the tooltip is shown.
        /// </summary>
        private bool IsItemTextHidden(ListViewItem lvItem)
        {
            // Get the width of the string.
            Rectangle rc = Rectangle.Empty;
            // Measures the text with the ListView's own font through a window message, so the
            // width matches what the control draws.
            int idealTxtWidth = lstSelDataItems_GetStringWidth(lvItem.Text);

            // Get the width of the column.
            int txtWidth = this.lstSelDataItems.Columns[0].Width;

            // Get the bounding rectangle of the label.
            lstSelDataItems_GetItemRect(lvItem.Index, LVIR_LABEL,
                ref rc);
            // Shrinks the rectangle by 2 pixels on each side. Only Left is used afterwards, and it
            // moves right by 2.
            rc = Rectangle.Inflate(rc, -2, -2);

            // Has the label been cut off?
            return (rc.Left + idealTxtWidth + 4) > txtWidth;
        }

        // Returns the width of the string.
        private int lstSelDataItems_GetStringWidth(string psz)
        {
            // The text is copied into unmanaged memory for the message and freed right after
            // SendMessage returns.
            IntPtr hg = Marshal.StringToHGlobalAuto(psz);
            int result = Win32API.SendMessage(this.lstSelDataItems.Handle,
                LVM_GETSTRINGWIDTH, 0, hg);
            Marshal.FreeHGlobal(hg);
            return result;
        }

        // Returns the bounding rectangle of a subitem.
        private bool lstSelDataItems_GetItemRect(int iItem, int code,
            ref Rectangle lpRect)
        {
            // Initialize a RECT structure whose left field carries the bounds code.
            Rectangle rc = new Rectangle(code, 0, 0, 0);

            // Get a pointer to the RECT.
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(rc));
            // The message reads the RECT's left field as the bounds code.
            Marshal.StructureToPtr(rc, lParam, true);

            // The message overwrites the buffer with the label's bounds. The first field, read as
            // Rectangle.X, holds the left edge, and the other three fields keep the message's own
            // order.
            Win32.Win32API.SendMessage(this.lstSelDataItems.Handle,
                LVM_GETITEMRECT, iItem, lParam);

            // Convert to a structure.
            lpRect = (Rectangle)Marshal.PtrToStructure(lParam, typeof(Rectangle));
            // Clean up.
            Marshal.FreeHGlobal(lParam);
            // Returns true whether or not the message succeeded.
            return true;
        }

        /// <summary>
        /// Used to show tooltip if stock/item symbol/name is hidden partially
        /// </summary>
        private void lstSelDataItems_MouseMove(object sender, MouseEventArgs e)
        {
            // Updates the tooltip on every mouse move. An empty string removes it when the pointer
            // is off a row or the text fits.
            ListViewItem lvItem = this.lstSelDataItems.GetItemAt(e.X, e.Y);
            if (lvItem != null && IsItemTextHidden(lvItem))
            {
                this.toolTip1.SetToolTip(this.lstSelDataItems, lvItem.Text);
            }
            else
            {
                this.toolTip1.SetToolTip(this.lstSelDataItems, string.Empty);
            }
        }
        /// <summary>
        /// Message ids are offsets from Win32API.LVM_FIRST for the ListView string-width and
        /// item-rectangle requests. LVIR_LABEL asks for the label part of the item's bounds.
        /// </summary>
        private const int LVM_GETSTRINGWIDTH = Win32API.LVM_FIRST + 87;
        private const int LVM_GETITEMRECT = Win32API.LVM_FIRST + 14;
        private const int LVIR_LABEL = 2;
        #endregion
        #region Opening and Closing the Form
        /// <summary>
        /// Every close path asks first, including the three Close buttons through OnCancel.
        /// Answering No sets Cancel and the form stays open.
        /// </summary>
        private void FrmReportBuilder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to close the Report Builder?", "Close Report Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// After the form closes, focus handling goes to XL.SetFocus.
        /// </summary>
        private void FrmReportBuilder_Closed(object sender, EventArgs e)
        {
            XL.SetFocus();
        }

        #endregion Opening and Closing the Form

        /// <summary>
        /// Reloads the target from XL.ActiveCellAddress, so a cell chosen after the form opened can
        /// be used.
        /// </summary>
        private void btnRefreshTargeCell_Click(object sender, EventArgs e)
        {
            txtTarget.Text = XL.ActiveCellAddress;
        }

        private void btnRefreshTargeCell_MouseMove(object sender, MouseEventArgs e)
        {
            toolTip1.SetToolTip(btnRefreshTargeCell, "Refresh Target Cell");
        }

        /// <summary>
        /// Asks for a name and an optional description, falling back to the name when the
        /// description is empty. Declining to overwrite an existing name does nothing. The same
        /// Save path is used for new and overwritten reports, and the window title shows the saved
        /// name.
        /// </summary>
        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            FrmScreenSaveAs frm = new FrmScreenSaveAs();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                string xmlRetVal = "";
                string description = frm.Description;
                if (description == null || description == "")
                    description = frm.sName;
                // A new name takes a new unsaved definition with id 0; an existing name that the
                // user overwrites takes the stored report, and one the user declines keeps the
                // report loaded now.

                #region Validations
                if (VantageData.HTReports.ContainsKey(frm.sName))// If item with this name already exists
                {
                    string errMsg = @"A report with this name already exists.  Would you like to overwrite it?";

                    DialogResult iReturn = MessageBox.Show(errMsg, "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                    if (iReturn == DialogResult.Yes)
                    {
                        // The stored report replaces the current one, so Save writes under its
                        // ItemId. The XML takes its description from report.Description, which is
                        // the stored report's own.
                        report = (ReportList)VantageData.HTReports[frm.sName];
                        if (!Save(frm.sName, description, out xmlRetVal))
                        {
                            MessageBox.Show(xmlRetVal, "Report Builder Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        this.Text = string.Format("Report Builder -- {0}", frm.sName);
                        MessageBox.Show(frm.sName + " has been Saved", "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    // The new draft carries the entered description, which GetSaveXml then reads
                    // through report.Description.
                    report = new ReportList(0, frm.sName, description, "0", false, false, "1");
                    if (!Save(frm.sName, description, out xmlRetVal))
                    {
                        MessageBox.Show(xmlRetVal, "Report Builder Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    this.Text = string.Format("Report Builder -- {0}", frm.sName);
                    MessageBox.Show(frm.sName + " has been Saved", "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                #endregion Validations
            }
        }

        /// <summary>
        /// A report that was never named goes through Save As. Otherwise it is saved again under
        /// its current name and description.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (report == null)
                btnSaveAs_Click(sender, e); //As the item does not exist, do a save-as
            else
            {
                string xmlRetVal;
                if (!Save(report.Name, report.Description, out xmlRetVal))
                {
                    MessageBox.Show(xmlRetVal, "Report Builder Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else
                    MessageBox.Show(report.Name + " has been Saved", "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Applies SetLayoutTab first so the frequency radio and defaults match the items. It then
        /// builds the XML; a "###" prefix marks a validation message returned in errMsg. ReportSave
        /// returns the stored id through repID. After it succeeds, layout flags are copied into
        /// report. A draft with ItemId 0 takes the new id, is registered in HTReports under its
        /// name, and NewReport is raised. Any exception is returned as errMsg.
        /// </summary>
        private bool Save(string name, string description, out string errMsg)
        {
            errMsg = "";
            Cursor cur = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                SetLayoutTab();
                errMsg = "";
                string xmlDoc = GetSaveXml(report.ItemId, name);
                if (xmlDoc.StartsWith("###"))
                {
                    // Removes the three-character marker so that only the readable message reaches
                    // the caller's box.
                    errMsg = xmlDoc.Remove(0, 3);
                    return false;
                }
                int repID = report.ItemId;
                if (VantageData.VantageDB.VantageWebSvc.ReportSave(xmlDoc, ref repID))
                {
                    UpdateReport();
                    if (report.ItemId == 0) //report id = 0; report was a draft
                    {
                        report.ItemId = repID;
                        VantageData.HTReports.Add(report.Name, report);
                        newReport(this);
                    }
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return false;
            }
            finally
            {
                // Restores the cursor that was in use before the save, on success or failure.
                this.Cursor = cur;
            }
            return true;
        }

        /// <summary>
        /// Returns either "###" plus a validation message, or a reportData document with one
        /// reportDef element and stocks and dataItem lists. The codes written here are the ones
        /// ReadReportData reads back: TimeBackType R or A, DateOrder A or D, LayoutOptions A or D.
        /// In absolute mode LastPeriods is 0, and in relative mode the dates are empty.
        /// </summary>
        private string GetSaveXml(int reportID, string reportName)
        {
            string ret = "";
            string repType = "";
            string absRelType = "";
            string absStartDate = "";
            string absEndDate = "";
            string freq = "";
            string dateOrder = "";
            string downRows = "";
            int relPeriods = 0;

            // An empty string means no stock rows, which is reported as a validation message.
            string xmlStocks = ConstructXMLStockList();
            if (xmlStocks == "")
            {
                ret = "###No Stock Symbols Selected";
                return ret;
            }
            string xmlItems = ConstructXMLDataItemList();
            if (xmlItems == "")
            {
                ret = "###No Items Selected";
                return ret;
            }

            // In relative mode only the period count is saved and the date pickers are ignored.
            if (this.radRelative.Checked)
            {
                absRelType = "R";
                relPeriods = System.Convert.ToInt32(this.numLastPeriod.Value);
            }
            else
            {
                if (this.dtStartDate.Value > this.dtEndDate.Value)
                {
                    ret = "###Start Date has to be lesser than the End Date";
                    return ret;
                }
                absRelType = "A";
                absStartDate = this.dtStartDate.Value.Date.ToString("MM/dd/yyyy");
                absEndDate = this.dtEndDate.Value.Date.ToString("MM/dd/yyyy");
            }

            // Calling GetFrequency here also refreshes multipleStocks, so the saved code reflects
            // the current stock count.
            freq = this.GetFrequency();

            if (this.radOldest.Checked)
                dateOrder = "A";
            else
                dateOrder = "D";

            repType = GetSelReportType();

            if (this.radAcrossColumns.Checked)
                downRows = "A";
            else
                downRows = "D";

            ret = "<?xml version = \"1.0\" ?>" +
                "<reportData>";

            //ReportRow
            string ReportRow =
                " repID = \"{0}\" name=\"{1}\" description=\"{2}\" userid=\"{3}\" frequency=\"{4}\" TimeBackType=\"{5}\" LastPeriods=\"{6}\" StartDate=\"{7}\" EndDate=\"{8}\" DateOrder=\"{9}\" ReportType=\"{10}\" LayoutOptions=\"{11}\""
                ;
            // Name, description and user id are escaped because they are free text placed in
            // attribute values. The other values are codes produced in this method.
            ReportRow = string.Format(ReportRow, reportID, EscapeXMLChars(reportName), EscapeXMLChars(report.Description),
                          EscapeXMLChars(VantageUser.UserDetails.UserId), freq, absRelType, relPeriods, absStartDate, absEndDate,
                          dateOrder, repType, downRows);
            ReportRow = "<reportDef " + ReportRow + "></reportDef>";
            ret = ret + ReportRow;

            //Stock
            string Stock = "<stocks>\r\n";
            Stock = Stock + xmlStocks + "</stocks>\r\n";

            ret = ret + Stock;

            //Items
            string Items = "<dataItem>\r\n";
            Items = Items + xmlItems + "</dataItem>\r\n";

            ret = ret + Items;

            ret = ret + "</reportData>";
            return ret;
        }

        /// <summary>
        ///  Constructs xml string for all the Selected Stocks
        /// </summary>
        private string ConstructXMLStockList()
        {
            // Emits one stock element per row with its OSID and a 1-based seq in list order. Two
            // stocks give seq 1 and 2. An exception returns "###" plus its message.
            string xmlString = "";
            string retString = "";
            try
            {
                int osid;
                int seq = 0;
                StockItem stkItem;
                foreach (ListViewItem lv in this.lstSelStocks.Items)
                {
                    stkItem = (StockItem)lv.Tag;
                    osid = stkItem.OSID;
                    xmlString = string.Format("osid = \"{0}\" seq=\"{1}\"", osid, seq + 1);
                    xmlString = string.Format("<stock {0} ></stock>", xmlString);
                    retString = retString + xmlString;
                    seq++;
                }
            }
            catch (Exception ex)
            {
                retString = "###" + ex.Message;
            }
            return retString;
        }

        /// <summary>
        ///  Constructs xml string for all the Data Items
        /// </summary>
        private string ConstructXMLDataItemList()
        {
            // Emits one item element per row with its ItemId and a 1-based seq in list order, so
            // the saved order matches the ListView.
            string xmlString = "";
            string retString = "";
            try
            {
                int ItemID;
                int seq = 0;
                DataDictItem dItem;
                foreach (ListViewItem lv in this.lstSelDataItems.Items)
                {
                    dItem = (DataDictItem)lv.Tag;
                    ItemID = dItem.ItemId;
                    xmlString = string.Format("ItemID = \"{0}\" seq=\"{1}\"", ItemID, seq + 1);
                    xmlString = string.Format("<item {0} ></item>", xmlString);
                    retString = retString + xmlString;
                    seq++;
                }
            }
            catch (Exception ex)
            {
                retString = "###" + ex.Message;
            }
            return retString;
        }

        /// <summary>
        /// Copies the order, report type and layout choices into report after a successful save, so
        /// the object in HTReports matches what was stored.
        /// </summary>
        private void UpdateReport()
        {
            if (radOldest.Checked) report.BOldest = true; else report.BOldest = false;
            report.ReportType = GetSelReportType();
            if (this.radAcrossColumns.Checked)
                report.BDownRows = false;
            else
                report.BDownRows = true;
        }

        #region New Report
        /// <summary>
        /// The sender is the form that saved the new report.
        /// </summary>
        public delegate void NewReport_EventHandler(object sender);

        /// <summary>
        /// Backing delegate for the NewReport event. Save invokes it directly after the first save
        /// of a draft.
        /// </summary>
        NewReport_EventHandler newReport;

        #endregion New Report

        #endregion Events

        private delegate void ShowReport_Delegate(System.Data.DataSet ds);
    }
}
