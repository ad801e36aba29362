/*
 * Lays out a lookup window with a search panel (search text, a list of match options and a Lookup
 * button) above a results list and a read-only description box. All of its behaviour is the layout
 * set in InitializeComponent. The results list starts with fixed rows whose first two strings fill
 * the name and symbol columns.
 */
namespace DALNORIA.Vantage.AddIn
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using DALNORIA.Vantage.AddIn.VantageDBSvc;

	[System.Runtime.InteropServices.ComVisible(false)]
	public class FrmItemLookup : Form
	{
		private ListView lstResult;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private Panel pnlSearch;
		private Button btnLookup;
		private TextBox txtSearch;
		private Label label2;
		private ComboBox cmbType;
		private Label label1;
		private TextBox textBox1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only the controls are built, and cmbType has no index selected, so it starts blank.
		/// </summary>
		public FrmItemLookup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lstResult = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.pnlSearch = new System.Windows.Forms.Panel();
			this.btnLookup = new System.Windows.Forms.Button();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.pnlSearch.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstResult
			// 
			this.lstResult.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader2,
																						this.columnHeader1});
			this.lstResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstResult.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
																					  new System.Windows.Forms.ListViewItem(new string[] {
																																			 "ASSETS, CURRENT ANNUAL- LST REPTD YR",
																																			 "TAST",
																																			 "ASSETS, CURRENT ANNUAL- LST REPTD YR"}, -1),
																					  new System.Windows.Forms.ListViewItem(new string[] {
																																			 "ASSETS, OTHER NON - CURRENT ANNUAL - LST REPTD YR",
																																			 "ONST",
																																			 "ASSETS, OTHER NON - CURRENT ANNUAL - LST REPTD YR"}, -1),
																					  new System.Windows.Forms.ListViewItem(new string[] {
																																			 "ASSETS, CURRENT QRTRLY - Lst Reptd Qtr",
																																			 "TASTQ",
																																			 "ASSETS, CURRENT QRTRLY - Lst Reptd Qtr"}, -1),
																					  new System.Windows.Forms.ListViewItem(new string[] {
																																			 "ASSETS, OTHER NON - CURRENT QTRLY - Lst Reptd Qtr",
																																			 "ONSTQ",
																																			 "ASSETS, OTHER NON - CURRENT QTRLY - Lst Reptd Qtr"}, -1),
																					  new System.Windows.Forms.ListViewItem(new string[] {
																																			 "Assets, Other Non-Current, Year Over Year % Chg - Lst Reptd Qtr",
																																			 "ONSTQY",
																																			 "Assets, Other Non-Current, Year Over Year % Chg - Lst Reptd Qtr"}, -1),
																					  new System.Windows.Forms.ListViewItem(new string[] {
																																			 "Assets, Other Non-Current, Year Over Year % Chg - Lst Reptd Yr",
																																			 "ONSTY",
																																			 "Assets, Other Non-Current, Year Over Year % Chg - Lst Reptd Yr"}, -1)});
			this.lstResult.Location = new System.Drawing.Point(0, 80);
			this.lstResult.Name = "lstResult";
			this.lstResult.Size = new System.Drawing.Size(408, 286);
			this.lstResult.TabIndex = 16;
			this.lstResult.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Item Name";
			this.columnHeader2.Width = 321;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Symbol";
			this.columnHeader1.Width = 64;
			// 
			// pnlSearch
			// 
			this.pnlSearch.Controls.Add(this.btnLookup);
			this.pnlSearch.Controls.Add(this.txtSearch);
			this.pnlSearch.Controls.Add(this.label2);
			this.pnlSearch.Controls.Add(this.cmbType);
			this.pnlSearch.Controls.Add(this.label1);
			this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSearch.Location = new System.Drawing.Point(0, 0);
			this.pnlSearch.Name = "pnlSearch";
			this.pnlSearch.Size = new System.Drawing.Size(408, 80);
			this.pnlSearch.TabIndex = 17;
			// 
			// btnLookup
			// 
			this.btnLookup.Location = new System.Drawing.Point(216, 48);
			this.btnLookup.Name = "btnLookup";
			this.btnLookup.Size = new System.Drawing.Size(64, 23);
			this.btnLookup.TabIndex = 6;
			this.btnLookup.Text = "Lookup";
			// 
			// txtSearch
			// 
			this.txtSearch.Location = new System.Drawing.Point(76, 15);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(212, 20);
			this.txtSearch.TabIndex = 8;
			this.txtSearch.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 12;
			this.label2.Text = "Options";
			// 
			// cmbType
			// 
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.Items.AddRange(new object[] {
														 "Any words",
														 "All words",
														 "Exact phrase",
														 "None of these words",
														 "Begins with",
														 "Ends with"});
			this.cmbType.Location = new System.Drawing.Point(80, 48);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(120, 21);
			this.cmbType.TabIndex = 11;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Search for";
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.textBox1.Location = new System.Drawing.Point(0, 366);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(408, 48);
			this.textBox1.TabIndex = 18;
			this.textBox1.Text = "Description";
			// 
			// FrmItemLookup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 414);
			this.Controls.Add(this.lstResult);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.pnlSearch);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FrmItemLookup";
			this.Text = "Item Lookup";
			this.pnlSearch.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
