using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using WS = DALNORIA.Vantage.AddIn.WS;

using System.ComponentModel;
using System.Web;

namespace DALNORIA.Vantage.AddIn
{
    /// <summary>
    /// Hidden from COM export. Most of the data it loads lives in static members of VantageData,
    /// and several methods go through the shared VantageData.VantageDB instance rather than this,
    /// so more than one instance would still share one cache.
    /// </summary>
    [ComVisible(false)]
    public class VantageDB
    {
        /// <summary>
        /// List-type codes carried in the ListType column of cross-reference rows. In this class
        /// the switches act only on CD_CATEGORY, CD_STOCK and CD_DATADICT; a row with any other
        /// code adds nothing, although its parent category is still reported as found.
        /// </summary>
        public const int CD_CATEGORY                = 0;
        public const int CD_DATADICT                = 1;
        public const int CD_CALC                    = 2;
        public const int CD_STOCK                   = 3;
        public const int CD_INDUSTRYGROUP           = 4;
        public const int CD_MAINSECTOR              = 5;
        public const int CD_SUBSECTOR               = 6;
        public const int CD_MAININDUSTRY            = 7;

        /// <summary>
        /// Cache file names, joined directly onto XL.ApplicationDataPath. Each is rewritten only on
        /// a full download and read back by ReadStockData or ReadItemData when the next refresh is
        /// incremental.
        /// </summary>
        private const string datStocksFilename      = "Stocks.dat";
        private const string datStockCatFilename    = "StockCategories.dat";
        private const string datStocksXRefFilename  = "StockXRef.dat";
        private const string datItemsFilename       = "Items.dat";
        private const string datItemCatFilename     = "ItemCategories.dat";
        private const string datItemXRefFilename    = "ItemXRef.dat";
        private const string datFreqCatFilename     = "FreqCategories.dat";

        /// <summary>
        /// Rows in the cache files end with character code 12 and category and cross-reference
        /// fields are split on a backtick. Nothing is escaped, so a stored value containing either
        /// character splits into extra rows or fields when read back.
        /// </summary>
        private const char rowDelim                 = (char)12;
        private const char fieldDelim               = '`';

        /// <summary>
        /// Values of the DPFlag column and argument. Zero means the plain value; GetDPItemName
        /// appends a suffix for each of these three, and DALNORIA converts any nonzero-flag result
        /// to Decimal.
        /// </summary>
        public const int DP_YEAR_AGO_PERIOD = 1;
        public const int DP_PREVIOUS_PERIOD = 2;
        public const int DP_COMMON_SIZE = 3;
        /// <summary>
        /// Created on first access through VantageWebSvc and kept for the life of this object
        /// unless the setter replaces it.
        /// </summary>
        private WS.VantageWS vantageWS;
        /// <summary>
        /// One container per proxy instance, so cookies set by the server persist across every call
        /// made through that proxy.
        /// </summary>
        private CookieContainer cookieContainer;
        /// <summary>
        /// Exposed through ErrorMsg; within this class it is only ever set to empty, because the
        /// errMsg names inside VantageWebSvc are locals that shadow it.
        /// </summary>
        private string errMsg;
        /// <summary>
        /// Cleared at the start of RefreshTickerList and RefreshDataItems and set only when each
        /// finishes without an exception; Initialized needs both.
        /// </summary>
        private bool bStockListInitialized;
        private bool bDataListInitialized;
        /// <summary>
        /// Passed by the background worker to RefreshUserData; true forces a full download of both
        /// stocks and data items.
        /// </summary>
        private bool userDataFullRead;
        public string delimItem = "#";
        public string delimCalc = "$";
        public string BAFMLA = "=DALNORIA";

        /// <summary>
        /// Matches the signature of FetchReportData so a caller can hold and invoke that method
        /// through a delegate.
        /// </summary>
        public delegate DataSet FetchReportDataDelegate(BackgroundWorker bwThread, int reportID, string tickerList, string itemList, string rptParams);
        /// <summary>
        /// Lets RefreshUserData run RefreshDataItems through BeginInvoke while RefreshTickerList
        /// runs on the calling thread.
        /// </summary>
        private delegate void RefreshDataItems_Delegate(bool fullRead);
        /// <summary>
        /// Raised from bwThread_RunWorkerCompleted after a background refresh, unless the worker
        /// reports cancellation.
        /// </summary>
        public delegate void RefreshUserDataCompletedDelegate(object sender, RunWorkerCompletedEventArgs e);
        public event RefreshUserDataCompletedDelegate RefreshUserDataCompleted;

        /// <summary>
        /// Replaced with a new worker each time RefreshUserDataAsync starts a refresh;
        /// IsUserDataInitializing reads it. FetchReportData takes a parameter of the same name that
        /// hides this field.
        /// </summary>
        private BackgroundWorker bwThread = null;

        /// <summary>
        /// Suffixes that GetDPItemName appends to an item name for the matching DP_ flag.
        /// </summary>
        public string DP_YEAR_AGO_PERIOD_NAME = " - Period vs Year Ago Period";
        public string DP_PREVIOUS_PERIOD_NAME = " - Period vs Previous Period";
        public string DP_COMMON_SIZE_ITEM_NAME = " - Common Size";

        /// <summary>
        /// Construction is not cheap: ValidateUser may create the web service proxy, send a test
        /// request, show a credential dialog and validate the user against the server, all on the
        /// calling thread.
        /// </summary>
        public VantageDB()
        {
            errMsg = "";
            this.vantageWS = null;
            UserDataFullRead = false;
            ValidateUser();
        }

        public bool UserDataFullRead
        {
            get
            {
                return userDataFullRead;
            }
            set
            {
                userDataFullRead = value;
            }
        }

        /// <summary>
        /// Reads true only when both lists loaded. Setting it assigns both flags, so setting false
        /// makes the next RefreshUserDataAsync start a new refresh.
        /// </summary>
        public bool Initialized
        {
            get { return (bStockListInitialized && bDataListInitialized); }
            set 
            {
                bStockListInitialized = value;
                bDataListInitialized = value;
            }
        }

        public string ErrorMsg
        {
            get { return errMsg; }
        }

        public void UpdateWSURL(string server)
        {
            if (vantageWS != null)
            {
                vantageWS.Url = (VantageUser.UserDetails.UseSSL ? "https://" : "http://") + server + "/VantageWS/VantageWS.asmx";
            }
        }

