using System;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn {
	/// <summary>
	/// The stock lists tree: categories, their sub-lists and their stocks, from the lists loaded at
	/// sign-in.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class UsrStockList : System.Windows.Forms.UserControl {

		public delegate void StockChange_EventHandler(object sender, string symbols);

		// Id of the top stock category
		const int CAT_ROOT = 1;

		private System.Windows.Forms.TreeView tvStocks;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Fired when a list or a stock is selected, with its symbols separated by commas.
		/// </summary>
		public event StockChange_EventHandler StockChange;

		/// <summary>
		/// Fired when a list or a stock is double-clicked, with its symbols separated by commas.
		/// </summary>
		public event StockChange_EventHandler StockSelected;

		public UsrStockList() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.tvStocks = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// tvStocks
			// 
			this.tvStocks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvStocks.HideSelection = false;
			this.tvStocks.Location = new System.Drawing.Point(0, 0);
			this.tvStocks.Name = "tvStocks";
			this.tvStocks.Size = new System.Drawing.Size(304, 340);
			this.tvStocks.TabIndex = 0;
			this.tvStocks.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvStocks_BeforeExpand);
			this.tvStocks.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvStocks_AfterSelect);
			this.tvStocks.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvStocks_NodeMouseDoubleClick);
			// 
			// UsrStockList
			// 
			this.Controls.Add(this.tvStocks);
			this.Name = "UsrStockList";
			this.Size = new System.Drawing.Size(304, 340);
			this.Load += new System.EventHandler(this.UsrStockList_Load);
			this.ResumeLayout(false);
		}

		private void UsrStockList_Load(object sender, EventArgs e) {
			Category top = VantageData.HTStocksCategories[CAT_ROOT] as Category;
			if (top == null) top = VantageData.UserVELTETRALists;
			tvStocks.BeginUpdate();
			tvStocks.Nodes.Clear();
			if (top != null) AddNodes(tvStocks.Nodes, top);
			tvStocks.EndUpdate();
		}

		/// <summary>
		/// Adds the sub-categories and stocks of a category. A category that holds anything gets an
		/// empty child, replaced by its contents when it is first expanded.
		/// </summary>
		private void AddNodes(TreeNodeCollection nodes, Category cat) {
			foreach (Category sub in cat.ListOfSubCategories) {
				TreeNode t = nodes.Add(sub.Name);
				t.Tag = sub;
				if (sub.ListOfSubCategories.Count > 0 || sub.ListOfItems.Count > 0)
					t.Nodes.Add("");
			}
			foreach (StockItem si in cat.ListOfItems) {
				TreeNode t = nodes.Add(si.CompanyName + " (" + si.Symbol + ")");
				t.Tag = si;
			}
		}

		private void tvStocks_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
			Category cat = e.Node.Tag as Category;
			if (cat != null && e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null) {
				e.Node.Nodes.Clear();
				AddNodes(e.Node.Nodes, cat);
			}
		}

		private string GetSymbols(TreeNode node) {
			StockItem si = node.Tag as StockItem;
			if (si != null) return si.Symbol;
			string symbols = "";
			Category cat = node.Tag as Category;
			if (cat != null)
				foreach (StockItem s in cat.ListOfItems)
					symbols += s.Symbol + ",";
			return symbols.TrimEnd(',');
		}

		private void tvStocks_AfterSelect(object sender, TreeViewEventArgs e) {
			string symbols = GetSymbols(e.Node);
			if (symbols != "" && StockChange != null) StockChange(this, symbols);
		}

		private void tvStocks_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
			string symbols = GetSymbols(e.Node);
			if (symbols != "" && StockSelected != null) StockSelected(this, symbols);
		}
	}
}
