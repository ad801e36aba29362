/*
 * A dialog that creates or edits one CalcItem. Setting Calc fills the controls, clamping length
 * and decimals to the spinner ranges and adding any scale that is not in the list. OK checks that
 * the name is non-empty and not used by another calc, and that every word of the formula is a
 * number, quoted text or a known symbol. It then sends a calcData XML string through CalcSave. On
 * success it updates the same CalcItem in place, re-registers it in HTCalcs and HTCalcsSymbol,
 * calls CalcsChanged and closes with OK. Any failure shows a message and leaves the dialog open.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Creates or edits a calc. The formula is written over item symbols (an item symbol followed
    /// by a period number for history) and other calcs' names. OK saves it through the service and
    /// updates the loaded calcs.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmCalcEditor : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblFormula;
        private System.Windows.Forms.TextBox txtFormula;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.Label lblLength;
        private System.Windows.Forms.NumericUpDown numLength;
        private System.Windows.Forms.Label lblDecimal;
        private System.Windows.Forms.NumericUpDown numDecimal;
        private System.Windows.Forms.Label lblScale;
        private System.Windows.Forms.ComboBox cmbScale;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.TextBox txtHeader;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Must be set through Calc before OK is pressed, because btnOK_Click reads its ItemId and
        /// Name.
        /// </summary>
        private CalcItem calc;

        public FrmCalcEditor()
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
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblFormula = new System.Windows.Forms.Label();
            this.txtFormula = new System.Windows.Forms.TextBox();
            this.lblType = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.lblLength = new System.Windows.Forms.Label();
            this.numLength = new System.Windows.Forms.NumericUpDown();
            this.lblDecimal = new System.Windows.Forms.Label();
            this.numDecimal = new System.Windows.Forms.NumericUpDown();
            this.lblScale = new System.Windows.Forms.Label();
            this.cmbScale = new System.Windows.Forms.ComboBox();
            this.lblHeader = new System.Windows.Forms.Label();
            this.txtHeader = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDecimal)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(12, 15);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(70, 16);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(88, 12);
            this.txtName.MaxLength = 50;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(300, 20);
            this.txtName.TabIndex = 1;
            // 
            // lblFormula
            // 
            this.lblFormula.Location = new System.Drawing.Point(12, 43);
            this.lblFormula.Name = "lblFormula";
            this.lblFormula.Size = new System.Drawing.Size(70, 16);
            this.lblFormula.TabIndex = 2;
            this.lblFormula.Text = "Formula:";
            // 
            // txtFormula
            // 
            this.txtFormula.Location = new System.Drawing.Point(88, 40);
            this.txtFormula.Multiline = true;
            this.txtFormula.Name = "txtFormula";
            this.txtFormula.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtFormula.Size = new System.Drawing.Size(300, 60);
            this.txtFormula.TabIndex = 3;
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(12, 111);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(70, 16);
            this.lblType.TabIndex = 4;
            this.lblType.Text = "Type:";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Items.AddRange(new object[] {
            "Number",
            "Text"});
            this.cmbType.Location = new System.Drawing.Point(88, 108);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(100, 21);
            this.cmbType.TabIndex = 5;
            // 
            // lblLength
            // 
            this.lblLength.Location = new System.Drawing.Point(208, 111);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new System.Drawing.Size(70, 16);
            this.lblLength.TabIndex = 6;
            this.lblLength.Text = "Length:";
            // 
            // numLength
            // 
            this.numLength.Location = new System.Drawing.Point(288, 108);
            this.numLength.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numLength.Name = "numLength";
            this.numLength.Size = new System.Drawing.Size(100, 20);
            this.numLength.TabIndex = 7;
            this.numLength.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // lblDecimal
            // 
            this.lblDecimal.Location = new System.Drawing.Point(12, 139);
            this.lblDecimal.Name = "lblDecimal";
            this.lblDecimal.Size = new System.Drawing.Size(70, 16);
            this.lblDecimal.TabIndex = 8;
            this.lblDecimal.Text = "Decimals:";
            // 
            // numDecimal
            // 
            this.numDecimal.Location = new System.Drawing.Point(88, 136);
            this.numDecimal.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numDecimal.Name = "numDecimal";
            this.numDecimal.Size = new System.Drawing.Size(100, 20);
            this.numDecimal.TabIndex = 9;
            // 
            // lblScale
            // 
            this.lblScale.Location = new System.Drawing.Point(208, 139);
            this.lblScale.Name = "lblScale";
            this.lblScale.Size = new System.Drawing.Size(70, 16);
            this.lblScale.TabIndex = 10;
            this.lblScale.Text = "Scale:";
            // 
            // cmbScale
            // 
            this.cmbScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbScale.Items.AddRange(new object[] {
            "1",
            "1,000",
            "Million",
            "10 Million",
            "100 Million"});
            this.cmbScale.Location = new System.Drawing.Point(288, 136);
            this.cmbScale.Name = "cmbScale";
            this.cmbScale.Size = new System.Drawing.Size(100, 21);
            this.cmbScale.TabIndex = 11;
            // 
            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(12, 167);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(70, 16);
            this.lblHeader.TabIndex = 12;
            this.lblHeader.Text = "Header:";
            // 
            // txtHeader
            // 
            this.txtHeader.Location = new System.Drawing.Point(88, 164);
            this.txtHeader.MaxLength = 50;
            this.txtHeader.Name = "txtHeader";
            this.txtHeader.Size = new System.Drawing.Size(300, 20);
            this.txtHeader.TabIndex = 13;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(232, 200);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 14;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            // 
            // FrmCalcEditor
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 235);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblFormula);
            this.Controls.Add(this.txtFormula);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.lblLength);
            this.Controls.Add(this.numLength);
            this.Controls.Add(this.lblDecimal);
            this.Controls.Add(this.numDecimal);
            this.Controls.Add(this.lblScale);
            this.Controls.Add(this.cmbScale);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.txtHeader);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmCalcEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calc Editor";
            ((System.ComponentModel.ISupportInitialize)(this.numLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDecimal)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The calc being edited; ItemId 0 is a new one. After OK it is the saved calc, the same
        /// object that HTCalcs holds.
        /// </summary>
        public CalcItem Calc
        {
            get { return this.calc; }
            set
            {
                this.calc = value;
                this.txtName.Text = value.Name;
                this.txtFormula.Text = value.Formula;
                // A CalcType of 0 shows as Number; any other value shows as Text.
                this.cmbType.SelectedIndex = value.CalcType == 0 ? 0 : 1;
                // Clamped to the spinner range 1–255, e.g. 0 becomes 1 and 300 becomes 255;
                // decimals are clamped to 0–10 the same way.
                this.numLength.Value = Math.Max(this.numLength.Minimum, Math.Min(this.numLength.Maximum, value.CalcLength));
                this.numDecimal.Value = Math.Max(this.numDecimal.Minimum, Math.Min(this.numDecimal.Maximum, value.CalcDecimal));
                // A null or empty scale is shown as "1".
                string scale = value.CalcScale == null || value.CalcScale == "" ? "1" : value.CalcScale;
                // A stored scale that is not in the list is added, so it survives being saved back
                // through cmbScale.Text.
                if (!this.cmbScale.Items.Contains(scale)) this.cmbScale.Items.Add(scale);
                this.cmbScale.SelectedItem = scale;
                this.txtHeader.Text = value.Header;
                this.Text = value.ItemId == 0 ? "New Calc" : "Edit Calc - " + value.Name;
            }
        }

        /// <summary>
        /// An item symbol, an item symbol followed by a period number within its TimeBack, or the
        /// name of another calc.
        /// </summary>
        private bool IsKnownSymbol(string symbol, string calcName)
        {
            // Another calc's name counts as a symbol, but the calc's own name does not, so a
            // formula cannot refer to itself.
            if (VantageData.HTItemsSymbol.ContainsKey(symbol))
                return true;
            if (VantageData.HTCalcsSymbol.ContainsKey(symbol) && symbol != calcName)
                return true;

            // Example: "EPS3" is stripped to "EPS". A plain symbol would already have matched
            // above, and an all-digit word strips to "" and is rejected.
            string itemSymbol = symbol.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (itemSymbol.Length == 0 || itemSymbol.Length == symbol.Length || !VantageData.HTItemsSymbol.ContainsKey(itemSymbol))
                return false;
            int timeBack;
            DataDictItem ddItem = VantageData.HTItemsSymbol[itemSymbol] as DataDictItem;
            // The period must be no more than the item's TimeBack, ignoring sign: TimeBack -5
            // allows EPS0 to EPS5. A digit run too long for int fails TryParse and is rejected.
            return int.TryParse(symbol.Substring(itemSymbol.Length), out timeBack) && timeBack <= Math.Abs(ddItem.TimeBack);
        }

        /// <summary>
        /// Returns the first word of the formula that is neither a number, a quoted text nor a
        /// known symbol, or null.
        /// </summary>
        private string FindUnknownSymbol(string formula, string calcName)
        {
            // Quoted text such as 'abc' is replaced by a space, so words inside quotes are never
            // checked.
            string text = Regex.Replace(formula, "'[^']*'", " ");
            // Example: "EPS1 * 2 + (PE)" splits into EPS1, 2 and PE; empty pieces at the ends are
            // skipped below.
            foreach (string token in Regex.Split(text, @"[\s+\-*/^(),<>=&|%]+"))
            {
                double number;
                if (token.Length == 0) continue;
                // Invariant culture makes "1.5" a number whatever the user's locale; the Float
                // style also accepts forms like "1e3".
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) continue;
                if (!IsKnownSymbol(token, calcName)) return token;
            }
            return null;
        }

        private void ShowError(string message)
        {
            MessageBox.Show(message, "Calc Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            string name = this.txtName.Text.Trim();
            string formula = this.txtFormula.Text.Trim();

            if (name == "")
            {
                ShowError("Please enter a name for the Calc.");
                this.txtName.Focus();
                return;
            }
            if (formula == "")
            {
                ShowError("Please enter a formula for the Calc.");
                this.txtFormula.Focus();
                return;
            }

            // Only a calc with this name under a different ItemId blocks the save; keeping the
            // current calc's own name is allowed.
            CalcItem other = VantageData.HTCalcsSymbol[name] as CalcItem;
            if (other != null && other.ItemId != this.calc.ItemId)
            {
                ShowError("A Calc with the same name already exists. Please specify a different name.");
                this.txtName.Focus();
                return;
            }

            // The new name is passed so the formula cannot use it.
            string unknown = FindUnknownSymbol(formula, name);
            if (unknown != null)
            {
                ShowError(string.Format("Invalid Item in formula: {0}", unknown));
                this.txtFormula.Focus();
                return;
            }

            // Index 1 means Text; any other index, including no selection, is saved as 0.
            int calcType = this.cmbType.SelectedIndex == 1 ? 1 : 0;
            int length = (int)this.numLength.Value;
            int numDecimal = (int)this.numDecimal.Value;
            // Text is used, so a scale added to the list when loading is saved as it was.
            string scale = this.cmbScale.Text;
            string header = this.txtHeader.Text.Trim();

            VantageDB db = VantageData.VantageDB;
            // Every string field passes through EscapeXMLChars before going into an attribute; the
            // numbers are inserted as they are, and ItemId 0 is sent for a new calc.
            string xml = string.Format("<calcData><calcDef calcId=\"{0}\" name=\"{1}\" formula=\"{2}\" type=\"{3}\" length=\"{4}\" decimal=\"{5}\" scale=\"{6}\" header=\"{7}\" userid=\"{8}\"/></calcData>",
                this.calc.ItemId, db.EscapeXMLChars(name), db.EscapeXMLChars(formula), calcType, length, numDecimal,
                db.EscapeXMLChars(scale), db.EscapeXMLChars(header), db.EscapeXMLChars(VantageUser.UserDetails.UserId));

            // Passed by ref, so after CalcSave it holds the saved calc's id, which is new when
            // ItemId was 0.
            int calcId = this.calc.ItemId;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (!db.VantageWebSvc.CalcSave(xml, ref calcId))
                {
                    ShowError("The Calc could not be saved.");
                    return;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error saving the Calc" + Environment.NewLine + ex.Message);
                return;
            }
            finally
            {
                // Restores the cursor on every path, including the returns above.
                Cursor.Current = Cursors.Default;
            }

            // The entry under the old name is removed before the rename, so HTCalcsSymbol keeps no
            // stale key; a new calc has nothing to remove.
            if (this.calc.ItemId != 0 && this.calc.Name != null)
                VantageData.HTCalcsSymbol.Remove(this.calc.Name);
            // The object is updated in place, so anyone already holding this CalcItem sees the
            // saved values.
            this.calc.ItemId = calcId;
            this.calc.Name = name;
            // Description is kept equal to the name.
            this.calc.Description = name;
            this.calc.Formula = formula;
            this.calc.CalcType = calcType;
            this.calc.CalcLength = length;
            this.calc.CalcDecimal = numDecimal;
            this.calc.CalcScale = scale;
            this.calc.Header = header;
            VantageData.HTCalcs[calcId] = this.calc;
            VantageData.HTCalcsSymbol[name] = this.calc;
            // Called only after both lookup tables hold the saved calc.
            VantageData.CalcsChanged(this);

            // Setting DialogResult closes the modal dialog; this happens only after a successful
            // save.
            this.DialogResult = DialogResult.OK;
        }
    }
}
