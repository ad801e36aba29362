/*
 * Holds one item's type, id, name and description in protected fields that every constructor and
 * property uses directly, and joins them into one backtick-separated line in ToString.
 */
using System;

namespace DALNORIA.Vantage.AddIn
{

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CustomItem
    {

        protected string itemType;
        protected int itemId;
        protected string itemName;
        protected string description;

        public CustomItem()
        {
        }

        public CustomItem(string pItemType, int pItemId, string pItemName, string pDescription)
        {
            itemType = pItemType;
            itemId = pItemId;
            itemName = pItemName;
            description = pDescription;
        }

        /// <summary>
        /// Joins the fields in the order type, id, name, description; for example type "A", id 7,
        /// name "N" and description "D" give A`7`N`D, and a null field leaves nothing between its
        /// backticks.
        /// </summary>
        public override string ToString()
        {
            string D = "`";
            return this.itemType + D + this.itemId + D + this.itemName + D + this.description;
        }


        /// <summary>
        /// Takes the same four values as the first full constructor, but with the id first and the
        /// type last, which keeps the two overloads apart.
        /// </summary>
        public CustomItem(int iPItemId, string sPName, string sPDesc, string sPItemType)
        {
            itemId = iPItemId;
            itemName = sPName;
            description = sPDesc;
            itemType = sPItemType;
        }


        /// <summary>
        /// Leaves the type null, so ToString's output starts with a backtick.
        /// </summary>
        public CustomItem(int iPItemId, string sPName, string sPDesc)
        {
            itemId = iPItemId;
            itemName = sPName;
            description = sPDesc;
        }

        public string ItemType
        {
            get
            {
                return itemType;
            }
            set
            {
                itemType = value;
            }
        }

        public int ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public string Name
        {
            get
            {
                return itemName;
            }
            set
            {
                itemName = value;
            }
        }

        /// <summary>
        /// Reads and writes the same field as Name, so a change through one shows through the other
        /// unless a subclass overrides it.
        /// </summary>
        public virtual string Symbol
        {
            get
            {
                return itemName;
            }
            set
            {
                itemName = value;
            }
        }
    }


}
