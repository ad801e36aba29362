/*
 * Shows a file inside a WebBrowser control that fills the window. The caller sets FilePath before
 * showing the form. Load then calls Preview, which navigates to that file, and calling Preview
 * again later reloads it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// A larger window on the Report Builder's preview: shows the file at FilePath.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmPreview : System.Windows.Forms.Form
    {
        private System.Windows.Forms.WebBrowser webPreview;
        private System.ComponentModel.IContainer components = null;
        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public FrmPreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// (Re)loads the file, so a preview written again is shown.
        /// </summary>
        public void Preview()
        {
            // FileInfo turns a relative FilePath into an absolute path against the current
            // directory; a null FilePath throws here.
            this.webPreview.Navigate(new FileInfo(filePath).FullName);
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

        private void InitializeComponent()
        {
            this.webPreview = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webPreview
            // 
            this.webPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webPreview.Location = new System.Drawing.Point(0, 0);
            this.webPreview.MinimumSize = new System.Drawing.Size(20, 20);
            this.webPreview.Name = "webPreview";
            this.webPreview.Size = new System.Drawing.Size(700, 500);
            this.webPreview.TabIndex = 0;
            // 
            // FrmPreview
            // 
            this.ClientSize = new System.Drawing.Size(700, 500);
            this.Controls.Add(this.webPreview);
            this.Name = "FrmPreview";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report Preview";
            this.Load += new System.EventHandler(this.FrmPreview_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// This runs when the form first loads, so FilePath must already be set before Show is
        /// called.
        /// </summary>
        private void FrmPreview_Load(object sender, EventArgs e)
        {
            Preview();
        }
    }
}
