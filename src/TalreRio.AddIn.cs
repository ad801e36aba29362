/*
 * Gives the add-in its Excel-side plumbing: a help window and an about dialog that build page
 * addresses on the user's web server, and the static XL helper that the rest of the add-in goes
 * through to reach Excel. XL holds state shared by the whole process: the Excel Application object
 * and main window handle, which must be assigned before any member that touches Excel runs, plus
 * one reusable progress form and one reusable help form. Registry lookups give the install folder,
 * from which the Templates, Models and add-in file paths come, and the Excel version, which
 * decides how sheets are protected. Reading symbols from the selection, pasting through the
 * clipboard and checking a target area for contents all work on the active sheet.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Data;
using System.Text;
using System.Drawing;
using System.Globalization;
using Microsoft.Office.Interop.Excel;
using System.Reflection;

using DALNORIA.Vantage.Win32;
using System.Threading;

using Application = Microsoft.Office.Interop.Excel.Application;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Help window holding one docked browser; XL.ShowHelpPage keeps a single instance and calls
    /// SetHelpPage on it for each request.
    /// </summary>
    [ComVisible(false)]
    public class FrmHelp : Form
    {
        /// <summary>
        /// Page names passed to SetHelpPage or XL.OpenIE; the about box's Upgrade button sends
        /// INSTALL through OpenIE.
        /// </summary>
        public const string HELP_MAIN = "HelpMain.htm";
        public const string CALC_BUILDER = "Calc.htm";
        public const string USER_PROFILE = "Profile.htm";
        public const string INSTALL = "Install.htm";

        /// <summary>
        /// Host used when the user's details carry no web server.
        /// </summary>
        private const string kDefaultWebPath = "webserver.example";

        private System.Windows.Forms.WebBrowser webHelp;
        private System.ComponentModel.Container components = null;

        public FrmHelp()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webHelp = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webHelp
            // 
            this.webHelp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webHelp.Location = new System.Drawing.Point(0, 0);
            this.webHelp.MinimumSize = new System.Drawing.Size(20, 20);
            this.webHelp.Name = "webHelp";
            this.webHelp.Size = new System.Drawing.Size(736, 630);
            this.webHelp.TabIndex = 0;
            // 
            // FrmHelp
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(736, 630);
            this.Controls.Add(this.webHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FrmHelp";
            this.ShowInTaskbar = false;
            this.Text = "VELTETRA Vantage - Help";
            this.Load += new System.EventHandler(this.FrmHelp_Load);
            this.ResumeLayout(false);
        }

        private void FrmHelp_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Resets the caption and prefixes the versioned help folder, so HELP_MAIN becomes
        /// help/1.1/HelpMain.htm before NavigatePage adds the host and the talrerio folder.
        /// </summary>
        public void SetHelpPage(string webPage)
        {
            this.Text = "VELTETRA Vantage - Help";
            webPage = "help/1.1/" + webPage;
            NavigatePage(webPage);
        }

        private void NavigatePage(string webPage)
        {
            try
            {

                string webHelpUrl = "about:blank";
                string webSite = kDefaultWebPath;

                if (VantageUser.UserDetails.WebServer != null)
                    webSite = VantageUser.UserDetails.WebServer;

                // Navigate returns before the page loads, so the catch below only sees errors
                // raised while building the address or starting navigation, not failed page loads.
                webHelpUrl = "http://" + webSite +  "/talrerio/" + webPage;
                webHelp.Navigate(webHelpUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Accessing Page" + Environment.NewLine + ex.Message,
                            "VELTETRA Vantage",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

    }

    /// <summary>
    /// About dialog whose designer captions are completed at load with the assembly version, the
    /// licensed user and company, and the logo.
    /// </summary>
    [ComVisible(false)]
    public class FrmAbout : Form
    {
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblCopyRight;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblWarning;
        private System.Windows.Forms.Panel pnlWarning;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lblLicensedTo;
        private System.Windows.Forms.Panel pnlUser;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblCompanyName;
        private System.Windows.Forms.PictureBox pictLogo;
        private System.Windows.Forms.Button btnUpgrade;
        private System.ComponentModel.Container components = null;

        public FrmAbout()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmAbout));
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblCopyRight = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblLicensedTo = new System.Windows.Forms.Label();
            this.pictLogo = new System.Windows.Forms.PictureBox();
            this.lblWarning = new System.Windows.Forms.Label();
            this.pnlWarning = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.pnlUser = new System.Windows.Forms.Panel();
            this.lblCompanyName = new System.Windows.Forms.Label();
            this.lblUserName = new System.Windows.Forms.Label();
            this.btnUpgrade = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).BeginInit();
            this.pnlWarning.SuspendLayout();
            this.pnlUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(8, 144);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(256, 16);
            this.lblVersion.TabIndex = 1;
            this.lblVersion.Text = "Version 1.1";
            // 
            // lblCopyRight
            // 
            this.lblCopyRight.Location = new System.Drawing.Point(8, 355);
            this.lblCopyRight.Name = "lblCopyRight";
            this.lblCopyRight.Size = new System.Drawing.Size(256, 16);
            this.lblCopyRight.TabIndex = 2;
            this.lblCopyRight.Text = "Copyright (C) 2006 Example Research Inc.";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 384);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(256, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "All Rights Reserved";
            // 
            // lblLicensedTo
            // 
            this.lblLicensedTo.Location = new System.Drawing.Point(8, 176);
            this.lblLicensedTo.Name = "lblLicensedTo";
            this.lblLicensedTo.Size = new System.Drawing.Size(160, 16);
            this.lblLicensedTo.TabIndex = 4;
            this.lblLicensedTo.Text = "This Product is licensed to :";
            // 
            // pictLogo
            // 
            this.pictLogo.Location = new System.Drawing.Point(16, 16);
            this.pictLogo.Name = "pictLogo";
            this.pictLogo.Size = new System.Drawing.Size(500, 106);
            this.pictLogo.TabIndex = 5;
            this.pictLogo.TabStop = false;
            // 
            // lblWarning
            // 
            this.lblWarning.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblWarning.Location = new System.Drawing.Point(10, 10);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(490, 50);
            this.lblWarning.TabIndex = 6;
            this.lblWarning.Text = resources.GetString("lblWarning.Text");
            // 
            // pnlWarning
            // 
            this.pnlWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlWarning.Controls.Add(this.lblWarning);
            this.pnlWarning.Location = new System.Drawing.Point(8, 272);
            this.pnlWarning.Name = "pnlWarning";
            this.pnlWarning.Padding = new System.Windows.Forms.Padding(10);
            this.pnlWarning.Size = new System.Drawing.Size(512, 72);
            this.pnlWarning.TabIndex = 7;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.Transparent;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(416, 384);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(96, 24);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "&Ok";
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // pnlUser
            // 
            this.pnlUser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlUser.Controls.Add(this.lblCompanyName);
            this.pnlUser.Controls.Add(this.lblUserName);
            this.pnlUser.Location = new System.Drawing.Point(8, 200);
            this.pnlUser.Name = "pnlUser";
            this.pnlUser.Size = new System.Drawing.Size(512, 64);
            this.pnlUser.TabIndex = 9;
            // 
            // lblCompanyName
            // 
            this.lblCompanyName.Location = new System.Drawing.Point(16, 37);
            this.lblCompanyName.Name = "lblCompanyName";
            this.lblCompanyName.Size = new System.Drawing.Size(464, 16);
            this.lblCompanyName.TabIndex = 6;
            this.lblCompanyName.Text = "Company Name : ";
            // 
            // lblUserName
            // 
            this.lblUserName.Location = new System.Drawing.Point(38, 13);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(448, 16);
            this.lblUserName.TabIndex = 5;
            this.lblUserName.Text = "User Name : ";
            // 
            // btnUpgrade
            // 
            this.btnUpgrade.BackColor = System.Drawing.Color.Transparent;
            this.btnUpgrade.Location = new System.Drawing.Point(416, 352);
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.Size = new System.Drawing.Size(96, 24);
            this.btnUpgrade.TabIndex = 10;
            this.btnUpgrade.Text = "&Upgrade";
            this.btnUpgrade.UseVisualStyleBackColor = false;
            this.btnUpgrade.Click += new System.EventHandler(this.btnUpgrade_Click);
            // 
            // FrmAbout
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ClientSize = new System.Drawing.Size(530, 416);
            this.Controls.Add(this.btnUpgrade);
            this.Controls.Add(this.pnlUser);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.pictLogo);
            this.Controls.Add(this.lblLicensedTo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblCopyRight);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.pnlWarning);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAbout";
            this.Text = "About VELTETRA Vantage";
            this.Load += new System.EventHandler(this.FrmAbout_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).EndInit();
            this.pnlWarning.ResumeLayout(false);
            this.pnlUser.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void FrmAbout_Load(object sender, EventArgs e)
        {
            // Any failure here, such as missing user details, is swallowed, and the labels keep
            // whatever was appended before it.
            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;

                // Text is appended, not replaced, so "Version 1.1" becomes "Version 1.1 (a.b.c.d)"
                // with the four-part assembly version.
                lblVersion.Text += " (" + version.ToString() + ")";

                lblUserName.Text += VantageUser.UserDetails.UserName;
                lblCompanyName.Text += VantageUser.UserDetails.CompanyName;

                pictLogo.BackColor = Color.Transparent;

                // MakeTransparent clears every pixel of that exact color, letting the form's gray
                // background show through the logo.
                Bitmap bm = Properties.Resources.TalreRioLogo;
                bm.MakeTransparent(Color.FromArgb(163, 63, 63));
                pictLogo.Image = bm;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the external browser, not FrmHelp, so the page is looked up under the wondahelp
        /// folder instead of the help folder.
        /// </summary>
        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            XL.OpenIE(FrmHelp.INSTALL);
        }


    }

    [ComVisible(false)]
    public static class XL
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE whose Location value holds the install folder.
        /// </summary>
        private const string defRegAddInName = @"SOFTWARE\Microsoft\Office\Excel\Addins\DALNORIA.TalreRio";
        private const string defRegAddInPath = "Location";
        private const string defRegAddInloadBehaviour = "LoadBehavior";
        /// <summary>
        /// Value that SetOnDemandLoad writes to LoadBehavior.
        /// </summary>
        private const int lbOnDemand = 8;
        private const string kDefCellAddress = "A1";
        private const string defAddInName = "VELTETRA Vantage.xla";
        private const string kDefaultWebPath = "webserver.example";

        /// <summary>
        /// Assigned by the host through the Application property; most members use it without a
        /// null check.
        /// </summary>
        private static Application xlApp;
        /// <summary>
        /// Excel's main window handle; SetFocus and SetParent do nothing while it is zero.
        /// </summary>
        private static IntPtr xlHWND;

        /// <summary>
        /// Single reusable instances, recreated only when null or already disposed.
        /// </summary>
        private static FrmMessage frmMsg = null;
        private static FrmHelp frmHelp = null;
        /// <summary>
        /// Built by Window on first access and kept after that.
        /// </summary>
        private static ParentWindow xlWindow = null;

        /// <summary>
        /// Raised when the progress form reports a cancel; frmMsg_WSRequestCancelled forwards it.
        /// </summary>
        public static event EventHandler WSRequestCancelled;

        /// <summary>
        /// Opens the key again on every read and returns null when the add-in was never registered
        /// under it.
        /// </summary>
        public static Microsoft.Win32.RegistryKey AddInRegistryKey
        {
            get
            {
                string regKeyName = defRegAddInName;

                Microsoft.Win32.RegistryKey addInKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyName);
                if (addInKey != null)
                    return addInKey;

                return null;
            }
        }

        public static decimal Version
        {
            get
            {
                // Returns the running Excel's version first, then the registered one, and 0 when
                // neither can be parsed; ProtectSheet treats 0 like any version below 10.
                decimal verNo = 0;

                // Assume MS Excel Application Exists, as the code is running from IE first time
                // In Browser-> Excel Direction there is always Application Object
                try
                {
                    // Any exception, including an unassigned Application, drops through to the
                    // registry lookup.
                    verNo = decimal.Parse(XL.Application.Version, CultureInfo.InvariantCulture);
                    return verNo;
                }
                catch
                {
                    // Version Retrieved from HKEY_CLASSES_ROOT
                    // MS Excel Applicatiuon key class.

                    try
                    {
                        string classKeyName = @"Excel.Application\CurVer";
                        Microsoft.Win32.RegistryKey classRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(classKeyName);

                        string valName = "";
                        if (classRegKey != null)
                            valName = classRegKey.GetValue("").ToString().Trim();

                        // A missing CurVer key and an empty default value both give 0.
                        if (valName == "")
                            verNo = 0;
                        else
                        {
                            // The default value looks like "Excel.Application.11", so removing the
                            // prefix leaves "11", which parses to 11.
                            valName = valName.Replace("Excel.Application.", "");
                            verNo = decimal.Parse(valName);
                        }

                        return verNo;

                    }
                    catch
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Install folder with surrounding spaces and any trailing backslashes removed, or "" when
        /// the key is absent; a stored "X:\Vantage\ " gives "X:\Vantage", so callers add exactly
        /// one separator.
        /// </summary>
        private static string AddInLocation
        {
            get
            {
                string keyName = defRegAddInPath;

                Microsoft.Win32.RegistryKey addInKey = AddInRegistryKey;
                string loc = "";
                if (addInKey != null)
                {
                    loc = addInKey.GetValue(keyName).ToString();
                    loc = loc.Trim();
                    loc = loc.TrimEnd(new char[] { '\\' });
                    addInKey.Close();
                }

                return loc;
            }
        }

        /// <summary>
        /// Writes lbOnDemand to the add-in key's LoadBehavior value and does nothing when the key
        /// is absent. The key is opened for writing here; AddInRegistryKey opens it read-only.
        /// </summary>
        public static void SetOnDemandLoad()
        {
            string keyName = defRegAddInloadBehaviour;

            Microsoft.Win32.RegistryKey addInKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(defRegAddInName, true);
            if (addInKey != null)
            {
                addInKey.SetValue(keyName, lbOnDemand);
                addInKey.Close();
            }
        }

        public static void UnprotectSheet()
        {
            // Uses the same password as ProtectSheet; the two must change together or a protected
            // sheet can no longer be unprotected here.
            XL.ActiveSheet.Unprotect("SHEET_PASSWORD");
        }
        
        public static void ProtectSheet()
        {
            string password = "SHEET_PASSWORD";

            object[] protectionArgs = null;

            // Worksheet.Protect takes five parameters before Excel 10 and sixteen from 10 on, so
            // the argument array is sized by Version.
            if (Version < (decimal)10.0)
            {
                protectionArgs = new object[5];
                // Positions are Password, DrawingObjects false, Contents true, Scenarios false,
                // UserInterfaceOnly true; the last keeps cells locked for the user while code can
                // still write to them.
                protectionArgs[0] = password;
                protectionArgs[1] = false;
                protectionArgs[2] = true;
                protectionArgs[3] = false;
                protectionArgs[4] = true;
            }
            else
            {
                protectionArgs = new object[16];
                protectionArgs[0] = password;
                protectionArgs[1] = false;
                protectionArgs[2] = true;
                protectionArgs[3] = false;
                protectionArgs[4] = true;
                // The eleven extra flags are AllowFormattingCells through AllowUsingPivotTables,
                // all true, so users may still format, insert and delete rows and columns, add
                // hyperlinks, sort, filter and use pivot tables.
                protectionArgs[5] = true;
                protectionArgs[6] = true;
                protectionArgs[7] = true;
                protectionArgs[8] = true;
                protectionArgs[9] = true;
                protectionArgs[10] = true;
                protectionArgs[11] = true;
                protectionArgs[12] = true;
                protectionArgs[13] = true;
                protectionArgs[14] = true;
                protectionArgs[15] = true;
            }


            // Late binding lets one call pass either five or sixteen arguments, which a typed
            // interop call could not do.
            ActiveSheet.GetType().InvokeMember("Protect",
                                                BindingFlags.InvokeMethod,
                                                null,
                                                ActiveSheet,
                                                protectionArgs);
        }


        /// <summary>
        /// Templates folder under the install folder, or "" when the install folder is unknown.
        /// </summary>
        public static string TemplatesPath
        {
            get
            {
                string loc = AddInLocation;
                if (loc.Length > 0)
                    return loc + @"\" + "Templates";
                else
                    return "";
            }
        }

        /// <summary>
        /// Collects upper-cased cell values that are keys of VantageData.HTStocksSymbol, area by
        /// area and row by row inside an area; cells "abc", blank, "def" give "ABC,DEF" when both
        /// are known.
        /// </summary>
        public static string GetSelectedSymbols()
        {
            string symbols = "";
            try
            {
                // A selection that is not a Range, such as a chart, leaves rng null; the exception
                // is caught and "" is returned.
                Range rng = XL.Application.Selection as Range;
                
                string distSym = "";

                Range areaRange = null;

                // Areas is 1-based and has more than one entry when the user selects several
                // separate blocks.
                for (int count = 1; count <= rng.Areas.Count; count++)
                {
                    areaRange = rng.Areas[count];

                    // A multi-cell area returns a two-dimensional array; a single cell returns its
                    // value alone.
                    if (areaRange.Value2 is Array)
                    {
                        Array cellArr = areaRange.Value2 as Array;
                        foreach (object obj in cellArr)
                        {
                            // Blank cells come back as null and are skipped; repeated symbols are
                            // kept, so a symbol selected twice appears twice.
                            if (obj != null)
                            {
                                distSym = obj.ToString().ToUpper();
                                if (VantageData.HTStocksSymbol.ContainsKey(distSym))
                                    symbols += distSym + ",";
                            }
                        }
                    }
                    else if (areaRange.Value2 != null)
                    {
                        // An empty single-cell area has a null Value2 and is skipped, as blank
                        // cells are above.
                        distSym = areaRange.Value2.ToString().ToUpper();
                        if (VantageData.HTStocksSymbol.ContainsKey(distSym))
                            symbols += distSym + ",";
                    }
                }
                // Drops the trailing separator, so "ABC,DEF," becomes "ABC,DEF".
                symbols = symbols.Trim().TrimEnd(new char[] { ',' });
            }
            catch
            {
                symbols = "";
            }

            return symbols;
        }

        public static string ActiveCellAddress
        {
            get
            {
                string address = "";

                // Column 28 on row 5 gives "AB5"; with no active cell the default A1 is returned.
                Range rng = XL.Application.ActiveCell;
                if (rng != null)
                    address = GetA1StyleAddress(rng.Column) + rng.Row.ToString();
                else
                    address = kDefCellAddress;

                return address;
            }
        }

        /// <summary>
        /// Models folder under the install folder, or "" when the install folder is unknown.
        /// </summary>
        public static string ModelsPath
        {
            get
            {
                string loc = AddInLocation;
                if (loc.Length > 0)
                    return loc + @"\" + "Models";
                else
                    return "";
            }
        }

        /// <summary>
        /// Joins the install folder and the add-in file name with one backslash.
        /// </summary>
        public static string AddInFullPath
        {
            get
            {
                return XL.AddInLocation + @"\" + defAddInName;
            }
        }

        public static Application Application
        {
            get { return xlApp; }
            set { xlApp = value; }
        }

        public static bool IsXLSheetAvailable()
        {
            if (XL.Application.ActiveSheet != null)
                return true;
            return false;
        }

        public static Worksheet ActiveSheet
        {
            // Null when the active sheet is not a worksheet, for example a chart sheet, since the
            // cast fails.
            get { return XL.Application.ActiveSheet as Worksheet; }
        }

        public static Workbook ActiveWorkbook
        {
            get { return XL.Application.ActiveWorkbook; }
        }

        public static ParentWindow Window
        {
            get
            {
                // Wraps the handle current at first access; setting Handle later does not replace
                // the cached wrapper.
                if (xlWindow == null)
                    xlWindow = new ParentWindow(XL.Handle);
                return xlWindow;
            }
        }

        public static IntPtr Handle
        {
            get { return XL.xlHWND; }
            set { XL.xlHWND = value; }
        }

        public static void SetFocus()
        {
            if (xlHWND != IntPtr.Zero)
                Win32API.SetFocus(xlHWND);
        }

        /// <summary>
        /// Makes Excel's window the owner of the given form window through Win32API.SetOwner,
        /// skipped when either handle is zero.
        /// </summary>
        public static void SetParent(IntPtr childHWND)
        {
            if (xlHWND != IntPtr.Zero && childHWND != IntPtr.Zero)
                Win32API.SetOwner(childHWND, XL.Handle);
        }

        /// <summary>
        /// Get the location of the LocalApplicationData
        /// If the folder does not Exists create the folder
        /// </summary>
        public static string ApplicationDataPath
        {
            get
            {
                string ApplicationFWLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                ApplicationFWLocation += @"\VELTETRA Vantage\";

                DirectoryInfo dir = new DirectoryInfo(ApplicationFWLocation);
                // Create does nothing when the folder already exists, so every read is fine; the
                // result ends in a backslash so callers can append file names directly.
                dir.Create();

                return ApplicationFWLocation;
            }
        }

        /// <summary>
        /// Shows a modeless progress message on one shared FrmMessage, centered on its owner, with
        /// or without a cancel button.
        /// </summary>
        public static void ShowMessage(string message, bool showCancelButton)
        {
            if (frmMsg == null || frmMsg.IsDisposed)
            {
                frmMsg = new FrmMessage();
                SetParent(frmMsg.Handle);
                frmMsg.StartPosition = FormStartPosition.CenterParent;
                // Subscribing only when the form is created keeps exactly one handler per form, so
                // a cancel is forwarded once.
                frmMsg.WSRequestCancelled += new EventHandler(frmMsg_WSRequestCancelled);
            }

            // Reset for each message so a cancel from an earlier request does not end the next
            // one.
            frmMsg.Cancelled = false;
            frmMsg.Message = message;
            frmMsg.DisplayCancelButton = showCancelButton;

            frmMsg.Show();
            // Update paints the form at once, so the text appears even when the caller keeps the
            // UI thread busy right after.
            frmMsg.Update();
        }

        /// <summary>
        /// Forwards the form's cancel to XL's own event, and only when something has subscribed.
        /// </summary>
        private static void frmMsg_WSRequestCancelled(object sender, EventArgs e)
        {
            if (WSRequestCancelled != null)
                WSRequestCancelled(sender, e);
        }


        /// <summary>
        /// Polled by callers during a request; false when no progress form exists or it was
        /// disposed.
        /// </summary>
        public static bool IsWebRequestCancelled()
        {
            if (frmMsg != null && !frmMsg.IsDisposed)
                return frmMsg.Cancelled;

            return false;
        }


        public static void HideMessage()
        {
            // Hides instead of closing, keeping the form and its handler for the next ShowMessage.
            if (frmMsg != null && !frmMsg.IsDisposed && frmMsg.Visible)
                frmMsg.Hide();
        }

        /// <summary>
        /// Reuses one help window, recreated and re-owned by Excel only when it is missing or
        /// disposed.
        /// </summary>
        public static void ShowHelpPage(string helpPage)
        {
            if (frmHelp == null || frmHelp.IsDisposed)
            {
                frmHelp = new FrmHelp();
                SetParent(frmHelp.Handle);
            }
            frmHelp.SetHelpPage(helpPage);
            frmHelp.Show();
        }

        public static void OpenIE(string webPage)
        {
            string webHelpUrl = "about:blank";

            try
            {
                string webSite = kDefaultWebPath;
                if (VantageUser.UserDetails.WebServer != null)
                    webSite = VantageUser.UserDetails.WebServer;

                // The address is http, the user's host or the default, the wondahelp folder, then
                // the page; Process.Start hands it to the system's default browser.
                webHelpUrl = "http://" + webSite + "/wondahelp/" + webPage;
                System.Diagnostics.Process.Start(webHelpUrl);
            }
            catch (Exception ex)
            {
                // The address is shown in the error so the user can open it by hand.
                MessageBox.Show("Error Opening web Page.  Please open your browser and browse to the following link." + Environment.NewLine + webHelpUrl + Environment.NewLine + Environment.NewLine + "Err: " + ex.Message,
                                 "VELTETRA Vantage",
                                 MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }


        /// <summary>
        /// Read once when XL's static fields initialize, so a later change of the thread culture is
        /// not reflected.
        /// </summary>
        public static CultureInfo CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        public static CultureInfo USCulture = new CultureInfo("en-US");

        /// <summary>
        /// Turns a 1-based column number into its letters, one or two of them.
        /// </summary>
        public static string GetA1StyleAddress(int xlCol)
        {
            // Z sits at index 0 so that a remainder of 0 maps to Z.
            string AlphaChar = "ZABCDEFGHIJKLMNOPQRSTUVWXY";
            Char[] alpArray = AlphaChar.ToCharArray();

            int xlColAlpha = xlCol / 26;
            int xlColInDecimal = xlCol % 26;

            string retAddress = "";
            // xlCol > 26 keeps column 26 (quotient 1, remainder 0) a lone "Z"; column 28 gives
            // quotient 1 and remainder 2, so "A" plus "B" makes "AB".
            if ((xlColAlpha > 0) && (xlCol > 26))
            {
                // Column 52 gives quotient 2 and remainder 0; the quotient drops to 1, so "A" plus
                // "Z" makes "AZ".
                if (xlColInDecimal == 0) xlColAlpha--;
                // Columns 677 to 702 give quotient 26, which is Z at index 0.
                retAddress = alpArray[xlColAlpha % 26].ToString();
            }

            retAddress += alpArray[xlColInDecimal].ToString();
            return retAddress.Trim();
        }

        /// <summary>
        /// Pastes a string into the active sheet at its selection by briefly putting it on the
        /// clipboard, then puts the user's previous clipboard content back.
        /// </summary>
        public static void PasteData(string htmString)
        {
            try
            {
                // Set back to true when the paste ends, whether it succeeded or not.
                VantageData.CallDB = false;

                // Snapshot taken before the clipboard is replaced; GetFormats(true) also lists
                // formats the data can be converted to.
                IDataObject dataObject = Clipboard.GetDataObject();

                string[] formats = dataObject.GetFormats(true);

                DataObject tempDataObject = new DataObject();

                foreach (string format in formats)
                {
                    // Enhanced metafile data is left out of the saved copy and so is not restored.
                    if (format != DataFormats.EnhancedMetafile)
                        tempDataObject.SetData(format, dataObject.GetData(format));
                }

                Clipboard.SetDataObject(htmString);

                // Must run between the two clipboard writes: earlier it would paste the user's
                // content, later it would find the content already restored. The user's content is
                // put back even when the paste fails.
                try
                {
                    XL.ActiveSheet.Paste();
                }
                finally
                {
                    Clipboard.SetDataObject(tempDataObject);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                            "Error - Display Data",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                VantageData.CallDB = true;
            }
        }

        /// <summary>
        /// Returns true when any cell in a block starting at targetCell holds non-blank text;
        /// rowCount rows and at least 10 columns are checked.
        /// </summary>
        public static bool SheetHasContents(int rowCount, int colCount, string targetCell)
        {
            try
            {
                if (colCount < 10)
                    colCount = 10;

                Worksheet ws = XL.Application.ActiveSheet as Worksheet;

                if (ws != null)
                {

                    Range fromTargetRange = ws.Range[targetCell, targetCell];

                    // For "B3", 5 rows and 4 columns widened to 10, the far corner is column
                    // 2+10-1=11 ("K") and row 3+5-1=7, so B3:K7 is checked.
                    string targetDest = GetA1StyleAddress(fromTargetRange.Column + colCount - 1) + (fromTargetRange.Row + rowCount - 1).ToString();
                    Range destRange = ws.Range[targetCell, targetDest];

                    string cellValue;
                    if (destRange.Value2 is Array)
                    {
                        Array cellArr = destRange.Value2 as Array;
                        foreach (object obj in cellArr)
                        {
                            if (obj != null)
                            {
                                cellValue = obj.ToString().Trim();
                                // Stops at the first non-blank cell; values that are only spaces
                                // count as empty.
                                if (cellValue.Length > 0)
                                    return true;
                            }
                        }
                    }
                    else
                    {
                        if (destRange.Value2 != null)
                        {
                            cellValue = destRange.Value2.ToString().Trim();
                            if (cellValue.Length > 0)
                                return true;
                        }
                    }
                }
                return false;   
            }
            catch (Exception ex)
            {
                // Any error, such as an invalid targetCell, makes the block count as empty.
                string errMsg = ex.Message;
                return false;   
            }
        }

        /// <summary>
        /// Display  Web Service Error Mesage
        /// </summary>
        /// <param name="errMsg">Error Message</param>
        /// <param name="errHeader">Error Header</param>
        public static void ShowWSErrMsg(string errMsg, string errHeader)
        {
            int pos;

            // Keeps only the text after the last "->", so "Server -> Handler -> Symbol not found"
            // shows "Symbol not found"; without the marker the whole message is shown.
            pos = errMsg.LastIndexOf("->");
            if (pos != -1)
            {
                pos += 2;
                errMsg = errMsg.Substring(pos, errMsg.Length - pos).Trim();
            }

            MessageBox.Show(errMsg, errHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }


    }

    #region ParentWindow

    /// <summary>
    /// Class used for hooking a Win32 window handle as the
    /// parent window of a .NET form.
    /// </summary>
    public class ParentWindow : IWin32Window
    {
        public ParentWindow(IntPtr handle)
        {
            parentHandle = handle;
        }

        /// <summary>
        /// Implemented explicitly, so the handle is reachable only through an IWin32Window
        /// reference.
        /// </summary>
        IntPtr IWin32Window.Handle
        {
            get
            {
                return parentHandle;
            }
        }

        private IntPtr parentHandle;
    }

    #endregion

}