        /// <summary>
        /// Lazily creates and configures the proxy, then sends a HelloWorld test. Because the field
        /// is assigned before the test, an exception thrown below still leaves the proxy cached,
        /// and later accesses return it without testing again.
        /// </summary>
        public WS.VantageWS VantageWebSvc
        {
            get 
            {

                TimeSpan createTime = TimeSpan.Zero;
                TimeSpan setupTime = TimeSpan.Zero;
                TimeSpan testTime = TimeSpan.Zero;
                DateTime start = DateTime.Now;

                if (vantageWS == null)
                {
                    DateTime ws_start = DateTime.Now;

                    this.vantageWS = new WS.VantageWS();
                    createTime = DateTime.Now - ws_start;

                    ws_start = DateTime.Now;

                    // Timeout is set before the first request, so the test call and every later
                    // call use this value.
                    this.vantageWS.Timeout = 300000;
                    // Must follow the assignment above, since UpdateWSURL does nothing while
                    // vantageWS is null.
                    this.UpdateWSURL(VantageUser.UserDetails.WebServer);
                    this.cookieContainer = new CookieContainer();

                    this.vantageWS.CookieContainer = this.cookieContainer;

                    string hw = ""; 
                    // A proxy is assigned only when the user profile supplies one; otherwise the
                    // proxy object keeps its own default.
                    IWebProxy webProxy = VantageUser.UserDetails.GetUserProxy();
                    if (webProxy != null)
                    {
                        this.vantageWS.Proxy = webProxy;
                    }

                    setupTime = DateTime.Now - ws_start;

                    ws_start = DateTime.Now;
                    try
                    {
                        // The test request also records in ValidProxyUser whether a call got
                        // through; ValidateUser relies on that flag.
                        hw = SendTestWSRequest();
                    }
                    catch (WebException webEx)
                    {
                        string errMsg = "";
                        // With explicit proxy credentials configured, any failure is reported as a
                        // proxy problem and rethrown with the original status and response so
                        // callers can still inspect them.
                        if (webProxy != null && webProxy.Credentials != null)
                        {
                            errMsg = "Invalid Proxy or error accessing Proxy. Please check your Proxy settings in User Profile";
                            throw new WebException(errMsg + Environment.NewLine + "[" + webEx.Message + "]", webEx.InnerException, webEx.Status, webEx.Response);
                        }
                        else
                        {
                            try
                            {
                                // The bare rethrow happens inside the inner try, so a failure with
                                // no HTTP response is caught by the inner catch below and ends in
                                // the general connection message.
                                HttpWebResponse httpWebResponse = (HttpWebResponse)webEx.Response;
                                if (httpWebResponse == null)
                                    throw;
                                // On a 407 response the user is asked for proxy credentials, which
                                // go to the configured proxy or, without one, to the process-wide
                                // default proxy, and the test is sent once more. For any other
                                // status, or a cancelled dialog, the getter returns the proxy
                                // without throwing and ValidProxyUser stays false.
                                if (httpWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                                {
                                    VantageUser.UserDetails.ValidProxyUser = false;
                                    FrmUserCredential f = new FrmUserCredential();
                                    if (f.ShowDialog(XL.Window) == DialogResult.OK)
                                    {
                                        if (vantageWS.Proxy != null)
                                        {
                                            vantageWS.Proxy.Credentials = f.UserCredential;
                                        }
                                        else
                                        {
                                            WebRequest.DefaultWebProxy.Credentials = f.UserCredential;
                                        }
                                        // A second failure here is caught below and reported with
                                        // both messages.
                                        SendTestWSRequest();
                                    }
                                }
                            }
                            catch (WebException wEx)
                            {
                                errMsg = "Error! Connecting to Vantage Server. If you have different settings than your IE settings please add them in the Proxy Settings under User Profile. ";
                                throw new WebException(errMsg + Environment.NewLine + "[" + webEx.Message + "]" + Environment.NewLine + "[" + wEx.Message + "]", webEx.InnerException, webEx.Status, webEx.Response);
                            }
                        }
                    }

                    testTime = DateTime.Now - ws_start;

                    TimeSpan final = DateTime.Now - start;
                }

                return this.vantageWS; 
            }
            // Assigning null makes the next get build, configure and test a fresh proxy.
            set { this.vantageWS = value; }
        }

        /// <summary>
        /// The flag is cleared before the call so that an exception from HelloWorld leaves it
        /// false; it becomes true only after a successful round trip.
        /// </summary>
        private string SendTestWSRequest()
        {
            VantageUser.UserDetails.ValidProxyUser = false;
            string hw = vantageWS.HelloWorld();
            VantageUser.UserDetails.ValidProxyUser = true;
            return hw;
        }

        public bool IsUserDataInitializing()
        {
            if (bwThread != null && bwThread.IsBusy)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when it started a refresh. The check reads the shared
        /// VantageData.VantageDB instance, and the work runs on a new BackgroundWorker, so this
        /// returns at once and RefreshUserDataCompleted reports completion.
        /// </summary>
        public bool RefreshUserDataAsync()
        {
            bool bInit = false;
            if (!VantageData.VantageDB.Initialized)
            {
                bInit = true;
                XL.ShowMessage("Refreshing User Data.  Please Wait", false);
                bwThread = new BackgroundWorker();
                bwThread.DoWork += new DoWorkEventHandler(bwThread_DoWork);
                bwThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwThread_RunWorkerCompleted);
                bwThread.RunWorkerAsync();
            }
            return bInit;
        }

        /// <summary>
        /// Runs on the worker's thread. Cancellation is checked only after the whole refresh has
        /// returned, so a cancel request does not shorten the work; it only suppresses the
        /// completed event.
        /// </summary>
        void bwThread_DoWork(object sender, DoWorkEventArgs e)
        {
            VantageData.VantageDB.RefreshUserData(this.UserDataFullRead);
            if (bwThread.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        void bwThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled && this.RefreshUserDataCompleted != null)
            {
                this.RefreshUserDataCompleted(sender, e);
            }
        }

        /// <summary>
        /// Skipped entirely for an initial user. Otherwise it attaches a new authentication token,
        /// and only when the connectivity test succeeded does it ask the server to validate the
        /// credentials. Every outcome sets ValidUser, and any exception, including one from
        /// creating the proxy, is shown and leaves ValidUser false.
        /// </summary>
        public void ValidateUser()
        {
            try
            {
                DateTime start = DateTime.Now;

                TimeSpan checkTime = TimeSpan.Zero;
                TimeSpan tokenTime = TimeSpan.Zero;
                TimeSpan validateTime = TimeSpan.Zero;

                if (!VantageUser.UserDetails.InitialUser)
                {
                    checkTime = DateTime.Now - start;

                    start = DateTime.Now;

                    // This may be the first access to VantageWebSvc, so proxy creation and its
                    // connectivity test can throw here; the catch at the end handles that.
                    VantageWebSvc.AuthenticationTokenValue = VantageUser.UserDetails.GetNewAuthenticationToken();
                    
                    tokenTime = DateTime.Now - start;

                    start = DateTime.Now;
                    string userInfo = "";

                    // False when the connectivity test failed or a proxy credential prompt was
                    // cancelled, so no credential check is sent through a connection known not to
                    // work.
                    if (VantageUser.UserDetails.ValidProxyUser)
                    {
                        if (VantageWebSvc.ValidateUserCredentials(out userInfo))
                        {
                            validateTime = DateTime.Now - start;

                            VantageUser.UserDetails.UserInfo = userInfo;
                            VantageUser.UserDetails.ValidUser = true;
                        }
                        else
                        {
                            MessageBox.Show("Invalid User Id/Password. Please check your User Profile", "User Validation", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            VantageUser.UserDetails.ValidUser = false;
                        }
                    }
                    else
                    {
                        VantageUser.UserDetails.ValidUser = false;
                    }
                }
            }
            catch (Exception ex)
            {
                XL.ShowWSErrMsg(ex.Message, "User Validation");
                VantageUser.UserDetails.ValidUser = false;
            }
        }

        /// <summary>
        /// bufLength is the uncompressed size the server reported. Read may return fewer bytes than
        /// requested, so the loop keeps reading until the buffer is full or the stream ends; bytes
        /// never filled stay zero. The XML is then parsed into a DataSet, and any exception makes
        /// the method return null.
        /// </summary>
        private DataSet DecompressDataSet(byte[] bytTickerList, int bufLength)
        {
            DataSet dsTable = null;
            MemoryStream memOut = null;

            try
            {
                MemoryStream memIn = new MemoryStream(bytTickerList);
                // The GZip stream leaves the memory stream open, which is why memIn is closed
                // separately after reading.
                GZipStream gzipStrmIn = new GZipStream(memIn, CompressionMode.Decompress, true);
                byte[] decompressed = new byte[bufLength];
                int read = 0, n;
                while (read < bufLength && (n = gzipStrmIn.Read(decompressed, read, bufLength - read)) > 0) read += n;
                memIn.Close();

                dsTable = new DataSet();
                memOut = new MemoryStream(decompressed);

                dsTable.ReadXml(memOut);
                memOut.Close();
            }
            catch
            {
                dsTable = null;
            }

            return dsTable;
        }

        /// <summary>
        /// Table 0 carries the server's full-read decision in row 0, column 1. On a full read,
        /// tables 1 to 3 hold stocks, stock categories and category-to-list links, which rebuild
        /// the maps and the three cache files; otherwise table 1 holds changed categories and table
        /// 2 the links used to refill the category contents.
        /// </summary>
        private void RefreshTickerList(bool fullRead)
        {
            try
            {
                bStockListInitialized = false;
                TimeSpan fetchTime = TimeSpan.Zero;
                DateTime start = DateTime.Now;
                byte[] bytCompressed;
                int bufLength = 0;


                // A null result from DecompressDataSet makes the first access to dsTable throw,
                // which ends in the message box at the bottom with the stock list marked
                // uninitialized.
                bytCompressed = VantageData.VantageDB.VantageWebSvc.FetchTickerListCompressed(VantageUser.UserDetails.UserId, Convert.ToInt32(fullRead), ref bufLength);

                DataSet dsTable = this.DecompressDataSet(bytCompressed, bufLength);

                fetchTime = DateTime.Now - start;

                DataTable dtType = null;
                DataTable dtRptType = null;

                // The server's flag overrides the argument: a caller asking for an incremental
                // read still gets a full rebuild when the server returns 1 here.
                if (dsTable.Tables.Count > 0)
                {
                    fullRead = Convert.ToBoolean((int)dsTable.Tables[0].Rows[0][1]);
                }

                // A fixed en-US TextInfo keeps title-casing independent of the user's culture.
                // Names are lowercased first because ToTitleCase leaves all-capital words
                // unchanged, so "GLOBAL METALS INC" becomes "Global Metals Inc".
                TextInfo ti = new CultureInfo("en-US", false).TextInfo;
                int catId = -1;
                int listId = -1;
                int listType = -1;

                if (fullRead)
                {
                    DataTable dt = dsTable.Tables[1];
                    // Both maps are replaced rather than cleared; the symbol map ignores case, so
                    // a lookup for "abc" finds the stock stored under "ABC".
                    VantageData.HTStocks = null;
                    VantageData.HTStocksSymbol = null;
                    VantageData.HTStocks = new Hashtable();
                    VantageData.HTStocksSymbol = new Hashtable(StringComparer.OrdinalIgnoreCase);

                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        StockItem s = new StockItem((int)dr["OSID"], dr["symbol"].ToString().Trim().ToUpper(), ti.ToTitleCase(dr["coName"].ToString().Trim().ToLower()), Convert.ToInt32(dr["type"].ToString().Trim()), Convert.ToInt32(dr["fiscalmonthend"].ToString().Trim()));
                        // A repeated OSID or symbol keeps the first stock in each map, but every
                        // row is still written to the file; on reload ReadStockData's plain Add
                        // throws on the repeat, so it returns false and the next refresh asks for
                        // a full download.
                        if (!VantageData.HTStocks.ContainsKey(s.OSID))
                        {
                            VantageData.HTStocks.Add(s.OSID, s);
                        }

                        string key = s.Symbol.Trim();
                        if (!VantageData.HTStocksSymbol.ContainsKey(key))
                        {
                            VantageData.HTStocksSymbol.Add(key, s);
                        }
                        // The text StockItem writes here is what ReadStockData later passes to the
                        // StockItem(string) constructor, so the two formats must agree.
                        sb.Append(s).Append(rowDelim);
                    }

                    this.WriteToFile(datStocksFilename, sb);

                    // Categories are loaded before the links below because
                    // AddStockCategorySubItems looks up both the parent and the child in these
                    // maps.
                    VantageData.HTStocksCategories = null;
                    VantageData.HTStocksCategories = new Hashtable();
                    DataTable dtCat = dsTable.Tables[2];
                    sb = new StringBuilder();
                    for (int i = 0; i < dtCat.Rows.Count; i++)
                    {
                        DataRow dr = dtCat.Rows[i];

                        // AddStockCategory returns null for an id already present, so only the
                        // first row for each category id reaches the file.
                        Category c = AddStockCategory((int)dr["catId"], dr["catName"].ToString(), dr["catCode"].ToString(), (int)dr["catOrder"], dr["userID"].ToString());

                        if (c != null)
                        {
                            sb.Append(c).Append(rowDelim);
                        }
                    }

                    this.WriteToFile(datStockCatFilename, sb);

                    DataTable dtCatList = dsTable.Tables[3];

                    sb = new StringBuilder();
                    for (int i = 0; i < dtCatList.Rows.Count; i++)
                    {
                        DataRow dr = dtCatList.Rows[i];

                        catId = (int)dr["catId"];
                        listId = (int)dr["ListId"];
                        listType = Convert.ToInt32(dr["ListType"].ToString());

                        // A link is written whenever its parent category exists, even when the
                        // child id is unknown; on reload it is looked up again and skipped the
                        // same way.
                        if (this.AddStockCategorySubItems(catId, listId, listType))
                        {
                            sb.Append(catId).Append(fieldDelim).Append(listId).Append(fieldDelim).Append(listType).Append(rowDelim);
                        }
                    }

                    this.WriteToFile(datStocksXRefFilename, sb);
                }
                else
                {
                    // In incremental mode the maps must already hold the data loaded from the
                    // cache files by ReadStockData; RefreshUserData asks for a full read whenever
                    // that load fails.
                    dtType = dsTable.Tables[1];
                    dtRptType = dsTable.Tables[2];
                }

                if (dtType != null)
                {
                    for (int i = 0; i < dtType.Rows.Count; i++)
                    {
                        DataRow dr = dtType.Rows[i];

                        Category c = new Category((int)dr["catId"], dr["catName"].ToString(), dr["catCode"].ToString(), (int)dr["catOrder"], dr["userID"].ToString());
                        // Each changed category is installed as a new Category object in place of
                        // the old one with the same id.
                        if (VantageData.HTStocksCategories.ContainsKey(c.CatId))
                        {
                            VantageData.HTStocksCategories.Remove(c.CatId);
                        }
                        VantageData.HTStocksCategories.Add(c.CatId, c);
                    }
                }

                if (dtRptType != null)
                {
                    // The two lists of UserVELTETRALists are emptied and then refilled from the
                    // rows. Each row's catId must name a loaded category; otherwise cat is null
                    // and a matching row throws, which ends in the error box below.
                    VantageData.UserVELTETRALists.ListOfItems.Clear();
                    VantageData.UserVELTETRALists.ListOfSubCategories.Clear();
                    listId = -1;
                    for (int i = 0; i < dtRptType.Rows.Count; i++)
                    {
                        DataRow dr = dtRptType.Rows[i];

                        catId = (int)dr["catId"];
                        listId = (int)dr["ListId"];
                        listType = Convert.ToInt32(dr["ListType"].ToString());

                        Category cat = (Category)VantageData.HTStocksCategories[catId];
                        switch (listType)
                        {
                            case CD_CATEGORY:
                                if (VantageData.HTStocksCategories.ContainsKey(listId))
                                {
                                    cat.ListOfSubCategories.Add((Category)VantageData.HTStocksCategories[listId]);
                                }
                                break;
                            case CD_STOCK:
                                if (VantageData.HTStocks.ContainsKey(listId))
                                {
                                    cat.ListOfItems.Add((StockItem)VantageData.HTStocks[listId]);
                                }
                                break;
                        }
                    }
                }

                bStockListInitialized = true;
            }
            catch (Exception ex)
            {
                // Any failure during the stock refresh is shown and leaves bStockListInitialized
                // false, so Initialized stays false.
                MessageBox.Show(ex.Message, "Refresh Stock Items", MessageBoxButtons.OK, MessageBoxIcon.Error);
                bStockListInitialized = false;
            }
        }

        /// <summary>
        /// Returns null, and changes nothing, when the id is already present; callers use that null
        /// to skip writing the row. The category coded "VELTETRA LISTS" is also recorded as
        /// VantageData.UserVELTETRALists.
        /// </summary>
        public Category AddStockCategory(int pCatId, string pCatName, string pCatCode, int pCatOrder, string pUserId)
        {
            Category cat = null;
            if (!VantageData.HTStocksCategories.ContainsKey(pCatId))
            {
                cat = new Category(pCatId, pCatName, pCatCode, pCatOrder, pUserId);
                VantageData.HTStocksCategories.Add(cat.CatId, cat);
                if (cat.Code == "VELTETRA LISTS")
                {
                    VantageData.UserVELTETRALists = cat;
                }
            }
            return cat;
        }

        /// <summary>
        /// Returns true whenever the parent category exists, whether or not the child was found or
        /// the list type matched. The lists are appended without a duplicate check, so repeating a
        /// link adds the child twice.
        /// </summary>
        public bool AddStockCategorySubItems(int pCatId, int pListId, int pListType)
        {
            Category cat = null;
            if (VantageData.HTStocksCategories.Contains(pCatId))
            {
                cat = (Category)VantageData.HTStocksCategories[pCatId];
                switch (pListType)
                {
                    case CD_CATEGORY:
                        if (VantageData.HTStocksCategories.ContainsKey(pListId))
                        {
                            cat.ListOfSubCategories.Add((Category)VantageData.HTStocksCategories[pListId]);
                        }
                        break;
                    case CD_STOCK:
                        if (VantageData.HTStocks.ContainsKey(pListId))
                        {
                            cat.ListOfItems.Add((StockItem)VantageData.HTStocks[pListId]);
                        }
                        break;
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Rebuilds the stock maps from the three cache files in order: stocks, categories, then
        /// links, since links need both. Any exception, such as a missing file, a short row or a
        /// repeated key, makes it return false; maps already replaced keep whatever was loaded up
        /// to that point.
        /// </summary>
        public bool ReadStockData()
        {
            try
            {
                string sHTStocks = this.ReadFromFile(datStocksFilename); 
                // An empty file still yields one empty entry after Split, so for example an empty
                // link file makes Convert.ToInt32 throw and the method return false.
                string[] htStocks = sHTStocks.TrimEnd(rowDelim).Split(rowDelim);
                VantageData.HTStocks = new Hashtable();
                VantageData.HTStocksSymbol = new Hashtable(StringComparer.OrdinalIgnoreCase);

                foreach (string stock in htStocks)
                {
                    StockItem s = new StockItem(stock);
                    VantageData.HTStocks.Add(s.OSID, s);
                    // Plain Add throws on a repeated OSID or symbol, unlike the checked adds in
                    // RefreshTickerList; the symbol map compares without case.
                    VantageData.HTStocksSymbol.Add(s.Symbol, s);
                }

                string sHTStocksCategories = this.ReadFromFile(datStockCatFilename);
                string[] htStocksCategories = sHTStocksCategories.TrimEnd(rowDelim).Split(rowDelim);
                VantageData.HTStocksCategories = new Hashtable();

                foreach (string stockCategory in htStocksCategories)
                {
                    string[] stkc = stockCategory.Split(fieldDelim);
                    this.AddStockCategory(Convert.ToInt32(stkc[0]), stkc[1], stkc[2], Convert.ToInt32(stkc[3]), stkc[4]);
                }

                string sHTStocksXRef = this.ReadFromFile(datStocksXRefFilename);
                string[] htStocksXRef = sHTStocksXRef.TrimEnd(rowDelim).Split(rowDelim);

                foreach (string htStkXRef in htStocksXRef)
                {
                    string[] xRefFields;
                    xRefFields = htStkXRef.Split(fieldDelim);
                    this.AddStockCategorySubItems(Convert.ToInt32(xRefFields[0]), Convert.ToInt32(xRefFields[1]), Convert.ToInt32(xRefFields[2]));
                }

                return true;
            }
            catch
            {
                //Stock Data not loaded from File (first time user)
                return false;
            }
        }

        /// <summary>
        /// Table 0 carries the server's full-read flag as in RefreshTickerList. A full read uses
        /// tables 1 to 7 for items, frequency categories, item categories, links, calcs, screens
        /// and reports; an incremental read uses tables 1 to 4 for the favorites list, calcs,
        /// screens and reports. Calcs, screens and reports are rebuilt on every call.
        /// </summary>
        private void RefreshDataItems(bool fullRead)
        {
            try
            {

                TimeSpan fetchTime = TimeSpan.Zero;
                bDataListInitialized = false;
                DateTime start = DateTime.Now;
                byte[] bytCompressed;
                int bufLength = 0;

                bytCompressed = VantageData.VantageDB.VantageWebSvc.FetchDataListCompressed(VantageUser.UserDetails.UserId, Convert.ToInt32(fullRead), ref bufLength);

                DataSet dsTable = this.DecompressDataSet(bytCompressed, bufLength);

                fetchTime = DateTime.Now - start;

                DataTable dtUserLists = null;
                DataTable dtCalcs = null;
                DataTable dtScreens = null;
                DataTable dtReports = null;

                TextInfo ti = new CultureInfo("en-US", false).TextInfo;
                int catId = -1;
                int listId = -1;
                int listType = -1;

                if (dsTable.Tables.Count > 0)
                {
                    // As with stocks, the server's flag replaces the caller's request before the
                    // table layout is chosen.
                    fullRead = Convert.ToBoolean((int)dsTable.Tables[0].Rows[0][1]);
                }
                if (fullRead)
                {
                    // A full read rebuilds the favorites category from the link table, so no
                    // separate favorites table is used.
                    dtUserLists = null;
                    dtCalcs = dsTable.Tables[5];
                    dtScreens = dsTable.Tables[6];
                    dtReports = dsTable.Tables[7];

                    DataTable dt = dsTable.Tables[1];
                    VantageData.HTItems = null;
                    VantageData.HTItems = new Hashtable();
                    VantageData.HTItemsSymbol = null;
                    // Unlike the stock symbol map, this map compares case-sensitively; keys are
                    // uppercased on insert here, and DALNORIA uppercases the symbol before looking
                    // it up.
                    VantageData.HTItemsSymbol = new Hashtable();

                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        //Add decoding of the description as the defaultfieldsv4 is double encoded
                        string descrReformat = System.Web.HttpUtility.HtmlDecode(dr["description"].ToString());

                        // Item names are lowercased and title-cased with the en-US rules, and
                        // symbols are uppercased, before the item is stored and written to the
                        // cache file.
                        DataDictItem d = new DataDictItem((int)dr["itemId"], ti.ToTitleCase(dr["itemName"].ToString().ToLower()), dr["itemSymbol"].ToString().ToUpper(), (int)dr["timeBack"], descrReformat, dr["scale"].ToString(), Convert.ToInt32(dr["ItemHistDescIncr"].ToString()), dr["ItemHistDesc"].ToString(), dr["Itemtype"].ToString(), (int)dr["Datetype"], (int)dr["TBtype"], Convert.ToBoolean(dr["fScreen"]), Convert.ToBoolean(dr["fReport"]), Convert.ToBoolean(dr["fCS"]), Convert.ToInt32(dr["decimal"].ToString()), (int)dr["length"], (int)dr["iScale"], (int)dr["iOrder"], dr["maxValue"].ToString(), dr["minValue"].ToString(), dr["avgValue"].ToString(), dr["cntValue"].ToString(), dr["medValue"].ToString());
                        if (!VantageData.HTItems.ContainsKey(d.ItemId))
                        {
                            VantageData.HTItems.Add(d.ItemId, d);
                        }

                        if (!VantageData.HTItemsSymbol.ContainsKey(d.Symbol.ToUpper()))
                        {
                            VantageData.HTItemsSymbol.Add(d.Symbol.ToUpper(), d);
                        }
                        // The item's own text form is what ReadItemData later passes to the
                        // DataDictItem(string) constructor.
                        sb.Append(d).Append(rowDelim);
                    }

                    this.WriteToFile(datItemsFilename, sb);

                    // The list and the map are both rebuilt from the frequency rows through
                    // AddFrequencyCategory.
                    VantageData.ListOfFrequencyCategories = null;
                    VantageData.ListOfFrequencyCategories = new ArrayList();

                    DataTable dtFreq = dsTable.Tables[2];
                    VantageData.HTFrequencyCategories = new Hashtable();

                    sb = new StringBuilder();
                    for (int i = 0; i < dtFreq.Rows.Count; i++)
                    {
                        DataRow dr = dtFreq.Rows[i];
                        // AddFrequencyCategory always returns a new object, so every frequency row
                        // is written, including repeated date types.
                        FrequencyCategory fc = this.AddFrequencyCategory(dr["DateDesc"].ToString(), (int)dr["DateType"], (int)dr["DateOrder"]);
                        sb.Append(fc).Append(rowDelim);
                    }

                    this.WriteToFile(datFreqCatFilename, sb);

                    VantageData.HTItemsCategories = null;
                    VantageData.HTItemsCategories = new Hashtable();
                    DataTable dtCat = dsTable.Tables[3];
                    sb = new StringBuilder();
                    for (int i = 0; i < dtCat.Rows.Count; i++)
                    {
                        DataRow dr = dtCat.Rows[i];

                        // AddItemCategory returns null for an id already present and also records
                        // the favorites and root categories by their code.
                        Category c = AddItemCategory((int)dr["catId"], dr["catName"].ToString(), dr["catCode"].ToString(), (int)dr["catOrder"], dr["userID"].ToString());

                        if (c != null)
                        {
                            sb.Append(c).Append(rowDelim);
                        }
                    }

                    this.WriteToFile(datItemCatFilename, sb);

                    DataTable dtCatList = dsTable.Tables[4];

                    sb = new StringBuilder();
                    for (int i = 0; i < dtCatList.Rows.Count; i++)
                    {
                        DataRow dr = dtCatList.Rows[i];

                        catId = (int)dr["catId"];
                        listId = (int)dr["ListId"];
                        listType = Convert.ToInt32(dr["ListType"].ToString());
                        // As with stocks, a link is written when its parent exists, even if the
                        // child id is not found.
                        if (this.AddItemCategorySubItems(catId, listId, listType))
                        {
                            sb.Append(catId).Append(fieldDelim).Append(listId).Append(fieldDelim).Append(listType).Append(rowDelim);
                        }
                    }

                    this.WriteToFile(datItemXRefFilename, sb);
                }
                else
                {
                    dtUserLists = dsTable.Tables[1];
                    dtCalcs = dsTable.Tables[2];
                    dtScreens = dsTable.Tables[3];
                    dtCalcs.TableName = "Calcs";
                    dtScreens.TableName = "Screens";
                    dtReports = dsTable.Tables[4];
                    dtReports.TableName = "Reports";
                }


                // The favorites list is replaced by the listed item ids in row order. The
                // Hashtable indexer returns null for an unknown id, so such a row adds a null
                // entry to the list.
                if (dtUserLists != null && VantageData.UserFavorites != null)
                {
                    VantageData.UserFavorites.ListOfItems.Clear();
                    listId = -1;
                    for (int i = 0; i < dtUserLists.Rows.Count; i++)
                    {
                        DataRow dr = dtUserLists.Rows[i];
                        listId = (int)dr["ListId"];
                        VantageData.UserFavorites.ListOfItems.Add((DataDictItem)VantageData.HTItems[listId]);
                    }
                }

                // Calcs are replaced on every refresh; the calc name serves as both name arguments
                // and as the key of the symbol map, and the first calc with a given id or name
                // wins.
                VantageData.HTCalcs = null;
                VantageData.HTCalcs = new Hashtable();
                VantageData.HTCalcsSymbol = null;
                VantageData.HTCalcsSymbol = new Hashtable();

                for (int i = 0; i < dtCalcs.Rows.Count; i++)
                {
                    DataRow dr = dtCalcs.Rows[i];
                    CalcItem c = new CalcItem((int)dr["calcId"], dr["calcName"].ToString(), dr["calcName"].ToString(), dr["calcFormula"].ToString(), Convert.ToInt32(dr["calcType"].ToString()), (int)dr["calcLength"], (int)dr["calcDecimal"], dr["calcScale"].ToString(), dr["calcHeader"].ToString());
                    if (!VantageData.HTCalcs.ContainsKey(c.ItemId))
                    {
                        VantageData.HTCalcs.Add(c.ItemId, c);
                    }

                    if (!VantageData.HTCalcsSymbol.ContainsKey(c.Name))
                    {
                        VantageData.HTCalcsSymbol.Add(c.Name, c);
                    }
                }

                VantageData.HTScreens = null;
                VantageData.HTScreens = new Hashtable();

                for (int i = 0; i < dtScreens.Rows.Count; i++)
                {
                    DataRow dr = dtScreens.Rows[i];
                    // Screens are keyed by name, so the first screen with a given name wins and
                    // later ones are dropped.
                    ScreenList c = new ScreenList((int)dr["SSID"], dr["SSName"].ToString(), dr["SSDescription"].ToString(), "0");
                    if (!VantageData.HTScreens.ContainsKey(c.Name))
                    {
                        VantageData.HTScreens.Add(c.Name, c);
                    }
                }

                //New Reports
                VantageData.HTReports = null;
                VantageData.HTReports = new Hashtable();

                string rptDateOrder = "";
                string rptLayoutOpts = "";

                // DateOrder "A" means ascending and any other text, including an empty or null
                // column, means descending; LayoutOptions "D" selects the data-matrix layout.
                // Reports are keyed by name, first one wins.
                for (int i = 0; i < dtReports.Rows.Count; i++)
                {
                    DataRow dr = dtReports.Rows[i];
                    rptDateOrder = dr["DateOrder"].ToString();
                    bool rptIsDateOrderAscending;
                    if (rptDateOrder == "A")
                        rptIsDateOrderAscending = true;
                    else
                        rptIsDateOrderAscending = false;

                    rptLayoutOpts = dr["LayoutOptions"].ToString();
                    bool rptIsLayoutOptDataMatrix;
                    if (rptLayoutOpts == "D")
                        rptIsLayoutOptDataMatrix = true;
                    else
                        rptIsLayoutOptDataMatrix = false;

                    ReportList c = new ReportList((int)dr["ReportID"], dr["Name"].ToString(), dr["Description"].ToString(), "0", rptIsDateOrderAscending, rptIsLayoutOptDataMatrix, dr["ReportType"].ToString());

                    if (!VantageData.HTReports.ContainsKey(c.Name))
                    {
                        VantageData.HTReports.Add(c.Name, c);
                    }
                }

                bDataListInitialized = true;
            }
            catch (Exception ex)
            {
                // Any failure is shown and leaves bDataListInitialized false; maps already
                // replaced keep their new partial contents.
                MessageBox.Show(ex.Message, "Refresh Data Items", MessageBoxButtons.OK, MessageBoxIcon.Error);
                bDataListInitialized = false;
            }
        }

        /// <summary>
        /// Data-item counterpart of AddStockCategorySubItems: CD_CATEGORY links a subcategory and
        /// CD_DATADICT links a data item, and the result is true whenever the parent category
        /// exists.
        /// </summary>
        public bool AddItemCategorySubItems(int pCatId, int pListId, int pListType)
        {
            Category cat = null;
            if (VantageData.HTItemsCategories.Contains(pCatId))
            {
                cat = (Category)VantageData.HTItemsCategories[pCatId];
                switch (pListType)
                {
                    case CD_CATEGORY:
                        if (VantageData.HTItemsCategories.ContainsKey(pListId))
                        {
                            cat.ListOfSubCategories.Add((Category)VantageData.HTItemsCategories[pListId]);
                        }
                        break;
                    case CD_DATADICT:
                        if (VantageData.HTItems.ContainsKey(pListId))
                        {
                            cat.ListOfItems.Add((DataDictItem)VantageData.HTItems[pListId]);
                        }
                        break;
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns null for an id already present. The category coded "USER CATEGORY" becomes
        /// VantageData.UserFavorites and the one coded "ROOT" becomes VantageData.RootCategory.
        /// </summary>
        public Category AddItemCategory(int pCatId, string pCatName, string pCatCode, int pCatOrder, string pUserId)
        {
            Category cat = null;
            if (!VantageData.HTItemsCategories.ContainsKey(pCatId))
            {
                cat = new Category(pCatId, pCatName, pCatCode, pCatOrder, pUserId);
                VantageData.HTItemsCategories.Add(cat.CatId, cat);
                if (cat.Code == "USER CATEGORY")
                {
                    VantageData.UserFavorites = cat;
                }
                else if (cat.Code == "ROOT")
                {
                    VantageData.RootCategory = cat;
                }
            }
            return cat;
        }

        /// <summary>
        /// The list keeps every frequency category in arrival order, repeats included, while the
        /// map keeps only the first one seen for each date type.
        /// </summary>
        public FrequencyCategory AddFrequencyCategory(string pCatName, int pDateType, int pDateOrder)
        {
            FrequencyCategory f = new FrequencyCategory(pCatName, pDateType, pDateOrder);
            VantageData.ListOfFrequencyCategories.Add(f);
            if (!VantageData.HTFrequencyCategories.ContainsKey(pDateType))
            {
                VantageData.HTFrequencyCategories.Add(pDateType, f);
            }

            return f;
        }

        /// <summary>
        /// Reloads items, item categories, frequency categories and links in that order, since
        /// links need both items and categories. Any exception returns false, so RefreshUserData
        /// then asks the server for a full data-item download.
        /// </summary>
        public bool ReadItemData()
        {
            try
            {
                string sHTItems = this.ReadFromFile(datItemsFilename);
                string[] htItems = sHTItems.TrimEnd(rowDelim).Split(rowDelim);
                VantageData.HTItems = new Hashtable();
                VantageData.HTItemsSymbol = new Hashtable();
                foreach (string htItem in htItems)
                {
                    
                    DataDictItem d = new DataDictItem(htItem);
                    VantageData.HTItems.Add(d.ItemId, d);
                    // Plain Add throws on a repeated id or symbol, which turns the whole reload
                    // into a false result.
                    VantageData.HTItemsSymbol.Add(d.Symbol, d);
                }

                string sHTItemsCat = this.ReadFromFile(datItemCatFilename);
                string[] htItemsCat = sHTItemsCat.TrimEnd(rowDelim).Split(rowDelim);
                VantageData.HTItemsCategories = new Hashtable();

                foreach (string htItemCat in htItemsCat)
                {
                    string[] htItc = htItemCat.Split(fieldDelim);
                    this.AddItemCategory(Convert.ToInt32(htItc[0]), htItc[1], htItc[2], Convert.ToInt32(htItc[3]), htItc[4]);
                    
                }

                string sHTFreqCat = this.ReadFromFile(datFreqCatFilename);
                string[] htFreqCat = sHTFreqCat.TrimEnd(rowDelim).Split(rowDelim);
                VantageData.HTFrequencyCategories = new Hashtable();
                VantageData.ListOfFrequencyCategories = new ArrayList();

                foreach (string htFrqCat in htFreqCat)
                {
                    string[] htFrc = htFrqCat.Split(fieldDelim);
                    this.AddFrequencyCategory(htFrc[0], Convert.ToInt32(htFrc[1]), Convert.ToInt32(htFrc[2]));
                }

                string sHTItemsXRef = this.ReadFromFile(datItemXRefFilename);
                string[] htItemsXRef = sHTItemsXRef.TrimEnd(rowDelim).Split(rowDelim);
                foreach (string htItmXRef in htItemsXRef)
                {
                    string[] xRefFields;
                    xRefFields = htItmXRef.Split(fieldDelim);
                    this.AddItemCategorySubItems(Convert.ToInt32(xRefFields[0]), Convert.ToInt32(xRefFields[1]), Convert.ToInt32(xRefFields[2]));
                }

                return true;

            }
            catch
            {
                //ItemData not local (first time user)
                return false;
            }
        }

        /// <summary>
        /// Code page 1252 is used for both writing and reading the cache files so text round-trips
        /// the same way; characters outside it are replaced by the encoder's fallback when written.
        /// </summary>
        private Encoding CurrentEncoding
        {
            get
            {
                return Encoding.GetEncoding(1252);
            }
        }
        /// <summary>
        /// FileMode.Create overwrites any existing file. The name is appended to
        /// XL.ApplicationDataPath without a separator, so that path must already end with one.
        /// </summary>
        private void WriteToFile(string fName, StringBuilder data)
        {
            using (FileStream fs = new FileStream(XL.ApplicationDataPath + fName, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs, this.CurrentEncoding))
                {
                    sw.Write(data);
                }
            }
        }

        /// <summary>
        /// FileMode.Open throws when the file does not exist; ReadStockData and ReadItemData turn
        /// that into a false result.
        /// </summary>
        private string ReadFromFile(string fName)
        {
            string data = "";
            using (FileStream fs = new FileStream(XL.ApplicationDataPath + fName, FileMode.Open))
            {
                using (StreamReader sr = new StreamReader(fs, this.CurrentEncoding))
                {
                    data = sr.ReadToEnd();
                }
            }
            return data;
        }

        /// <summary>
        /// Unless a full read is requested, each side first tries its cache files, and a failed
        /// load switches that side to a full download; for example, with no Stocks.dat the stock
        /// request asks for everything while data items may still be fetched incrementally. Data
        /// items then refresh on a pool thread while stocks refresh here, and EndInvoke waits so
        /// both are finished when this returns.
        /// </summary>
        public void RefreshUserData(bool fullRead)
        {
            TimeSpan readFilesTime = TimeSpan.Zero;
            TimeSpan tickerListTime = TimeSpan.Zero;
            TimeSpan totalTime = TimeSpan.Zero;

            DateTime start = DateTime.Now;
            bool chgXRefDataItems = fullRead;
            bool chgXRefStocks = fullRead;
            if (!fullRead)
            {
                chgXRefStocks = !ReadStockData();
                chgXRefDataItems = !ReadItemData();
            }
            readFilesTime = DateTime.Now - start;

            start = DateTime.Now;
            RefreshDataItems_Delegate rdi = new RefreshDataItems_Delegate(this.RefreshDataItems);
            // RefreshDataItems catches its own exceptions, so EndInvoke only waits here and does
            // not normally rethrow.
            IAsyncResult ar =  rdi.BeginInvoke(chgXRefDataItems, null, null);
            
            DateTime start_temp = DateTime.Now;
            VantageData.VantageDB.RefreshTickerList(chgXRefStocks);
            tickerListTime = DateTime.Now - start_temp;

            rdi.EndInvoke(ar);
            
            totalTime = DateTime.Now - start;
        }

        /// <summary>
        /// Appends the suffix for a known DP flag; for example "Sales" with DP_PREVIOUS_PERIOD
        /// gives "Sales - Period vs Previous Period". Zero and any unknown flag leave the name
        /// unchanged.
        /// </summary>
        public string GetDPItemName(string itemName, int dpFlag)
        {
            switch (dpFlag)
            {
                case DP_YEAR_AGO_PERIOD:
                    itemName += DP_YEAR_AGO_PERIOD_NAME;
                    break;
                case DP_PREVIOUS_PERIOD:
                    itemName += DP_PREVIOUS_PERIOD_NAME;
                    break;
                case DP_COMMON_SIZE:
                    itemName += DP_COMMON_SIZE_ITEM_NAME;
                    break;
            }
            return itemName;
        }

        /// <summary>
        /// Rebuilds DTDateInfo from a server time-period table. The table is cleared first, so the
        /// lookup further down can only find rows added earlier in this same loop; such a repeat
        /// only updates the report date.
        /// </summary>
        private void UpdateDateTable(DataTable dtTimePeriod)
        {
            DataRow dr;
            string filterFormat = "DateInfo = '{0}' and Symbol {1}";

            VantageData.DTDateInfo.Clear();
            for (int i = 0; i < dtTimePeriod.Rows.Count; i++)
            {
                dr = dtTimePeriod.Rows[i];
                string dateInfo = dr["dateInfo"].ToString();
                dateInfo = dateInfo.Trim();

                // The incoming row's dateInfo column is overwritten with the current-culture form
                // before the row is copied, while the local dateInfo keeps the trimmed server text
                // for the ordering and the filter below.
                dr["dateInfo"] = VantageDate.Date.ConvertToCurrentCultureDateInfo(dateInfo, true);

                System.IFormatProvider iProv = new System.Globalization.CultureInfo("en-US", true);
                // The report date is always parsed as en-US text, whatever the user's culture.
                DateTime rptDate = DateTime.Parse(dr["rptDate"].ToString(), iProv);

                int iDtOrd = 0;
                try
                {
                    // DateOrd comes from the text after the last '-' or '+', sign included: a
                    // suffix "-3" gives -3 and "+2" gives 2. A suffix containing '/' is read as a
                    // US month/day/year and becomes its yyyyMMdd digits as a number. No sign, or
                    // any parse failure, gives 0.
                    int endIdx = dateInfo.LastIndexOfAny(new char[] { '-', '+' });
                    if (endIdx != -1)
                    {
                        string strDom = dateInfo.Substring(endIdx).Trim();
                        if (strDom != "")
                        {
                            if (strDom.IndexOf("/") != -1)
                            {
                                strDom = strDom.TrimStart(new char[] { '-', '+' });
                                strDom = Convert.ToDateTime(strDom, XL.USCulture).ToString("yyyyMMdd");
                            }
                            iDtOrd = Convert.ToInt32(strDom);
                        }
                    }
                }
                catch
                {
                    iDtOrd = 0;
                }

                string symbolCondition = "";
                // DataTable filter syntax: a null symbol needs "is null", and a text symbol is
                // quoted with single quotes doubled, so O'X becomes Symbol = 'O''X'.
                if (dr.IsNull("Symbol"))
                {
                    symbolCondition += " is null";
                }
                else
                {
                    symbolCondition = symbolCondition + " = " + "'" + dr["Symbol"].ToString().Replace("'", "''") + "'";
                }

                DataRow[] datesInTable = VantageData.DTDateInfo.Select(String.Format(filterFormat, dateInfo.Replace("'", "''"), symbolCondition));

                DataRow existingRow =null;

                if (datesInTable.Length > 0) {
                    existingRow = datesInTable[0];
                }

                if (existingRow!=null)
                {
                    existingRow["ReportDate"] = rptDate;
                    existingRow["ToBeRefreshed"] = false;
                }
                else
                {
                    // A new row copies every column of the converted server row and then adds the
                    // order and a date formula using the current list separator; DateInfo "A",
                    // symbol "XYZ" and separator "," give =WONDATE("A","XYZ"), and an empty symbol
                    // gives =WONDATE("A").
                    DataRow newDr = VantageData.DTDateInfo.NewRow();
                    newDr.ItemArray = dr.ItemArray;
                    newDr["ToBeRefreshed"] = false;
                    newDr["DateOrd"] = iDtOrd;
                    string sym = newDr["symbol"].ToString().Trim();
                    string cFormula = "=WONDATE(\"" + newDr["DateInfo"];
                    if (sym != "")
                    {
                        cFormula += "\"" + XL.CurrentCulture.TextInfo.ListSeparator + "\"" + sym;
                    }
                    cFormula += "\")";
                    newDr["Formula"] = cFormula;
                    VantageData.DTDateInfo.Rows.Add(newDr);
                }
            }
            // Accepting the changes marks every row Unchanged, so later Delete calls remove them
            // outright once accepted.
            VantageData.DTDateInfo.AcceptChanges();
        }

        /// <summary>
        /// Replaces the whole of DTValues with the server rows. Each row gets a worksheet formula:
        /// with DPFlag 0, item SALES, symbol XYZ, date "A" and separator ",", formatValNoDP gives
        /// =DALNORIA("SALES","XYZ","A"); a nonzero flag adds it as a fourth quoted argument.
        /// </summary>
        private void UpdateValueTable(DataRow[] dictItemRows)
        {
            DataRow dictRow;
            string formatVal = "=DALNORIA(\"{0}\"{4}\"{1}\"{4}\"{2}\"{4}\"{3}\")";
            string formatValNoDP = "=DALNORIA(\"{0}\"{3}\"{1}\"{3}\"{2}\")"; 

            VantageData.DTValues.Clear();
            VantageData.DTValues.AcceptChanges();
            // BeginLoadData suspends constraint checks and index upkeep during the bulk add;
            // EndLoadData turns them back on and throws if the loaded rows break a constraint.
            VantageData.DTValues.BeginLoadData();
            for (int i = 0; i < dictItemRows.Length; i++)
            {
                dictRow = dictItemRows[i];
                string symbol=dictRow["symbol"].ToString().Trim();
                string itemSymbol = dictRow["itemSymbol"].ToString();
                string dateInfo = VantageDate.Date.ConvertToCurrentCultureDateInfo(dictRow["dateInfo"].ToString(), true);
                int dpFlag = Convert.ToInt32(dictRow["DPFlag"].ToString());
                string sValue = "N/A";
                // A null value from the server is stored as "N/A", which DALNORIA then returns
                // unconverted.
                if (dictRow["Value"] != DBNull.Value)
                {
                    sValue = dictRow["Value"].ToString();
                }
                string cFormula = "";
                if (dpFlag == 0)
                {
                    cFormula = String.Format(formatValNoDP, itemSymbol, symbol, dateInfo, XL.CurrentCulture.TextInfo.ListSeparator);
                }
                else
                {
                    cFormula = String.Format(formatVal, itemSymbol, symbol, dateInfo, dpFlag, XL.CurrentCulture.TextInfo.ListSeparator);
                }
                DataRow newDr = VantageData.DTValues.NewRow();
                newDr["Symbol"] = symbol;
                newDr["ItemSymbol"] = itemSymbol;
                newDr["DateInfo"] = dateInfo;
                newDr["XLDateInfo"] = VantageDate.Date.ConvertTDCToXLDateInfo(dateInfo, symbol, true);
                newDr["DPFlag"] = dpFlag;  
                newDr["Formula"] = cFormula;
                newDr["Value"] = sValue;
                newDr["ToBeRefreshed"] = false;

                
                // Only dates starting with "F" get DateInfoSymbol, which lets DateOrderRel in
                // FetchReportData join such a value row to the date row for the same symbol.
                if (dateInfo.StartsWith("F"))
                {
                    newDr["DateInfoSymbol"] = symbol;
                }
                // The item symbol must be in HTItemsSymbol; otherwise the cast yields null,
                // reading its Name throws, and the exception reaches the caller's catch with
                // DTValues left mid-load.
                DataDictItem dItm = VantageData.HTItemsSymbol[itemSymbol] as DataDictItem;
                string itemName = itemSymbol;
                itemName = GetDPItemName(dItm.Name, dpFlag);
                newDr["ItemName"] = itemName;
                newDr["TimeBackType"] = dItm.TimeBackType;

                VantageData.DTValues.Rows.Add(newDr);
            }
            VantageData.DTValues.EndLoadData();
            VantageData.DTValues.AcceptChanges();
        }

        /// <summary>
        /// Looks up a cached value by symbol, item, date and DP flag, all trimmed and uppercased.
        /// Returns "N/A" unless both the item and the stock symbol are known. A missing value gets
        /// a placeholder row flagged ToBeRefreshed, so the next RefreshValueTable fetches it. Any
        /// exception is swallowed and the result built so far is returned.
        /// </summary>
        public object DALNORIA(string ItemSymbol, string Symbol, string DateInfo, int DPFlag)
        {
            string ItSymbol = ItemSymbol.Trim().ToUpper();
            string Symb = Symbol.Trim().ToUpper();
            string dateInfo = DateInfo.Trim().ToUpper();
            string cantCall = "N/A";
            object result = cantCall;

            try
            {
                if (VantageData.HTItemsSymbol.ContainsKey(ItSymbol) && VantageData.HTStocksSymbol.ContainsKey(Symb))
                {
                    string dbDateInfo = dateInfo;
                    string excelDateInfo = dateInfo;
                    // An empty date is passed through unchanged rather than converted.
                    if (dateInfo != "")
                    {
                        dbDateInfo = VantageDate.Date.ConvertXLDateInfoToTDC(dateInfo);
                        excelDateInfo = VantageDate.Date.ConvertTDCToXLDateInfo(dateInfo, Symb, false);
                    }
                    object[] keys = new object[] { Symb, ItSymbol, excelDateInfo, DPFlag };
                    // Rows.Find needs DTValues to have a four-column primary key in exactly this
                    // order: symbol, item symbol, spreadsheet date text and DP flag.
                    DataRow valueRow = VantageData.DTValues.Rows.Find(keys);
                    DataDictItem item = VantageData.HTItemsSymbol[ItSymbol] as DataDictItem;
                    string type = item.ItemType;
                    if (valueRow != null)
                    {
                        // An existing row is flagged for refetching only while VantageData.CallDB
                        // is set; otherwise the cached value is simply returned.
                        if (VantageData.CallDB)
                        {
                            valueRow["ToBeRefreshed"] = true;
                        }
                    }
                    else
                    {
                        DataRow dr = VantageData.DTValues.NewRow();
                        dr["Symbol"] = Symb;
                        dr["ItemSymbol"] = ItSymbol;
                        dr["DateInfo"] = dbDateInfo;
                        dr["XLDateInfo"] = excelDateInfo;
                        dr["DPFlag"] = DPFlag;
                        dr["Formula"] = "";
                        dr["Value"] = cantCall;
                        dr["ToBeRefreshed"] = true;
                        VantageData.DTValues.Rows.Add(dr);
                        valueRow = dr;
                    }
                    if (valueRow != null && valueRow["Value"] != null)
                    {
                        string sRes = valueRow["Value"].ToString();
                        result = sRes;
                        type = type.Trim();
                        // The item type names a System type, so "Int32" with value "42" returns
                        // the integer 42; any nonzero DP flag forces Decimal, giving 42m. A failed
                        // conversion leaves the string result in place.
                        if (type != "" && sRes != cantCall)
                        {
                            Type toType = Type.GetType("System." + type);
                            if (DPFlag != 0)
                            {
                                toType = Type.GetType("System.Decimal");
                            }
                            result = Convert.ChangeType(result, toType);
                        }

                    }

                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Runs a server report. The server can rewrite the ticker and item lists, which come back
        /// as ';'-separated text. Table 0 holds dates and table 1 values, which replace DTDateInfo
        /// and DTValues; an optional table 2 holds report rows. The result holds copies joined to
        /// ticker and item order tables, and is null on error or when the server sends no tables.
        /// </summary>
        public DataSet FetchReportData(BackgroundWorker bwThread, int reportID, string tickerList, string itemList, string rptParams)
        {
            DataSet returnDS = null;

            try
            {
                int ctr = 0;
                DataSet ds = VantageWebSvc.ReportRun(reportID, ref tickerList, ref itemList, ref rptParams);
                if (ds == null)
                {
                    return null;
                }
                // Trailing separators are trimmed so Split yields no empty final entry: "A;B;"
                // gives A and B.
                tickerList = tickerList.TrimEnd(';');
                itemList = itemList.TrimEnd(';');
                string[] tl = tickerList.Split(';');
                string[] itl = itemList.Split(';');

                Hashtable table = new Hashtable();
                foreach (string t in tl)
                {
                    // Hashtable.Add throws on a repeated ticker or item, which ends in the error
                    // box and a null result.
                    table.Add(t.Trim(), ctr++);
                }
                ctr = 0;
                Hashtable itemTable = new Hashtable();
                foreach (string it in itl)
                {
                    itemTable.Add(it.Trim(), ctr++);
                }

                Hashtable updatedTimePeriods = new Hashtable();

                StringBuilder sb = new StringBuilder();

                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    this.UpdateDateTable(dt);
                    DataTable dvt = ds.Tables[1];
                    // Rows already processed are dropped before the value table is rebuilt from
                    // the report's own rows.
                    this.DeleteProcessedRowsInValueTable();
                    DataRow[] dContents = dvt.Select();
                    this.UpdateValueTable(dContents);

                    // A DataTable can belong to only one DataSet, so copies of the shared tables
                    // go into the returned set and later edits to it leave DTValues and DTDateInfo
                    // untouched.
                    DataTable dCompact = VantageData.DTValues.Copy();
                    DataTable dDateInfo = VantageData.DTDateInfo.Copy();
                    DataTable dtTickerOrder = new DataTable("TickerOrder");
                    dtTickerOrder.Columns.Add("Symbol", typeof(string));
                    dtTickerOrder.Columns.Add("TickerOrd", typeof(int));

                    ctr = 0;
                    dtTickerOrder.BeginLoadData();
                    foreach (string t in tl)
                    {
                        DataRow dr = dtTickerOrder.NewRow();
                        dr[0] = t.Trim();
                        dr[1] = ctr++;
                        dtTickerOrder.Rows.Add(dr);
                    }
                    dtTickerOrder.EndLoadData();
                    DataTable dtItemOrder = new DataTable("ItemOrder");
                    dtItemOrder.Columns.Add("ItemSymbol", typeof(string));
                    dtItemOrder.Columns.Add("ItemOrd", typeof(int));

                    ctr = 0;
                    dtItemOrder.BeginLoadData();
                    foreach (string it in itl)
                    {
                        DataRow dr = dtItemOrder.NewRow();
                        dr[0] = it.Trim();
                        dr[1] = ctr++;
                        dtItemOrder.Rows.Add(dr);
                    }
                    dtItemOrder.EndLoadData();
                    returnDS = new DataSet();
                    returnDS.Tables.Add(dtTickerOrder);
                    returnDS.Tables.Add(dtItemOrder);
                    returnDS.Tables.Add(dDateInfo);
                    returnDS.Tables.Add(dCompact);
                    // The relations are built without constraints, so value rows whose symbol or
                    // item is not in the order tables are allowed and simply get null order
                    // values.
                    DataRelation tickerOrderRel = new DataRelation("TickerOrderRel",
                        dtTickerOrder.Columns["Symbol"], dCompact.Columns["Symbol"], false);
                    DataRelation itemOrderRel = new DataRelation("ItemOrderRel",
                        dtItemOrder.Columns["ItemSymbol"], dCompact.Columns["ItemSymbol"], false);

                    DataRelation DateOrderRel = new DataRelation("DateOrderRel",
                        new DataColumn[] { dDateInfo.Columns["DateInfo"], dDateInfo.Columns["Symbol"] },
                        new DataColumn[] { dCompact.Columns["DateInfo"], dCompact.Columns["DateInfoSymbol"] }, false);
                    returnDS.Relations.Add(tickerOrderRel);
                    returnDS.Relations.Add(itemOrderRel);
                    returnDS.Relations.Add(DateOrderRel);

                    // Expression columns read from the parent row: a value row for the second
                    // ticker in the list gets TickerOrder 1, and likewise for items and dates.
                    dCompact.Columns.Add("TickerOrder", typeof(int), "Parent(TickerOrderRel).TickerOrd");
                    dCompact.Columns.Add("ItemOrder", typeof(int), "Parent(ItemOrderRel).ItemOrd");
                    dCompact.Columns.Add("DateOrder", typeof(int), "Parent(DateOrderRel).DateOrd");
                    dCompact.Columns.Add("DateFormula", typeof(string), "Parent(DateOrderRel).Formula");
                    dCompact.AcceptChanges();

                    DataTable dReports = null;
                    // The report table joins item order through its TableType column rather than
                    // an item symbol column.
                    if (ds.Tables.Count > 2)
                    {
                        dReports = ds.Tables[2].Copy();
                        returnDS.Tables.Add(dReports);

                        DataRelation tickerOrderAsRptRel = new DataRelation("TickerOrderAsRptRel",
                            dtTickerOrder.Columns["Symbol"], dReports.Columns["Symbol"], false);
                        DataRelation itemOrderAsRptRel = new DataRelation("ItemOrderAsRptRel",
                            dtItemOrder.Columns["ItemSymbol"], dReports.Columns["TableType"], false);

                        returnDS.Relations.Add(tickerOrderAsRptRel);
                        returnDS.Relations.Add(itemOrderAsRptRel);

                        dReports.Columns.Add("TickerOrder", typeof(int), "Parent(TickerOrderAsRptRel).TickerOrd");
                        dReports.Columns.Add("ItemOrder", typeof(int), "Parent(ItemOrderAsRptRel).ItemOrd");
                        dReports.AcceptChanges();
                    }

                    foreach (DataRow ret in dCompact.Rows)
                    {
                        try
                        {
                            // Each value is replaced by its string form; a row that rejects the
                            // assignment keeps its value, because the exception is ignored.
                            ret["Value"] = ret["Value"].ToString();
                        }
                        catch
                        {
                        }
                    }

                    dCompact.AcceptChanges();

                }
            }
            catch (WebException wex)
            {
                // A cancelled request returns null without a message; any other web failure is
                // shown first.
                if (wex.Status != WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show(wex.Message, "Error (Web Service)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    returnDS = null;
                }
            }
            catch (Exception ex)
            {
                // The message is shown only when a worker was passed and is not being cancelled;
                // with no worker the error is silent and the result is null.
                if (!(bwThread == null) && !bwThread.CancellationPending)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                returnDS = null;
            }
            
            return returnDS;
        }

        /// <summary>
        /// The ampersand is replaced first so the entities added later are not escaped again:
        /// "a&lt;b&amp;c" gives "a&amp;lt;b&amp;amp;c", whereas doing '&lt;' first would turn
        /// "&amp;lt;" into "&amp;amp;lt;".
        /// </summary>
        public string EscapeXMLChars(string xmlIn)
        {
            string xmlOut = xmlIn;
            xmlOut = xmlOut.Replace("&", "&amp;");
            xmlOut = xmlOut.Replace("<", "&lt;");
            xmlOut = xmlOut.Replace(">", "&gt;");
            xmlOut = xmlOut.Replace("'", "&apos;");
            xmlOut = xmlOut.Replace("\"", "&quot;");
            return xmlOut;
        }

        /// <summary>
        /// True when any date row still waits to be fetched.
        /// </summary>
        public bool IsDateTableRefreshRequired()
        {
            string searchExp = "ToBeRefreshed = true";
            DataRow[] dRows = VantageData.DTDateInfo.Select(searchExp);
            if (dRows.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// True when any value row still waits to be fetched, for example a placeholder added by
        /// DALNORIA.
        /// </summary>
        public bool IsValueTableRefreshRequired()
        {
            string searchExp = "ToBeRefreshed = true";
            DataRow[] dRows = VantageData.DTValues.Select(searchExp);
            if (dRows.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Removes rows that are not waiting for a fetch; AcceptChanges makes the deletions final,
        /// so the rows leave the table.
        /// </summary>
        public void DeleteProcessedRowsInDateTable()
        {
            string searchExp = "ToBeRefreshed = false";
            DataRow[] dRows = VantageData.DTDateInfo.Select(searchExp);

            foreach (DataRow dr in dRows)
            {
                dr.Delete();
            }
            VantageData.DTDateInfo.AcceptChanges();
        }

        /// <summary>
        /// Value-table counterpart of DeleteProcessedRowsInDateTable, also used by FetchReportData
        /// before it reloads the table.
        /// </summary>
        public void DeleteProcessedRowsInValueTable()
        {
            string searchExp = "ToBeRefreshed = false";
            DataRow[] dRows = VantageData.DTValues.Select(searchExp);

            foreach (DataRow dr in dRows)
            {
                dr.Delete();
            }
            VantageData.DTValues.AcceptChanges();
        }


        /// <summary>
        /// Sends every pending date and value row in one request and rebuilds both tables from the
        /// reply. The pending rows are selected before the processed ones are deleted, so the
        /// request still covers them. Nothing pending counts as success without a server call.
        /// </summary>
        public bool RefreshValueTable()
        {
            bool success = false;
            DataRow[] dRowsDT = null;
            DataRow[] dRowsValue = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                string searchExp = "ToBeRefreshed = true";
                dRowsDT = VantageData.DTDateInfo.Select(searchExp);
                dRowsValue = VantageData.DTValues.Select(searchExp);
                this.DeleteProcessedRowsInDateTable();
                this.DeleteProcessedRowsInValueTable();

                foreach (DataRow dr in dRowsDT)
                {
                    // A date row is sent as "!0!" followed by its symbol and the US-culture date,
                    // ending with ';'.
                    sb.Append("!0!").Append(dr["Symbol"].ToString()).Append('!');
                    sb.Append(VantageDate.Date.ConvertToUSCultureDateInfo(dr["DateInfo"].ToString())).Append(';');
                }

                foreach (DataRow dr in dRowsValue)
                {
                    // A value row is sent as item, DP flag, symbol and US-culture date joined by
                    // '!' and ending with ';', so "SALES!0!XYZ!A;" requests one plain value.
                    sb.Append(dr["itemSymbol"].ToString());
                    sb.Append('!');
                    sb.Append(dr["DPFlag"].ToString());
                    sb.Append('!');
                    sb.Append(dr["Symbol"].ToString());
                    sb.Append('!');
                    sb.Append(VantageDate.Date.ConvertToUSCultureDateInfo(dr["DateInfo"].ToString()));
                    sb.Append(';');
                }
                DataSet ds = null;
                if (sb.ToString() != "")
                {
                    ds = VantageWebSvc.FetchItemData(sb.ToString());

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // UpdateValueTable clears DTValues first, so the reply replaces the
                        // pending rows rather than adding to them.
                        this.UpdateDateTable(ds.Tables[0]);
                        DataTable dvt = ds.Tables[1];
                        DataRow[] dContents = dvt.Select();
                        this.UpdateValueTable(dContents);
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    success = true;
                }
            }
            catch
            {
                success = false;
            }
            if (!success)
            {
                // On failure the pending value rows are unflagged, so IsValueTableRefreshRequired
                // returns false until DALNORIA flags them again; pending date rows keep their
                // flag.
                foreach (DataRow dr in dRowsValue)
                {
                    dr["ToBeRefreshed"] = false;
                }
            }
            return success;
        }
    }
}
