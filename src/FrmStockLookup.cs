/*
 * Searches for stock symbols that match typed text, lists the matches in a sortable grid, and
 * raises StockSelected with the symbols the user picks. The Lookup button, which is also the
 * form's AcceptButton, runs LookupTicker. LookupTicker reads the checked radio button's Tag,
 * queries VantageWebSvc.LookUpTicker and fills lstResult from the first returned table. It then
 * sorts the grid through the shared ListViewItemComparer and sets header images with Win32
 * messages. StockSelection must be set before the form loads, because Load reads it to decide
 * whether Select is shown. FrmDataItemsList is a separate tool window that only hosts a
 * UsrDataItemList.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using VantageData;
using DALNORIA.Vantage.Win32;

namespace DALNORIA.Vantage.AddIn
{
    [System.Runtime.InteropServices.ComVisible(false)]
	public class FrmStockLookup : System.Windows.Forms.Form
	{
		/// <summary>
		/// Win32 list-view and header-control message codes and column-format flags, used only by
		/// SetListItemColImage to put a sort image into each column header.
		/// </summary>
		private const uint LVM_GETHEADER = 0x101F;
		private const uint LVM_SETCOLUMN = 0x101A;
		private const uint HDM_SETIMAGELIST = 0x1208;
		private const uint LVCF_FMT = 0x0001;
		private const uint LVCF_IMAGE = 0x0010;
		private const int LVCFMT_IMAGE = 0x0800;
		private const int LVCFMT_BITMAP_ON_RIGHT = 0x1000;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel pnlSearch;
		private System.Windows.Forms.TextBox txtSearch;
		private System.Windows.Forms.ListView lstResult;
		private System.Windows.Forms.Button btnLookup;
		private System.Windows.Forms.ColumnHeader colSymbol;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colType;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton radEndsWith;
		private System.Windows.Forms.RadioButton radContains;
		private System.Windows.Forms.RadioButton radBeginsWith;
		private System.Windows.Forms.GroupBox grpSearchOptions;
		/// <summary>
		/// Holds the checked radio button's Tag value and is passed as the last argument to
		/// LookUpTicker; the designer tags are 0 (Begins with), 1 (Contains) and 2 (Ends with), and
		/// the value is -1 if none is checked.
		/// </summary>
		private int searchOption;
		private System.Windows.Forms.ImageList imgSort;
		private System.Windows.Forms.Panel pnlSelect;
		private System.Windows.Forms.Button btnSelect;
		private System.Windows.Forms.Button btnClose;
		public delegate void StockSelected_EventHandler(object sender, string selectedSymbols);
		public event StockSelected_EventHandler StockSelected;
		/// <summary>
		/// One comparer is shared by row sorting and by SetListItemColImage, so its SortColumn and
		/// Order decide both the row order and which header shows which image.
		/// </summary>
		private ListViewItemComparer lstItemsComparer;

		public FrmStockLookup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.searchOption = 0;
			this.lstItemsComparer = new ListViewItemComparer();
			// Starts false, so the Select button is hidden unless a caller sets StockSelection to
			// true before the form is shown.
			this.stockSelection = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmStockLookup));
            this.lstResult = new System.Windows.Forms.ListView();
            this.colSymbol = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.pnlSearch = new System.Windows.Forms.Panel();
            this.btnLookup = new System.Windows.Forms.Button();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.grpSearchOptions = new System.Windows.Forms.GroupBox();
            this.radEndsWith = new System.Windows.Forms.RadioButton();
            this.radContains = new System.Windows.Forms.RadioButton();
            this.radBeginsWith = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.imgSort = new System.Windows.Forms.ImageList(this.components);
            this.pnlSelect = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.pnlSearch.SuspendLayout();
            this.grpSearchOptions.SuspendLayout();
            this.pnlSelect.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstResult
            // 
            this.lstResult.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.colSymbol,
                                                                                         this.colName,
                                                                                         this.colType});
            this.lstResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstResult.FullRowSelect = true;
            this.lstResult.Location = new System.Drawing.Point(0, 104);
            this.lstResult.Name = "lstResult";
            this.lstResult.Size = new System.Drawing.Size(328, 214);
            this.lstResult.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstResult.TabIndex = 14;
            this.lstResult.UseCompatibleStateImageBehavior = false;
            this.lstResult.View = System.Windows.Forms.View.Details;
            this.lstResult.DoubleClick += new System.EventHandler(this.lstResult_DoubleClick);
            this.lstResult.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstResult_ColumnClick);
            // 
            // colSymbol
            // 
            this.colSymbol.Text = "Symbol";
            this.colSymbol.Width = 80;
            // 
            // colName
            // 
            this.colName.Text = "Company Name";
            this.colName.Width = 155;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 81;
            // 
            // pnlSearch
            // 
            this.pnlSearch.Controls.Add(this.btnLookup);
            this.pnlSearch.Controls.Add(this.txtSearch);
            this.pnlSearch.Controls.Add(this.grpSearchOptions);
            this.pnlSearch.Controls.Add(this.label1);
            this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSearch.Location = new System.Drawing.Point(0, 0);
            this.pnlSearch.Name = "pnlSearch";
            this.pnlSearch.Size = new System.Drawing.Size(328, 104);
            this.pnlSearch.TabIndex = 15;
            // 
            // btnLookup
            // 
            this.btnLookup.Location = new System.Drawing.Point(248, 21);
            this.btnLookup.Name = "btnLookup";
            this.btnLookup.Size = new System.Drawing.Size(64, 23);
            this.btnLookup.TabIndex = 6;
            this.btnLookup.Text = "Lookup";
            this.btnLookup.Click += new System.EventHandler(this.btnLookup_Click);
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new System.Drawing.Point(8, 24);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(232, 20);
            this.txtSearch.TabIndex = 8;
            // 
            // grpSearchOptions
            // 
            this.grpSearchOptions.Controls.Add(this.radEndsWith);
            this.grpSearchOptions.Controls.Add(this.radContains);
            this.grpSearchOptions.Controls.Add(this.radBeginsWith);
            this.grpSearchOptions.Location = new System.Drawing.Point(8, 48);
            this.grpSearchOptions.Name = "grpSearchOptions";
            this.grpSearchOptions.Size = new System.Drawing.Size(304, 48);
            this.grpSearchOptions.TabIndex = 10;
            this.grpSearchOptions.TabStop = false;
            this.grpSearchOptions.Text = "Search Options";
            // 
            // radEndsWith
            // 
            this.radEndsWith.Location = new System.Drawing.Point(200, 16);
            this.radEndsWith.Name = "radEndsWith";
            this.radEndsWith.Size = new System.Drawing.Size(72, 24);
            this.radEndsWith.TabIndex = 2;
            this.radEndsWith.Tag = "2";
            this.radEndsWith.Text = "Ends with";
            // 
            // radContains
            // 
            this.radContains.Location = new System.Drawing.Point(104, 16);
            this.radContains.Name = "radContains";
            this.radContains.Size = new System.Drawing.Size(72, 24);
            this.radContains.TabIndex = 1;
            this.radContains.Tag = "1";
            this.radContains.Text = "Contains";
            // 
            // radBeginsWith
            // 
            this.radBeginsWith.Checked = true;
            this.radBeginsWith.Location = new System.Drawing.Point(8, 16);
            this.radBeginsWith.Name = "radBeginsWith";
            this.radBeginsWith.Size = new System.Drawing.Size(84, 24);
            this.radBeginsWith.TabIndex = 0;
            this.radBeginsWith.TabStop = true;
            this.radBeginsWith.Tag = "0";
            this.radBeginsWith.Text = "Begins with";
            this.radBeginsWith.Click += new System.EventHandler(this.radBeginsWith_Click);
            this.radBeginsWith.CheckedChanged += new System.EventHandler(this.radBeginsWith_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 16);
            this.label1.TabIndex = 7;
            this.label1.Text = "Name";
            // 
            // imgSort
            // 
            this.imgSort.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgSort.ImageStream")));
            this.imgSort.TransparentColor = System.Drawing.SystemColors.Control;
            this.imgSort.Images.SetKeyName(0, "");
            this.imgSort.Images.SetKeyName(1, "");
            this.imgSort.Images.SetKeyName(2, "");
            // 
            // pnlSelect
            // 
            this.pnlSelect.Controls.Add(this.btnClose);
            this.pnlSelect.Controls.Add(this.btnSelect);
            this.pnlSelect.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSelect.Location = new System.Drawing.Point(0, 318);
            this.pnlSelect.Name = "pnlSelect";
            this.pnlSelect.Size = new System.Drawing.Size(328, 40);
            this.pnlSelect.TabIndex = 16;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(178, 8);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(84, 26);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(58, 8);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(84, 26);
            this.btnSelect.TabIndex = 0;
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // FrmStockLookup
            // 
            this.AcceptButton = this.btnLookup;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(328, 358);
            this.Controls.Add(this.lstResult);
            this.Controls.Add(this.pnlSelect);
            this.Controls.Add(this.pnlSearch);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FrmStockLookup";
            this.Text = "Stock Lookup";
            this.Load += new System.EventHandler(this.FrmStockLookup_Load);
            this.pnlSearch.ResumeLayout(false);
            this.pnlSearch.PerformLayout();
            this.grpSearchOptions.ResumeLayout(false);
            this.pnlSelect.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion
		private bool stockSelection;

		public bool StockSelection{
			get{
				return stockSelection;
			}
			set{
				stockSelection = value;
			}
		}

		private void btnLookup_Click(object sender, System.EventArgs e)
		{
			this.LookupTicker();
		}
		
		private void LookupTicker()
		{
			try{
				// Every radio button in grpSearchOptions needs a numeric string Tag; otherwise
				// Convert throws and the catch below shows the error.
				this.searchOption = GetSelectedRadioButton(this.grpSearchOptions);
				DataSet dstResult = VantageData.VantageDB.VantageWebSvc.LookUpTicker(txtSearch.Text, 
					VantageUser.UserDetails.UserId, 1, this.searchOption);				
                DataTable dtResult = dstResult.Tables[0];
                DataRow aRow = null;
				this.lstResult.Items.Clear();
				// The custom sorter is detached while rows are added and reattached afterwards,
				// and every lookup resets sorting to the symbol column ascending, whatever column
				// the user chose before.
				this.lstResult.ListViewItemSorter = null;
				this.lstResult.BeginUpdate();
				for(int i=0;i<dtResult.Rows.Count;i++)
				{
					aRow=dtResult.Rows[i];
                    // The row's symbol, coname and typedescription values become subitems 0, 1 and
                    // 2, matching colSymbol, colName and colType; a DBNull value becomes an empty
                    // string.
                    this.lstResult.Items.Add(new ListViewItem(new string[] { aRow["symbol"].ToString(),
                        aRow["coname"].ToString(),
                        aRow["typedescription"].ToString()}));
				}
				this.lstResult.EndUpdate();
				this.lstResult.ListViewItemSorter= this.lstItemsComparer;
				this.lstItemsComparer.SortColumn = 0;
				this.lstItemsComparer.Order= System.Windows.Forms.SortOrder.Ascending;
				this.lstResult.Sort();
				this.SetListItemColImage();
			}
			catch(Exception err){
				// Any failure, such as the service call, a missing table or a missing column, ends
				// up here, and by then the list may already have been cleared.
				System.Windows.Forms.MessageBox.Show("Error :" + err.Message);
			}
		}

		private void radBeginsWith_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		private void radBeginsWith_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Checks only the direct children of owner and returns the Tag of the first checked
		/// RadioButton, parsed as an int.
		/// </summary>
		public int GetSelectedRadioButton(Control owner)
		{
			foreach(Control con in owner.Controls)
			{
				if (con is RadioButton)
				{
					RadioButton rad = (RadioButton)con; 
					if (rad.Checked)
						return Convert.ToInt32(rad.Tag.ToString());
				}
			}
			return -1;
		}

		/// <summary>
		/// Attaches imgSort to the list's header control, then sets each column's image: 0 for the
		/// sort column when ascending, 1 when descending, and 2 for all other columns or when the
		/// order is None. Example: with column 1 sorted descending, column 1 gets image 1 and
		/// columns 0 and 2 get image 2.
		/// </summary>
		private void SetListItemColImage()
		{
			IntPtr phc;

			phc = DALNORIA.Vantage.Win32.Win32API.SendMessage(this.lstResult.Handle, LVM_GETHEADER, 0, 0);
			DALNORIA.Vantage.Win32.Win32API.SendMessage(phc, (int)HDM_SETIMAGELIST, IntPtr.Zero, this.imgSort.Handle);

			for (int colIndex=0;colIndex<this.lstResult.Columns.Count;colIndex++ )
			{
				DALNORIA.Vantage.Win32.LVCOLUMN lvcol;
				// The mask makes the control read only fmt and iImage; the other fields are zeroed
				// below.
				lvcol.mask = LVCF_FMT | LVCF_IMAGE;
				lvcol.fmt = LVCFMT_IMAGE | LVCFMT_BITMAP_ON_RIGHT;
				if (colIndex==this.lstItemsComparer.SortColumn)
				{
					if (this.lstItemsComparer.Order== System.Windows.Forms.SortOrder.Ascending)
					{
						lvcol.iImage=0;
					}
					else if (this.lstItemsComparer.Order== System.Windows.Forms.SortOrder.Descending)
					{
						lvcol.iImage=1;
					}
					else
					{
						lvcol.iImage=2;
					}
				}
				else
				{
					lvcol.iImage=2;
				}
				lvcol.pszText= IntPtr.Zero;
				lvcol.cchTextMax=0;
				lvcol.cx=0;
				lvcol.iSubItem=0;
				lvcol.iOrder=0;

				DALNORIA.Vantage.Win32.Win32API.SendMessage(this.lstResult.Handle, LVM_SETCOLUMN, (uint)colIndex,ref lvcol);
			}
		}

		/// <summary>
		/// Clicking the current sort column toggles its order, and clicking any other column makes
		/// it the sort column in ascending order. Example: column 0 ascending, click 0 gives
		/// descending, then click 2 gives column 2 ascending.
		/// </summary>
		private void lstResult_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			if (e.Column == this.lstItemsComparer.SortColumn)
			{	
				if (this.lstItemsComparer.Order == System.Windows.Forms.SortOrder.Ascending)
					this.lstItemsComparer.Order = System.Windows.Forms.SortOrder.Descending;
				else
					this.lstItemsComparer.Order = System.Windows.Forms.SortOrder.Ascending;
			}
			else
			{
				this.lstItemsComparer.SortColumn = e.Column;
				this.lstItemsComparer.Order = System.Windows.Forms.SortOrder.Ascending;
			}
			this.lstResult.Sort(); //call the sort method of the listview

			this.SetListItemColImage();
		}

		private void FrmStockLookup_Load(object sender, System.EventArgs e)
		{
			// When selection is off, Close is centered, e.g. (328 - 84) / 2 = 122.
			this.btnSelect.Visible= this.stockSelection;
			if (!this.stockSelection)
			{
				this.btnClose.Left = (this.pnlSelect.Width - this.btnClose.Width)/2;
			}
		}

		private void btnSelect_Click(object sender, System.EventArgs e)
		{
			this.ItemSelected();
		}

		private void lstResult_DoubleClick(object sender, System.EventArgs e)
		{
			this.ItemSelected();
		}

		/// <summary>
		/// Joins the trimmed symbols of all selected rows with commas and removes the trailing
		/// comma, e.g. "ABC,XYZ". With nothing selected it shows an error and raises nothing. The
		/// event fires only when the result is non-empty and a handler is attached, and the form
		/// stays open.
		/// </summary>
		private void ItemSelected()
		{
			string selStockSymbols ="";
			if (this.lstResult.SelectedItems.Count>0)
			{
				foreach(ListViewItem item in this.lstResult.SelectedItems)
				{
					selStockSymbols = selStockSymbols + item.SubItems[0].Text.Trim() + ",";
				}
				selStockSymbols = selStockSymbols.TrimEnd(',');
			}
			else
			{
				MessageBox.Show("Please select stocks from the list before clicking on Select button", "Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			if (selStockSymbols!="" && this.StockSelected!=null)
			{
				this.StockSelected(this,selStockSymbols);
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}

    [System.Runtime.InteropServices.ComVisible(false)]
	public class ListViewItemComparer:IComparer
    {
        private int colToSort;
        private SortOrder sortOrder;
 
        /// <summary>
        /// The column defaults to 0 and the order to None, so Compare reports every pair as equal
        /// until Order is set.
        /// </summary>
        public ListViewItemComparer()
        {
            this.sortOrder = System.Windows.Forms.SortOrder.None;
        }
 
        public ListViewItemComparer(int column,SortOrder orderOfSort)
        {
            this.colToSort = column;
            this.sortOrder = orderOfSort;
        }

        /// <summary>
        /// Compares the SortColumn subitem text of both items with String.Compare and negates the
        /// result for Descending. Each item must have a subitem at that index, or the indexer
        /// throws.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == null || y == null)
                return 0;

				int compareResult;
				compareResult = String.Compare(((ListViewItem)x).SubItems[this.colToSort].Text,((ListViewItem)y).SubItems[this.colToSort].Text);
				if (sortOrder == System.Windows.Forms.SortOrder.Ascending)
				{
					return compareResult; 
				}
				else if (sortOrder == System.Windows.Forms.SortOrder.Descending)
				{
					return -compareResult; 
				}
				else
				{
					return 0;
				}
        }
 
        public int SortColumn{
            set{
                this.colToSort = value;
            }
 
            get{
                return this.colToSort;
            }
        }
 
        public SortOrder Order{
            set{
                this.sortOrder = value;
            }
 
            get{
                return this.sortOrder;
            }
        }
 
    }

    /// <summary>
    /// A sizable tool window whose only content is a UsrDataItemList docked to fill it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmDataItemsList : System.Windows.Forms.Form
    {
        private UsrDataItemList usrDataItemList1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FrmDataItemsList()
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
            this.usrDataItemList1 = new UsrDataItemList();
            this.SuspendLayout();
            // 
            // usrDataItemList1
            // 
            this.usrDataItemList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrDataItemList1.Location = new System.Drawing.Point(0, 0);
            this.usrDataItemList1.Name = "usrDataItemList1";
            this.usrDataItemList1.Size = new System.Drawing.Size(248, 486);
            this.usrDataItemList1.TabIndex = 0;
            // 
            // frmDataItemsList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(248, 486);
            this.Controls.Add(this.usrDataItemList1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "frmDataItemsList";
            this.Text = "Data Items";
            this.ResumeLayout(false);

        }
        #endregion
    }

}
