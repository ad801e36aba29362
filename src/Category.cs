/*
 * Holds plain data types for categories and their frequencies. The file also defines the arguments
 * of a button-column event. FrequencyCategory and Category can each turn themselves into one
 * backtick-separated string. CategoryFrequencyXRef links a Category to a FrequencyCategory and a
 * DateTypes code. Category owns two untyped lists, one of items and one of sub-categories, which
 * its copy constructor duplicates shallowly.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.AddIn
{
    [ComVisible(false)]
    public class ButtonColumnEventArgs : EventArgs
    {
        #region Internal Variables
        private int m_rowNum;
        private int m_columnNum;
        private string m_buttonValue;
        #endregion

        #region Defined Properties
        public int Column
        {
            get { return m_columnNum; }
        }

        public int Row
        {
            get { return m_rowNum; }
        }

        public string ButtonValue
        {
            get { return m_buttonValue; }
        }
        #endregion

        #region constructor

        /// <summary>
        /// The row, column and button value are fixed here; the properties are read-only, so a
        /// handler cannot change them.
        /// </summary>
        public ButtonColumnEventArgs(int rowNum, int columnNum, string buttonValue)
        {
            m_rowNum = rowNum;
            m_columnNum = columnNum;
            m_buttonValue = buttonValue;
        }
        #endregion
    }



    [Serializable]
    [ComVisible(false)]
    public class FrequencyCategory
    {
        String catName;
        Int32 dateType;
        Int32 dateOrder;

        /// <summary>
        /// Joins the three fields with a backtick and no trailing one; for example, ("Sales", 2, 1)
        /// gives "Sales`2`1".
        /// </summary>
        public override string ToString()
        {
            const char sSEPARATOR = '`';
            return catName + sSEPARATOR
                + dateType + sSEPARATOR
                + dateOrder;
        }
        public FrequencyCategory(string sPCatName, Int32 iPDateType, Int32 iPDateOrder)
        {
            catName = sPCatName;
            dateType = iPDateType;
            dateOrder = iPDateOrder;
        }

        public String Name
        {
            get { return catName; }
        }
        public Int32 DateType
        {
            get { return dateType; }
        }
        public Int32 DateOrder
        {
            get { return dateOrder; }
        }
    }

    [Serializable]
    [ComVisible(false)]
    public class DateTypes
    {
        /// <summary>
        /// DT_NOTAPPLY (-1) is the default frequency of a new CategoryFrequencyXRef; the codes are
        /// not contiguous, since 4 is followed by 7.
        /// </summary>
        public const Int32 DT_NOTAPPLY = -1;
        public const Int32 DT_NONE = 0;
        public const Int32 DT_QUARTERLY = 1;
        public const Int32 DT_MONTHLY = 2;
        public const Int32 DT_WEEKLY = 3;
        public const Int32 DT_DAILY = 4;
        public const Int32 DT_ANNUAL = 7;
    }

    [Serializable]
    [ComVisible(false)]
    public class CategoryFrequencyXRef
    {
        private Category cat;
        private FrequencyCategory freqCat;
        private Int32 dateType; // also known as the frequency

        /// <summary>
        /// Starts with no category, no frequency category (freqCat stays null) and a date type of
        /// DT_NOTAPPLY, so readers must check for nulls before use.
        /// </summary>
        public CategoryFrequencyXRef()
        {
            cat = null;
            dateType = DateTypes.DT_NOTAPPLY;
        }
        public Category Cat
        {
            get { return cat; }
            set { cat = value; }
        }
        public FrequencyCategory FreqCat
        {
            get { return freqCat; }
            set { freqCat = value; }
        }
        public Int32 DateType
        {
            get { return dateType; }
            set { dateType = value; }
        }

    }

    [Serializable]
    [ComVisible(false)]
    public class Category
    {
        int catId;
        string catName;
        string code;
        int order;
        string userId;
        int viewByIndex;

        /// <summary>
        /// Untyped lists, so elements come back as object and need a cast.
        /// </summary>
        ArrayList lItems;
        ArrayList lSubCategories;
        /// <summary>
        /// Unlike FrequencyCategory, this ends with a separator and leaves out viewByIndex and both
        /// lists; for example, (5, "Main", "fs", 3, "u1") gives "5`Main`FS`3`u1`".
        /// </summary>
        public override string ToString()
        {
            const string sSEPARATOR = "`";
            return catId + sSEPARATOR
                + catName + sSEPARATOR
                + code + sSEPARATOR
                + order + sSEPARATOR
                + userId + sSEPARATOR;
        }
        #region public properties

        /// <summary>
        /// Returns the live list, so anything a caller adds or removes changes this category
        /// directly.
        /// </summary>
        public ArrayList ListOfItems
        {
            get { return lItems; }
        }

        public String Name
        {
            get { return catName; }
        }
        public ArrayList ListOfSubCategories
        {
            get { return lSubCategories; }
        }
        public int CatId
        {
            get { return catId; }
        }
        public String Code
        {
            get { return code; }
        }
        public Int32 Order
        {
            get { return order; }
            set { order = value; }
        }
        public Int32 ViewByIndex
        {
            get { return viewByIndex; }
            set { viewByIndex = value; }
        }
        #endregion

        /// <summary>
        /// Only the two lists are created; the id, name, code and user stay at default values (0 or
        /// null), and ToString renders the null strings as empty.
        /// </summary>
        public Category()
        {
            lItems = new ArrayList();
            lSubCategories = new ArrayList();
        }

        /// <summary>
        /// The code is stored upper-cased, and "FS" in any case gets view index 2. A null code
        /// throws here.
        /// </summary>
        public Category(int iPCatId, string sPName, string sPCode, int iPOrder, string sUserId) : this()
        {
            catId = iPCatId;
            catName = sPName;
            code = sPCode.ToUpper();
            userId = sUserId;
            order = iPOrder;
            if (code == "FS")
            {
                viewByIndex = 2;
            }
            else
            {
                viewByIndex = 0;
            }
        }
        // copy constructor
        public Category(Category CatItem) : this()
        {
            catId = CatItem.catId;
            catName = CatItem.catName;
            code = CatItem.code;
            // new ArrayList(source) copies the references, so the copy gets its own lists but
            // shares the item and sub-category objects with the original.
            lItems = new ArrayList(CatItem.lItems);
            lSubCategories = new ArrayList(CatItem.lSubCategories);
            order = CatItem.order;
            userId = CatItem.userId;
            viewByIndex = CatItem.viewByIndex;
        }

    }
}
