/*
 * Shows the .xlt files in XL.TemplatesPath as a tree and creates a new workbook from the chosen
 * one. Load fills the nodes, storing each file name in the node's Tag. Double-click and the Open
 * button both call OpenTemplate, which reads that Tag and joins it to the same folder path.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Office.Interop.Excel;

namespace DALNORIA.Vantage.AddIn
{
	/// <summary>
	/// Lists the templates and opens the selected one.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class FrmTemplateList : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView tvTemplateList;
		private System.Windows.Forms.Button btnOpen;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmTemplateList()
		{
			InitializeComponent();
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
			this.tvTemplateList = new System.Windows.Forms.TreeView();
			this.btnOpen = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnClose = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvTemplateList
			// 
			this.tvTemplateList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvTemplateList.HideSelection = false;
			this.tvTemplateList.ImageIndex = -1;
			this.tvTemplateList.Location = new System.Drawing.Point(0, 0);
			this.tvTemplateList.Name = "tvTemplateList";
			this.tvTemplateList.SelectedImageIndex = -1;
			this.tvTemplateList.ShowRootLines = false;
			this.tvTemplateList.Size = new System.Drawing.Size(192, 222);
			this.tvTemplateList.TabIndex = 1;
			this.tvTemplateList.DoubleClick += new System.EventHandler(this.tvTemplateList_DoubleClick);
			// 
			// btnOpen
			// 
			this.btnOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOpen.Location = new System.Drawing.Point(16, 7);
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.Size = new System.Drawing.Size(64, 23);
			this.btnOpen.TabIndex = 2;
			this.btnOpen.Text = "Open";
			this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnClose);
			this.panel1.Controls.Add(this.btnOpen);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 222);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(192, 32);
			this.panel1.TabIndex = 3;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(112, 7);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(64, 23);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FrmTemplateList
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(192, 254);
			this.Controls.Add(this.tvTemplateList);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FrmTemplateList";
			this.ShowInTaskbar = false;
			this.Text = "Templates";
			this.Load += new System.EventHandler(this.FrmTemplateList_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region helper functions
		/// <summary>
		/// Does nothing when the selected node has no Tag, and shows an error when no node is
		/// selected. Any exception is reported in a message box.
		/// </summary>
		private void OpenTemplate()
		{
			try
			{
				string fileName = "";
				TreeNode tn = tvTemplateList.SelectedNode;
				if (tn != null)
				{
					if (tn.Tag != null)
					{
						fileName= tn.Tag.ToString();
						//Save for use later
						bool displayAlerts = XL.Application.DisplayAlerts;
						// The two settings are saved and then turned off, so the spreadsheet
						// application raises no prompts while the template is added. They are
						// restored afterwards.
						bool askUpdate = XL.Application.AskToUpdateLinks;

						XL.Application.DisplayAlerts = false;
						XL.Application.AskToUpdateLinks = false;
						try
						{
							if (fileName != "")
							{

								Workbook myLoadedNewWorkbook=null;
								string templatePath = XL.TemplatesPath + "\\" + fileName;
								// Workbooks.Add with a file name creates a new workbook based on that
								// template rather than opening the template file itself.
								myLoadedNewWorkbook =XL.Application.Workbooks.Add(templatePath);
							}
						}
						finally
						{
							//reset properties back to original, also when the add throws
							XL.Application.AskToUpdateLinks = askUpdate;
							XL.Application.DisplayAlerts = displayAlerts;
						}
						// Focus moves away from this tool window to the spreadsheet application
						// after a template is opened.
						XL.SetFocus();
					}
				}
				else
				{
					MessageBox.Show("Please select a template.", "Error - Open Template", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch(Exception exp)
			{
				MessageBox.Show("Error while opening the Template" + Environment.NewLine + exp.Message, "Error - Open Template", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#region Events
		/// <summary>
		/// Clears the tree and adds one node per *.xlt file, in the order GetFiles returns them. An
		/// empty TemplatesPath shows an error, and any exception is shown in a message box, which
		/// leaves the list as it was.
		/// </summary>
		private void FrmTemplateList_Load(object sender, System.EventArgs e)
		{
			try
			{
				//Get the list of templates from the templates folder
				string templatesFolder = XL.TemplatesPath;
				if (templatesFolder != "")
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(XL.TemplatesPath);
					FileInfo[] templates = directoryInfo.GetFiles("*.xlt");
					TreeNodeCollection rootNodeCollection = tvTemplateList.Nodes;
					rootNodeCollection.Clear();

					string templateName = "";
					TreeNode tn = null;
					//Save for use later
					Object oMissing = System.Reflection.Missing.Value;
					bool displayAlerts = XL.Application.DisplayAlerts;
					XL.Application.DisplayAlerts = false;

					foreach(FileInfo template in templates)
					{
						// The node text drops the file's extension, whatever its case or length,
						// while the Tag keeps the full file name that OpenTemplate needs.
						templateName = Path.GetFileNameWithoutExtension(template.Name);
						tn = new TreeNode(templateName);
						tn.Tag = template.Name;
						rootNodeCollection.Add(tn);
					}
					XL.Application.DisplayAlerts = displayAlerts;
				}
				else
				{
					MessageBox.Show("Unable to find the Templates", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch(Exception exp)
			{
				MessageBox.Show("Unable to find the Templates" + Environment.NewLine + exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void tvTemplateList_DoubleClick(object sender, System.EventArgs e)
		{
			OpenTemplate();
		}

		private void btnOpen_Click(object sender, System.EventArgs e)
		{
			OpenTemplate();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// btnClose also has DialogResult Cancel, so it closes the form when it is shown as a
			// dialog as well.
			this.Close();
		}
		#endregion

	}
}
