/*
 * Edits the stored user settings: user id, password, primary and backup web servers, SSL, and
 * proxy details. Load fills the boxes from VantageUser.UserDetails and decodes the stored
 * password. OK requires a user id, password and web server, encodes the password and writes the
 * profile. It then drops the web-service object and validates the user again; the form closes with
 * OK only if the user is then valid.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Edits the user profile. OK saves it to the profile file and signs in again with it; the dialog
    /// stays open while the sign-in fails.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmUserProfile : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblUserId;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblWebServer;
        private System.Windows.Forms.Label lblBackupWebServer;
        private System.Windows.Forms.Label lblProxyServer;
        private System.Windows.Forms.Label lblProxyUser;
        private System.Windows.Forms.Label lblProxyPassword;
        private System.Windows.Forms.TextBox txtUserId;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtWebServer;
        private System.Windows.Forms.TextBox txtBackupWebServer;
        private System.Windows.Forms.CheckBox chkSSL;
        private System.Windows.Forms.TextBox txtProxyServer;
        private System.Windows.Forms.TextBox txtProxyUser;
        private System.Windows.Forms.TextBox txtProxyPassword;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.Container components = null;

        public FrmUserProfile()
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
            this.lblUserId = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblWebServer = new System.Windows.Forms.Label();
            this.lblBackupWebServer = new System.Windows.Forms.Label();
            this.lblProxyServer = new System.Windows.Forms.Label();
            this.lblProxyUser = new System.Windows.Forms.Label();
            this.lblProxyPassword = new System.Windows.Forms.Label();
            this.txtUserId = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtWebServer = new System.Windows.Forms.TextBox();
            this.txtBackupWebServer = new System.Windows.Forms.TextBox();
            this.chkSSL = new System.Windows.Forms.CheckBox();
            this.txtProxyServer = new System.Windows.Forms.TextBox();
            this.txtProxyUser = new System.Windows.Forms.TextBox();
            this.txtProxyPassword = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUserId
            // 
            this.lblUserId.Location = new System.Drawing.Point(12, 15);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Size = new System.Drawing.Size(120, 16);
            this.lblUserId.Text = "User Id:";
            // 
            // txtUserId
            // 
            this.txtUserId.Location = new System.Drawing.Point(140, 12);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(200, 20);
            this.txtUserId.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(12, 41);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(120, 16);
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(140, 38);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // lblWebServer
            // 
            this.lblWebServer.Location = new System.Drawing.Point(12, 67);
            this.lblWebServer.Name = "lblWebServer";
            this.lblWebServer.Size = new System.Drawing.Size(120, 16);
            this.lblWebServer.Text = "Web Server:";
            // 
            // txtWebServer
            // 
            this.txtWebServer.Location = new System.Drawing.Point(140, 64);
            this.txtWebServer.Name = "txtWebServer";
            this.txtWebServer.Size = new System.Drawing.Size(200, 20);
            this.txtWebServer.TabIndex = 2;
            // 
            // lblBackupWebServer
            // 
            this.lblBackupWebServer.Location = new System.Drawing.Point(12, 93);
            this.lblBackupWebServer.Name = "lblBackupWebServer";
            this.lblBackupWebServer.Size = new System.Drawing.Size(120, 16);
            this.lblBackupWebServer.Text = "Backup Web Server:";
            // 
            // txtBackupWebServer
            // 
            this.txtBackupWebServer.Location = new System.Drawing.Point(140, 90);
            this.txtBackupWebServer.Name = "txtBackupWebServer";
            this.txtBackupWebServer.Size = new System.Drawing.Size(200, 20);
            this.txtBackupWebServer.TabIndex = 3;
            // 
            // chkSSL
            // 
            this.chkSSL.Location = new System.Drawing.Point(140, 115);
            this.chkSSL.Name = "chkSSL";
            this.chkSSL.Size = new System.Drawing.Size(200, 20);
            this.chkSSL.TabIndex = 4;
            this.chkSSL.Text = "Use SSL";
            // 
            // lblProxyServer
            // 
            this.lblProxyServer.Location = new System.Drawing.Point(12, 147);
            this.lblProxyServer.Name = "lblProxyServer";
            this.lblProxyServer.Size = new System.Drawing.Size(120, 16);
            this.lblProxyServer.Text = "Proxy Server:";
            // 
            // txtProxyServer
            // 
            this.txtProxyServer.Location = new System.Drawing.Point(140, 144);
            this.txtProxyServer.Name = "txtProxyServer";
            this.txtProxyServer.Size = new System.Drawing.Size(200, 20);
            this.txtProxyServer.TabIndex = 5;
            // 
            // lblProxyUser
            // 
            this.lblProxyUser.Location = new System.Drawing.Point(12, 173);
            this.lblProxyUser.Name = "lblProxyUser";
            this.lblProxyUser.Size = new System.Drawing.Size(120, 16);
            this.lblProxyUser.Text = "Proxy User:";
            // 
            // txtProxyUser
            // 
            this.txtProxyUser.Location = new System.Drawing.Point(140, 170);
            this.txtProxyUser.Name = "txtProxyUser";
            this.txtProxyUser.Size = new System.Drawing.Size(200, 20);
            this.txtProxyUser.TabIndex = 6;
            // 
            // lblProxyPassword
            // 
            this.lblProxyPassword.Location = new System.Drawing.Point(12, 199);
            this.lblProxyPassword.Name = "lblProxyPassword";
            this.lblProxyPassword.Size = new System.Drawing.Size(120, 16);
            this.lblProxyPassword.Text = "Proxy Password:";
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Location = new System.Drawing.Point(140, 196);
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.PasswordChar = '*';
            this.txtProxyPassword.Size = new System.Drawing.Size(200, 20);
            this.txtProxyPassword.TabIndex = 7;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(184, 232);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(265, 232);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // FrmUserProfile
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(354, 267);
            this.Controls.Add(this.lblUserId);
            this.Controls.Add(this.txtUserId);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblWebServer);
            this.Controls.Add(this.txtWebServer);
            this.Controls.Add(this.lblBackupWebServer);
            this.Controls.Add(this.txtBackupWebServer);
            this.Controls.Add(this.chkSSL);
            this.Controls.Add(this.lblProxyServer);
            this.Controls.Add(this.txtProxyServer);
            this.Controls.Add(this.lblProxyUser);
            this.Controls.Add(this.txtProxyUser);
            this.Controls.Add(this.lblProxyPassword);
            this.Controls.Add(this.txtProxyPassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUserProfile";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "User Profile";
            this.Load += new System.EventHandler(this.FrmUserProfile_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Fills each control from the shared user object; an empty stored password leaves the
        /// password box blank instead of being decoded.
        /// </summary>
        private void FrmUserProfile_Load(object sender, System.EventArgs e)
        {
            VantageUser user = VantageUser.UserDetails;
            txtUserId.Text = user.UserId;
            // The profile holds the password encoded.
            if (!string.IsNullOrEmpty(user.Password))
                txtPassword.Text = user.DecryptPassword(user.Password);
            txtWebServer.Text = user.WebServer;
            txtBackupWebServer.Text = user.BackupWebServer;
            chkSSL.Checked = user.UseSSL;
            txtProxyServer.Text = user.ProxyServer;
            txtProxyUser.Text = user.ProxyUser;
            // The proxy password is shown as stored, with no decoding, and it is saved back the
            // same way.
            txtProxyPassword.Text = user.ProxyPassword;
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The user id and web server count as empty when they hold only spaces. The password
            // is checked untrimmed, so a password of only spaces passes.
            if (txtUserId.Text.Trim() == "" || txtPassword.Text == "" || txtWebServer.Text.Trim() == "")
            {
                MessageBox.Show("Please enter the User Id, Password and Web Server.", "User Profile", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            VantageUser user = VantageUser.UserDetails;
            // The user id and web server are saved as typed, while the backup server, proxy server
            // and proxy user are trimmed. The proxy password is passed unchanged and the SSL flag
            // is passed as "True" or "False".
            user.SetUserInfo(txtUserId.Text, user.EncryptPassword(txtPassword.Text), txtWebServer.Text,
                txtBackupWebServer.Text.Trim(), chkSSL.Checked.ToString(), txtProxyServer.Text.Trim(),
                txtProxyUser.Text.Trim(), txtProxyPassword.Text);
            user.WriteUserProfile();

            // Dropping the proxy makes VantageWebSvc build it again for the new server
            // (UpdateWSURL) and proxy settings; the user signs in again and the lists are read again.
            VantageData.VantageDB.VantageWebSvc = null;
            VantageData.VantageDB.Initialized = false;
            // The result is read back from user.ValidUser rather than from a return value.
            VantageData.VantageDB.ValidateUser();

            // On failure the dialog stays open with the entered values, but the profile file has
            // already been written.
            if (user.ValidUser)
                this.DialogResult = DialogResult.OK;
        }
    }
}
