/*
 * Lists the saved screens held in VantageData.HTScreens in a sortable list view and runs toolbar
 * commands against the selected one. SelectedIndexChanged keeps the selection in selScreen, and
 * Run, Edit, Rename and Delete check it through IsScreenSelected first. Edit fetches the screen's
 * data from the web service and opens a FrmScreenBuilder, which is kept in one field and reused;
 * the builder's NewScreen event reloads the list. Rename and Delete call the web service first and
 * change the name-keyed HTScreens table only when that call returns true. Running disables the Run
 * button until the static RunScreenCompleted event fires.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Web.Services.Protocols;

using DALNORIA.Vantage.ScreenBuilder;

namespace DALNORIA.Vantage.AddIn
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmScreenList : System.Windows.Forms.Form
    {
        private const string stateScreenRun = "Screen Run";

        private System.Windows.Forms.ListView lvScreens;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colDescription;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The ScreenList stored in the selected row's Tag, or null when no row is selected; every
        /// command except New works on it.
        /// </summary>
        private ScreenList selScreen;
        private System.Windows.Forms.ImageList imgScreens;
        /// <summary>
        /// Its SortColumn and Order are changed by column clicks and reset by RefreshScreenList.
        /// </summary>
        private ListViewItemComparer lstItemsComparer;
        /// <summary>
        /// At most one builder is tracked here at a time; it is replaced whenever a different
        /// screen is opened, or set to null before a new one is made.
        /// </summary>
        private FrmScreenBuilder frmScreenBuilder;
        private System.Windows.Forms.ToolStrip tsScreenList;
        private System.Windows.Forms.ToolStripButton tsbScreenRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton tsb;
        private System.Windows.Forms.ToolStripButton tsbScreenRename;
        private System.Windows.Forms.ToolStripButton tsbScreenDelete;
        /// <summary>
        /// Passed to the builder through SetInputStockSymbols each time it is shown.
        /// </summary>
        private string selectedTickers;

        public FrmScreenList()
        {
            InitializeComponent();
            
            // Must be created before RefreshScreenList runs, because that method assigns it as the
            // sorter and sets its fields.
            lstItemsComparer = new ListViewItemComparer();

            RefreshScreenList();
            // A static event: Dispose unsubscribes, so a closed list is not kept alive by it.
            ScreenBuilder.Screen.RunScreenCompleted += new EventHandler(Screen_RunScreenCompleted);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing with a new delegate instance works because delegates compare equal when
                // their target and method match.
                ScreenBuilder.Screen.RunScreenCompleted -= new EventHandler(Screen_RunScreenCompleted);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        ///         
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmScreenList));
            this.lvScreens = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.imgScreens = new System.Windows.Forms.ImageList(this.components);
            this.tsScreenList = new System.Windows.Forms.ToolStrip();
            this.tsbScreenRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.tsb = new System.Windows.Forms.ToolStripButton();
            this.tsbScreenRename = new System.Windows.Forms.ToolStripButton();
            this.tsbScreenDelete = new System.Windows.Forms.ToolStripButton();
            this.tsScreenList.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvScreens
            // 
            this.lvScreens.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colDescription});
            this.lvScreens.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvScreens.Location = new System.Drawing.Point(0, 25);
            this.lvScreens.MultiSelect = false;
            this.lvScreens.Name = "lvScreens";
            this.lvScreens.Size = new System.Drawing.Size(519, 449);
            this.lvScreens.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvScreens.TabIndex = 7;
            this.lvScreens.UseCompatibleStateImageBehavior = false;
            this.lvScreens.View = System.Windows.Forms.View.Details;
            this.lvScreens.DoubleClick += new System.EventHandler(this.lvScreens_DoubleClick);
            this.lvScreens.SelectedIndexChanged += new System.EventHandler(this.lvScreens_SelectedIndexChanged);
            this.lvScreens.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvScreens_ColumnClick);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 168;
            // 
            // colDescription
            // 
            this.colDescription.Text = "Description";
            this.colDescription.Width = 250;
            // 
            // imgScreens
            // 
            this.imgScreens.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgScreens.ImageStream")));
            this.imgScreens.TransparentColor = System.Drawing.Color.Silver;
            this.imgScreens.Images.SetKeyName(0, "");
            this.imgScreens.Images.SetKeyName(1, "");
            this.imgScreens.Images.SetKeyName(2, "");
            this.imgScreens.Images.SetKeyName(3, "");
            this.imgScreens.Images.SetKeyName(4, "");
            // 
            // tsScreenList
            // 
            this.tsScreenList.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsScreenList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbScreenRun,
            this.toolStripSeparator1,
            this.toolStripButton2,
            this.tsb,
            this.tsbScreenRename,
            this.tsbScreenDelete});
            this.tsScreenList.Location = new System.Drawing.Point(0, 0);
            this.tsScreenList.Name = "tsScreenList";
            this.tsScreenList.Size = new System.Drawing.Size(519, 25);
            this.tsScreenList.TabIndex = 8;
            this.tsScreenList.Text = "tsScreenList";
            this.tsScreenList.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsScreenList_ItemClicked);
            // 
            // tsbScreenRun
            // 
            this.tsbScreenRun.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListRun;
            this.tsbScreenRun.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.tsbScreenRun.Name = "tsbScreenRun";
            this.tsbScreenRun.Size = new System.Drawing.Size(46, 22);
            this.tsbScreenRun.Tag = "RUN";
            this.tsbScreenRun.Text = "Run";
            this.tsbScreenRun.ToolTipText = "Run Screen";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListNew;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(48, 22);
            this.toolStripButton2.Tag = "NEW";
            this.toolStripButton2.Text = "New";
            this.toolStripButton2.ToolTipText = "New Screen";
            // 
            // tsb
            // 
            this.tsb.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListEdit;
            this.tsb.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.tsb.Name = "tsb";
            this.tsb.Size = new System.Drawing.Size(45, 22);
            this.tsb.Tag = "EDIT";
            this.tsb.Text = "Edit";
            this.tsb.ToolTipText = "Edit Screen";
            // 
            // tsbScreenRename
            // 
            this.tsbScreenRename.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListRename;
            this.tsbScreenRename.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.tsbScreenRename.Name = "tsbScreenRename";
            this.tsbScreenRename.Size = new System.Drawing.Size(66, 22);
            this.tsbScreenRename.Tag = "RENAME";
            this.tsbScreenRename.Text = "Rename";
            this.tsbScreenRename.ToolTipText = "Rename Screen";
            // 
            // tsbScreenDelete
            // 
            this.tsbScreenDelete.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListDelete;
            this.tsbScreenDelete.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.tsbScreenDelete.Name = "tsbScreenDelete";
            this.tsbScreenDelete.Size = new System.Drawing.Size(58, 22);
            this.tsbScreenDelete.Tag = "DELETE";
            this.tsbScreenDelete.Text = "Delete";
            this.tsbScreenDelete.ToolTipText = "Delete Screen";
            // 
            // FrmScreenList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(519, 474);
            this.Controls.Add(this.lvScreens);
            this.Controls.Add(this.tsScreenList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmScreenList";
            this.ShowInTaskbar = false;
            this.Text = "Screen List";
            this.Closed += new System.EventHandler(this.FrmScreenList_Closed);
            this.tsScreenList.ResumeLayout(false);
            this.tsScreenList.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void tsScreenList_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Buttons are dispatched by their Tag text, not by reference, so a new toolbar button
            // needs a Tag matching one of these cases. Items without a Tag, such as the separator,
            // do nothing.
            if (e.ClickedItem.Tag == null) return;
            // Upper-casing makes the Tag match case-insensitive.
            string pressedButton = e.ClickedItem.Tag.ToString().ToUpper();
            switch (pressedButton)
            {
                case "NEW":
                    this.OnNew();
                    break;
                case "RUN":
                    this.OnRun();
                    break;
                case "EDIT":
                    this.OnEdit();
                    break;
                case "DELETE":
                    this.OnDelete();
                    break;
                case "RENAME":
                    this.OnRename();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds every row from HTScreens. The custom sorter is detached while rows are added
        /// and attached again afterwards, and then the list is sorted once by name ascending. This
        /// also discards any column sort the user had chosen.
        /// </summary>
        public void RefreshScreenList()
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            lvScreens.BeginUpdate();
            lvScreens.Items.Clear();
            lvScreens.ListViewItemSorter = null;
            
            ScreenList scr;
            IDictionaryEnumerator de = VantageData.HTScreens.GetEnumerator();
            ListViewItem lstItem = null;
            while (de.MoveNext())
            {
                scr = de.Value as ScreenList;
                lstItem = new ListViewItem(new string[] { scr.Name, scr.Description });
                // The Tag is what the selection handler reads back into selScreen.
                lstItem.Tag = scr;
                lvScreens.Items.Add(lstItem);
            }

            lvScreens.EndUpdate();
            lvScreens.ListViewItemSorter = lstItemsComparer;
            lstItemsComparer.SortColumn = 0;
            lstItemsComparer.Order = SortOrder.Ascending;
            lvScreens.Sort();
            
            this.Cursor = oldCursor;
        }

        private void lvScreens_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvScreens.SelectedItems.Count > 0)
            {
                this.selScreen = lvScreens.SelectedItems[0].Tag as ScreenList;
            }
            else
            {
                this.selScreen = null;
            }
        }

        private void lvScreens_DoubleClick(object sender, EventArgs e)
        {
            this.OnEdit();
        }

        private void OnNew()
        {
            frmScreenBuilder = null;
            ShowScreenBuilder();
        }

        private void ShowScreenBuilder()
        {
            // An already open builder is reused as it is. Its screen data and title are not
            // replaced, so the second overload makes a new window for a screen the open one
            // does not show.
            if (frmScreenBuilder == null || frmScreenBuilder.IsDisposed)
            {
                frmScreenBuilder = new FrmScreenBuilder();
                frmScreenBuilder.NewScreen += new FrmScreenBuilder.NewScreen_EventHandler(this.frmScreenBuilder_NewScreen);
                XL.SetParent(frmScreenBuilder.Handle);
            }
            if (frmScreenBuilder.CanFocus)
                frmScreenBuilder.Focus();
            // The current tickers are passed on every call, so a reused builder also receives the
            // latest value.
            frmScreenBuilder.SetInputStockSymbols(this.selectedTickers);
            frmScreenBuilder.Show();
            
        }

        /// <summary>
        /// A new builder is made when none is open or when the open one holds a different Screen.
        /// The field is then pointed at the new builder, and the earlier window is left as it is.
        /// If the default title is T, the new title becomes "T -- Name".
        /// </summary>
        private void ShowScreenBuilder(DataSet screenData, ScreenList screenList)
        {
            if (frmScreenBuilder == null || frmScreenBuilder.IsDisposed || frmScreenBuilder.Screen != screenList)
            {
                frmScreenBuilder = new FrmScreenBuilder();
                frmScreenBuilder.ScreenData = screenData;
                frmScreenBuilder.Screen = screenList;
                frmScreenBuilder.Text = string.Format("{0} -- {1}", frmScreenBuilder.Text, screenList.Name);
                frmScreenBuilder.NewScreen += new FrmScreenBuilder.NewScreen_EventHandler(this.frmScreenBuilder_NewScreen);
                XL.SetParent(frmScreenBuilder.Handle);
            }
            if (frmScreenBuilder.CanFocus)
                frmScreenBuilder.Focus();
            frmScreenBuilder.SetInputStockSymbols(this.selectedTickers);
            frmScreenBuilder.Show();
        }

        /// <summary>
        /// Reloads the whole list from HTScreens when the builder raises NewScreen.
        /// </summary>
        private void frmScreenBuilder_NewScreen(object obj)
        {
            this.RefreshScreenList();
        }

        private void ShowErrMsg(string errMsg)
        {
            MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// The Run button stays disabled until RunScreenCompleted re-enables it. Because that event
        /// is static, any run that completes re-enables it.
        /// </summary>
        private void OnRun()
        {
            if (this.IsScreenSelected())
            {
                tsbScreenRun.Enabled = false;
                // run screen
                ScreenBuilder.Screen.RunScreen(VantageUser.UserDetails.UserId, selScreen.ItemId, "", "", "A1");
            }
        }

        private void Screen_RunScreenCompleted(object sender, EventArgs e)
        {
            tsbScreenRun.Enabled = true;
        }

        /// <summary>
        /// Errors from the web service call or from opening the builder are shown in a message box.
        /// </summary>
        private void OnEdit()
        {
            try
            {
                if (this.IsScreenSelected())
                {
                    DataSet data = new DataSet();
                    data = VantageData.VantageDB.VantageWebSvc.GetScreenData(selScreen.ItemId);
                    this.ShowScreenBuilder(data, selScreen);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The name is trimmed and a null description becomes empty before comparing. The duplicate
        /// check is case-sensitive and skips the screen's own current name, so changing only the
        /// description is allowed. If the web service returns false, nothing changes and no message
        /// is shown.
        /// </summary>
        private void OnRename()
        {
            if (this.IsScreenSelected())
            {
                FrmScreenSaveAs frmSaveAs = new FrmScreenSaveAs();
                frmSaveAs.Text = "Rename Screen";
                frmSaveAs.sName = selScreen.Name;
                frmSaveAs.Description = selScreen.Description;
                if (frmSaveAs.ShowDialog() == DialogResult.OK)
                {
                    string description = frmSaveAs.Description;
                    if (description == null)
                        description = "";
                    string name = frmSaveAs.sName.Trim();
                    try
                    {
                        if (name == selScreen.Name && description == selScreen.Description)
                        {
                            // no changes
                            return;
                        }
                        else 
                        {
                            ScreenList scr;
                            IDictionaryEnumerator de = VantageData.HTScreens.GetEnumerator();
                            while (de.MoveNext())
                            {
                                scr = de.Value as ScreenList;
                                if (scr.Name == name && name != selScreen.Name)
                                {
                                    MessageBox.Show("A Screen with the same name already exists. Please specify a different name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    return;                                                
                                }
                            }
                        }

                        // proceed .. no duplicates
                        if (VantageData.VantageDB.VantageWebSvc.ScreenRename(selScreen.ItemId, name, description))
                        {
                            // The entry must be removed under the old name before Name changes,
                            // because HTScreens is keyed by screen name.
                            VantageData.HTScreens.Remove(selScreen.Name);
                            selScreen.Name = name;
                            selScreen.Description = description;
                            // add it to screen list
                            VantageData.HTScreens.Add(selScreen.Name, selScreen);
                            // Rebuilding the list shows the new name and description and puts the
                            // row back in name order.
                            this.RefreshScreenList();                                
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes on the server. Only when the server reports success
        /// are the table entry and the selected row removed, without reloading the list.
        /// </summary>
        private void OnDelete()
        {
            if (this.IsScreenSelected())
            {
                string str = string.Format("Are you sure you want to delete the screen {0}?", selScreen.Name);
                if (MessageBox.Show(str, "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                        == DialogResult.Yes)
                {
                    // delete the screen
                    if (VantageData.VantageDB.VantageWebSvc.ScreenDelete(selScreen.ItemId))
                    {
                        VantageData.HTScreens.Remove(selScreen.Name);
                        // MultiSelect is off, so the first selected row is the one selScreen was
                        // read from.
                        lvScreens.SelectedItems[0].Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a screen is selected; otherwise tells the user to select one and
        /// returns false.
        /// </summary>
        private bool IsScreenSelected()
        {
            if (this.selScreen != null)
                return true;
            else
                MessageBox.Show("Please select a Screen", "Select Screen", MessageBoxButtons.OK, MessageBoxIcon.Information); 
                return false;
        }

        /// <summary>
        /// Clicking the current sort column flips its order; clicking another column sorts by that
        /// column ascending. For example, Name twice gives descending, then Description gives
        /// ascending on column 1.
        /// </summary>
        private void lvScreens_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == lstItemsComparer.SortColumn)
            {
                if (lstItemsComparer.Order == SortOrder.Ascending)
                {
                    lstItemsComparer.Order = SortOrder.Descending;
                }
                else
                {
                    lstItemsComparer.Order = SortOrder.Ascending;
                }
            }
            else
            {
                lstItemsComparer.SortColumn = e.Column;
                lstItemsComparer.Order = SortOrder.Ascending;
            }

            lvScreens.Sort();
        }

        /// <summary>
        /// Setting this does not update an open builder; the value is handed over the next time a
        /// builder is shown.
        /// </summary>
        public string SelectedTickers
        {
            set { this.selectedTickers = value; }
            get { return this.selectedTickers; }
        }

        private void FrmScreenList_Closed(object sender, EventArgs e)
        {
            XL.SetFocus();
        }
    }
}
