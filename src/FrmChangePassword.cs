/*
 * Lets the signed-in user replace their password in a modal dialog. The OK handler first checks
 * the typed old password against the stored profile, then requires a non-empty new password that
 * matches its confirmation, and only then asks the web service to make the change. Only after the
 * server reports success does it store the encoded new password in the profile, write the profile
 * and give the service a new authentication token. A failed check shows a message and leaves the
 * dialog open, and Cancel or Escape closes it with Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Changes the user's password with the server, then in the profile and the service token.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmChangePassword : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblOldPassword;
        private System.Windows.Forms.Label lblNewPassword;
        private System.Windows.Forms.Label lblConfirmPassword;
        private System.Windows.Forms.TextBox txtOldPassword;
        private System.Windows.Forms.TextBox txtNewPassword;
        private System.Windows.Forms.TextBox txtConfirmPassword;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.Container components = null;

        public FrmChangePassword()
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
            this.lblOldPassword = new System.Windows.Forms.Label();
            this.lblNewPassword = new System.Windows.Forms.Label();
            this.lblConfirmPassword = new System.Windows.Forms.Label();
            this.txtOldPassword = new System.Windows.Forms.TextBox();
            this.txtNewPassword = new System.Windows.Forms.TextBox();
            this.txtConfirmPassword = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblOldPassword
            // 
            this.lblOldPassword.Location = new System.Drawing.Point(12, 15);
            this.lblOldPassword.Name = "lblOldPassword";
            this.lblOldPassword.Size = new System.Drawing.Size(120, 16);
            this.lblOldPassword.Text = "Old Password:";
            // 
            // txtOldPassword
            // 
            this.txtOldPassword.Location = new System.Drawing.Point(140, 12);
            this.txtOldPassword.Name = "txtOldPassword";
            this.txtOldPassword.PasswordChar = '*';
            this.txtOldPassword.Size = new System.Drawing.Size(160, 20);
            this.txtOldPassword.TabIndex = 0;
            // 
            // lblNewPassword
            // 
            this.lblNewPassword.Location = new System.Drawing.Point(12, 41);
            this.lblNewPassword.Name = "lblNewPassword";
            this.lblNewPassword.Size = new System.Drawing.Size(120, 16);
            this.lblNewPassword.Text = "New Password:";
            // 
            // txtNewPassword
            // 
            this.txtNewPassword.Location = new System.Drawing.Point(140, 38);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.PasswordChar = '*';
            this.txtNewPassword.Size = new System.Drawing.Size(160, 20);
            this.txtNewPassword.TabIndex = 1;
            // 
            // lblConfirmPassword
            // 
            this.lblConfirmPassword.Location = new System.Drawing.Point(12, 67);
            this.lblConfirmPassword.Name = "lblConfirmPassword";
            this.lblConfirmPassword.Size = new System.Drawing.Size(120, 16);
            this.lblConfirmPassword.Text = "Confirm Password:";
            // 
            // txtConfirmPassword
            // 
            this.txtConfirmPassword.Location = new System.Drawing.Point(140, 64);
            this.txtConfirmPassword.Name = "txtConfirmPassword";
            this.txtConfirmPassword.PasswordChar = '*';
            this.txtConfirmPassword.Size = new System.Drawing.Size(160, 20);
            this.txtConfirmPassword.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(144, 100);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(225, 100);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            // 
            // FrmChangePassword
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(314, 135);
            this.Controls.Add(this.lblOldPassword);
            this.Controls.Add(this.txtOldPassword);
            this.Controls.Add(this.lblNewPassword);
            this.Controls.Add(this.txtNewPassword);
            this.Controls.Add(this.lblConfirmPassword);
            this.Controls.Add(this.txtConfirmPassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmChangePassword";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Change Password";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The steps run in a set order. Local checks come first, so bad input never reaches the
        /// server. The profile and token change only after the server accepts. A false reply or an
        /// exception returns early and leaves the stored profile as it was.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            VantageUser user = VantageUser.UserDetails;
            // Passwords are kept encoded, and encoding upper-cases them.
            if (string.IsNullOrEmpty(user.Password) ||
                txtOldPassword.Text.ToUpper() != user.DecryptPassword(user.Password))
            {
                MessageBox.Show("The old password is not correct.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (txtNewPassword.Text == "")
            {
                MessageBox.Show("Please enter the new password.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (txtNewPassword.Text != txtConfirmPassword.Text)
            {
                MessageBox.Show("The new password and its confirmation do not match.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The new password is encoded once, and that same value is sent to the server and
            // later stored in the profile, so both hold identical text.
            string newPassword = user.EncryptPassword(txtNewPassword.Text);
            try
            {
                // The server receives the user id, the old password encoded the same way, and the
                // new encoded password; a false return means it refused the change.
                if (!VantageData.VantageDB.VantageWebSvc.ChangePassword(user.UserId, user.EncryptPassword(txtOldPassword.Text), newPassword))
                {
                    MessageBox.Show("The password could not be changed.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception exp)
            {
                // Catching here ends the handler without touching the profile or the token.
                XL.ShowWSErrMsg(exp.Message, "Change Password");
                return;
            }

            // Every other field is passed back from the current user object, so only the password
            // changes; UseSSL goes in as its bool text, "True" or "False".
            user.SetUserInfo(user.UserId, newPassword, user.WebServer, user.BackupWebServer, user.UseSSL.ToString(),
                user.ProxyServer, user.ProxyUser, user.ProxyPassword);
            user.WriteUserProfile();
            // This is set only after the profile holds the new password; later calls through
            // VantageWebSvc carry this token.
            VantageData.VantageDB.VantageWebSvc.AuthenticationTokenValue = user.GetNewAuthenticationToken();

            MessageBox.Show("Your password has been changed.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult closes the modal dialog; every earlier return leaves it unset,
            // so the form stays open.
            this.DialogResult = DialogResult.OK;
        }
    }
}
