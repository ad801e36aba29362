/*
 * Shows a tool window listing one data dictionary item and then one generated history entry per
 * unit of its TimeBack value, and reports the user's choice through two events. Refresh rebuilds
 * the list from a DataDictItem and stores each row's item in its Tag. A selection change raises
 * ItemChange and a double-click raises ItemSelected, both passing that Tag item. When the user
 * closes the window it is hidden rather than disposed, so the same instance can be refreshed and
 * shown again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace DALNORIA.Vantage.AddIn
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmHistoryItem : System.Windows.Forms.Form
    {
        /// <summary>
        /// Raised on a double-click, with the first selected row's DataDictItem as the second
        /// argument.
        /// </summary>
        public event ItemChange_EventHandler ItemSelected;
        /// <summary>
        /// Raised whenever a row becomes selected, with that row's DataDictItem as the second
        /// argument.
        /// </summary>
        public event ItemChange_EventHandler ItemChange;
        public System.Windows.Forms.ListView lstHistory;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.ComponentModel.Container components = null;

        public FrmHistoryItem()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lstHistory = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lstHistory
            // 
            this.lstHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.columnHeader1,
						this.columnHeader2});
            this.lstHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstHistory.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstHistory.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
						new System.Windows.Forms.ListViewItem(new string[] {
																 "No item"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F))});
            this.lstHistory.Location = new System.Drawing.Point(0, 0);
            this.lstHistory.Name = "lstHistory";
            this.lstHistory.Size = new System.Drawing.Size(392, 230);
            this.lstHistory.TabIndex = 0;
            this.lstHistory.View = System.Windows.Forms.View.Details;
            this.lstHistory.DoubleClick += new System.EventHandler(this.lstHistory_DoubleClick);
            this.lstHistory.SelectedIndexChanged += new System.EventHandler(this.lstHistory_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Item Name";
            this.columnHeader1.Width = 265;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Item Symbol";
            this.columnHeader2.Width = 112;
            // 
            // FrmHistoryItem
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(392, 230);
            this.Controls.Add(this.lstHistory);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FrmHistoryItem";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FrmHistoryItem";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmHistoryItem_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Errors while filling are shown in a message box and not passed to the caller; a null
        /// item leaves the list as it was.
        /// </summary>
        public void Refresh(DataDictItem oItem)
        {
            try
            {
                FillHistoryList(oItem);
            }
            catch (Exception e)
            {
                MessageBox.Show("History items refresh error encountered: " + e.Message);
            }
        }

        /// <summary>
        /// Row 0 is the item itself, and rows 1 to |TimeBack| are clones. For example, TimeBack -3
        /// with HistDescIncr 0 adds three rows formatted with "1", "2" and "3", and a Symbol of X
        /// becomes X1, X2 and X3.
        /// </summary>
        private void FillHistoryList(DataDictItem oItem)
        {
            if (oItem == null)
                return;
            this.Text = oItem.Name;
            
            lstHistory.Items.Clear();
            // A fixed en-US TextInfo makes the title-casing below give the same result whatever
            // the thread's current culture is.
            TextInfo mTextInfo = new CultureInfo("en-US", false).TextInfo;
            string descFormat = oItem.HistDescription;
            ListViewItem listitem = lstHistory.Items.Add(new ListViewItem(new string[] { oItem.Name, oItem.Symbol }));
            listitem.Tag = oItem;

            // Math.Abs makes a negative TimeBack count periods the same way as a positive one;
            // zero adds only the item's own row.
            int maxHistory = Math.Abs(oItem.TimeBack);
            for (int i = 1; i <= maxHistory; i++)
            {
                // clone data dict item
                DataDictItem item = new DataDictItem(oItem);
                // The placeholder gets i + HistDescIncr, so an increment of 2 numbers the rows 3,
                // 4, 5. A format that uses an index above {0} throws, and Refresh catches it.
                item.Name = string.Format(descFormat, (i + oItem.HistDescIncr).ToString());
                // When the shown number is 1, plural unit words are made singular. Replace is
                // case-sensitive, so this runs before the casing below changes the text.
                if (i + oItem.HistDescIncr == 1)
                {
                    item.Name = item.Name.Replace("Qtrs", "Qtr");
                    item.Name = item.Name.Replace("Wks","Wk");
                    item.Name = item.Name.Replace("Mths", "Mth");
                    item.Name = item.Name.Replace("Yrs", "Yr");
                    item.Name = item.Name.Replace("Days", "Day");
                }
                
                // Lowering the text first is needed because ToTitleCase leaves words that are
                // entirely upper case unchanged.
                item.Name = mTextInfo.ToTitleCase(mTextInfo.ToLower(item.Name));
                // The symbol suffix uses i alone, without HistDescIncr, so symbols always run 1,
                // 2, 3 even when the names start higher.
                item.Symbol = item.Symbol + i.ToString();
                // A clone has TimeBack 0, so refreshing with a history row lists only that row.
                item.TimeBack = 0;
                listitem = lstHistory.Items.Add(new ListViewItem(new string[] { item.Name, item.Symbol }));
                listitem.Tag = item;
            }
        }

        private void FrmHistoryItem_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // The user closing it only hides the window so it can be reused. The instance is
            // never disposed by the user closing it; an exit or shutdown closes it.
            if (e.CloseReason != CloseReason.UserClosing) return;
            this.Hide();
            e.Cancel = true;
        }

        private void lstHistory_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                if (lstHistory.SelectedItems.Count > 0)
                {
                    DataDictItem item = lstHistory.SelectedItems[0].Tag as DataDictItem;
                    if (item != null)
                    {
                        // change active item
                        this.ItemSelected(this, item);
                    }
                }
            }
            catch
            {}
        }

        private void lstHistory_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lstHistory.SelectedItems.Count > 0)
                {
                    DataDictItem item = lstHistory.SelectedItems[0].Tag as DataDictItem;
                    if (item != null)
                    {
                        this.ItemChange(this, item);
                    }
                }
            }
            catch
            {}               
        }

       
        /// <summary>
        /// Nested in the form, so subscribers name it FrmHistoryItem.ItemChange_EventHandler. The
        /// second argument is typed object and must be cast back to DataDictItem.
        /// </summary>
        public delegate void ItemChange_EventHandler(object sender, object itemSelected);
    }
}
