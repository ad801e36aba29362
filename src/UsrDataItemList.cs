/*
 * A WinForms user control that browses the data dictionary items and calcs held in the shared
 * VantageData store and reports the user's choice to its host through events. On Load it builds
 * one tab per subcategory of the root category, then an optional Calcs tab, an All tab and a
 * Search tab. Each tab's Tag holds its list control, and each category tree's Tag holds its
 * Category. Trees are filled the first time their tab is shown, and the bottom combo rebuilds the
 * current category tree by category, flat or by frequency, remembering the choice on the Category.
 * Selections go through ResetItemData and then SetItemData, which fill the description and stats
 * boxes, update SelectedItem and raise ItemChange on a single click or ItemSelected on a double
 * click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using DALNORIA.CalcBuilder.BusinessLogic;
using DALNORIA.Vantage.AddIn.Properties;
using System.Resources;
using DALNORIA.Framework;
using System.Drawing;

namespace DALNORIA.Vantage.AddIn {
	/// <summary>
	/// A user control that hosts items/calcs and their families.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class UsrDataItemList : System.Windows.Forms.UserControl {

		#region EVENTS AND MEMBERS

		/// <summary>
		/// Handler for ItemChange and ItemSelected; itemSelected is the node or row Tag, which can
		/// be a CustomItem or a CategoryFrequencyXRef.
		/// </summary>
		public delegate void ItemChange_EventHandler(object sender, object itemSelected);
		/// <summary>
		/// Handler for CalcRenamed; calcRenamed is the CalcItem after its Name has been updated.
		/// </summary>
		public delegate void CalcRenamed_EventHandler(object sender, object calcRenamed);

		// Indexes for the Image List used in the Treeview
		const int IndexViewByCategory = 0;
		const int IndexViewAll = 1;
		const int IndexViewByFrequency = 2;

		/// <summary>
		/// Positions of the images in imgItems used for tree nodes and search rows; the IndexView
		/// constants above are instead positions in tscmbView's item list (by category, all, by
		/// frequency).
		/// </summary>
		const int IMG_SYSCATEGORY = 0;
		const int IMG_SYSCATEGORYOPEN = 1;
		const int IMG_USERCATEGORY = 2;
		const int IMG_USERCATEGORYOPEN = 3;
		const int IMG_DDITEM = 4;
		const int IMG_DDITEMHISTORY = 5;
		const int IMG_DDITEMFORWARD = 6;
		const int IMG_CALCS = 7;

		// Date type that matches items of every frequency
		const int DATETYPE_ALL = -1;

		// Time back types of data dictionary items
		const int TIMEBACK_FORWARD = 0;
		const int TIMEBACK_HISTORY = 1;

		// Indexes of the search options combo box
		const int SEARCH_CONTAINS = 0;
		const int SEARCH_ANY_WORD = 1;
		const int SEARCH_ALL_WORDS = 2;
		const int SEARCH_BEGINS_WITH = 3;
		const int SEARCH_ENDS_WITH = 4;

		/// <summary>
		/// Key of the root Category in VantageData.HTItemsCategories; its direct subcategories
		/// become the category tabs.
		/// </summary>
		public const int CAT_ROOT = 1;

		private System.Windows.Forms.TabControl tabDataItems;
		private System.Windows.Forms.TreeView tvCalcs;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel pnlViewBy;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabPage tpCalcs;
        private System.Windows.Forms.TabPage tpSearch;
        private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.ImageList imgItems;
		private System.ComponentModel.IContainer components;
		private TabPage tpAll;
		private TreeView tvAll;
		private ListView lstSearch;
		private Button btnStartSearch;
		private ColumnHeader colItemName;
		private ColumnHeader colItemSymbol;
		private TextBox txtSearch;
		private ComboBox cmbSearchOption;
		private TextBox txtStats;
		private ToolStrip tsCalcs;
		private ToolStripButton tsbCalcsNew;
		private ToolStripButton tsbCalcsEdit;
		private ToolStripButton tsbCalcsRename;
		private ToolStripButton tsbCalcsDelete;
		private ToolStrip tsView;
		private ToolStripComboBox tscmbView;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton tsbAddToFavorites;
		private ToolStripButton tsbSearch;
		/// <summary>
		/// One history window shared by every right-click; it is recreated only after it has been
		/// disposed.
		/// </summary>
		private FrmHistoryItem frmHistory;
		/// <summary>
		/// When false, tscmbView_SelectedIndexChanged does not rebuild a tree; it is cleared while
		/// a tab switch syncs the combo to the tab's stored view.
		/// </summary>
		private bool fillTree;
		/// <summary>
		/// Tree of the tab whose category is named "Favorites", set in FillItemList; the favorites
		/// button rebuilds and edits it.
		/// </summary>
		private TreeView tvFavorites;
		#endregion

		/// <summary>
		/// Fired when the user changes the current item.
		/// Fires in response to an item being selected via single-click.
		/// </summary>
		public event ItemChange_EventHandler ItemChange;

		/// <summary>
		/// Fired when the user selects an item from the list. 
		/// Fires in response to an item being selected via double-click.
		/// </summary>
		public event ItemChange_EventHandler ItemSelected;

		/// <summary>
		/// Fired if the calc is renamed.
		/// </summary>
		public event CalcRenamed_EventHandler CalcRenamed;

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Set by SetItemData and by the history window relays, and cleared by ResetItemData before
        /// every new selection.
        /// </summary>
        private CustomItem selItem;

        /// <summary>
        /// Last item that the user had selected either with single- or double-click.
        /// </summary>
        public CustomItem SelectedItem {
            get { return selItem; }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
		/// Constructor.
		/// </summary>
		public UsrDataItemList() {
			// Only builds the controls; the trees are filled in the Load handler, so IsScreens and
			// IsReports must be set before the control loads.
			InitializeComponent();
		}
		#endregion

		protected override void Dispose(bool disposing) {
			// Unsubscribes even when FillItemList never subscribed (IsScreens false); removing a
			// delegate that is not in the invocation list leaves the event unchanged. This keeps
			// the shared data store from calling into a disposed control.
			VantageData.CalcsChangedEventHandler -= new EventHandler(BAData_CalcsChanged);
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out the child controls. The Tag strings set here matter: "CALCS" and
		/// "ALL" on the trees pick the fill method in tabDataItems_SelectedIndexChanged, and "NEW",
		/// "EDIT", "RENAME" and "DELETE" on the calc buttons are dispatched by tsCalcs_ItemClicked.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsrDataItemList));
			this.tabDataItems = new System.Windows.Forms.TabControl();
			this.tpCalcs = new System.Windows.Forms.TabPage();
			this.tvCalcs = new System.Windows.Forms.TreeView();
			this.imgItems = new System.Windows.Forms.ImageList(components);
			this.tsCalcs = new System.Windows.Forms.ToolStrip();
			this.tsbCalcsNew = new System.Windows.Forms.ToolStripButton();
			this.tsbCalcsEdit = new System.Windows.Forms.ToolStripButton();
			this.tsbCalcsRename = new System.Windows.Forms.ToolStripButton();
			this.tsbCalcsDelete = new System.Windows.Forms.ToolStripButton();
			this.tpAll = new System.Windows.Forms.TabPage();
			this.tvAll = new System.Windows.Forms.TreeView();
			this.tpSearch = new System.Windows.Forms.TabPage();
			this.lstSearch = new System.Windows.Forms.ListView();
			this.colItemName = new System.Windows.Forms.ColumnHeader();
			this.colItemSymbol = new System.Windows.Forms.ColumnHeader();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnStartSearch = new System.Windows.Forms.Button();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cmbSearchOption = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.pnlViewBy = new System.Windows.Forms.Panel();
			this.tsView = new System.Windows.Forms.ToolStrip();
			this.tsbAddToFavorites = new System.Windows.Forms.ToolStripButton();
			this.tsbSearch = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tscmbView = new System.Windows.Forms.ToolStripComboBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.txtStats = new System.Windows.Forms.TextBox();
			this.tabDataItems.SuspendLayout();
			this.tpCalcs.SuspendLayout();
			this.tsCalcs.SuspendLayout();
			this.tpAll.SuspendLayout();
			this.tpSearch.SuspendLayout();
			this.panel1.SuspendLayout();
			this.pnlViewBy.SuspendLayout();
			this.tsView.SuspendLayout();
			this.SuspendLayout();
			//
			// tabDataItems
			//
			this.tabDataItems.Controls.Add(this.tpCalcs);
			this.tabDataItems.Controls.Add(this.tpAll);
			this.tabDataItems.Controls.Add(this.tpSearch);
			this.tabDataItems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabDataItems.Location = new System.Drawing.Point(0, 0);
			this.tabDataItems.Multiline = true;
			this.tabDataItems.Name = "tabDataItems";
			this.tabDataItems.SelectedIndex = 0;
			this.tabDataItems.Size = new System.Drawing.Size(256, 291);
			this.tabDataItems.TabIndex = 0;
			this.tabDataItems.SelectedIndexChanged += new System.EventHandler(this.tabDataItems_SelectedIndexChanged);
			//
			// tpCalcs
			//
			this.tpCalcs.BackColor = System.Drawing.Color.Transparent;
			this.tpCalcs.Controls.Add(this.tvCalcs);
			this.tpCalcs.Controls.Add(this.tsCalcs);
			this.tpCalcs.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tpCalcs.Location = new System.Drawing.Point(4, 22);
			this.tpCalcs.Name = "tpCalcs";
			this.tpCalcs.Size = new System.Drawing.Size(248, 265);
			this.tpCalcs.TabIndex = 4;
			this.tpCalcs.Text = "Calcs";
			this.tpCalcs.UseVisualStyleBackColor = true;
			//
			// tvCalcs
			//
			this.tvCalcs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvCalcs.HideSelection = false;
			this.tvCalcs.ImageIndex = 0;
			this.tvCalcs.ImageList = this.imgItems;
			this.tvCalcs.LabelEdit = true;
			this.tvCalcs.Location = new System.Drawing.Point(0, 25);
			this.tvCalcs.Name = "tvCalcs";
			this.tvCalcs.SelectedImageIndex = 0;
			this.tvCalcs.ShowRootLines = false;
			this.tvCalcs.Size = new System.Drawing.Size(248, 240);
			this.tvCalcs.TabIndex = 0;
			this.tvCalcs.Tag = "CALCS";
			this.tvCalcs.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvCalcs_AfterLabelEdit);
			this.tvCalcs.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvCalcs_BeforeLabelEdit);
			//
			// imgItems
			//
			this.imgItems.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgItems.ImageStream"));
			this.imgItems.TransparentColor = System.Drawing.Color.Silver;
			this.imgItems.Images.SetKeyName(0, "");
			this.imgItems.Images.SetKeyName(1, "");
			this.imgItems.Images.SetKeyName(2, "");
			this.imgItems.Images.SetKeyName(3, "");
			this.imgItems.Images.SetKeyName(4, "");
			this.imgItems.Images.SetKeyName(5, "");
			this.imgItems.Images.SetKeyName(6, "");
			this.imgItems.Images.SetKeyName(7, "");
			//
			// tsCalcs
			//
			this.tsCalcs.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsCalcs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																					 this.tsbCalcsNew,
																					 this.tsbCalcsEdit,
																					 this.tsbCalcsRename,
																					 this.tsbCalcsDelete});
			this.tsCalcs.Location = new System.Drawing.Point(0, 0);
			this.tsCalcs.Name = "tsCalcs";
			this.tsCalcs.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.tsCalcs.Size = new System.Drawing.Size(248, 25);
			this.tsCalcs.TabIndex = 2;
			this.tsCalcs.Text = "toolStrip1";
			this.tsCalcs.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsCalcs_ItemClicked);
			//
			// tsbCalcsNew
			//
			this.tsbCalcsNew.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListNew;
			this.tsbCalcsNew.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbCalcsNew.Name = "tsbCalcsNew";
			this.tsbCalcsNew.Size = new System.Drawing.Size(48, 22);
			this.tsbCalcsNew.Tag = "NEW";
			this.tsbCalcsNew.Text = "New";
			this.tsbCalcsNew.ToolTipText = "New Calc";
			//
			// tsbCalcsEdit
			//
			this.tsbCalcsEdit.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListEdit;
			this.tsbCalcsEdit.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbCalcsEdit.Name = "tsbCalcsEdit";
			this.tsbCalcsEdit.Size = new System.Drawing.Size(45, 22);
			this.tsbCalcsEdit.Tag = "EDIT";
			this.tsbCalcsEdit.Text = "Edit";
			this.tsbCalcsEdit.ToolTipText = "Edit Calc";
			//
			// tsbCalcsRename
			//
			this.tsbCalcsRename.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListRename;
			this.tsbCalcsRename.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbCalcsRename.Name = "tsbCalcsRename";
			this.tsbCalcsRename.Size = new System.Drawing.Size(66, 22);
			this.tsbCalcsRename.Tag = "RENAME";
			this.tsbCalcsRename.Text = "Rename";
			this.tsbCalcsRename.ToolTipText = "Rename Calc";
			//
			// tsbCalcsDelete
			//
			this.tsbCalcsDelete.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListDelete;
			this.tsbCalcsDelete.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbCalcsDelete.Name = "tsbCalcsDelete";
			this.tsbCalcsDelete.Size = new System.Drawing.Size(58, 22);
			this.tsbCalcsDelete.Tag = "DELETE";
			this.tsbCalcsDelete.Text = "Delete";
			this.tsbCalcsDelete.ToolTipText = "Delete Calc";
			//
			// tpAll
			//
			this.tpAll.Controls.Add(this.tvAll);
			this.tpAll.Location = new System.Drawing.Point(4, 22);
			this.tpAll.Name = "tpAll";
			this.tpAll.Size = new System.Drawing.Size(248, 291);
			this.tpAll.TabIndex = 9;
			this.tpAll.Text = "All";
			this.tpAll.UseVisualStyleBackColor = true;
			//
			// tvAll
			//
			this.tvAll.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvAll.ImageIndex = 0;
			this.tvAll.ImageList = this.imgItems;
			this.tvAll.Location = new System.Drawing.Point(0, 0);
			this.tvAll.Name = "tvAll";
			this.tvAll.SelectedImageIndex = 0;
			this.tvAll.ShowRootLines = false;
			this.tvAll.Size = new System.Drawing.Size(248, 291);
			this.tvAll.Sorted = true;
			this.tvAll.TabIndex = 0;
			this.tvAll.Tag = "ALL";
			//
			// tpSearch
			//
			this.tpSearch.Controls.Add(this.lstSearch);
			this.tpSearch.Controls.Add(this.panel1);
			this.tpSearch.Location = new System.Drawing.Point(4, 22);
			this.tpSearch.Name = "tpSearch";
			this.tpSearch.Size = new System.Drawing.Size(248, 291);
			this.tpSearch.TabIndex = 8;
			this.tpSearch.Text = "Search";
			this.tpSearch.UseVisualStyleBackColor = true;
			//
			// lstSearch
			//
			this.lstSearch.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.colItemName,
																						this.colItemSymbol});
			this.lstSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstSearch.FullRowSelect = true;
			this.lstSearch.HideSelection = false;
			this.lstSearch.Location = new System.Drawing.Point(0, 80);
			this.lstSearch.MultiSelect = false;
			this.lstSearch.Name = "lstSearch";
			this.lstSearch.ShowItemToolTips = true;
			this.lstSearch.Size = new System.Drawing.Size(248, 211);
			this.lstSearch.SmallImageList = this.imgItems;
			this.lstSearch.TabIndex = 18;
			this.lstSearch.Tag = "SEARCH";
			this.lstSearch.UseCompatibleStateImageBehavior = false;
			this.lstSearch.View = System.Windows.Forms.View.Details;
			this.lstSearch.SelectedIndexChanged += new System.EventHandler(this.lstSearch_SelectedIndexChanged);
			this.lstSearch.DoubleClick += new System.EventHandler(this.lstSearch_DoubleClick);
			//
			// colItemName
			//
			this.colItemName.Text = "Item Name";
			this.colItemName.Width = 200;
			//
			// colItemSymbol
			//
			this.colItemSymbol.Text = "Symbol";
			this.colItemSymbol.Width = 64;
			//
			// panel1
			//
			this.panel1.Controls.Add(this.btnStartSearch);
			this.panel1.Controls.Add(this.txtSearch);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.cmbSearchOption);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(248, 80);
			this.panel1.TabIndex = 19;
			//
			// btnStartSearch
			//
			this.btnStartSearch.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnStartSearch.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.Search;
			this.btnStartSearch.Location = new System.Drawing.Point(216, 48);
			this.btnStartSearch.Name = "btnStartSearch";
			this.btnStartSearch.Size = new System.Drawing.Size(24, 23);
			this.btnStartSearch.TabIndex = 6;
			this.btnStartSearch.Click += new System.EventHandler(this.btnStartSearch_Click);
			//
			// txtSearch
			//
			this.txtSearch.Location = new System.Drawing.Point(88, 15);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(152, 20);
			this.txtSearch.TabIndex = 8;
			this.txtSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSearch_KeyPress);
			//
			// label4
			//
			this.label4.Location = new System.Drawing.Point(24, 48);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 16);
			this.label4.TabIndex = 12;
			this.label4.Text = "Options";
			//
			// cmbSearchOption
			//
			this.cmbSearchOption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSearchOption.Items.AddRange(new object[] {
																 "Contains",
																 "Any words",
																 "All words",
																 "Begins with",
																 "Ends with"});
			this.cmbSearchOption.Location = new System.Drawing.Point(88, 48);
			this.cmbSearchOption.Name = "cmbSearchOption";
			this.cmbSearchOption.Size = new System.Drawing.Size(120, 21);
			this.cmbSearchOption.TabIndex = 11;
			//
			// label5
			//
			this.label5.Location = new System.Drawing.Point(8, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 7;
			this.label5.Text = "Search for";
			//
			// txtDescription
			//
			this.txtDescription.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.txtDescription.Location = new System.Drawing.Point(0, 320);
			this.txtDescription.Multiline = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtDescription.Size = new System.Drawing.Size(256, 48);
			this.txtDescription.TabIndex = 3;
			//
			// pnlViewBy
			//
			this.pnlViewBy.Controls.Add(this.tsView);
			this.pnlViewBy.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlViewBy.Location = new System.Drawing.Point(0, 291);
			this.pnlViewBy.Name = "pnlViewBy";
			this.pnlViewBy.Padding = new System.Windows.Forms.Padding(1, 1, 3, 1);
			this.pnlViewBy.Size = new System.Drawing.Size(256, 26);
			this.pnlViewBy.TabIndex = 1;
			//
			// tsView
			//
			this.tsView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tsView.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																					this.tsbAddToFavorites,
																					this.tsbSearch,
																					this.toolStripSeparator1,
																					this.tscmbView});
			this.tsView.Location = new System.Drawing.Point(1, 1);
			this.tsView.Name = "tsView";
			this.tsView.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.tsView.Size = new System.Drawing.Size(252, 24);
			this.tsView.TabIndex = 8;
			this.tsView.Text = "toolStrip1";
			//
			// tsbAddToFavorites
			//
			this.tsbAddToFavorites.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbAddToFavorites.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.Favorite;
			this.tsbAddToFavorites.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbAddToFavorites.Name = "tsbAddToFavorites";
			this.tsbAddToFavorites.Size = new System.Drawing.Size(23, 21);
			this.tsbAddToFavorites.Text = "Add To Favorites";
			this.tsbAddToFavorites.Click += new System.EventHandler(this.tsbAddToFavorites_Click);
			//
			// tsbSearch
			//
			this.tsbSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbSearch.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.Search;
			this.tsbSearch.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbSearch.Name = "tsbSearch";
			this.tsbSearch.Size = new System.Drawing.Size(23, 21);
			this.tsbSearch.Text = "Go to Search Tab";
			this.tsbSearch.ToolTipText = "Go to Search Tab";
			this.tsbSearch.Click += new System.EventHandler(this.tsbSearch_Click);
			//
			// toolStripSeparator1
			//
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 24);
			//
			// tscmbView
			//
			this.tscmbView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tscmbView.Items.AddRange(new object[] {
														   "View by Category",
														   "View All",
														   "View by Frequency"});
			this.tscmbView.Name = "tscmbView";
			this.tscmbView.Size = new System.Drawing.Size(121, 24);
			this.tscmbView.SelectedIndexChanged += new System.EventHandler(this.tscmbView_SelectedIndexChanged);
			//
			// splitter1
			//
			this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 317);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(256, 3);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			//
			// txtStats
			//
			this.txtStats.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.txtStats.Location = new System.Drawing.Point(0, 368);
			this.txtStats.Multiline = true;
			this.txtStats.Name = "txtStats";
			this.txtStats.ReadOnly = true;
			this.txtStats.Size = new System.Drawing.Size(256, 32);
			this.txtStats.TabIndex = 4;
			//
			// UsrDataItemList
			//
			this.Controls.Add(this.tabDataItems);
			this.Controls.Add(this.pnlViewBy);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtStats);
			this.Name = "UsrDataItemList";
			this.Size = new System.Drawing.Size(256, 400);
			this.Load += new System.EventHandler(this.UsrDataItemList_Load);
			this.tabDataItems.ResumeLayout(false);
			this.tpCalcs.ResumeLayout(false);
			this.tpCalcs.PerformLayout();
			this.tsCalcs.ResumeLayout(false);
			this.tsCalcs.PerformLayout();
			this.tpAll.ResumeLayout(false);
			this.tpSearch.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.pnlViewBy.ResumeLayout(false);
			this.pnlViewBy.PerformLayout();
			this.tsView.ResumeLayout(false);
			this.tsView.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Defaults to true. When set, FillAllTree and FillCategoryNodes drop items whose
        /// IsUsedInScreens is false, and FillItemList wires the right-click history window and calc
        /// change notifications.
        /// </summary>
        private bool bScreens = true;
        /// <summary>
        /// Is this control being used in the context of screens.
        /// </summary>
        public bool IsScreens {
            get { return bScreens; }
            set { bScreens = value; }
        }

        /// <summary>
        /// Defaults to true. When set, items with IsUsedInReports false are dropped and
        /// FillItemList leaves out the Calcs tab. With both flags true, an item must be used in
        /// both screens and reports to be listed.
        /// </summary>
        private bool bReports = true;
        /// <summary>
        /// Is this control being used in the context of Reports.
        /// </summary>
        public bool IsReports {
            get { return bReports; }
            set { bReports = value; }
        }

        #endregion
        #region PRIVATE METHODS

        /// <summary>
        /// Builds the tab set from the root category. Each subcategory gets a tab captioned with
        /// its name plus eight spaces, holding a new tree; the tree's Tag is the Category and the
        /// tab's Tag is the tree. Returns without change when no categories are loaded. The trees
        /// stay empty here; they are filled when their tab is selected or the view combo changes.
        /// </summary>
        private void FillItemList() {
            DateTime TimeBegin = DateTime.Now;

            if( VantageData.HTItemsCategories == null ) return;
            tabDataItems.SuspendLayout();
            Category parentCat = (Category)VantageData.HTItemsCategories[CAT_ROOT];
            int nCountSubCats = 0;
            // Tabs are stored by position, so the array length equals the subcategory count.
            ArrayList subCats = parentCat.ListOfSubCategories;
            TabPage[] CollectionOfTabPage = new TabPage[subCats.Count];
            TabPage tpPage;
            TreeView tv;
            foreach( Category c in subCats ) {
                // The padding is trimmed again by IsCurrentTab and IsFavoritesTab before captions
                // are compared.
                tpPage = new TabPage( c.Name + "        " );
                CollectionOfTabPage[nCountSubCats] = tpPage;
                tpPage.SuspendLayout();
                tv = new TreeView();
                tpPage.Controls.Add( tv );
                tv.Dock = DockStyle.Fill;
                tv.HideSelection = false; /* keep the selected node highlighted when focus changes to another control */
                tv.AfterSelect += new TreeViewEventHandler( tv_AfterSelect );
                tv.DoubleClick += new EventHandler( tv_DoubleClick );
                // Right-click history is wired only in the screens context.
                if (IsScreens) {
                    tv.MouseUp += new MouseEventHandler(OnMouseUp);
                }
                tv.ImageList = imgItems;
                tpPage.Tag = tv;
                nCountSubCats++;
                tv.Tag = c;
                // Found by name, so a subcategory not named exactly "Favorites" leaves tvFavorites
                // null.
                if( c.Name == "Favorites" ) {
                    this.tvFavorites = tv;
                }
                tpPage.ResumeLayout();
            }
            // tvAll's own Tag is the string "ALL", not a Category, so code that casts a tree Tag
            // to Category fails on this tab and falls back to view index 0 or a null category.
            tpAll.Tag = tvAll;

            tvAll.AfterSelect += new TreeViewEventHandler( tv_AfterSelect );
            tvAll.DoubleClick += new EventHandler( tv_DoubleClick );

            // The calc tree gets the same selection handlers as the category trees, so a CalcItem
            // also flows through SetItemData.
            tvCalcs.AfterSelect += new TreeViewEventHandler(tv_AfterSelect);
            tvCalcs.DoubleClick += new EventHandler(tv_DoubleClick);

            if (IsScreens) {
                // Only with this Tag can tabDataItems_SelectedIndexChanged fill the calc tree and
                // report its selection; otherwise the Calcs tab's Tag stays null.
                tpCalcs.Tag = tvCalcs;

                tvAll.MouseUp += new MouseEventHandler(OnMouseUp);
                lstSearch.MouseUp += new MouseEventHandler(OnMouseUp);
                // Pairs with the removal in Dispose; from here on, each calc change announced
                // through this event rebuilds tvCalcs.
                VantageData.CalcsChangedEventHandler += new EventHandler(BAData_CalcsChanged);
            }
            //tabDataItems controls
            tabDataItems.TabPages.Clear();
            // Tab order is the category tabs first, then Calcs outside the reports context, then
            // All and Search, which already exist from InitializeComponent.
            tabDataItems.TabPages.AddRange(CollectionOfTabPage);
            if (!IsReports) {
                tabDataItems.TabPages.Add(tpCalcs);
            }
            tabDataItems.TabPages.AddRange(new TabPage[] { tpAll, tpSearch });
            tabDataItems.ResumeLayout(true);
        }

        /// <summary>
        /// Rebuilds the calc tree from VantageData.HTCalcs, one flat node per CalcItem, tagged with
        /// the item. Sorting is off while nodes are added and turned on once at the end, so the
        /// tree is sorted by name a single time rather than on each insert. BeginUpdate and
        /// EndUpdate hold off repainting meanwhile.
        /// </summary>
        private void FillCalcs() {
            tvCalcs.BeginUpdate();
            tvCalcs.Nodes.Clear();
            {
                CalcItem c;
                TreeNodeCollection tvnC = tvCalcs.Nodes;
                tvnC.Clear();
                tvCalcs.Sorted = false;
                TreeNode tvn = null;
                IDictionaryEnumerator inEn = VantageData.HTCalcs.GetEnumerator();
                while( inEn.MoveNext() ) {
                    // Every value in HTCalcs must be a CalcItem; as yields null for anything else.
                    c = inEn.Value as CalcItem;
                    tvn = tvnC.Add( c.Name );
                    tvn.Tag = c;
                    tvn.ImageIndex = IMG_CALCS;
                    tvn.SelectedImageIndex = IMG_CALCS;
                }
                tvCalcs.Sorted = true;
            }
            tvCalcs.EndUpdate();
        }

        /// <summary>
        /// Subscribed in FillItemList when IsScreens is true; refills the calc tree each time
        /// VantageData raises its calc change event.
        /// </summary>
        private void BAData_CalcsChanged(object sender, System.EventArgs e) {
            FillCalcs();
        }

        /// <summary>
        /// Fills tvAll with every item in VantageData.HTItems as a flat list, subject to the
        /// IsReports and IsScreens filters. A "Loading..." node is added, and Update makes it paint
        /// before BeginUpdate freezes the tree, so the user sees it during the fill; Clear then
        /// removes it. Because tvAll.Sorted is true, nodes come out by name whatever the hashtable
        /// order.
        /// </summary>
        private void FillAllTree() {
            Cursor.Current = Cursors.WaitCursor;
            tvAll.Nodes.Add("Loading...");
            tvAll.Update();
            tvAll.BeginUpdate();
            tvAll.Nodes.Clear();
            {
                DataDictItem item;
                TreeNodeCollection tvnC = tvAll.Nodes;
                tvnC.Clear();
                TreeNode tvn = null;
                IDictionaryEnumerator inEn = VantageData.HTItems.GetEnumerator();

                while( inEn.MoveNext() ) {
                    bool bAddItem = true;
                    item = inEn.Value as DataDictItem;
                    // Example: with both flags true, an item with IsUsedInReports true and
                    // IsUsedInScreens false passes the first test but fails the second and is left
                    // out.
                    if (IsReports && !item.IsUsedInReports) bAddItem = false;
                    if (IsScreens && !item.IsUsedInScreens) bAddItem = false;
                    if (bAddItem) {
                        tvn = tvnC.Add(item.Name);
                        tvn.Tag = item;
                        int imgIndex = GetItemImage(item.TimeBackType);
                        tvn.ImageIndex = imgIndex;
                        tvn.SelectedImageIndex = imgIndex;
                    }
                }
            }
            tvAll.EndUpdate();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Sets the item list with the same item that is passed into it.
        /// </summary>
        /// <param name="item"></param>
        public void SelectItemNode(CustomItem item) {
            // Null, or an item of another type, leaves the selection unchanged. DataDictItems are
            // looked up only in tvAll and CalcItems only in tvCalcs, and a match switches to that
            // tab first. If the tree has not been filled yet, FindNode finds nothing and nothing
            // changes.
            if (item != null) {
                if (item is DataDictItem) {
                    DataDictItem di = item as DataDictItem;
                    TreeNode tnFound = FindNode(item, tvAll.Nodes);
                    if (tnFound != null) {
                        tabDataItems.SelectedTab = tpAll;
                        tvAll.SelectedNode = tnFound;
                    }
                } else if (item is CalcItem) {
                    TreeNode tnFound = FindNode(item, tvCalcs.Nodes);
                    if (tnFound != null) {
                        tabDataItems.SelectedTab = tpCalcs;
                        tvCalcs.SelectedNode = tnFound;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the node whose Tag is the same object as item, by reference and
        /// not by ItemId. Nodes with children are only searched through and never matched
        /// themselves, so a category or frequency node is never returned. Returns the first match,
        /// or null.
        /// </summary>
        private TreeNode FindNode(CustomItem item, TreeNodeCollection treeNodestoSearch) {
            TreeNode rtnValue = null;
            foreach (TreeNode currNode in treeNodestoSearch) {
                if (currNode.Nodes.Count > 0) {
                    rtnValue = FindNode(item, currNode.Nodes);
                    if (rtnValue != null) {
                        break;
                    }
                } else {
                    if (currNode.Tag != null && currNode.Tag == item) {
                        rtnValue = currNode;
                        break;
                    }
                }
            }
            return rtnValue;
        }

        /// <summary>
        /// Rebuilds a category tree for the current tscmbView choice and does nothing when the tree
        /// has no Tag. By frequency, it adds one top node per FrequencyCategory, tagged with it and
        /// holding the category's nodes filtered to that DateType; frequencies with no matching
        /// items get no node. Other views fill the tree directly with DATETYPE_ALL, which matches
        /// every item.
        /// </summary>
        private void FillTree(TreeView tv) {
            if (tv.Tag != null) {
                // as yields null for a Tag that is not a Category, and FillCategoryNodes then adds
                // no nodes.
                Category categoryItem = tv.Tag as Category;

                TreeNodeCollection tvnc = null;
                tv.BeginUpdate();
                // Only View All sorts the tree, since it is the one view whose nodes
                // FillCategoryNodes lays out flat.
                tv.Sorted = (tscmbView.SelectedIndex == IndexViewAll);

                if (tscmbView.SelectedIndex == IndexViewByFrequency) {
                    tv.Nodes.Clear();
                    foreach (FrequencyCategory df in VantageData.ListOfFrequencyCategories) {
                        TreeNode newNode = new TreeNode(df.Name);
                        newNode.Tag = df;
                        tvnc = newNode.Nodes;
                        tvnc.Clear();
                        FillCategoryNodes(tvnc, categoryItem, df.DateType);
                        if (tvnc.Count > 0) {
                            tv.Nodes.Add(newNode);
                        }
                    }
                } else {
                    tvnc = tv.Nodes;
                    tvnc.Clear();
                    FillCategoryNodes(tvnc, categoryItem, DATETYPE_ALL);
                }
                tv.EndUpdate();
            }
        }

        /// <summary>
        /// Recursively adds the nodes under parentCat to nodeCollection. It keeps only items whose
        /// DateType equals dateType (any DateType under DATETYPE_ALL) and that pass the IsReports
        /// and IsScreens filters. Outside View All, each subcategory becomes a node tagged with a
        /// CategoryFrequencyXRef and its contents go beneath it; in View All they go straight into
        /// the same collection, giving a flat list. Errors are shown in a message box, not thrown.
        /// </summary>
        private void FillCategoryNodes(System.Windows.Forms.TreeNodeCollection nodeCollection, Category parentCat, int dateType) {
            try {
                if (VantageData.HTItemsCategories != null && VantageData.HTItemsCategories.Count > 0) {
                    TreeNode currTNode = null;
                    TreeNodeCollection tvNCurr = nodeCollection;
                    if (parentCat != null) {
                        ArrayList List = parentCat.ListOfSubCategories;
                        foreach (Category c in List) {
                            // In View All, tvNCurr stays the caller's collection and currTNode
                            // stays null, so no node is created for c.
                            if (tscmbView.SelectedIndex != IndexViewAll /* don't skip all item */) {
                                currTNode = new TreeNode(c.Name);
                                CategoryFrequencyXRef cfX = new CategoryFrequencyXRef();
                                cfX.Cat = c;
                                cfX.DateType = dateType;
                                currTNode.Tag = cfX;
                                if (c == VantageData.UserFavorites) {
                                    currTNode.ImageIndex = IMG_USERCATEGORY;
                                    currTNode.SelectedImageIndex = IMG_USERCATEGORYOPEN;
                                } else {
                                    currTNode.ImageIndex = IMG_SYSCATEGORY;
                                    currTNode.SelectedImageIndex = IMG_SYSCATEGORYOPEN;
                                }
                                tvNCurr = currTNode.Nodes;
                            }
                            // Categories with neither subcategories nor items are skipped and get
                            // no node.
                            if ((c.ListOfSubCategories != null && c.ListOfSubCategories.Count > 0) ||
                                (c.ListOfItems != null && c.ListOfItems.Count > 0)) {
                                FillCategoryNodes(tvNCurr, c, dateType);
                                if (currTNode != null && tvNCurr.Count > 0) { /* empty category will not be added */
                                    nodeCollection.Add(currTNode);
                                }
                            }
                        }
                        // Items of parentCat follow its subcategories. Each entry in ListOfItems
                        // must be a DataDictItem or null, because foreach casts each one.
                        List = parentCat.ListOfItems;
                        bool bAdd = true;
                        DataDictItem currDDI = null;
                        foreach (DataDictItem g in List) {
                            try {
                                currDDI = g;
                                bAdd = true;
                                if (g == null) {
                                    continue;
                                }
                                // Example: with dateType 3 passed from a frequency node, an item
                                // whose DateType is 4 is dropped; with DATETYPE_ALL (-1) this test
                                // is skipped.
                                if (dateType != DATETYPE_ALL && g.DateType != dateType) {
                                    bAdd = false;
                                }
                                if (IsReports && !g.IsUsedInReports) {
                                    bAdd = false;
                                }
                                if (IsScreens && !g.IsUsedInScreens) {
                                    bAdd = false;
                                }
                                if (bAdd) {
                                    currTNode = nodeCollection.Add(g.Name);
                                    currTNode.Tag = g;
                                    int imgIndex = GetItemImage(g.TimeBackType);
                                    currTNode.ImageIndex = imgIndex;
                                    currTNode.SelectedImageIndex = imgIndex;
                                }
                            } catch (Exception ex) {
                                // A failure on one item is reported, and the loop moves on to the
                                // next item.
                                MessageBox.Show("inner for :" + ex.Message);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Maps a TimeBackType to an image index: TIMEBACK_HISTORY (1) gives 5, TIMEBACK_FORWARD
        /// (0) gives 6, and any other value gives the plain item image 4.
        /// </summary>
        private int GetItemImage(int timeBackType) {
            if (timeBackType == TIMEBACK_HISTORY) {
                return IMG_DDITEMHISTORY;
            } else if (timeBackType == TIMEBACK_FORWARD) {
                return IMG_DDITEMFORWARD;
            } else {
                return IMG_DDITEM;
            }
        }
        #endregion

        /// <summary>
        /// Builds the tabs, then sets the view combo to the selected tab's stored view. Because
        /// fillTree is already true, the combo's SelectedIndexChanged handler, raised when this
        /// changes the index, fills the selected tab's tree. The search option starts at Contains
        /// and the detail boxes start empty.
        /// </summary>
        private void UsrDataItemList_Load( object sender, System.EventArgs e ) {
            // The Search tab's Tag is the results list, so tab code can tell it apart from tree
            // tabs by type.
            tpSearch.Tag = lstSearch;
            fillTree = true;
            FillItemList();
            tscmbView.SelectedIndex = this.CurrentTabViewByIndex;
            cmbSearchOption.SelectedIndex = 0;
            ResetItemData();
        }

        #region EVENT HANDLERS

        /// <summary>
        /// Single-click path: clears the detail boxes and SelectedItem, then SetItemData fills them
        /// from the node's Tag and raises ItemChange.
        /// </summary>
        private void tv_AfterSelect(object sender, TreeViewEventArgs e) {
            ResetItemData();
            if (e.Node != null) {
                SetItemData(e.Node.Tag, /* single clicked */false);
            }
        }

        /// <summary>
        /// Runs before every SetItemData, so a Tag that is not a CustomItem, such as a category
        /// node, leaves SelectedItem null and the boxes empty.
        /// </summary>
        private void ResetItemData() {
            txtDescription.Text = "";
            txtStats.Text = "";
            selItem = null;
            tsbAddToFavorites.Enabled = false;
        }

        /// <summary>
        /// For a CustomItem it sets SelectedItem. A CalcItem shows its formula, while a
        /// DataDictItem shows its description, enables the favorites button and writes two stats
        /// lines. Then, for a CustomItem or CategoryFrequencyXRef, it raises ItemSelected when
        /// selectedEvent is true or ItemChange otherwise, skipping an event with no subscribers.
        /// Any other Tag, such as a FrequencyCategory node, raises nothing.
        /// </summary>
        private void SetItemData(object tagObj, bool selectedEvent) {
            if (tagObj != null) {
                if (tagObj is CustomItem) {
                    selItem = (CustomItem)tagObj;
                    if (selItem is CalcItem) {
                        CalcItem ci = (CalcItem)selItem;
						txtDescription.Text = ci.Formula;

                    } else if (selItem is DataDictItem) {
                        txtDescription.Text = selItem.Description;
                        tsbAddToFavorites.Enabled = true;

                        //Fill stats
                        DataDictItem di = (DataDictItem)selItem;
						string templ1 = "Med: {0} Cnt: {1} ";
						string templ2 = "Max: {0} Min: {1} ";
                        // PadRight takes a total width of 38 minus the value's length. Example: a
                        // Med of 8 characters gives PadRight(30), adding 22 spaces before the
                        // count; a value of 19 or more characters gets no padding.
                        txtStats.Text = String.Format(templ1, di.Med.PadRight(38 - di.Med.Length), di.Cnt) + 
                            Environment.NewLine +
                            String.Format(templ2, di.Max.PadRight(38 - di.Max.Length), di.Min);
                    }
                }
                if (tagObj is CategoryFrequencyXRef || tagObj is CustomItem) {
                    if (selectedEvent) {
                        if (ItemSelected != null) {
                            ItemSelected(this, tagObj);
                        }
                    } else {
                        if (ItemChange != null) {
                            ItemChange(this, tagObj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Double-click path: like tv_AfterSelect, but it reads the tree's current SelectedNode and
        /// raises ItemSelected instead of ItemChange.
        /// </summary>
        private void tv_DoubleClick(object sender, System.EventArgs e) {
            ResetItemData();
            TreeNode tn = ((TreeView)sender).SelectedNode;
            if (tn != null) {
                SetItemData(tn.Tag, true);
            }
        }

        /// <summary>
        /// Event Handler for when the user right-clicks on a tree node to show the historical view of the item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseUp(object sender, MouseEventArgs e) {
            // Any button other than the right one hides the history window, so an ordinary click
            // dismisses it.
            if (e.Button != MouseButtons.Right) {
                HideHistoryWindow();
                return;
            }

            // e.X and e.Y are in the sender's client coordinates, which is what GetNodeAt and
            // GetItemAt expect.
            Point p = new Point(e.X, e.Y);
            object item = null;
            if (sender is TreeView) {
                TreeView tv = (TreeView)sender;
                TreeNode tn;
                tv.PointToClient(p);
                tn = tv.GetNodeAt(p);
                if (tn == null) return;
                // The bounds check limits the history window to right-clicks inside the node's
                // label rectangle; a hit elsewhere returns without action.
                if (tn.Bounds.Contains(p)) {
                    //point inside Treenode bounds; select node and show historical window
                    tv.SelectedNode = tn;
                    item = tn.Tag;
                } else {
                    return;
                }
            } else if (sender is ListView) {
                ListView lstView = (ListView)sender;
                ListViewItem lstVItem;
                lstView.PointToClient(p);
                lstVItem = lstView.GetItemAt(p.X, p.Y);

                if (lstVItem == null) return;
                item = lstVItem.Tag;
            }
            //this makes sure the window displays only data dictionary items that can be backed up
            if (item != null && item is DataDictItem) {
                DataDictItem ddi = item as DataDictItem;
                // Only items with a positive TimeBack open the history window; a DataDictItem with
                // TimeBack 0 hides any open one. Other tags, such as category nodes, leave the
                // window as it is.
                if (ddi.TimeBack > 0) {
                    // The window is created once and reused. Its Owner is the host form, and its
                    // selection events are relayed through this control's own events.
                    if (frmHistory == null || frmHistory.IsDisposed) {
                        frmHistory = new FrmHistoryItem();
                        frmHistory.Owner = this.ParentForm;
                        frmHistory.ItemSelected += new FrmHistoryItem.ItemChange_EventHandler(frmHistory_ItemSelected);
                        frmHistory.ItemChange += new FrmHistoryItem.ItemChange_EventHandler(frmHistory_ItemChange);
                    }
                    // Passes the item to the window before showing it, so the window opens with
                    // this item's data.
                    frmHistory.Refresh(ddi);
                    frmHistory.Show();
                } else {
                    HideHistoryWindow();
                }
            }

        }

        /// <summary>
        /// Hides the historical window, if it exists and is visible.
        /// </summary>
        private void HideHistoryWindow() {
            if (frmHistory != null && frmHistory.Visible) {
                frmHistory.Hide();
            }
        }
		#endregion

		/// <summary>
		/// Jumps to the Search tab; the tab change handler then disables this button there.
		/// </summary>
		private void tsbSearch_Click(object sender, EventArgs e) {
            tabDataItems.SelectedTab = tpSearch;
        }

        /// <summary>
        /// Adds the selected item of the current tab to the user's favorites category, or removes
        /// it when on the Favorites tab. The item comes from the selected tree node or from the
        /// first selected search row. The web service is called first and the local list and tree
        /// change after it. Any exception, including one from having no selection, is shown in an
        /// error box.
        /// </summary>
        private void tsbAddToFavorites_Click(object sender, EventArgs e) {
            try {
                object tabTag = tabDataItems.SelectedTab.Tag;
				CustomItem item = null;
				if(tabTag is TreeView) {
                    item = (CustomItem)((TreeView)tabTag).SelectedNode.Tag;
				} else if (tabTag is ListView) {
					ListView lv = (ListView)tabTag;
					if(lv.SelectedItems.Count > 0) {
						item = (CustomItem)lv.SelectedItems[0].Tag;
					}
				}

                if (IsFavoritesTab()) {
                    VantageData.VantageDB.VantageWebSvc.CategoryDeleteItem(VantageData.UserFavorites.CatId, item.ItemId);
                    VantageData.UserFavorites.ListOfItems.Remove(item);
                    // Removes the node directly instead of rebuilding, so the rest of the
                    // Favorites tree keeps its state.
                    tvFavorites.SelectedNode.Remove();

                } else {
                    bool foundDupl = false;
                    // Duplicates match on both ItemId and runtime type, so a calc and a data item
                    // that share an id can both be added.
                    foreach (CustomItem i in VantageData.UserFavorites.ListOfItems) {
                        if (i.ItemId == item.ItemId && i.GetType() == item.GetType()) {
                            foundDupl = true;
                            break;
                        }
                    }
                    if (!foundDupl) {
						VantageData.VantageDB.VantageWebSvc.CategoryAddItem(VantageData.UserFavorites.CatId, item.ItemId);
						VantageData.UserFavorites.ListOfItems.Add(item);
                        // The favorites tree is rebuilt from the category and its first top node
                        // expanded, which expects the rebuilt tree to have at least one node.
                        FillTree(tvFavorites);
                        tvFavorites.Nodes[0].Expand();
                    } else {
                        MessageBox.Show("Item has already been added to Favorites.", "Duplicate", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }				
			} catch(Exception ex) {
				MessageBox.Show("Error while Adding to Favorites.\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		 }

		/// <summary>
		/// Rebuilds the current tab's tree for the new view and stores the choice on its category.
		/// It is skipped while fillTree is false, which tabDataItems_SelectedIndexChanged uses so
		/// that restoring a tab's stored view does not refill the tree.
		/// </summary>
		private void tscmbView_SelectedIndexChanged(object sender, EventArgs e) {
			if(tabDataItems.SelectedTab.Tag != null && this.fillTree) {
				FillTree(tabDataItems.SelectedTab.Tag as TreeView);
				SetViewByIndexForCategory();
			}
		}

		/// <summary>
        /// Set the current view by index for the seleceted category
        /// </summary>
        private void SetViewByIndexForCategory() {
            // A failed cast, such as on the All or Search tab, is ignored and nothing is stored.
            try {
                Category cat = (Category)((TreeView)tabDataItems.SelectedTab.Tag).Tag;
                if (cat != null) {
                    cat.ViewByIndex = tscmbView.SelectedIndex;
                }
            } catch { }
        }

        /// <summary>
        /// Returns the currently selected category
        /// </summary>
        private Category CurrentTabCategory {
            // Null when the selected tab's Tag is not a TreeView or the tree's Tag is not a
            // Category, for example on the All tab, whose tree Tag is "ALL".
            get {
                Category rtnCat = null;
                try {
                    rtnCat = (Category)((TreeView)tabDataItems.SelectedTab.Tag).Tag;
                } catch { rtnCat = null; }
                return rtnCat;
            }
        }

        /// <summary>
        /// Runs on every tab switch. It hides the view bar on Calcs, disables the search shortcut
        /// on Search, and hides the view combo on All and Search. The combo is set to the tab's
        /// stored view with fillTree false, so no rebuild happens; a tree with no nodes is then
        /// filled once. Last, the detail boxes and SelectedItem are refreshed from the tab's
        /// current selection and ItemChange is raised for it.
        /// </summary>
        private void tabDataItems_SelectedIndexChanged(object sender, EventArgs e) {
            if (tabDataItems.SelectedTab == null) return;
            if (IsCalcsTab()) {
                pnlViewBy.Visible = false;
            } else {
                pnlViewBy.Visible = true;
            }
            tsbSearch.Enabled = !(IsSearchTab());
            tscmbView.Visible = !(IsAllTab() || IsSearchTab());
            // Example: a category tab last viewed by frequency stores 2; switching back sets the
            // combo to 2 without rebuilding, so the tree keeps the nodes it already has.
            this.fillTree = false;
            tscmbView.SelectedIndex = this.CurrentTabViewByIndex;
            this.fillTree = true;


            // The button's icon and tooltip follow the same tab test that tsbAddToFavorites_Click
            // uses to choose between adding and deleting.
            if (IsFavoritesTab()) {
                tsbAddToFavorites.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListDelete;
                tsbAddToFavorites.ToolTipText = "Delete from Favorites";
            } else {
                tsbAddToFavorites.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.Favorite;
                tsbAddToFavorites.ToolTipText = "Add to Favorites";
            }
            {
                object tabTag = tabDataItems.SelectedTab.Tag;
                object item = null;
                TreeNode tn = null;
                if (tabTag != null && tabTag is TreeView) {
                    TreeView tv = (TreeView)tabTag;
                    if (tv.Nodes.Count == 0) {
                        string rootName = "";
                        if (tv.Tag != null) {
                            // The string Tags set in InitializeComponent pick FillAllTree or
                            // FillCalcs; a category tree's Tag goes to FillTree.
                            rootName = tv.Tag.ToString();
                            switch (rootName) {
                                case "ALL":
                                    FillAllTree();
                                    break;
                                case "CALCS":
                                    FillCalcs();
                                    break;
                                default:
                                    FillTree(tv);
                                    break;
                            }
                        }
                    }
                    tn = tv.SelectedNode;
                    if (tn != null) {
                        item = tn.Tag;
                    }
                } else if (IsSearchTab()) {
                    if (this.lstSearch.SelectedItems.Count > 0) {
                        item = this.lstSearch.SelectedItems[0].Tag;
                    }
                }
                ResetItemData();
                SetItemData(item, /* single clicked */false);
            }
        }


        /// <summary>
        /// Compares the trimmed caption exactly and with case, unlike IsCurrentTab, so only a
        /// category named "Favorites" counts.
        /// </summary>
        private bool IsFavoritesTab() {
            string currCaption = tabDataItems.SelectedTab.Text.Trim();
            if (currCaption == "Favorites") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// View mode stored on the selected tab's category, or 0 (View by Category) when the tab
        /// has no category tree, as on All, Search or Calcs.
        /// </summary>
        private int CurrentTabViewByIndex {
            get {
                int index = 0;
                try {
                    Category cat = (Category)((TreeView)tabDataItems.SelectedTab.Tag).Tag;
                    if (cat != null) {
                        index = cat.ViewByIndex;
                    }
                } catch { index = 0; }
                return index;
            }
        }

        /// <summary>
        /// True when the selected tab's tree belongs to a category whose Code is "FS"; a tab
        /// without a category tree gives false through the catch.
        /// </summary>
        private bool IsFinancialStatementsTab() {
            bool rtnValue = false;
            try {
                string currCaption = tabDataItems.SelectedTab.Text.Trim();
                Category cat = (Category)((TreeView)tabDataItems.SelectedTab.Tag).Tag;
                if (cat.Code == "FS") {
                    rtnValue = true;
                }
            } catch { rtnValue = false; }
            return rtnValue;
        }

        private bool IsSearchTab() {
            return this.IsCurrentTab("Search");
        }

        private bool IsAllTab() {
            return this.IsCurrentTab("All");
        }

        private bool IsCalcsTab() {
            return this.IsCurrentTab("Calcs");
        }

        /// <summary>
        /// Compares the trimmed caption without regard to case, so "Search" matches the fixed
        /// Search tab and also any category tab with that name.
        /// </summary>
        private bool IsCurrentTab(string tabCaption) {
            string currCaption = tabDataItems.SelectedTab.Text.Trim();
            if (currCaption.ToUpper() == tabCaption.ToUpper()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Single-click path for search results, mirroring tv_AfterSelect; with nothing selected,
        /// only the reset happens.
        /// </summary>
        private void lstSearch_SelectedIndexChanged(object sender, EventArgs e) {
            ResetItemData();
            if (lstSearch.SelectedItems.Count > 0) {
                SetItemData(lstSearch.SelectedItems[0].Tag, /*single clicked*/ false);
            }
        }

        /// <summary>
        /// A double-click on a result raises ItemSelected for its DataDictItem.
        /// </summary>
        private void lstSearch_DoubleClick(object sender, EventArgs e) {
            ResetItemData();
            if (lstSearch.SelectedItems.Count > 0) {
                SetItemData(lstSearch.SelectedItems[0].Tag, /*double clicked */ true);
            }
        }

        /// <summary>
        /// Relays a choice made in the history window: the item becomes SelectedItem and is passed
        /// on with the window as sender, so the host receives the window rather than this control.
        /// </summary>
        private void frmHistory_ItemSelected(object sender, object itemSelected) {
            selItem = itemSelected as CustomItem;
            ItemSelected(sender, itemSelected);
        }

        private void frmHistory_ItemChange(object sender, object itemSelected) {
            selItem = itemSelected as CustomItem;
            ItemChange(sender, itemSelected);
        }

        /// <summary>
        /// Dispatches on the Tag strings set in InitializeComponent. Rename starts in-place label
        /// editing, which tvCalcs_BeforeLabelEdit and tvCalcs_AfterLabelEdit then handle.
        /// </summary>
        private void tsCalcs_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem.Tag != null) {
                string itemTag = e.ClickedItem.Tag.ToString();
                switch (itemTag) {
                    case "NEW":
                        OnNew();
                        break;
                    case "EDIT":
                        OnEdit();
                        break;
                    case "DELETE":
                        OnDelete();
                        break;
                    case "RENAME":
                        if (tvCalcs.SelectedNode != null) tvCalcs.SelectedNode.BeginEdit();
                        break;
                }
            }
        }

        #region CALC HANDLERS

        /// <summary>
        /// Cancels label editing unless the selected node carries a CalcItem.
        /// </summary>
        private void tvCalcs_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {
            if (this.SelCalc == null) {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// Opens the calc editor modally for a new CalcItem built with fixed starting values, and
        /// disposes the editor once it closes. This method does not refresh the tree itself.
        /// </summary>
        private void OnNew() {
            FrmCalcEditor frm = new FrmCalcEditor();
            frm.Calc = new CalcItem(0, "", "", "", 0, 10, 0, "1", "");
            frm.ShowDialog();
            frm.Dispose();
        }

        /// <summary>
        /// Hands the selected CalcItem to the modal editor; with no calc selected, the user only
        /// gets a prompt.
        /// </summary>
        private void OnEdit() {
            if (IsCalcSelected()) {
                FrmCalcEditor frm = new FrmCalcEditor();
                frm.Calc = SelCalc;
                frm.ShowDialog();
                frm.Dispose();
            }
        }

        /// <summary>
        /// After confirmation, the calc is deleted on the service first. Only on success is it
        /// removed from HTCalcs by ItemId and from HTCalcsSymbol by Symbol, and then
        /// VantageData.CalcsChanged is called. A false result leaves everything as it was, with no
        /// message.
        /// </summary>
        private void OnDelete() {
            if (IsCalcSelected()) {
                string msg = String.Format("Are you sure you want to delete calc {0}?", SelCalc.Name);
                if (MessageBox.Show(msg, "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    if (VantageData.VantageDB.VantageWebSvc.CalcDelete(SelCalc.ItemId)) {
                        VantageData.HTCalcs.Remove(SelCalc.ItemId);
                        VantageData.HTCalcsSymbol.Remove(SelCalc.Symbol);
                        VantageData.CalcsChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// The CalcItem on the selected calc node, or null when no node is selected or its Tag is
        /// not a CalcItem. It is read fresh on each use, so it follows the tree's current
        /// selection.
        /// </summary>
        private CalcItem SelCalc {
            get {
                if (tvCalcs.SelectedNode != null && tvCalcs.SelectedNode.Tag != null) {
                    return tvCalcs.SelectedNode.Tag as CalcItem;
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Tells the user to pick a calc when none is selected; callers act only on true.
        /// </summary>
        private bool IsCalcSelected() {
            if (SelCalc != null) {
                return true;
            } else {
                MessageBox.Show("Please select a Calc", "Select Calc", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

        }

        /// <summary>
        /// Applies an in-place rename. A null Label means the edit ended with no change. The
        /// trimmed text must differ from the current name and must not exactly match any existing
        /// calc's Name; a clash shows an error and cancels the edit, keeping the old label. Errors
        /// are shown, not thrown.
        /// </summary>
        private void tvCalcs_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
            try {
                if (e.Label == null) return;
                string newCalcCaption = e.Label.Trim();
                if (newCalcCaption == this.SelCalc.Name) {
                    return; //No change in the name
                }

                //make sure that the new calc name is not already used in the HashTable
                {
                    CalcItem c;
                    IDictionaryEnumerator inEn = VantageData.HTCalcs.GetEnumerator();
                    bool bFoundDuplCalcName = false;
                    while (inEn.MoveNext()) {
                        c = inEn.Value as CalcItem;
                        // Example: renaming to "Margin" while another calc is named "Margin" is
                        // refused, but "margin" passes this case-sensitive check.
                        if (c.Name == newCalcCaption) {
                            MessageBox.Show("A Calc with the same name already exists. Please specify a different name.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.CancelEdit = true;
                            bFoundDuplCalcName = true;
                            break;
                        }
                    }
                    if (!bFoundDuplCalcName) {
                        // The name changes locally only after the service accepts it; a refusal
                        // cancels the edit. The HTCalcsSymbol entry is removed and added again
                        // under the new name.
                        if (VantageData.VantageDB.VantageWebSvc.CalcRename(SelCalc.ItemId, newCalcCaption)) {
                            VantageData.HTCalcsSymbol.Remove(SelCalc.Name);
                            SelCalc.Name = newCalcCaption;
                            VantageData.HTCalcsSymbol.Add(SelCalc.Name, SelCalc);
                            if (CalcRenamed != null) {
                                CalcRenamed(this, SelCalc);
                            }
                        } else {
                            e.CancelEdit = true;
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
		#region SEARCH HANDLERS

		private void btnStartSearch_Click(object sender, EventArgs e) {
            this.StartSearch();
		}

		/// <summary>
		/// Searches the names of all items in VantageData.HTItems in lowercase, without calcs and
		/// without the IsReports and IsScreens filters, and fills lstSearch with name and symbol
		/// rows. The list is cleared first, so a blank or all-space query leaves it empty. Sorting
		/// is off during the adds and set to ascending at the end, so rows appear in name order.
		/// </summary>
		private void StartSearch() {
			String keyWord = txtSearch.Text;
			String sLower = keyWord.ToLower();
			lstSearch.Items.Clear();

			// The index follows the entry order of cmbSearchOption, matched by the SEARCH_
			// constants.
			int searchCriteria = cmbSearchOption.SelectedIndex;

			//De - Duping keywords
			String sAllWords = sLower.Replace("  "," ");
			String[] sAnyWords = sAllWords.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string itemName = "";
			if(keyWord.Trim() != "") {
				lstSearch.BeginUpdate();
                lstSearch.Sorting = SortOrder.None;

                IDictionaryEnumerator inEn = VantageData.HTItems.GetEnumerator();
                {
                    bool bAdd = false;
                    DataDictItem item;
                    ListViewItem lvItem;
                    while (inEn.MoveNext()) {
                        bAdd = false;
                        item = inEn.Value as DataDictItem;
                        itemName = item.Name.ToLower();
                        switch (searchCriteria) {
                            case SEARCH_CONTAINS:
                                if (itemName.IndexOf(sLower) >= 0) { bAdd = true; }
                                break;
                            case SEARCH_ANY_WORD:
                                foreach (string strTemp in sAnyWords) {
                                    keyWord = strTemp;
                                    if (itemName.IndexOf(keyWord) != -1) {
                                        bAdd = true;
                                        break;
                                    }
                                }
                                break;
                            // bAdd ends true only if every word is found; a missing word resets it
                            // and stops the loop.
                            case SEARCH_ALL_WORDS:
                                foreach (string strTemp in sAnyWords) {
                                    keyWord = strTemp;
                                    if (itemName.IndexOf(keyWord) == -1) {
                                        bAdd = false;
                                        break;
                                    }
                                    bAdd = true;
                                }
                                break;
                            case SEARCH_BEGINS_WITH:
                                if (itemName.StartsWith(sLower)) { bAdd = true; }
                                break;
                            case SEARCH_ENDS_WITH:
                                if (itemName.EndsWith(sLower)) { bAdd = true; }
                                break;
                        }
                        if (bAdd) {
                            lvItem = new ListViewItem(new String[] { item.Name, item.Symbol });
                            lvItem.Tag = item;
                            lstSearch.Items.Add(lvItem);                            
                            int imgIndex = GetItemImage(item.TimeBackType);
                            lvItem.ImageIndex = imgIndex;
                        }//if bAdd
                    }//while MoveNext
                }//block
                lstSearch.Sorting = SortOrder.Ascending;
                lstSearch.EndUpdate();
			}
		}

        /// <summary>
        /// Pressing Enter in the search box runs the same search as the button.
        /// </summary>
        private void txtSearch_KeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '\r') {
				this.StartSearch();
			}
		}
		#endregion
	}
}
