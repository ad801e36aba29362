/*
 * Lists the user calcs held in VantageData.HTCalcs and lets the user create, edit, delete and
 * rename them. Toolbar clicks are routed by each button's Tag string, and double-clicking a row
 * also opens the editor. Creating and editing open FrmCalcEditor as a modal dialog and reload the
 * whole list unless the dialog was cancelled. The SelectedIndexChanged handler keeps selCalc in
 * step with the selected row, and edit, delete and rename all read it. Delete and rename call the
 * web service first, and change the local tables and raise CalcsChanged only when the service
 * returns true.
 */
namespace DALNORIA.Vantage.AddIn
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using DALNORIA.Vantage.AddIn.VantageDBSvc;

	[System.Runtime.InteropServices.ComVisible(false)]
	public class FrmCalcList : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ToolBar tbStockList;
		private System.Windows.Forms.ToolBarButton tbbListNew;
		private System.Windows.Forms.ToolBarButton tbbListEdit;
		private System.Windows.Forms.ToolBarButton tbbListDelete;
		private System.Windows.Forms.ToolBarButton tbbListRename;
		private System.Windows.Forms.ColumnHeader colCalcName;
		private System.Windows.Forms.ColumnHeader colFormula;
		private System.Windows.Forms.ListView lvCalcs;
		private System.Windows.Forms.ImageList imgCalcs;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The CalcItem behind the first selected row, or null when nothing is selected; only
		/// lvCalcs_SelectedIndexChanged assigns it.
		/// </summary>
		private CalcItem selCalc = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public FrmCalcList()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// The list is filled while the form is being built, so it shows HTCalcs as it stands
			// at construction.
			RefreshCalcsList();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCalcList));
			this.tbStockList = new System.Windows.Forms.ToolBar();
			this.tbbListNew = new System.Windows.Forms.ToolBarButton();
			this.tbbListEdit = new System.Windows.Forms.ToolBarButton();
			this.tbbListDelete = new System.Windows.Forms.ToolBarButton();
			this.tbbListRename = new System.Windows.Forms.ToolBarButton();
			this.imgCalcs = new System.Windows.Forms.ImageList(this.components);
			this.lvCalcs = new System.Windows.Forms.ListView();
			this.colCalcName = new System.Windows.Forms.ColumnHeader();
			this.colFormula = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// tbStockList
			// 
			this.tbStockList.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbStockList.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							this.tbbListNew,
																							this.tbbListEdit,
																							this.tbbListDelete,
																							this.tbbListRename});
			this.tbStockList.DropDownArrows = true;
			this.tbStockList.ImageList = this.imgCalcs;
			this.tbStockList.Location = new System.Drawing.Point(0, 0);
			this.tbStockList.Name = "tbStockList";
			this.tbStockList.ShowToolTips = true;
			this.tbStockList.Size = new System.Drawing.Size(640, 28);
			this.tbStockList.TabIndex = 4;
			this.tbStockList.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tbStockList.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbStockList_ButtonClick);
			// 
			// tbbListNew
			// 
			this.tbbListNew.ImageIndex = 0;
			this.tbbListNew.Name = "tbbListNew";
			this.tbbListNew.Tag = "NEW";
			this.tbbListNew.Text = "New";
			// 
			// tbbListEdit
			// 
			this.tbbListEdit.ImageIndex = 1;
			this.tbbListEdit.Name = "tbbListEdit";
			this.tbbListEdit.Tag = "EDIT";
			this.tbbListEdit.Text = "Edit";
			// 
			// tbbListDelete
			// 
			this.tbbListDelete.ImageIndex = 2;
			this.tbbListDelete.Name = "tbbListDelete";
			this.tbbListDelete.Tag = "DELETE";
			this.tbbListDelete.Text = "Delete";
			this.tbbListDelete.ToolTipText = "Delete List";
			// 
			// tbbListRename
			// 
			this.tbbListRename.ImageIndex = 3;
			this.tbbListRename.Name = "tbbListRename";
			this.tbbListRename.Tag = "RENAME";
			this.tbbListRename.Text = "Rename";
			this.tbbListRename.ToolTipText = "Rename List";
			// 
			// imgCalcs
			// 
			this.imgCalcs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgCalcs.ImageStream")));
			this.imgCalcs.TransparentColor = System.Drawing.SystemColors.Control;
			this.imgCalcs.Images.SetKeyName(0, "");
			this.imgCalcs.Images.SetKeyName(1, "");
			this.imgCalcs.Images.SetKeyName(2, "");
			this.imgCalcs.Images.SetKeyName(3, "");
			// 
			// lvCalcs
			// 
			this.lvCalcs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.colCalcName,
																					  this.colFormula});
			this.lvCalcs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvCalcs.HideSelection = false;
			this.lvCalcs.LabelEdit = true;
			this.lvCalcs.Location = new System.Drawing.Point(0, 28);
			this.lvCalcs.Name = "lvCalcs";
			this.lvCalcs.Size = new System.Drawing.Size(640, 705);
			this.lvCalcs.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvCalcs.TabIndex = 6;
			this.lvCalcs.UseCompatibleStateImageBehavior = false;
			this.lvCalcs.View = System.Windows.Forms.View.Details;
			this.lvCalcs.DoubleClick += new System.EventHandler(this.lvCalcs_DoubleClick);
			this.lvCalcs.SelectedIndexChanged += new System.EventHandler(this.lvCalcs_SelectedIndexChanged);
			this.lvCalcs.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvCalcs_AfterLabelEdit);
			// 
			// colCalcName
			// 
			this.colCalcName.Text = "Calc Name";
			this.colCalcName.Width = 128;
			// 
			// colFormula
			// 
			this.colFormula.Text = "Formula";
			this.colFormula.Width = 222;
			// 
			// FrmCalcList
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 733);
			this.Controls.Add(this.lvCalcs);
			this.Controls.Add(this.tbStockList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FrmCalcList";
			this.ShowInTaskbar = false;
			this.Text = "User Calcs";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Handles the ToolbarButton Click event of user control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tbStockList_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The Tag strings set in InitializeComponent select the action; a Tag that matches
			// none of the four cases does nothing.
			string btn = e.Button.Tag.ToString();
			switch (btn)
			{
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
					// This only starts an in-place label edit on the first selected row;
					// lvCalcs_AfterLabelEdit does the actual rename. With no row selected,
					// IsCalcSelected is called only for its prompt.
					if (lvCalcs.SelectedItems.Count > 0)
					{
						lvCalcs.SelectedItems[0].BeginEdit();
					}
					else
					{
						IsCalcSelected();
					}
					break;
			}
		}

		/// <summary>
		/// Loads the user calcs list in a listview control and inserts the
		/// Calcs in the alphabetical order
		/// </summary>
		private void RefreshCalcsList()
		{
			// Time consuming operation.. Show Wait Cursor...
			Cursor curr = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			// BeginUpdate stops redrawing while the list is cleared and refilled, and EndUpdate
			// repaints once at the end.
			lvCalcs.BeginUpdate();
			lvCalcs.Items.Clear();
						
			// Inserting the Calcs based on sort order
			CalcItem calc;
			// Rows are added in hashtable order; the Ascending Sorting set on lvCalcs puts them in
			// name order.
			IDictionaryEnumerator de = VantageData.HTCalcs.GetEnumerator();
			ListViewItem lvItem = null;

			while(de.MoveNext())
			{
				calc = de.Value as CalcItem;
				
				lvItem = new ListViewItem
					(new string[]{calc.Name, calc.Formula});

				// The row keeps the CalcItem object itself, so selection hands back the same
				// instance that HTCalcs holds.
				lvItem.Tag = calc;

				lvCalcs.Items.Add(lvItem);
			}

			lvCalcs.EndUpdate();
			this.Cursor = curr;
		}

		/// <summary>
		/// Rename the Calc
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvCalcs_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			try
			{
				// Label is null when the user cancels the edit.
				if (e.Label == null) return;

				// Trimming first means "  Margin " and "Margin" count as the same name.
				string newName = e.Label.Trim();

				// If user has not changed the anything then return
				if (newName == selCalc.Name)
				{
					return;
				}

				CalcItem cItem;
				IDictionaryEnumerator de = VantageData.HTCalcs.GetEnumerator();
				bool exist = false;
				while(de.MoveNext())
				{
					cItem = de.Value as CalcItem;
					// This is an ordinal, case-sensitive comparison, so "margin" does not clash
					// with "Margin".
					if (cItem.Name == newName)
					{
						MessageBox.Show("A Calc with the same name already exists. Please specify a different name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Cancelling puts the old label back in the row.
						e.CancelEdit = true;
						exist = true;
						break;
					}
				}

				if(!exist)
				{
					// Rename the Calc on the server
					if( VantageData.VantageDB.VantageWebSvc.CalcRename(selCalc.ItemId, newName))
					{
						// Rename the Calc on client; HTCalcsSymbol is keyed by the name
						VantageData.HTCalcsSymbol.Remove(selCalc.Name);
						// The old key is removed while selCalc.Name still holds it. HTCalcs, which
						// delete addresses by ItemId, is not touched.
						selCalc.Name = newName;
						VantageData.HTCalcsSymbol[newName] = selCalc;
						VantageData.CalcsChanged(this);
					}
					else
						e.CancelEdit = true;
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from the web service call, cancels the edit and
				// shows its message.
				e.CancelEdit = true;
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Stores the currently selected Calc
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvCalcs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lvCalcs.SelectedItems.Count > 0)
			{
				selCalc = lvCalcs.SelectedItems[0].Tag as CalcItem;
			}
			else
			{
				selCalc = null;
			}
		}
		
		/// <summary>
		/// Opens the selected Calc for editing
		/// </summary>
		private void lvCalcs_DoubleClick(object sender, System.EventArgs e)
		{
			OnEdit();
		}
		
		/// <summary>
		/// Creates new calculator
		/// </summary>
		private void OnNew()
		{
			FrmCalcEditor frmEdit = new FrmCalcEditor();
			frmEdit.Calc = new CalcItem(0,"","","",0,10,0,"1","");
			DialogResult res = frmEdit.ShowDialog();
			// The result is read before Dispose, because a form shown with ShowDialog is not
			// disposed when it closes.
			frmEdit.Dispose();

			// Any result other than Cancel reloads the whole list from HTCalcs.
			if (res != DialogResult.Cancel)
			{
				// Refresh user calcs
				RefreshCalcsList();
			}
		}

		private void OnEdit()
		{
			
			if (IsCalcSelected())
			{
				FrmCalcEditor frmEdit = new FrmCalcEditor();
				// The editor receives the same CalcItem instance that HTCalcs and the row's Tag
				// refer to.
				frmEdit.Calc = selCalc;
				DialogResult res = frmEdit.ShowDialog();
				frmEdit.Dispose();

				if (res != DialogResult.Cancel)
				{
					// Refresh
					RefreshCalcsList();
				}
			}
		}

		/// <summary>
		/// Deletes the selected calculator
		/// </summary>
		private void OnDelete()
		{
			if (IsCalcSelected())
			{
				if (MessageBox.Show("Are you sure you want to delete the Calc?","Delete",MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// The row and the calc are removed only after the server confirms the delete.
					if( VantageData.VantageDB.VantageWebSvc.CalcDelete(selCalc.ItemId))
					{
						// Delete the selected item
						VantageData.HTCalcs.Remove(selCalc.ItemId);
						VantageData.HTCalcsSymbol.Remove(selCalc.Symbol);
						VantageData.CalcsChanged(this);
						// The first selected row is the one selCalc was read from.
						lvCalcs.SelectedItems[0].Remove();
					}
				}
			}
		}
		
		/// <summary>
		/// Checks whether the Calc is selected
		/// </summary>
		/// <returns>True / False</returns>
		private bool IsCalcSelected()
		{
			// Callers only need to test the return value, because the prompt has already been
			// shown when this returns false.
			if (selCalc != null)
			{
				return true;
			}
			else
			{
				MessageBox.Show("Please select a Calc","Select Calc",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
		}
	}
}
