/*
 * Builds a form that lets the user choose a report data item, tickers, a period window, a target
 * cell and a layout, then fetches the data on a background worker and pastes it into the active
 * Excel worksheet as an HTML table. Load sets defaults and listens to the item list, whose
 * selections fill the item box. Run validates the inputs, packs them into an info string, copies
 * the layout choices into fields, and starts a new BackgroundWorker. The completion handler hands
 * the returned DataSet to ShowReport, and ResetButtons restores the form after success, failure or
 * a cancel raised through the XL.WSRequestCancelled event.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
	#region FrmAddDataItem Class

	/// <summary>
	/// ComVisible(false) keeps this form out of the type library COM clients see, even if the
	/// assembly itself is exposed to COM.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FrmAddDataItem : System.Windows.Forms.Form
	{
		//Private controls
        #region Private Controls
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private Panel pnlItems;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private UsrDataItemList usrDataItemList;
        private DateTimePicker dtStartDate;
        private DateTimePicker dtEndDate;
        private TextBox txtDataItem;
        private RadioButton radAbsolute;
        private RadioButton radRelative;
        private NumericUpDown numLastPeriod;
        private RadioButton radMostRecent;
        private RadioButton radOldest;
        private RadioButton radDownRows;
        private RadioButton radAccrossColumns;
        public IntPtr xlHWND;
        private TextBox txtTarget;
        private System.Windows.Forms.Button btnTickerSearch;
        private TextBox txtTicker;
        private CheckBox chkHeading;
        private System.Windows.Forms.Button btnTargetCell;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imgButton;
        #endregion

        #region Underlying Variables

        /// <summary>
        /// Null until Run is first pressed; each Run replaces it with a new worker, so the cancel
        /// handler only ever sees the latest one.
        /// </summary>
        private BackgroundWorker bwThread = null;
        private VantageDB.FetchReportDataDelegate fetchReportDataDelegate;

        /// <summary>
        /// These fields hold the settings as they were when Run was pressed, so ShowReport uses
        /// them after the fetch even if the user edits the controls while it runs.
        /// </summary>
        private string itemList;
        private bool bOldest;
        private bool bDownRows;
        private bool bHeading;
        private string targetCell;
        #endregion

        #region Constructors
        public FrmAddDataItem()
		{
			InitializeComponent();

			//Init Vars
			this.xlHWND = IntPtr.Zero;
            // Must come after InitializeComponent, because the controls it touches are created
            // there.
            this.fetchReportDataDelegate = new VantageDB.FetchReportDataDelegate(VantageData.VantageDB.FetchReportData);

			// This subscription lives until Dispose removes it.
			XL.WSRequestCancelled += new EventHandler(XL_WSRequestCancelled);

            // Replaces the designer's fixed MM/dd/yyyy display with the culture's short date
            // pattern; this changes only what is shown, since Run always formats the dates it
            // sends as MM/dd/yyyy.
            dtStartDate.CustomFormat = XL.CurrentCulture.DateTimeFormat.ShortDatePattern;
            dtEndDate.CustomFormat = XL.CurrentCulture.DateTimeFormat.ShortDatePattern;

			
		}

		#endregion
		
		#region Panel Implementation

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				// A new delegate for the same method on the same instance compares equal to the
				// one added in the constructor, so this removes that subscription.
				XL.WSRequestCancelled -= new EventHandler(XL_WSRequestCancelled);
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
        /// <summary>
        /// Designer layout: the item list fills the left side and a 296-pixel settings panel is
        /// docked right. numLastPeriod accepts 1 to 2600, the ticker and data item boxes upper-case
        /// what is typed, and the target box starts at A1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmAddDataItem));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numLastPeriod = new System.Windows.Forms.NumericUpDown();
            this.txtDataItem = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dtStartDate = new System.Windows.Forms.DateTimePicker();
            this.radAbsolute = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.radRelative = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.dtEndDate = new System.Windows.Forms.DateTimePicker();
            this.btnTickerSearch = new System.Windows.Forms.Button();
            this.imgButton = new System.Windows.Forms.ImageList(this.components);
            this.txtTicker = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkHeading = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnTargetCell = new System.Windows.Forms.Button();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.radMostRecent = new System.Windows.Forms.RadioButton();
            this.radOldest = new System.Windows.Forms.RadioButton();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.radDownRows = new System.Windows.Forms.RadioButton();
            this.radAccrossColumns = new System.Windows.Forms.RadioButton();
            this.pnlItems = new System.Windows.Forms.Panel();
            this.usrDataItemList = new DALNORIA.Vantage.AddIn.UsrDataItemList();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLastPeriod)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.pnlItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numLastPeriod);
            this.groupBox2.Controls.Add(this.txtDataItem);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.dtStartDate);
            this.groupBox2.Controls.Add(this.radAbsolute);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.radRelative);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.dtEndDate);
            this.groupBox2.Location = new System.Drawing.Point(13, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(272, 152);
            this.groupBox2.TabIndex = 164;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Item";
            // 
            // numLastPeriod
            // 
            this.numLastPeriod.Location = new System.Drawing.Point(128, 68);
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
            this.numLastPeriod.Size = new System.Drawing.Size(80, 20);
            this.numLastPeriod.TabIndex = 3;
            this.numLastPeriod.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // txtDataItem
            // 
            this.txtDataItem.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtDataItem.Location = new System.Drawing.Point(80, 24);
            this.txtDataItem.Name = "txtDataItem";
            this.txtDataItem.Size = new System.Drawing.Size(176, 20);
            this.txtDataItem.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 16);
            this.label2.TabIndex = 149;
            this.label2.Text = "Data Item";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(80, 120);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 16);
            this.label7.TabIndex = 213;
            this.label7.Text = "End";
            // 
            // dtStartDate
            // 
            this.dtStartDate.CustomFormat = "MM/dd/yyyy";
            this.dtStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtStartDate.Location = new System.Drawing.Point(128, 96);
            this.dtStartDate.Name = "dtStartDate";
            this.dtStartDate.Size = new System.Drawing.Size(128, 20);
            this.dtStartDate.TabIndex = 5;
            // 
            // radAbsolute
            // 
            this.radAbsolute.Location = new System.Drawing.Point(8, 104);
            this.radAbsolute.Name = "radAbsolute";
            this.radAbsolute.Size = new System.Drawing.Size(72, 24);
            this.radAbsolute.TabIndex = 4;
            this.radAbsolute.Text = "Absolute";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(80, 99);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(40, 16);
            this.label6.TabIndex = 211;
            this.label6.Text = "Start";
            // 
            // radRelative
            // 
            this.radRelative.Location = new System.Drawing.Point(8, 64);
            this.radRelative.Name = "radRelative";
            this.radRelative.Size = new System.Drawing.Size(64, 24);
            this.radRelative.TabIndex = 2;
            this.radRelative.Text = "Relative";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(80, 69);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(40, 16);
            this.label8.TabIndex = 214;
            this.label8.Text = "Last";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(216, 67);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(48, 16);
            this.label9.TabIndex = 216;
            this.label9.Text = "periods";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dtEndDate
            // 
            this.dtEndDate.CustomFormat = "MM/dd/yyyy";
            this.dtEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtEndDate.Location = new System.Drawing.Point(128, 120);
            this.dtEndDate.Name = "dtEndDate";
            this.dtEndDate.Size = new System.Drawing.Size(128, 20);
            this.dtEndDate.TabIndex = 6;
            // 
            // btnTickerSearch
            // 
            this.btnTickerSearch.ImageIndex = 0;
            this.btnTickerSearch.ImageList = this.imgButton;
            this.btnTickerSearch.Location = new System.Drawing.Point(230, 19);
            this.btnTickerSearch.Name = "btnTickerSearch";
            this.btnTickerSearch.Size = new System.Drawing.Size(22, 22);
            this.btnTickerSearch.TabIndex = 16;
            this.btnTickerSearch.Click += new System.EventHandler(this.btnTickerSearch_Click);
            this.btnTickerSearch.MouseMove += new System.Windows.Forms.MouseEventHandler(this.btnTickerSearch_MouseMove);
            // 
            // imgButton
            // 
            this.imgButton.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgButton.ImageStream")));
            this.imgButton.TransparentColor = System.Drawing.Color.Silver;
            this.imgButton.Images.SetKeyName(0, "StockLookup.bmp");
            // 
            // txtTicker
            // 
            this.txtTicker.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtTicker.Location = new System.Drawing.Point(56, 20);
            this.txtTicker.Name = "txtTicker";
            this.txtTicker.Size = new System.Drawing.Size(168, 20);
            this.txtTicker.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 16);
            this.label1.TabIndex = 153;
            this.label1.Text = "Ticker";
            // 
            // chkHeading
            // 
            this.chkHeading.Location = new System.Drawing.Point(186, 22);
            this.chkHeading.Name = "chkHeading";
            this.chkHeading.Size = new System.Drawing.Size(72, 24);
            this.chkHeading.TabIndex = 9;
            this.chkHeading.Text = "Heading";
            this.chkHeading.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnTargetCell);
            this.groupBox1.Controls.Add(this.txtTarget);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.chkHeading);
            this.groupBox1.Location = new System.Drawing.Point(13, 208);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(272, 64);
            this.groupBox1.TabIndex = 163;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Excel";
            // 
            // btnTargetCell
            // 
            this.btnTargetCell.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.TargetCellRefresh;
            this.btnTargetCell.Location = new System.Drawing.Point(108, 22);
            this.btnTargetCell.Name = "btnTargetCell";
            this.btnTargetCell.Size = new System.Drawing.Size(22, 22);
            this.btnTargetCell.TabIndex = 10;
            this.btnTargetCell.Click += new System.EventHandler(this.btnTargetCell_Click);
            this.btnTargetCell.MouseMove += new System.Windows.Forms.MouseEventHandler(this.btnTargetCell_MouseMove);
            // 
            // txtTarget
            // 
            this.txtTarget.Location = new System.Drawing.Point(49, 23);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(55, 20);
            this.txtTarget.TabIndex = 8;
            this.txtTarget.Text = "A1";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(40, 16);
            this.label3.TabIndex = 0;
            this.label3.Text = "Target";
            // 
            // radMostRecent
            // 
            this.radMostRecent.Location = new System.Drawing.Point(8, 41);
            this.radMostRecent.Name = "radMostRecent";
            this.radMostRecent.Size = new System.Drawing.Size(136, 24);
            this.radMostRecent.TabIndex = 10;
            this.radMostRecent.Text = "Descending";
            // 
            // radOldest
            // 
            this.radOldest.Location = new System.Drawing.Point(8, 14);
            this.radOldest.Name = "radOldest";
            this.radOldest.Size = new System.Drawing.Size(136, 24);
            this.radOldest.TabIndex = 11;
            this.radOldest.Text = "Ascending";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.ImageIndex = 0;
            this.btnCancel.Location = new System.Drawing.Point(128, 368);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 32);
            this.btnCancel.TabIndex = 19;
            this.btnCancel.Text = "&Close";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(214, 368);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 32);
            this.btnOk.TabIndex = 18;
            this.btnOk.Text = "&Run";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.txtTicker);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.btnTickerSearch);
            this.groupBox3.Location = new System.Drawing.Point(13, 152);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(272, 56);
            this.groupBox3.TabIndex = 221;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Ticker";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radMostRecent);
            this.groupBox4.Controls.Add(this.radOldest);
            this.groupBox4.Location = new System.Drawing.Point(13, 272);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(152, 72);
            this.groupBox4.TabIndex = 223;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Order";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.radDownRows);
            this.groupBox5.Controls.Add(this.radAccrossColumns);
            this.groupBox5.Location = new System.Drawing.Point(165, 272);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(120, 72);
            this.groupBox5.TabIndex = 224;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Layout options";
            // 
            // radDownRows
            // 
            this.radDownRows.Location = new System.Drawing.Point(8, 40);
            this.radDownRows.Name = "radDownRows";
            this.radDownRows.Size = new System.Drawing.Size(80, 24);
            this.radDownRows.TabIndex = 13;
            this.radDownRows.Text = "Down rows";
            // 
            // radAccrossColumns
            // 
            this.radAccrossColumns.Location = new System.Drawing.Point(8, 16);
            this.radAccrossColumns.Name = "radAccrossColumns";
            this.radAccrossColumns.Size = new System.Drawing.Size(104, 24);
            this.radAccrossColumns.TabIndex = 12;
            this.radAccrossColumns.Text = "Across columns";
            // 
            // pnlItems
            // 
            this.pnlItems.Controls.Add(this.groupBox2);
            this.pnlItems.Controls.Add(this.groupBox1);
            this.pnlItems.Controls.Add(this.btnCancel);
            this.pnlItems.Controls.Add(this.btnOk);
            this.pnlItems.Controls.Add(this.groupBox3);
            this.pnlItems.Controls.Add(this.groupBox4);
            this.pnlItems.Controls.Add(this.groupBox5);
            this.pnlItems.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlItems.Location = new System.Drawing.Point(312, 0);
            this.pnlItems.Name = "pnlItems";
            this.pnlItems.Size = new System.Drawing.Size(296, 408);
            this.pnlItems.TabIndex = 226;
            // 
            // usrDataItemList
            // 
            this.usrDataItemList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrDataItemList.IsReports = true;
            this.usrDataItemList.IsScreens = false;
            this.usrDataItemList.Location = new System.Drawing.Point(0, 0);
            this.usrDataItemList.Name = "usrDataItemList";
            this.usrDataItemList.Size = new System.Drawing.Size(312, 408);
            this.usrDataItemList.TabIndex = 227;
            // 
            // FrmAddDataItem
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(608, 408);
            this.Controls.Add(this.usrDataItemList);
            this.Controls.Add(this.pnlItems);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FrmAddDataItem";
            this.Text = "Add Data Item";
            this.Load += new System.EventHandler(this.FrmAddDataItem_Load);
            this.Closed += new System.EventHandler(this.FrmAddDataItem_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmAddDataItem_Closing);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLastPeriod)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.pnlItems.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#endregion

		#region FrmAddIndicator Event Handlers

		/// <summary>
		/// Any exception here is shown in a message box and the form stays open with whatever was
		/// set before the failure.
		/// </summary>
		private void FrmAddDataItem_Load(object sender, System.EventArgs e) {

			try {
                // Form Load
                this.usrDataItemList.IsReports = true;
                this.usrDataItemList.IsScreens = false;

                // Defaults: relative window of the last 3 periods, ascending order, down rows, and
                // both dates set to today.
                this.radRelative.Checked = true;
                this.numLastPeriod.Value = 3;
                this.radOldest.Checked = true;
                this.radDownRows.Checked = true;
                this.dtStartDate.Value = DateTime.Now;
                this.dtEndDate.Value = DateTime.Now;

                //Excel
                this.txtTicker.Text = XL.GetSelectedSymbols();
                this.txtTarget.Text = XL.ActiveCellAddress;
                this.usrDataItemList.ItemChange += new UsrDataItemList.ItemChange_EventHandler(usrDataItemList_ItemChange);
                MakeButtonImagesTransparent ();

            }
			catch (Exception err) {
				MessageBox.Show("Error Initializing Add Data Item" + Environment.NewLine + err.Message, "VELTETRA Vantage - Add Data Item", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The array holds a single button; white pixels in its image become transparent, and the
		/// cast assumes the image is a Bitmap.
		/// </summary>
		private void MakeButtonImagesTransparent()
		{
			// Not sure why but button aren't transparent, so set them here
			Button[] buttons = {this.btnTargetCell};
			foreach (Button btn in buttons)
				if (btn.Image != null)
					((Bitmap)btn.Image).MakeTransparent(Color.White);
		}


        /// <summary>
        /// Only a DataDictItem flagged IsUsedInReports copies its Symbol into the item box; a null,
        /// another type or an unflagged item leaves the box unchanged.
        /// </summary>
        private void usrDataItemList_ItemChange(object sender, object itemSelected)
        {
            if (itemSelected != null)
            {
                if (itemSelected is DataDictItem)
                {
                    DataDictItem item = itemSelected as DataDictItem;
                    if (item.IsUsedInReports)
                    {
                        this.txtDataItem.Text = item.Symbol;
                    }

                }
            }
        }


        //Form Button Events
        private void btnCancel_Click(object sender, System.EventArgs e) {
			this.Close ();
        }

        /// <summary>
        /// Checks run in order item, ticker, target, and the first failure shows a message and
        /// returns before any worker starts.
        /// </summary>
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                string tickerList = this.txtTicker.Text.Trim();
                string infoStr = "";

                // validate entries
                tickerList = tickerList.Replace(",", ";");

                this.itemList = this.txtDataItem.Text.Trim();

                // The lookup uses the upper-cased text from the item box; a null result stops the
                // Run with "Invalid Item".
                DataDictItem ddItem = (DataDictItem)VantageData.HTItemsSymbol[this.itemList];
                if (ddItem == null)
                {
                    MessageBox.Show("Invalid Item", "Item Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (tickerList == "")
                {
                    MessageBox.Show("Please enter ticker symbol", "Ticker Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (this.txtTarget.Text.Trim() == "")
                {
                    MessageBox.Show("Please enter Target Cell Address", "Target Cell Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                string adjType = "";
                // TimeBackType 0 gives a "+" sign for the relative period count; any other value
                // gives "-".
                if (ddItem.TimeBackType == 0)
                {
                    adjType = "+";
                }
                else
                {
                    adjType += "-";
                }

                // Example: DateType 2, relative, TimeBackType 0 and 3 periods give
                // "M;+3;;;1;0;0;0;0;0;0;0". In absolute mode the count field is empty and the
                // start and end dates fill the next two fields instead.
                infoStr = GetFrequency(ddItem.DateType) + ";";
                if (this.radRelative.Checked)
                {
                    infoStr = infoStr + adjType + this.numLastPeriod.Value.ToString() + ";;;";
                }
                else
                {
                    infoStr = infoStr + ";" + this.dtStartDate.Value.Date.ToString("MM/dd/yyyy") + ";" + this.dtEndDate.Value.Date.ToString("MM/dd/yyyy") + ";";
                }
                infoStr = infoStr + "1;0;0;0;0;0;0;0";

                // Captured now because ShowReport runs later, after the worker completes.
                this.bOldest = this.radOldest.Checked;
                this.bDownRows = this.radDownRows.Checked;
                this.bHeading = this.chkHeading.Checked;
                this.targetCell = this.txtTarget.Text;

                this.Text = "Add Data Item (Retrieving Data. Please Wait...)";
                // Paired with XL.HideMessage in ResetButtons, which the completion handler, the
                // cancel handler and the catch below all call.
                XL.ShowMessage("Retrieving Data. Please Wait", true);
                bwThread = new BackgroundWorker ();
                bwThread.WorkerSupportsCancellation = true;
                bwThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler (bwThread_RunWorkerCompleted);
                bwThread.DoWork += new DoWorkEventHandler (bwThread_DoWork);

                // The array order (tickers, item, info string) is what bwThread_DoWork reads back
                // as args[0] to args[2].
                bwThread.RunWorkerAsync (new string [] {tickerList, itemList, infoStr});

                // Disabled only after the worker has started, so a failure above leaves Run
                // usable; ResetButtons enables it again.
                btnOk.Enabled = false;
                Cursor.Current = Cursors.Default;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Add Data Item", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ResetButtons ();
                Cursor.Current = Cursors.Default;
            }
		}

        /// <summary>
        /// Shared cleanup for completion, cancellation and errors; calling it more than once is
        /// harmless.
        /// </summary>
        private void ResetButtons()
        {
            XL.HideMessage();
            this.Text = "Add Data Item";
            btnOk.Enabled = true;
            this.txtDataItem.ReadOnly = false;
        }

        private void bwThread_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] args = e.Argument as string[];

            // The worker itself (the sender, not the field, which a later Run replaces) is passed
            // in so the fetch can observe cancellation. The check that follows runs only after the
            // fetch returns, so a cancel request marks the result as cancelled rather than
            // interrupting the call.
            e.Result = VantageData.VantageDB.FetchReportData ((BackgroundWorker)sender, 0, args [0], args [1], args [2]);
            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void XL_WSRequestCancelled(object sender, EventArgs e)
        {
            // bwThread is null until Run is first pressed, and the handler stays subscribed for
            // the life of the form, so a cancel of another request must pass it by.
            if (bwThread != null && bwThread.IsBusy)
            {
                try
                {

                    // Abort executing web service request or download.
                    try
                    {
                        // Any exception from the abort or the cancel request is swallowed so that
                        // ResetButtons in the finally block still runs.
                        VantageData.VantageDB.VantageWebSvc.Abort ();
                        bwThread.CancelAsync ();
                    }
                    catch
                    {
                    }

                }
                finally
                {
                    ResetButtons ();
                }
            }
        }

        /// <summary>
        /// An error takes priority; a cancelled run pastes nothing; otherwise only a non-null
        /// DataSet is passed on to ShowReport.
        /// </summary>
        private void bwThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {

                // Reading e.Result when the worker threw an exception raises that exception again,
                // so the error is shown instead. The finally block still resets the buttons.
                if (e.Error != null)
                    MessageBox.Show(e.Error.Message, "Add Data Item", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (!e.Cancelled)
                {
                    DataSet retSet = e.Result as DataSet;
                    if (retSet != null)
                        this.Invoke(new ShowReport_Delegate (ShowReport), new object [] { retSet });
                }
            }
            finally
            {
                ResetButtons ();
            }
        }

        #region invoked

        /// <summary>
        /// Sorting follows the captured choices. Down rows sorts by date, then ticker; across
        /// columns sorts by ticker, then date. Dates are descending unless Ascending was chosen, so
        /// the default down-rows order is "DateOrder Desc, TickerOrder Asc".
        /// </summary>
        private void ShowReport(System.Data.DataSet dsItemData)
        {
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = XL.Application.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
            string pasteText = "";
            string sortTicker = " TickerOrder Asc";
            string sortDate = " DateOrder Desc";
            string strOrder = "";
            if (this.bOldest) { sortDate = " DateOrder Asc"; }
            if (this.bDownRows) { strOrder = sortDate + ", " + sortTicker; } else { strOrder = sortTicker + ", " + sortDate; }

            if (xlWorksheet != null)
            {
                if (dsItemData != null)
                {
                    DataDictItem ddItem = (DataDictItem)VantageData.HTItemsSymbol[this.itemList];

                    System.Data.DataTable tableForData = dsItemData.Tables[3]; // item data
                    // An empty filter selects every row of the table and applies only the sort.
                    System.Data.DataRow[] dataRows = tableForData.Select("", strOrder);

                    string LastTicker = "";
                    string LastDate = "";
                    string tableRowFormat = "<tr> {0} </tr>";
                    string tableCellFormat = "<td> {0} </td>";
                    string tableCellFormatNumeric = "<td align='right'>{0}</td>";

                    string tableRow = "";
                    string headerRow = ddItem.Name;
                    string headerRows = "";

                    // Decimal items right-align every cell, including the heading cells built from
                    // the same format.
                    if (ddItem.IsDecimalType) { tableCellFormat = tableCellFormatNumeric; }

                    StringBuilder htmlResults = new StringBuilder();
                    int RowCount = 0;
                    int ColumnCount = 0;

                    // Down rows starts a new HTML row at each change of DateInfo. Example: tickers
                    // A and B over three dates give six sorted rows; at the first date change a
                    // heading row of two name cells is written when Heading is on. With the final
                    // row added, RowCount is 4 and ColumnCount is 6, because ColumnCount counts
                    // every data cell.
                    if (this.bDownRows)
                    {
                        for (int i = 0; i < dataRows.Length; i++)
                        {
                            System.Data.DataRow objRow = dataRows[i];
                            if (i==0) {LastDate = objRow ["DateInfo"].ToString ();};
                            if (LastDate != objRow ["DateInfo"].ToString ())
                            {
                                if (this.bHeading && htmlResults.ToString () == "")
                                {
                                    htmlResults.Append (string.Format (tableRowFormat, headerRows));
                                    RowCount++;
                                }
                                htmlResults.Append(string.Format(tableRowFormat, tableRow));
                                RowCount++;
                                tableRow = "";
                            }

                            LastDate = objRow ["DateInfo"].ToString ();
                            tableRow += string.Format (tableCellFormat, objRow ["Formula"].ToString ());
                            ColumnCount++;

                            headerRows += string.Format (tableCellFormat, headerRow);

                            // Covers data that all falls on one date: no date change ever wrote
                            // the heading, so it is written before the single data row.
                            if (this.bHeading && htmlResults.ToString () == "" && i==dataRows.Length-1)
                            {
                                htmlResults.Append (string.Format (tableRowFormat, headerRows));
                                RowCount++;
                            }

                            
                        }
                        htmlResults.Append(string.Format(tableRowFormat, tableRow));
                        RowCount++;

                    }
                    else
                    {
                        // Across columns writes one HTML row per ticker, and with Heading on each
                        // row starts with a cell holding the item name. Example: two tickers with
                        // three dates each give RowCount 2 and ColumnCount 6.
                        for (int i = 0; i < dataRows.Length; i++)
                        {
                            System.Data.DataRow objRow = dataRows[i];
                            if (i == 0) { LastTicker = objRow["Symbol"].ToString(); };
                            if (LastTicker != objRow["Symbol"].ToString())
                            {
                                if (this.bHeading)
                                {
                                    tableRow = string.Format(tableCellFormat, headerRow) + tableRow;
                                }

                                htmlResults.Append(string.Format(tableRowFormat, tableRow));
                                RowCount++;
                                tableRow = "";
                            }
                            tableRow += string.Format(tableCellFormat, objRow["Formula"].ToString());
                            ColumnCount++;

                            LastTicker = objRow["Symbol"].ToString();
                        }
                        if (this.bHeading)
                        {
                            tableRow = string.Format(tableCellFormat, headerRow) + tableRow;
                        }
                        htmlResults.Append(string.Format(tableRowFormat, tableRow));
                        RowCount++;


                    }

                    // The whole result is one HTML table string handed to XL.PasteData.
                    string tempStr = "<table> {0} </table>";
                    pasteText = string.Format(tempStr, htmlResults.ToString());

                    // The target captured when Run was pressed, not the live text box.
                    string target = this.targetCell;
                    // Answering No returns without pasting; the caller's finally block still
                    // resets the buttons.
                    if (XL.SheetHasContents(RowCount, ColumnCount, target))
                        if (MessageBox.Show("Would you like to overwrite existing contents on current sheet?", "Report Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            return;

                    // Both corners are the same address, so the range is the single target cell.
                    Microsoft.Office.Interop.Excel.Range rngTarget = xlWorksheet.get_Range(target, target);
                    rngTarget.Select();
                    XL.PasteData(pasteText);

                }

            }
            else
            {
                // Shown only when the active sheet is not a worksheet; a null DataSet with a
                // worksheet open does nothing.
                MessageBox.Show("Cannot Add Data Item because no Excel Sheet is open", "Add Data Item", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        #endregion

        /// <summary>
        /// Forms shown with ShowDialog are not disposed when they close, hence the explicit
        /// Dispose; a selection made in the lookup overwrites the ticker box.
        /// </summary>
        private void btnTickerSearch_Click(object sender, System.EventArgs e)
        {
            FrmStockLookup objFrmTickerLookup = new FrmStockLookup();
            objFrmTickerLookup.StockSelection = true;
            objFrmTickerLookup.StockSelected += new FrmStockLookup.StockSelected_EventHandler(frmStockLookup_StockSelected);
            objFrmTickerLookup.ShowDialog();
            objFrmTickerLookup.Dispose();
        }

        /// <summary>
        /// Maps 1 to A, 2 to M, 3 to W, 4 to D and 7 to Q; any other value, including 5, 6 and 0,
        /// falls back to D.
        /// </summary>
        private string GetFrequency(int dateType)
        {
            string Frequency = "";

            switch (dateType)
            {
                case 1: Frequency = "A"; break;
                case 2: Frequency = "M"; break;
                case 3: Frequency = "W"; break;
                case 4: Frequency = "D"; break;
                case 7: Frequency = "Q"; break;
                default: Frequency = "D"; break;
            }

            return Frequency;
        }


		#endregion FrmAddIndicator Event Handlers

		#region FrmAddIndicator (Public) Properties

		/// <summary>
		/// Gives callers access to the embedded item list control.
		/// </summary>
		public UsrDataItemList DataItemList
		{
			get {return usrDataItemList;}
		}

		#endregion FrmAddIndicator (Public) Properties


        private void FrmAddDataItem_Closed(object sender, System.EventArgs e)
        {
            XL.SetFocus();

        }

        /// <summary>
        /// Every close is confirmed, including the Close button, which calls Close; answering No
        /// keeps the form open.
        /// </summary>
        private void FrmAddDataItem_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Ask too confirm closing
            DialogResult resYesNo = MessageBox.Show(
                "Are you sure you want to close the Add Data Item Screen?", "Close Add Data Item Screen",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (resYesNo == DialogResult.Yes)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Replaces the ticker box text with whatever the lookup form reports.
        /// </summary>
        private void frmStockLookup_StockSelected(object sender, string selectedSymbols)
        {
            this.txtTicker.Text = selectedSymbols;
        }

        /// <summary>
        /// Refills the target box from XL.ActiveCellAddress, the same source Load uses.
        /// </summary>
        private void btnTargetCell_Click(object sender, System.EventArgs e)
		{
			this.txtTarget.Text = XL.ActiveCellAddress;
		}

        private void btnTargetCell_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            toolTip1.SetToolTip (this.btnTargetCell, "Refresh Target Cell");
        }

        private void btnTickerSearch_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            toolTip1.SetToolTip(this.btnTickerSearch, "Stock Look Up");
        }

        /// <summary>
        /// Used with Invoke in bwThread_RunWorkerCompleted to run ShowReport.
        /// </summary>
        private delegate void ShowReport_Delegate(System.Data.DataSet ds);

    }

	#endregion	
}
