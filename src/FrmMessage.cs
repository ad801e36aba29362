/*
 * Shows a borderless splash window, centred on screen and kept off the taskbar, with a message
 * strip along its bottom and a hidden cancel image. While a request runs, callers set Message and
 * DisplayCancelButton. A click on the image sets Cancelled and then raises WSRequestCancelled, so
 * callers can either poll the flag or subscribe to the event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DALNORIA.Vantage.AddIn.Properties;

namespace DALNORIA.Vantage.AddIn
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmMessage : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel pnlMessage;
        private System.Windows.Forms.Label lblMessage;
        private PictureBox pictCancel;
        private IContainer components;
        public event EventHandler WSRequestCancelled;

        private bool cancelled;

        public bool DisplayCancelButton
        {
            set
            {
                pictCancel.Visible = value;
            }
        }

        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }

        /// <summary>
        /// Every message gets a trailing ellipsis, so "Loading" is shown as "Loading...".
        /// </summary>
        public string Message { set { lblMessage.Text = value + "..."; } }

        public FrmMessage()
        {
            InitializeComponent();
            pictCancel.BackColor = System.Drawing.Color.Transparent;
            Bitmap bmpCancel = Resources.CancelButton;
            // Pixels of exactly this colour become transparent, so the cancel image blends with
            // the banner behind it.
            bmpCancel.MakeTransparent(Color.FromArgb(130, 63, 63));
            pictCancel.Image = bmpCancel;
            pictCancel.Visible = false;

            pictCancel.Image = bmpCancel;
            Bitmap bmpBanner = Resources.TalreRioBanner;
            bmpBanner.MakeTransparent(Color.FromArgb(130, 63, 63));
            this.BackgroundImage = bmpBanner;
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.pnlMessage = new System.Windows.Forms.Panel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pictCancel = new System.Windows.Forms.PictureBox();
            this.pnlMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictCancel)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlMessage
            // 
            this.pnlMessage.BackColor = System.Drawing.Color.Transparent;
            this.pnlMessage.Controls.Add(this.pictCancel);
            this.pnlMessage.Controls.Add(this.lblMessage);
            this.pnlMessage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlMessage.Location = new System.Drawing.Point(0, 106);
            this.pnlMessage.Name = "pnlMessage";
            this.pnlMessage.Padding = new System.Windows.Forms.Padding(3);
            this.pnlMessage.Size = new System.Drawing.Size(500, 30);
            this.pnlMessage.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = System.Drawing.Color.Transparent;
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.White;
            this.lblMessage.Location = new System.Drawing.Point(3, 3);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(494, 24);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Initializing WONDA Vantage...";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictCancel
            // 
            this.pictCancel.BackColor = System.Drawing.SystemColors.Control;
            this.pictCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictCancel.Location = new System.Drawing.Point(417, 3);
            this.pictCancel.Margin = new System.Windows.Forms.Padding(0);
            this.pictCancel.Name = "pictCancel";
            this.pictCancel.Size = new System.Drawing.Size(80, 24);
            this.pictCancel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictCancel.TabIndex = 6;
            this.pictCancel.TabStop = false;
            this.pictCancel.Click += new System.EventHandler(this.pictCancel_Click);
            // 
            // FrmMessage
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = global::DALNORIA.Vantage.AddIn.Properties.Resources.TalreRioBanner;
            this.ClientSize = new System.Drawing.Size(500, 136);
            this.Controls.Add(this.pnlMessage);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmMessage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WONDA Vantage";
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.pnlMessage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictCancel)).EndInit();
            this.ResumeLayout(false);

        }


        /// <summary>
        /// The flag is set before the event fires, so a handler that reads Cancelled already sees
        /// true. Nothing here resets it, so a form that is shown again must be cleared through the
        /// Cancelled setter.
        /// </summary>
        private void pictCancel_Click(object sender, EventArgs e)
        {
            cancelled = true;
            if (WSRequestCancelled != null)
            {
                this.WSRequestCancelled(sender, e);
            }
        }
    }
}
