/*
 * Names one screen entry using only CustomItem's id, name, description and item type; it adds no
 * state of its own. The parameterless constructor blanks every string to "" instead of leaving it
 * null.
 */
using System;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.AddIn
{
    [Serializable]
    [ComVisible(false)]
    public class ScreenList : CustomItem
    {
        public ScreenList()
        {
            this.itemId = 0;
            this.itemName = "";
            this.description = "";
            this.itemType = "";
        }

        public ScreenList(int pScreenID, string pName, string pDesc, string pItemType)
            : base(pScreenID, pName, pDesc, pItemType)
        {
        }

        public ScreenList(ScreenList oScreenList)
            : base(oScreenList.itemId, oScreenList.itemName, oScreenList.description, oScreenList.itemType)
        {
        }
    }
}
