/*
 * Extends a data-grid text column so that its edit box has a right-click menu with item lookup
 * plus cut, copy and paste, and raises CriteriaChanged whenever the edit box loses focus. The
 * lookup strips surrounding parentheses from the cell text and tries the calc table first, then
 * the item table, in VantageData. If both miss, it splits trailing digits off the stripped text as
 * a timeback and checks them against that item's TimeBack. A found item goes to
 * GotoItemDefinition subscribers; a failure shows an error box and raises nothing.
 */
using System;
using System.Windows.Forms;

namespace DALNORIA.Vantage.AddIn
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataGridTextColumn : DataGridTextBoxColumn
    {
        /// <summary>
        /// Raised with no arguments from TextBox_LostFocus, so subscribers have to read the grid
        /// themselves.
        /// </summary>
        public delegate void LostFocus_EventHandler();
        public event LostFocus_EventHandler CriteriaChanged;

        public delegate void GotoItemDefinition_EventHandler(CustomItem item);
        public event GotoItemDefinition_EventHandler GotoItemDefinition;

        private ContextMenu RClkMenuTxtBox;
        private MenuItem mnuTxtDef;
        private MenuItem mnuTxtCut;
        private MenuItem mnuTxtCopy;
        private MenuItem mnuTxtPaste;

        public DataGridTextColumn()
        {

            #region rightclick menu for the textbox
            this.mnuTxtDef = new MenuItem();
            this.mnuTxtDef.Index = 0;
            this.mnuTxtDef.Text = "Go to Item Definition";
            this.mnuTxtDef.Click += new EventHandler(this.mnuTxtDef_Click);
            //
            // mnuTxtCut
            //
            this.mnuTxtCut = new MenuItem();
            this.mnuTxtCut.Index = 1;
            this.mnuTxtCut.Shortcut = Shortcut.CtrlX;
            this.mnuTxtCut.ShowShortcut = false;
            this.mnuTxtCut.Text = "Cut";
            this.mnuTxtCut.Click += new EventHandler(this.mnuTxtCut_Click);
            // 
            // mnuTxtCopy
            // 
            this.mnuTxtCopy = new MenuItem();
            this.mnuTxtCopy.Index = 2;
            this.mnuTxtCopy.Shortcut = Shortcut.CtrlC;
            this.mnuTxtCopy.ShowShortcut = false;
            this.mnuTxtCopy.Text = "Copy";
            this.mnuTxtCopy.Click += new EventHandler(this.mnuTxtCopy_Click);
            // 
            // mnuTxtPaste
            // 
            this.mnuTxtPaste = new MenuItem();
            this.mnuTxtPaste.Index = 3;
            this.mnuTxtPaste.Shortcut = Shortcut.CtrlV;
            this.mnuTxtPaste.ShowShortcut = false;
            this.mnuTxtPaste.Text = "Paste";
            this.mnuTxtPaste.Click += new EventHandler(this.mnuTxtPaste_Click);
            // 
            // RClkMenuTxtBox
            // 
            this.RClkMenuTxtBox = new ContextMenu(new MenuItem[] {
            this.mnuTxtDef , 
            this.mnuTxtCut,
            this.mnuTxtCopy,
            this.mnuTxtPaste}); 
            // The menu is attached to the column's single edit TextBox, so it appears for
            // whichever cell of this column is being edited.
            TextBox.ContextMenu = RClkMenuTxtBox;
            #endregion

            this.TextBox.LostFocus += new EventHandler(TextBox_LostFocus);

        }

        /// <summary>
        /// Splits the trimmed cell text into a mnemonic and a trailing run of digits. For example,
        /// "ABC12" gives itemid "ABC" and timeback 12. If "ABC" is in HTItemsSymbol with TimeBack
        /// -24, the limit is 24 and 12 &lt;= 24, so ddItem is set and the item's ItemId is returned
        /// as {ItemId[12]}. Text without trailing digits, an unknown mnemonic, or a timeback above
        /// the limit returns a message starting with "###". ddItem is replaced only when the
        /// mnemonic is found.
        /// </summary>
        private string FindHistoricalItem(ref DataDictItem ddItem)
        {
            char[] charsToTrim = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            string itemid, timebackstr;
            int timeback;
            string ret;

            string txt = this.TextBox.Text;
            txt=txt.Trim().TrimStart('(').TrimEnd(')');
            // TrimEnd strips only trailing digits, so digits inside the mnemonic survive: "A1B22"
            // gives "A1B" and timeback 22.
            itemid = txt.TrimEnd(charsToTrim);

            if (itemid.Length < txt.Length)
            {
                timebackstr = txt.Substring(itemid.Length);
                timeback = int.Parse(timebackstr);

                if (VantageData.HTItemsSymbol.ContainsKey(itemid))
                {
                    ddItem = VantageData.HTItemsSymbol[itemid] as DataDictItem;
                    int ttb = Math.Abs(ddItem.TimeBack);
                    // The check uses the magnitude of TimeBack, so the stored sign doesn't matter,
                    // and a timeback equal to the limit is accepted.
                    if (timeback <= ttb)
                    {
                        ret = string.Format("{{{0}[{1}]}}", ddItem.ItemId, timeback);
                        return ret;
                    }
                    else
                    {
                        ret = string.Format("###The specified timeback for item {0} is incorrect", itemid);
                        return ret;
                    }
                }
                else
                {
                    ret = string.Format("###Invalid Item: {0}", txt);
                    return ret;
                }
            }
            else
            {
                ret = string.Format("###Invalid Item: {0}", txt);
                return ret;
            }
        }

        /// <summary>
        /// this method assumes that the current cell text must be a valid db item mnemonic,
        /// therefore it would return the appropriate CustomItem in the form of DataDictItem or CalcItem.
        /// </summary>
        private CustomItem CheckHistoricalItem()
        {
            DataDictItem ddItem = new DataDictItem();
            CalcItem calcItem = new CalcItem();

            string mn = this.TextBox.Text;
            //remove the surrounding ()
            string mn1, mnrtn;
            // Only leading and trailing parentheses are removed, so "(X)" and "((X" both become
            // "X". FindHistoricalItem later reads the TextBox text again, trimmed of whitespace
            // and of the same parentheses.
            mn1 = mn.TrimStart('(');
            mnrtn = mn1.TrimEnd(')');

            //if the item has been in the dictionary then just return it
            if (VantageData.HTCalcsSymbol.ContainsKey(mnrtn))
            {
                // Calc items take precedence over data-dictionary items that share the same
                // mnemonic.
                calcItem = VantageData.HTCalcsSymbol[mnrtn] as CalcItem;
                return calcItem;
            }
            else if (VantageData.HTItemsSymbol.ContainsKey(mnrtn))
            {
                ddItem = VantageData.HTItemsSymbol[mnrtn] as DataDictItem;
                return ddItem;

            }
            else //construct the Vantage item id
            {
                string err = FindHistoricalItem(ref ddItem);

                // On failure the returned string is itself the message and is shown unchanged;
                // null tells the menu handler to do nothing.
                if (err.StartsWith("###"))// ### stands for 'Exclamation' since db symbols may contain ! characters
                {
                    System.Windows.Forms.MessageBox.Show(err, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return null;
                }
                else return ddItem;
            }
       }

        void TextBox_LostFocus(object sender, EventArgs e)
        {
            CriteriaChanged();
        }


        /// <summary>
        /// GotoItemDefinition is raised only when the lookup produced an item.
        /// </summary>
        private void mnuTxtDef_Click(object sender, EventArgs e)
        {
            CustomItem item = CheckHistoricalItem();
            if (item!=null)
            {
                GotoItemDefinition(item);
            }
        }

        private void mnuTxtCut_Click(object sender, EventArgs e)
        {
            TextBox.Cut();
        }

        private void mnuTxtCopy_Click(object sender, EventArgs e)
        {
            TextBox.Copy();
        }

        private void mnuTxtPaste_Click(object sender, EventArgs e)
        {
            TextBox.Paste();
        
        }
    }
}
