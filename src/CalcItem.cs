/*
 * Holds one calculated item: a formula string plus display settings for length, decimals, scale
 * and header, on top of the id, name, description and item type kept by CustomItem. CalcType is
 * tied to the item type, with 0 meaning "Decimal" and any other value meaning "String". Symbol
 * exposes the item name, and the copy constructor duplicates every setting.
 */
using System;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.AddIn
{
    [Serializable]
    [ComVisible(false)]
    public class CalcItem : CustomItem
    {
        string formula;
        int calcType;
        int calcDecimal;
        string calcScale;
        string header;
        int calcLength;

        /// <summary>
        /// Starts with a length of 10, 2 decimals and a scale of "1", while the formula and header
        /// stay null until set.
        /// </summary>
        public CalcItem()
        {
            this.Name = "";
            this.itemId = 0;
            this.itemType = "String";
            this.calcType = 0;
            this.calcDecimal = 2;
            this.calcScale = "1";
            this.calcLength = 10;
        }
        /// <summary>
        /// pCalcType is written straight into the field, so the setter's mapping to itemType does
        /// not run; itemType is whatever CustomItem's three-argument constructor leaves.
        /// </summary>
        public CalcItem( int pCalcID, string pName, string pDesc, string pFormula, int pCalcType, 
            int pCalcLength, int pCalcDecimal, string pCalcScale, string pHeader ) : base( pCalcID, pName, pDesc )
        {
            this.formula = pFormula;
            this.calcLength = pCalcLength;
            this.calcType = pCalcType;
            this.calcDecimal = pCalcDecimal;
            this.calcScale = pCalcScale;
            this.header = pHeader;
        }

        /// <summary>
        /// Uses the four-argument base constructor so the copy keeps the source's itemType; the
        /// string fields share references, which is harmless because strings are immutable.
        /// </summary>
        public CalcItem( CalcItem oCalc ) : base( oCalc.itemId, oCalc.itemName, oCalc.description, oCalc.itemType )
        {
            this.formula = oCalc.formula;
            this.calcLength = oCalc.calcLength;
            this.calcType = oCalc.calcType;
            this.calcDecimal = oCalc.calcDecimal;
            this.calcScale = oCalc.calcScale;
            this.header = oCalc.header;
        }

        /// <summary>
        /// The symbol is the item name itself, so renaming the item changes its symbol.
        /// </summary>
        public override string Symbol
        {
            get { return itemName; }
        }

        public string Formula
        {
            get { return formula; }
            set { this.formula = value; }
        }

        public int CalcType
        {
            get { return calcType; }
            // This setter is the only place in the class that updates itemType; for example,
            // setting 0 gives "Decimal" and setting 3 gives "String".
            set
            {
                this.calcType = value;
                if (this.calcType == 0)
                {
                    this.itemType = "Decimal";
                }
                else
                {
                    this.itemType = "String";
                }
            }
        }

        /// <summary>
        /// Private: computes the same 0-to-"Decimal" mapping from the current calcType without
        /// storing it.
        /// </summary>
        string ItemTypeCalc
        {
            get
            {
                if (calcType == 0)
                {
                    return "Decimal";
                }
                else
                {
                    return "String";
                }
            }
        }

        public int CalcDecimal
        {
            get { return calcDecimal; }
            set { this.calcDecimal = value; }
        }

        public int CalcLength
        {
            get { return calcLength; }
            set { this.calcLength = value; }
        }

        /// <summary>
        /// Kept as text, for example "1"; nothing here parses or checks it as a number.
        /// </summary>
        public string CalcScale
        {
            get { return calcScale; }
            set { this.calcScale = value; }
        }

        public string Header
        {
            get { return header; }
            set { this.header = value; }
        }
    }
}
