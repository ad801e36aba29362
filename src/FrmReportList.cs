/*
 * Shows the saved reports from the cached table in VantageData.HTReports as a sortable two-column
 * list, and routes toolbar clicks to run, new, edit, rename and delete actions. Selecting a row
 * stores its ReportList in selReport, which every action reads once IsReportSelected confirms one
 * exists. Edit fetches the report's data from the web service and passes it to a builder window,
 * reused while it holds that report, and that window's NewReport event reloads the list. Rename
 * and delete call the web service first, and update the cache and list only when it returns true.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;


namespace DALNORIA.Vantage.AddIn
{
	/// <summary>
	/// Form to manage list of reports
	/// </summary>
	public class FrmReportList : System.Windows.Forms.Form
	{
		#region Local Variables
		/// <summary>
		/// Holds the ReportList behind the selected row, or null when nothing is selected;
		/// lvReports_SelectedIndexChanged keeps it in step.
		/// </summary>
		private ReportList selReport;
		/// <summary>
		/// Holds the current sort column and direction, shared by RefreshReportList and the
		/// column-click handler.
		/// </summary>
		private ListViewItemComparer lstItemsComparer;
		/// <summary>
		/// The last builder window opened; a new one is made when this is null or disposed, or
		/// when Edit asks for another report than it holds.
		/// </summary>
		private FrmReportBuilder frmReportBuilder;
		#endregion
		#region Controls
		private System.Windows.Forms.ToolStrip tsReportList;
		private System.Windows.Forms.ToolStripButton tsbReportRun;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton tsbReportNew;
		private System.Windows.Forms.ToolStripButton tsbReportEdit;
		private System.Windows.Forms.ToolStripButton tsbReportRename;
		private System.Windows.Forms.ToolStripButton tsbReportDelete;
		private System.Windows.Forms.ListView lvReports;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colDescription;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion
		#region Constructor and Destructor
		public FrmReportList()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		#endregion

		#region Events
		private void FrmReportList_Load(object sender, System.EventArgs e)
		{
			// The comparer must exist before RefreshReportList runs, because that method sets it
			// as the sorter and writes its fields.
			lstItemsComparer = new ListViewItemComparer();
			RefreshReportList();
			// The Run button stays disabled while a report runs; this handler re-enables it when
			// the shared report object signals completion.
			ReportBuilder.Report.RunReportCompleted += new EventHandler(Report_RunReportCompleted);
		}

		private void tsReportList_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			// Tags are upper-cased so that mixed-case tags such as "Run" and upper-case ones such
			// as "RENAME" both match; any other tag does nothing.
			string sTag = e.ClickedItem.Tag.ToString().ToUpper();
			switch (sTag)
			{
				case "NEW":
					OnNew();
					break;
				case "RUN":
					OnRun();
					break;
				case "EDIT":
					OnEdit();
					break;
				case "DELETE":
					OnDelete();
					break;
				case "RENAME":
					OnRename();
					break;
			}
		}

		private void lvReports_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lvReports.SelectedItems.Count > 0)
			{
				// MultiSelect is off, so the first selected item is the only one.
				selReport = lvReports.SelectedItems[0].Tag as ReportList;
			}
			else
			{
				selReport = null;
			}
		}

		private void lvReports_DoubleClick(object sender, System.EventArgs e)
		{
			OnEdit();
		}

		private void ShowReportBuilder()
		{
			if (frmReportBuilder == null || frmReportBuilder.IsDisposed)
			{
				frmReportBuilder = new FrmReportBuilder();
				frmReportBuilder.NewReport += new FrmReportBuilder.NewReport_EventHandler(frmReportBuilder_NewReport);
                //custom office 2007
                XL.SetParent(frmReportBuilder.Handle);
            }

			//Focus or show the report builder
			if (frmReportBuilder.CanFocus) frmReportBuilder.Focus();
			frmReportBuilder.Show();
		}

		private void ShowReportBuilder(DataSet reportData, ReportList reportList)
		{
			// Data, report and title are set only when a new builder is created; one already open
			// on this report is only focused, and one on another report is left open beside it.
			if (frmReportBuilder == null || frmReportBuilder.IsDisposed || frmReportBuilder.Report != reportList)
			{
				frmReportBuilder = new FrmReportBuilder();
				frmReportBuilder.ReportData = reportData;
				frmReportBuilder.Report = reportList;
				frmReportBuilder.Text = string.Format("{0} -- {1}", frmReportBuilder.Text, reportList.Name);
				frmReportBuilder.NewReport += new FrmReportBuilder.NewReport_EventHandler(frmReportBuilder_NewReport);
                //custom office 2007
                XL.SetParent(frmReportBuilder.Handle);
            }

			//Focus or show the report builder
			if (frmReportBuilder.CanFocus) frmReportBuilder.Focus();
			frmReportBuilder.Show();
		}

		private void frmReportBuilder_NewReport(object obj)
		{
			// Reloads the whole list from the cache so that a report saved in the builder appears.
			RefreshReportList();
		}

		private void ShowErrMsg(string errMsg)
		{
			MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);		
		}
		#endregion
		#region methods
		public void RefreshReportList()
		{
			// The caller's cursor is restored after the try, so it comes back even when loading
			// fails and only a message is shown.
			Cursor userCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				lvReports.BeginUpdate();
				lvReports.Items.Clear();
				// The sorter is detached while items are added so the list does not re-sort on
				// every Add; it is attached again afterwards and one Sort runs.
				lvReports.ListViewItemSorter = null;

				ReportList rptDef;
				IDictionaryEnumerator iDE = VantageData.HTReports.GetEnumerator();
				ListViewItem lviItem = null;

				while (iDE.MoveNext())
				{
					rptDef = iDE.Value as ReportList;
					lviItem = new ListViewItem(new string[] {rptDef.Name, 
																rptDef.Description});
					lviItem.Tag = rptDef;
					lvReports.Items.Add(lviItem);
				}
				lvReports.EndUpdate();
				lvReports.ListViewItemSorter = lstItemsComparer;
				// Every refresh resets sorting to Name ascending and drops any column the user
				// picked.
				lstItemsComparer.SortColumn = 0;
				lstItemsComparer.Order = SortOrder.Ascending;
				lvReports.Sort();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			this.Cursor = userCursor;
		}
		private void OnNew()
		{
			// Clearing the reference forces a new, empty builder instead of reusing one that may
			// hold a report being edited.
			frmReportBuilder = null;
			ShowReportBuilder();
		}
		private void OnRun()
		{
			if (IsReportSelected() == true)
			{
                // Re-enabled only by Report_RunReportCompleted, so a second run can't start while
                // one is in progress.
                tsbReportRun.Enabled = false;
                XL.ShowMessage("Retrieving Data. Please Wait", true);
				string activeCell = XL.ActiveCellAddress;

				// The shared report object takes the selected report's settings, always has
				// multi-sheet output off, and places its output at the active cell's address.
				ReportBuilder.Report.BOldest = selReport.BOldest;
				ReportBuilder.Report.BDownRows = selReport.BDownRows;
				ReportBuilder.Report.ReportType = selReport.ReportType;
				ReportBuilder.Report.BMultiSheets = false;
				ReportBuilder.Report.RunReport(selReport.ItemId, "", "", "", activeCell);
			}
		}

		private void Report_RunReportCompleted(object sender, EventArgs e)
		{
			tsbReportRun.Enabled = true;
		}

		private void OnEdit()
		{
			try
			{
				if (IsReportSelected() == true)
				{
					DataSet dsReport = new DataSet();
					// The report data comes from the web service each time, not from the local
					// cache.
					dsReport = VantageData.VantageDB.VantageWebSvc.GetReportData(selReport.ItemId);

					ShowReportBuilder(dsReport, selReport);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		private void OnRename()
		{
			if (IsReportSelected() == true)
			{
				//create save as dialog and set it to rename
				FrmScreenSaveAs frmSave = new FrmScreenSaveAs();
				frmSave.Text = "Rename Report";
				frmSave.sName = selReport.Name;
				frmSave.Description = selReport.Description;
				if (frmSave.ShowDialog() == DialogResult.OK)
				{
					string sDescription = frmSave.Description;
					if(sDescription == null) sDescription = "";
					// Only the name is trimmed; a null description becomes empty, so it compares
					// equal to an empty stored description.
					string sName = frmSave.sName.Trim();
					try
					{
						//no changes, do nothing
						if (sName == selReport.Name && sDescription == selReport.Description)
						{
							// Nothing changed, so no server call is made.
							return;
						}

						//check if report name already exists
						ReportList rptSave;
						// The name comparison is case-sensitive and skips the report's own name,
						// so a change to the description alone passes; renaming "Sales" to "Costs"
						// when "Costs" exists shows the error.
						IDictionaryEnumerator iDE = VantageData.HTReports.GetEnumerator();
						bool bExists = false;

						while (iDE.MoveNext())
						{
							rptSave = iDE.Value as ReportList;
							if (rptSave.Name == sName && sName != selReport.Name)
							{
								ShowErrMsg("A report with the same name already exists. Please specify a different name.");
								bExists = true;
								break;
							}
						}
						//save data
						if (bExists == false)
						{
							//rename report
							if (VantageData.VantageDB.VantageWebSvc.ReportRename(selReport.ItemId, sName, sDescription) == true)
							{
								//update local cache
								VantageData.HTReports.Remove(selReport.Name);
								// The cache is keyed by name, so the entry is removed under the
								// old name before the name changes and added back under the new
								// one.
								selReport.Name = sName;
								selReport.Description = sDescription;
								VantageData.HTReports.Add(selReport.Name, selReport);
								RefreshReportList();
							}
						}

					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}
				}
			}
		}
		private void OnDelete()
		{
			if (IsReportSelected() == true)
			{
				string sMessage = string.Format("Are you sure you want to delete the report {0}?", selReport.Name);
				if  (MessageBox.Show(sMessage, "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// Cache and list change only when the server reports success; a false result
					// leaves both as they were and shows no message.
					if (VantageData.VantageDB.VantageWebSvc.ReportDelete(selReport.ItemId) == true)
					{
						//delete from local cache
						VantageData.HTReports.Remove(selReport.Name);
						//delete from list
						lvReports.SelectedItems[0].Remove();
					}
				}
			}
		}
		private bool IsReportSelected()
		{
			if (selReport != null)
			{
				return true;
			}
			else
			{    //no report selected.

				MessageBox.Show("Please select a report", "Select Report",
								MessageBoxButtons.OK,
								MessageBoxIcon.Information);
				return false;
			}
		}
		private void lvReports_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			//check order - asc or dsc
			if (e.Column == lstItemsComparer.SortColumn)
			{
				// Clicking the current sort column flips its direction, and any other column sorts
				// ascending; for example, with Name ascending, a click on Name gives descending,
				// then a click on Description gives Description ascending.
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
				//sort by the clicked column
				lstItemsComparer.SortColumn = e.Column;
				lstItemsComparer.Order = SortOrder.Ascending;
			}
			//sort listview
			lvReports.Sort();
		}

		private void FrmReportList_Closed(object sender, System.EventArgs e)
		{
			XL.SetFocus();
		}
		#endregion
		#region Dispose
		/// <summary>

		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal; base.Dispose runs in
			// both cases.
			if( disposing )
			{
				ReportBuilder.Report.RunReportCompleted -= new EventHandler(Report_RunReportCompleted);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmReportList));
			this.tsReportList = new System.Windows.Forms.ToolStrip();
			this.tsbReportRun = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbReportNew = new System.Windows.Forms.ToolStripButton();
			this.tsbReportEdit = new System.Windows.Forms.ToolStripButton();
			this.tsbReportRename = new System.Windows.Forms.ToolStripButton();
			this.tsbReportDelete = new System.Windows.Forms.ToolStripButton();
			this.lvReports = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colDescription = new System.Windows.Forms.ColumnHeader();
			this.tsReportList.SuspendLayout();
			this.SuspendLayout();
			// 
			// tsReportList
			// 
			this.tsReportList.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.tsReportList.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsReportList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbReportRun,
            this.toolStripSeparator1,
            this.tsbReportNew,
            this.tsbReportEdit,
            this.tsbReportRename,
            this.tsbReportDelete});
			this.tsReportList.Location = new System.Drawing.Point(0, 0);
			this.tsReportList.Name = "tsReportList";
			this.tsReportList.Size = new System.Drawing.Size(519, 25);
			this.tsReportList.TabIndex = 0;
			this.tsReportList.Text = "Report List";
			this.tsReportList.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsReportList_ItemClicked);
			// 
			// tsbReportRun
			// 
			this.tsbReportRun.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.tsbReportRun.Image = ((System.Drawing.Image)(resources.GetObject("tsbReportRun.Image")));
			this.tsbReportRun.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbReportRun.Name = "tsbReportRun";
			this.tsbReportRun.Size = new System.Drawing.Size(46, 22);
			this.tsbReportRun.Tag = "Run";
			this.tsbReportRun.Text = "Run";
			this.tsbReportRun.ToolTipText = "Run Report";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbReportNew
			// 
			this.tsbReportNew.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.tsbReportNew.Image = ((System.Drawing.Image)(resources.GetObject("tsbReportNew.Image")));
			this.tsbReportNew.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbReportNew.Name = "tsbReportNew";
			this.tsbReportNew.Size = new System.Drawing.Size(48, 22);
			this.tsbReportNew.Tag = "New";
			this.tsbReportNew.Text = "New";
			this.tsbReportNew.ToolTipText = "New Report";
			// 
			// tsbReportEdit
			// 
			this.tsbReportEdit.Image = ((System.Drawing.Image)(resources.GetObject("tsbReportEdit.Image")));
			this.tsbReportEdit.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbReportEdit.Name = "tsbReportEdit";
			this.tsbReportEdit.Size = new System.Drawing.Size(45, 22);
			this.tsbReportEdit.Tag = "Edit";
			this.tsbReportEdit.Text = "Edit";
			this.tsbReportEdit.ToolTipText = "Edit Report";
			// 
			// tsbReportRename
			// 
			this.tsbReportRename.Image = ((System.Drawing.Image)(resources.GetObject("tsbReportRename.Image")));
			this.tsbReportRename.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbReportRename.Name = "tsbReportRename";
			this.tsbReportRename.Size = new System.Drawing.Size(66, 22);
			this.tsbReportRename.Tag = "RENAME";
			this.tsbReportRename.Text = "Rename";
			this.tsbReportRename.ToolTipText = "Rename Report";
			// 
			// tsbReportDelete
			// 
			this.tsbReportDelete.Image = global::DALNORIA.Vantage.AddIn.Properties.Resources.ListDelete;
			this.tsbReportDelete.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tsbReportDelete.Name = "tsbReportDelete";
			this.tsbReportDelete.Size = new System.Drawing.Size(58, 22);
			this.tsbReportDelete.Tag = "DELETE";
			this.tsbReportDelete.Text = "Delete";
			this.tsbReportDelete.ToolTipText = "Delete Report";
			// 
			// lvReports
			// 
			this.lvReports.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colDescription});
			this.lvReports.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvReports.Location = new System.Drawing.Point(0, 25);
			this.lvReports.MultiSelect = false;
			this.lvReports.Name = "lvReports";
			this.lvReports.Size = new System.Drawing.Size(519, 449);
			this.lvReports.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvReports.TabIndex = 1;
			this.lvReports.UseCompatibleStateImageBehavior = false;
			this.lvReports.View = System.Windows.Forms.View.Details;
			this.lvReports.DoubleClick += new System.EventHandler(this.lvReports_DoubleClick);
			this.lvReports.SelectedIndexChanged += new System.EventHandler(this.lvReports_SelectedIndexChanged);
			this.lvReports.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvReports_ColumnClick);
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
			// FrmReportList
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(519, 474);
			this.Controls.Add(this.lvReports);
			this.Controls.Add(this.tsReportList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FrmReportList";
			this.ShowInTaskbar = false;
			this.Text = "Report List";
			this.Load += new System.EventHandler(this.FrmReportList_Load);
			this.Closed += new System.EventHandler(this.FrmReportList_Closed);
			this.tsReportList.ResumeLayout(false);
			this.tsReportList.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
