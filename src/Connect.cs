using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Net;
using System.Xml;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Extensibility;
using DALNORIA.Vantage.Data;
using DALNORIA.Vantage.Win32;
using CORE = Microsoft.Office.Core;

namespace DALNORIA.Vantage.AddIn
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("55D9CCE8-99C5-43df-BE3A-7540D5F7FCCC"),ProgId("DALNORIA.TalreRio")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
	public partial class Connect : IDTExtensibility2
	{
		private const	string	settingFileName			= "UserSettings.xml";
		private	const	string	tagReportList			= "Report List";
		private	const	string	tagReportBuilder		= "Report Builder";
		private	const	string	tagScreenList			= "Screen List";
		private	const	string	tagScreenBuilder		= "Screen Builder";
		private	const	string	tagTemplates			= "Templates";
		private	const	string	tagStockLookup			= "Stock Lookup";
		private	const	string	tagAddDataItem			= "Add Data Item";
		private	const	string	tagRefreshWorkSheet		= "Refresh Sheet";
		private	const	string	tagFormulaRefresh		= "Formula Refresh";
		private	const	string	tagAutoRefresh			= "Auto Refresh";
		private	const	string	tagModelDCF				= "DCF";
		private	const	string	tagModelAPV				= "APV";

		private const	string	tagModelDividendDiscount= "Dividend Discount";
		private	const	string	tagUserProfile			= "User Profile";
		private	const	string	tagChangePassword		= "Change Password";
		private	const	string	tagHelp					= "Help";
		private	const	string	tagAbout				= "About VELTETRA Vantage";

		private	const	string	tagPrefixMenu			= "Mnu";
		private	const	string	tagPrefixToolbar		= "TB";

		AppEvents_WorkbookBeforeCloseEventHandler	EventDel_BeforeBookClose;
		AppEvents_WorkbookActivateEventHandler		EventDel_Activate;
		AppEvents_WorkbookDeactivateEventHandler	EventDel_DeActivate;
		AppEvents_WorkbookOpenEventHandler			EventDel_WBOpen;
		AppEvents_NewWorkbookEventHandler			EventDel_WBNew;

        ArrayList arrWorkSheetList = new ArrayList();
		ArrayList arrWorkBookList = new ArrayList();
		bool      closingWB = false;

		Range				curTarget;
		BackgroundWorker	bwThread;
		string				curBtnTag = "";

        CommandBarPopup		mnuAlveZo;
        CommandBarButton	btnReportList;
        CommandBarButton	tbReportList;

        CommandBarButton	btnReportBuilder;
        CommandBarButton	tbReportBuilder;

        CommandBarButton	btnTemplates;
        CommandBarButton	btnScreenBuilder;
        CommandBarButton	tbScreenBuilder;
        CommandBarButton	btnScreenList;
        CommandBarButton	tbScreenList;
        CommandBarButton	btnAddDataItem;
        CommandBarButton	tbAddDataItem;

        CommandBarButton	btnStockLookup;

        CommandBarButton	btnRefreshData;
        CommandBarButton	btnAutoRefresh;        
        CommandBarButton	tbRefreshData;
        CommandBarButton	tbAutoRefresh;

        CommandBarButton	btnUserProfile;
        CommandBarButton	btnChangePassword;

        CommandBarButton	btnHelp;
        CommandBarButton	btnAbout;

        CommandBar			tbStandard;
        CommandBar			tbAlveZo;

		CommandBarPopup mnuModels;
		CommandBarButton btnModelDCF;
		CommandBarButton btnModelAPV;
		CommandBarButton btnModelDivDiscount;

		XmlDocument docUserSettings = null;
		XmlNode		ndCommandBar    = null;
		
		FrmAddDataItem   frmAddDataItem   = null;
		FrmReportBuilder frmReport			   = null;
		FrmScreenBuilder frmScreenBuilder = null;
		FrmStockLookup   frmStockLookup   = null;
        FrmTemplateList  frmTemplateList  = null;
        FrmScreenList    frmScreenList    = null;
        FrmReportList    frmReportList    = null;

		object applicationObject;
		object addInInstance;

        /// <summary>
        /// Class Constructor
        /// </summary>
        public Connect()
        {
			// I put this in place as a workaround for the MS Controls v8 menu
			// in order to not see the gray box around the popup menu after hovering over it.
			System.Windows.Forms.Application.EnableVisualStyles();
		}

        /// <summary>
        /// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        /// </summary>
        /// <param name="custom"></param>
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }


        /// <summary>
        /// Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
        /// </summary>
        /// <param name="custom"></param>
        public void OnBeginShutdown(ref System.Array custom)
        {
            // Save User Settings
            WriteUserSettings();

            // With WinXP Visual Styles the Menu is not being removed here
            // this may happen if the user has a combination of classic
            // style menu bar and toolbar.
            if (null != mnuAlveZo)
            {
                // Passing false deletes the menu permanently, so it is not left behind in the
                // saved command bars of the next session.
                bool temporary = false;
                mnuAlveZo.Delete(temporary);
            }

            if (null != tbAlveZo)
            {
                tbAlveZo.Delete();
            }
        }

		/// <summary>
        /// Implements the OnConnection method of the IDTExtensibility2 interface.
        /// </summary>		
        /// <param name="application"></param>
        /// <param name="connectMode"></param>
        /// <param name="addInInst"></param>
        /// <param name="custom"></param>
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
			applicationObject = application;
			addInInstance = addInInst;
			
			try
			{
				XL.Application = applicationObject as Microsoft.Office.Interop.Excel.Application;

                // Hook into COMAddIns, This way we know if the AddIn has been disabled via the Excel Add Ins dialog.
                object progId = "DALNORIA.TalreRio";
                // Setting COMAddIns.Item(progId).Object exposes this instance to Excel, so code
                // outside the add-in can reach the public members such as DALNORIA, DALNORIADate and
                // RefreshWorkSheet.
                XLApp.COMAddIns.Item(ref progId).Object = this;

				if(connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
				{
					OnStartupComplete(ref custom);
				}

                // The handle is cleared first so that if FindWindow fails or throws, XL.Handle is
                // left zero rather than pointing at an earlier window.
                XL.Handle = IntPtr.Zero;
				XL.Handle = Win32API.FindWindow("XLMAIN", XLApp.Caption);
			}
			catch (System.Exception e)
			{
				MessageBox.Show("Error On Connect: " + e.Message,"VELTETRA Vantage",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

        /// <summary>
        /// Implements the OnDisconnection method of the IDTExtensibility2 interface.
        /// </summary>
        /// <param name="disconnectMode"></param>
        /// <param name="custom"></param>
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            // On host shutdown Excel already calls OnBeginShutdown; calling it again here would
            // write settings and delete the menu twice, so it only runs for other disconnect
            // modes.
            if (disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown)
            {
                OnBeginShutdown(ref custom);
            }
            applicationObject = null;
        }

        /// <summary>
        /// Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        /// </summary>
        /// <param name="custom"></param>
        public void OnStartupComplete(ref System.Array custom)
        {
            InitializeMenus();
            InitializeXLAddIn();
        }

        /// <summary>
        /// Initializes both the Menu Toolbar and the Standard tool bar
        /// </summary>
        private void InitializeMenus()
        {
            // The menu and toolbar must exist before ReadUserSettings, because that method sets
            // the AutoRefresh buttons and the toolbar position and would throw on null buttons.
            AddAlveZoMenu();   // Menu
            AddAlveZoToolBar();// Toolbar
            ReadUserSettings();
        }

        /// <summary>
        /// Attempts to Add the VELTETRA Vantage XLA to Excel COMAddIns.  If automated
        /// addin process fails then it asks the user to do it manually.
        /// </summary>
        private void InitializeXLAddIn()
        {
            Microsoft.Office.Interop.Excel.AddIn addIn = null;
            try
            {
                object ktitle = "VELTETRA Vantage";
                // Indexing AddIns by a title that is not registered throws, so the catch is the
                // "not yet added" path and registers the .xla from XL.AddInFullPath.
                addIn = XLApp.AddIns[ktitle];
            }
            catch
            {
                if (null == addIn)
                {
                    String fileToAdd = XL.AddInFullPath;
                    addIn = XLApp.AddIns.Add(fileToAdd, Missing.Value);
                }
            }
            finally
            {
                if (null != addIn)
                {
                    // Adding an add-in only lists it; it is not loaded until Installed is true.
                    if (!addIn.Installed) 
                        addIn.Installed = true;
                }
                else
                {
                    // Reached only when both the lookup and AddIns.Add failed and addIn is still
                    // null.
                    String msg = @"The program was unable to add 'VELTETRA Vantage.xla' add in." + Environment.NewLine + Environment.NewLine +
                                 @"Please follow the instructions below to add it manually." + Environment.NewLine +
                                 @"1. Click on menu Tools -> Add-Ins." + Environment.NewLine +
                                 @"2. Browse to the VELTETRA Vantage installation directory. " + Environment.NewLine +
                                 @"   Usually C:\Program Files\Calnorix O'Neil + Co. Inc\VELTETRA Vantage." + Environment.NewLine +
                                 @"3. Select the file 'VELTETRA Vantage.xla' and click Ok." + Environment.NewLine +
                                 @"4. Please make sure that 'VELTETRA Vantage' is checked in the list of Add-Ins available.";
                    MessageBox.Show(msg, "VELTETRA Vantage Add In", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Returns Current button tag stripped of Menu and Toolbar special characters
        /// <see  cref="tagPrefixMenu"/> <see cref="tagPrefixToolbar"/>
        /// </summary>
        private string CurrentButtonTag{	get{return(this.curBtnTag.Replace(tagPrefixMenu,"").Replace(tagPrefixToolbar,""));} }

        /// <summary>
		/// Initializes the Data for Vantage Add In. Typically called when first button
		/// on the toolbar is clicked.
		/// </summary>
        /// <param name="refreshAutoTag">The tag of element that by default will trigger auto refresh</param>
		/// <returns>
		/// Returns true if user profile was not initialized and process had to wait for Asyn call to complete,
		/// or if initialization failed before the data layer was created
		/// </returns>
		private bool InitializeVantage(string refreshAutoTag)
		{
            // A profile refresh is already running, so callers are told to wait;
            // RefreshUserDataCompleted will replay the stored button tag once it finishes.
            if (VantageData.VantageDB != null && VantageData.VantageDB.IsUserDataInitializing())
            {
                return true;
            }

			bool bWaitForProfile = false;
			// The tag is stored so RefreshUserDataCompleted can replay the click after the
			// asynchronous profile load.
			this.curBtnTag = refreshAutoTag;
			if (VantageData.VantageDB == null || (!VantageData.VantageDB.Initialized))
			{
				try
				{
					// The caller's culture is saved in XL.CurrentCulture and the thread is
					// switched to US culture before the data layer starts, so numbers and dates
					// are parsed in one fixed format whatever the Excel locale. The culture is not
					// restored in this method.
					XL.CurrentCulture = Thread.CurrentThread.CurrentCulture;
					Thread.CurrentThread.CurrentCulture = XL.USCulture;

					XL.ShowMessage("Initializing.  Please Wait", false);

					VantageData.Initialize();
					VantageData.VantageDB = new VantageDB();

					XL.HideMessage();
					// Returns true when a profile refresh was started, so the caller must not run
					// its action now; the action runs from RefreshUserDataCompleted.
					bWaitForProfile = ShowUserProfile(true);
				}
				catch (WebException webExp)
				{
					MessageBox.Show("Error during Initalization" + Environment.NewLine + webExp.Message, "VELTETRA Vantage", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Without a data layer the caller must not run its action; the next call tries
					// again.
					bWaitForProfile = (VantageData.VantageDB == null);
				}
				catch (Exception exp)
				{
					MessageBox.Show("Error during Initalization" + Environment.NewLine + exp.Message, "VELTETRA Vantage", MessageBoxButtons.OK, MessageBoxIcon.Error);
					bWaitForProfile = (VantageData.VantageDB == null);
				}
			}
			return bWaitForProfile;
		}

		private void RefreshUserDataCompleted(object sender, RunWorkerCompletedEventArgs e)		
		{
			XL.HideMessage();
			// When the refresh is cancelled, the workbook events are not hooked and the stored
			// click is dropped.
			if(!e.Cancelled)
			{
				// Workbook and sheet event handlers are hooked only after user data has loaded, so
				// cell changes cannot start refreshes before the data layer is ready.
				InitializeXLEvents();
                //Only used for custom menus
                btnClick(CurrentButtonTag); 
			}
		}

		/// <summary>
		/// This routine will be called after a work book has been initialized.
		/// We insert here code to Add a Event Handler into each individual
		/// work sheet.
		/// </summary>
		/// <param name="xlWkBook"></param>
		private void xlWorkBookInitialize(Workbook xlWkBook)
		{
			if(null != xlWkBook)
			{
				// Workbooks and sheets are kept in these lists so the COM wrappers whose events
				// are subscribed stay referenced for as long as the handlers are needed.
				arrWorkBookList.Add(xlWkBook);
				xlWkBook.NewSheet += EventDel_NewSheet;
				// Excel collections are 1-based, so i runs from 1 to Count inclusive.
				for (int i=1;i <= xlWkBook.Worksheets.Count;i++)
				{
					Object xlSheetObj = xlWkBook.Worksheets.get_Item(i);
					int loc = arrWorkSheetList.Add(xlSheetObj);
					(arrWorkSheetList[loc] as Worksheet).Change += EventDel_CellsChange;
				}

                try
                {
                    // LinkSources returns null when the workbook has no Excel links.
                    Object oSourceUrls = xlWkBook.LinkSources(XlLinkType.xlLinkTypeExcelLinks);
                    if (null != oSourceUrls)
                    {
                        Array arrSourceUrls = oSourceUrls as Array;
                        // The array from LinkSources is 1-based, so i runs from 1 to Length.
                        for (int i = 1; i <= arrSourceUrls.Length; i++)
                        {
                            String sUrlName = arrSourceUrls.GetValue(i).ToString();
                            // Links that point at a copy of the .xla in another folder are
                            // repointed at the installed add-in, so formulas that use the add-in
                            // keep resolving after a move or reinstall.
                            if (sUrlName.IndexOf("VELTETRA Vantage.xla") != (-1))
                            {
                                String sAddInFullPath = XL.AddInFullPath;
                                if (sUrlName != sAddInFullPath)
                                {
                                    // The sheet is unprotected around ChangeLink and protected
                                    // again afterwards, also when ChangeLink fails; the empty
                                    // catch below swallows link errors so opening the workbook is
                                    // never blocked.
                                    XL.UnprotectSheet();
                                    try
                                    {
                                        xlWkBook.ChangeLink(sUrlName, sAddInFullPath, XlLinkType.xlLinkTypeExcelLinks);
                                    }
                                    finally
                                    {
                                        XL.ProtectSheet();
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
			}
		}

        private void xlWorkBookUnInitialize(Workbook Wb)
		{
			try
			{
				Worksheet xlWk = null;
				if (null != Wb)
				{
					Wb.NewSheet -= EventDel_NewSheet;
					arrWorkBookList.Remove(Wb);
					// Sheets can also hold chart sheets, which are no Worksheet and are skipped.
					for (int i = 1; i <= Wb.Sheets.Count; i++)
					{
						xlWk = Wb.Sheets[i] as Worksheet;
						if (null != xlWk)
						{
							xlWk.Change -= EventDel_CellsChange;
							arrWorkSheetList.Remove(xlWk);
						}
					}
				}
			}
			catch {}
		}

		private void xlNewWorkSheet(object obj)
		{
			// A new chart sheet is no Worksheet and has no Change event; a new worksheet is kept
			// referenced, as in xlWorkBookInitialize.
			Worksheet xlWk = obj as Worksheet;
			if (null != xlWk)
			{
				arrWorkSheetList.Add(xlWk);
				xlWk.Change += EventDel_CellsChange;
			}
		}

		private void xlActivate(Workbook Wb)
		{
			this.EnableMenuBarButtons(true);
		}

		private void xlDeActivate(Workbook Wb)
		{
			// BeforeClose only records the intent to close, because another handler or the user
			// may still cancel. Handlers are removed on the following Deactivate, once the close
			// is actually going ahead.
			if (closingWB)
			{
				xlWorkBookUnInitialize(Wb);
				closingWB = false;
			}
		}

        /// <summary>
        /// Button bar state. After user profile refresh which might happen if a user in INITIAL status
        /// we want to refresh buttons.
        /// </summary>
        /// <param name="enable">true boolean</param>
        private void EnableMenuBarButtons(bool enable)
		{
			btnReportBuilder.Enabled	= enable;
			tbReportBuilder.Enabled		= enable;
			
			btnScreenBuilder.Enabled	= enable;
			tbScreenBuilder.Enabled		= enable;

			btnScreenList.Enabled		= enable;
            tbScreenList.Enabled        = enable;

			btnAddDataItem.Enabled		= enable;
			tbAddDataItem.Enabled		= enable;

			btnRefreshData.Enabled		= enable;
			tbRefreshData.Enabled		= enable;			
		}

		private void xlBeforeWorkBookClose(Microsoft.Office.Interop.Excel.Workbook Wb, ref bool Cancel)
		{
			// Stores the negation of the current Cancel value, so a close that an earlier handler
			// already cancelled does not unhook the workbook.
			closingWB = !Cancel;
		}

        public object DALNORIA(string	ItemSymbol,
						  string	Symbol,
						  string	DateInfo,
						  int       DPFlag)
		{
			TimeSpan timeSpan = TimeSpan.Zero;

			DateTime dtWSStart = DateTime.Now;
			DateTime dtDBStart = DateTime.Now;
			object retVal = "N/A";
			// Unless a sheet refresh is running or auto refresh is on, the data layer is told not
			// to call the service, so recalculation uses cached values only.
			if(!AllowRefresh())
				VantageData.CallDB = false;

			// While a Refresh Sheet click is being handled, that tag is kept so a deferred
			// initialization replays the sheet refresh instead of a formula refresh.
			string refreshAutoTag = tagFormulaRefresh;
			if(this.CurrentButtonTag == tagRefreshWorkSheet)
				refreshAutoTag = tagRefreshWorkSheet;

			// "N/A" is returned while initialization is still waiting for the profile; the cell
			// fills in on a later recalculation.
			if(!InitializeVantage(refreshAutoTag))
			{
				dtDBStart = DateTime.Now;
				retVal = VantageData.VantageDB.DALNORIA(ItemSymbol, 
												   Symbol,
												   DateInfo,
                                                   DPFlag);
				timeSpan = DateTime.Now - dtDBStart;
			}
			
			TimeSpan WSTimeSpan = DateTime.Now - dtWSStart;
			return retVal;
		}

        public object DALNORIADate(string DateInfo,string Symbol)
		{
			object retVal = "N/A";
			// As in DALNORIA, a Refresh Sheet click being handled keeps its tag.
			if(!InitializeVantage(this.CurrentButtonTag == tagRefreshWorkSheet ? tagRefreshWorkSheet : tagFormulaRefresh))
			{
				retVal = VantageDate.Date.DALNORIADate(DateInfo, Symbol);
			}
			return retVal;
		}

        private bool ReadUserSettings()
		{
            try
            {
                string fileName = XL.ApplicationDataPath + Connect.settingFileName;
                this.docUserSettings = new XmlDocument();
                this.docUserSettings.XmlResolver = null;
                this.docUserSettings.Load(fileName);
                // Get the toolbar element
                this.ndCommandBar = this.docUserSettings.SelectSingleNode("/UserSettings/ToolBar");

                // Any missing attribute or parse failure lands in the catch, and the toolbar keeps
                // its default layout.
                int    dockPos   = Int32.Parse(this.ndCommandBar.Attributes.GetNamedItem("Position").Value);
                int    rowIndex  = Int32.Parse(this.ndCommandBar.Attributes.GetNamedItem("RowIndex").Value);
                bool   isVisible = Boolean.Parse(this.ndCommandBar.Attributes.GetNamedItem("Visible").Value);
                int    left      = Int32.Parse(this.ndCommandBar.Attributes.GetNamedItem("Left").Value);
                int    top       = Int32.Parse(this.ndCommandBar.Attributes.GetNamedItem("Top").Value);
                bool   autoRefresh = Boolean.Parse(this.ndCommandBar.Attributes.GetNamedItem("AutoRefresh").Value);

                this.AutoRefresh       = autoRefresh;
                this.tbAlveZo.Position = (MsoBarPosition)dockPos ;
                this.tbAlveZo.Visible  = isVisible;
                this.tbAlveZo.Left     = left;
                this.tbAlveZo.Top      = top;
                this.tbAlveZo.RowIndex = rowIndex;
            }
            catch
            {
                return false;
            }

            return true;
		}

		private void WriteUserSettings()
		{
            try
            {
                XmlElement ndRoot;
                // If the file failed to load, the document is empty and a new root is built. If
                // docUserSettings itself is null, the catch skips saving.
                if (null == this.docUserSettings.DocumentElement)
                {
                    ndRoot = this.docUserSettings.CreateElement("UserSettings");
                    this.docUserSettings.AppendChild(ndRoot);
                }
                else
                {
                    ndRoot = this.docUserSettings.DocumentElement;
                }

                XmlElement xmlEle = this.docUserSettings.CreateElement("ToolBar");
                xmlEle.SetAttribute("Position", Convert.ToInt32(this.tbAlveZo.Position).ToString());
                xmlEle.SetAttribute("RowIndex", this.tbAlveZo.RowIndex.ToString());
                xmlEle.SetAttribute("Visible", this.tbAlveZo.Visible.ToString());
                xmlEle.SetAttribute("Left", this.tbAlveZo.Left.ToString());
                xmlEle.SetAttribute("Top", this.tbAlveZo.Top.ToString());
                xmlEle.SetAttribute("AutoRefresh", this.AutoRefresh.ToString());

                // The old ToolBar node is replaced rather than added to, so the file never gains
                // duplicate ToolBar elements.
                if (null != this.ndCommandBar)
                {
                    ndRoot.ReplaceChild(xmlEle, this.ndCommandBar);
                }
                else
                {
                    ndRoot.AppendChild(xmlEle);
                }

                string fileName = XL.ApplicationDataPath + Connect.settingFileName;
                XmlTextWriter xmlWriter = new XmlTextWriter(fileName, null);
                xmlWriter.Formatting = Formatting.Indented;
                this.docUserSettings.WriteContentTo(xmlWriter);
                xmlWriter.Close();
            }
            catch
            {
            }
		}

		private void btnAutoRefresh_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
		{
			// The click is checked against the state from before the toggle: Up means the user is
			// turning auto refresh on, which also refreshes the sheet at once.
			if(Ctrl.State == MsoButtonState.msoButtonUp)
			{
				this.AutoRefresh = true;
				VantageData.CallDB   = true;
				this.RefreshWorkSheet();
            }
			else
			{
				this.AutoRefresh = false;
				VantageData.CallDB = false;
            }
		}
		
		private CommandBarPopup AddPopupMenu(CommandBarPopup cb, string popupName)
		{
			object missing = System.Reflection.Missing.Value;
			CommandBarPopup popup = cb.Controls.Add(MsoControlType.msoControlPopup, 
									 missing,
									 missing, missing, missing) as CommandBarPopup;

			popup.Caption = popupName;
			return popup;
		}

		private void SetImage(object customButton, System.Drawing.Bitmap bmp, System.Drawing.Bitmap maskBmp)							  
		{
			try
			{
				if(null != bmp)
				{
					/* Create a copy of the current clip board to restore it later */
					if(XL.Version < 10)
					{
						IDataObject clipBoardData = Clipboard.GetDataObject();
						String[] clipBoadFrmats = clipBoardData.GetFormats();
						DataObject tempBoard = new DataObject();
						foreach(String format in clipBoadFrmats)
							tempBoard.SetData(format, clipBoardData.GetData(format));

						/* switch the icon face property to current face */
						Clipboard.SetDataObject(bmp, false);
						// FaceId 0 clears the built-in icon so that PasteFace sets the face.
						object buttonFaceID = 0;
						customButton.GetType().InvokeMember("FaceId",System.Reflection.BindingFlags.SetProperty,
							null, customButton, new object[] {buttonFaceID});
						customButton.GetType().InvokeMember("PasteFace", System.Reflection.BindingFlags.InvokeMethod,
							null, customButton, null);
						Clipboard.SetDataObject(tempBoard);
					}
					else 
					{
						object cPicture  = AXHost.GetIPictureDispFromPicture(bmp);
						customButton.GetType().InvokeMember("Picture", System.Reflection.BindingFlags.SetProperty,
						null, customButton, new object[] {cPicture});

						if(null != maskBmp)
						{
							object cPictureMask = AXHost.GetIPictureDispFromPicture(maskBmp);
							customButton.GetType().InvokeMember("Mask", System.Reflection.BindingFlags.SetProperty,
								null, customButton, new object[] {cPictureMask});
						}
					}
				}
			}
			catch (System.Exception err)
			{
				MessageBox.Show("Error Adding Picture: " + err.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Rethrowing with "throw err" resets the stack trace; the error still goes up to
				// the AutoRefresh setter and its caller.
				throw err;
			}
		}

        private bool AllowRefresh()
        {
            if (this.CurrentButtonTag == tagRefreshWorkSheet || this.AutoRefresh == true)
                return true;

            return false;
        }

        private bool AutoRefresh
		{
			get 
			{

                // The toolbar button's state alone is the stored truth for auto refresh; the menu
                // button is only kept in step by the setter.
                return (MsoButtonState.msoButtonDown == this.tbAutoRefresh.State);
			}
			set 
			{
                Bitmap cAutoRefresh = null;
                Bitmap cAutoRefreshMask = null;

                if (value)
				{
                    this.btnAutoRefresh.State = MsoButtonState.msoButtonDown;
					this.btnAutoRefresh.Caption = "Auto Refresh On";
                    this.tbAutoRefresh.State = MsoButtonState.msoButtonDown;
					this.tbAutoRefresh.TooltipText = "Auto Refresh On";

                    cAutoRefresh = global::DALNORIA.Vantage.AddIn.Properties.Resources.AutoRefreshOn;
                    cAutoRefreshMask = global::DALNORIA.Vantage.AddIn.Properties.Resources.AutoRefreshOn_Mask;
				}
				else
				{
                    this.btnAutoRefresh.State = MsoButtonState.msoButtonUp;
					this.btnAutoRefresh.Caption = "Auto Refresh Off";
					this.tbAutoRefresh.State = MsoButtonState.msoButtonUp;
					this.tbAutoRefresh.TooltipText = "Auto Refresh Off";

                    cAutoRefresh = global::DALNORIA.Vantage.AddIn.Properties.Resources.AutoRefreshOff;
                    cAutoRefreshMask = global::DALNORIA.Vantage.AddIn.Properties.Resources.AutoRefreshOff_Mask;
				}

                this.SetImage(this.btnAutoRefresh, cAutoRefresh, cAutoRefreshMask);
                this.SetImage(this.tbAutoRefresh, cAutoRefresh, cAutoRefreshMask);
			}
		}

        /// <summary>
        /// User logged in to change the layout of a report template
        /// </summary>
        /// <returns>True if in Edit Mode</returns>
        public bool IsEditMode()
        {
            if (null != this.tbStandard)
            {
                // Edit mode is inferred from the built-in Standard toolbar: a disabled "Open"
                // control means edit mode. This throws if no control has that caption.
                CommandBarButton tbMenuOpenButton = (CommandBarButton)this.tbStandard.Controls["Open"];

                return !tbMenuOpenButton.Enabled;
            }
            return false;
        }

		public Microsoft.Office.Interop.Excel.Application XLApp
		{
			get {return applicationObject as Microsoft.Office.Interop.Excel.Application;}

		}

        /// <summary>
        /// Handler for Workbooks CellsChange Event. We would not do anything in case this happened in a Vantage Template.
        /// Also if AutoRefresh is not on (Excel mode) and the changed cell points to another template we will not do anything
        /// then either.
        /// </summary>
        /// <param name="Target"></param>
		private void xlCellsChange(Range Target)
		{
			if(AllowRefresh())
			{
				// A refresh is scheduled only when the data layer reports missing values or dates,
				// so plain edits do not call the service.
				if(VantageData.CallDB && (VantageData.VantageDB.IsValueTableRefreshRequired() || 
					                      VantageData.VantageDB.IsDateTableRefreshRequired()))
				{
                    // Only the changed range is recalculated after the fetch, not the whole sheet.
                    this.curTarget = Target;
					this.RefreshData();
				}
			}
		}

		/// <summary>
		/// Checks what data is needed to completely refresh current worksheet. If needed Refresh is 
		/// scheduled on a background thread.
		/// </summary>
		private void RefreshData()
		{
            // The handler is added for each refresh and removed in RunWorkerCompleted. Both steps
            // must stay paired, or cancel would fire once per leaked subscription.
            XL.WSRequestCancelled += new EventHandler(XL_WSRequestCancelled);
            XL.ShowMessage("Retrieving Data.  Please Wait", true);
			this.bwThread					   = new BackgroundWorker();
			this.bwThread.WorkerSupportsCancellation = true;
			this.bwThread.RunWorkerCompleted   += new RunWorkerCompletedEventHandler(this.bwThread_RunWorkerCompleted);
			this.bwThread.DoWork			   += new DoWorkEventHandler(this.bwThread_DoWork);
			this.bwThread.RunWorkerAsync();
		}

        private void XL_WSRequestCancelled(object sender, System.EventArgs e)
        {
            if(null != this.bwThread && this.bwThread.IsBusy)
            {
                try
                {
                    try
                    {
			            // The web call is aborted first so the blocked worker returns; CancelAsync
			            // alone only sets a flag that DoWork checks after the call.
			            VantageData.VantageDB.VantageWebSvc.Abort();
                        this.bwThread.CancelAsync();
                    }
                    catch{}
                }
                finally
                {
                }
            }
        }
        
        /// <summary>
        /// Thread2: Initiates the work to be done in the Background
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bwThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; the cancel flag is checked only after RefreshValueTable
            // returns.
            e.Result = VantageData.VantageDB.RefreshValueTable();
        	if(this.bwThread.CancellationPending)
				e.Cancel = true;
        }
        
        /// <summary>
        /// Thread1: Refreshes all the data on the screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bwThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            XL.WSRequestCancelled -= new EventHandler(XL_WSRequestCancelled);
            XL.HideMessage();
            if (!e.Cancelled)
            {
                bool bRetVal = (bool)e.Result;
                if (bRetVal)
                {
                    Range myTarget = this.curTarget;
                    // CallDB is off during recalculation so formulas read the freshly fetched
                    // values instead of starting new requests.
                    VantageData.CallDB = false;
                    if (null != myTarget)
                    {
                        // Just calculate the specific range for user event
                        XlCalculation OldCalc = this.XLApp.Calculation;
                        // Calculation is set to manual while one range is recalculated, so Excel
                        // does not recalculate the whole workbook, then the old mode is restored.
                        this.XLApp.Calculation = XlCalculation.xlCalculationManual;
                        myTarget.Calculate();
                        this.XLApp.Calculation = OldCalc;
                    }
                    else
                    {
                        // Recalculate sheet for all other events
                        ReCalculateSheet();
                    }

                    // Clear all the batch values that have been retrieved from server. We will get them again from server
                    VantageData.DTValues.Clear();
                    // AcceptChanges after Clear commits the deletions, leaving the table empty
                    // with no pending rows for the next batch.
                    VantageData.DTValues.AcceptChanges();
                    VantageData.CallDB = true;

                    this.curTarget = null;
                }
                else
                {
                    MessageBox.Show("Error while retrieving data", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            Cursor.Current = Cursors.Default;
        }

		private bool RequiresInitialization()
		{			
			if(CurrentButtonTag == tagUserProfile || 
			   CurrentButtonTag == tagHelp)
				return false;

			return true;
		}		

        private void btn_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (!InitializeVantage(Ctrl.Tag))
            {
                btnClick(CurrentButtonTag);
            }
        }

		private void btnClick(string tagString)
		{
			
			try
			{
				switch (tagString)
				{
					case tagReportList:
					ShowReportList();
					break;

					case tagReportBuilder:
					ShowReportBuilder();
					break;

					case tagAddDataItem:
					ShowAddDataItem();
					break;

					case tagScreenList:
					ShowScreenList();
					break;

					case tagScreenBuilder:
					ShowScreenBuilder();
					break;

					case tagModelDCF:
					OpenModel("DCF Model.xlt");
					break;

					case tagModelAPV:
					OpenModel("APV Model.xlt");
					break;

                    case tagModelDividendDiscount:
						OpenModel("Dividend Discount Model.xlt");
						break;

					case tagTemplates:
					ShowTemplates();
					break;

					case tagStockLookup:
					ShowStockLookup();
					break;

					case tagRefreshWorkSheet:
					this.RefreshWorkSheet();
					break;

					case tagFormulaRefresh:
                        if(AutoRefresh)
                            this.RefreshWorkSheet();
						break;

					case tagUserProfile:
					ShowUserProfile(false);
					break;

					case tagChangePassword:
					ShowChangePassword();
					break;

					case tagHelp:
					ShowHelp();
					break;

					case tagAbout:
					ShowAbout();
					break;
				}
			}
			catch (System.Exception exp)
			{
                MessageBox.Show(exp.Message);
			}
			finally
			{
				// The tag is reset after every click so the next formula call does not see a stale
				// Refresh Sheet tag.
				curBtnTag = "";
			}
		}

		private void ShowReportList()
		{
			if(null == frmReportList || frmReportList.IsDisposed)
			{
				frmReportList = new FrmReportList();
                XL.SetParent(frmReportList.Handle);
			}
			frmReportList.WindowState = FormWindowState.Normal;
			frmReportList.Show();
			frmReportList.Select();
		}

		private void ShowReportBuilder()
		{
            if (null == this.frmReport || frmReport.IsDisposed)
            {
                frmReport = new FrmReportBuilder();
                XL.SetParent(frmReport.Handle);

                frmReport.NewReport += new FrmReportBuilder.NewReport_EventHandler(frmReportBuilder_NewReport);
            }

            frmReport.Show();
		}

        void frmReportBuilder_NewReport(object obj)
        {
           if (null != frmReportList && !frmReportList.IsDisposed)
           {
               frmReportList.RefreshReportList();
           }
        }

		private void ShowTemplates()
		{
			if(null == frmTemplateList || frmTemplateList.IsDisposed)
			{
				frmTemplateList = new FrmTemplateList();
                XL.SetParent(frmTemplateList.Handle);
			}
			frmTemplateList.Show();
		}
		
		private void ShowScreenBuilder()
		{
            //frmScreenBuilder must be created everytime. Reason is some thing odd.
            //If you create frmScreenBuilder (Vantage Screening) and then cancel it
            //frmScreenBuilder.Select and .Show does not work. Create a new frmScreenBuilder 
            //instance when the users requests Vantage Screening.(Issue 4393)
            frmScreenBuilder = new FrmScreenBuilder();
            XL.SetParent(frmScreenBuilder.Handle);

            frmScreenBuilder.NewScreen += new FrmScreenBuilder.NewScreen_EventHandler(frmScreenBuilder_NewScreen);

            frmScreenBuilder.SetInputStockSymbols(XL.GetSelectedSymbols());
			frmScreenBuilder.Show();
		}

        void frmScreenBuilder_NewScreen(object obj)
        {
            if (null != frmScreenList && !frmScreenList.IsDisposed)
            {
                frmScreenList.RefreshScreenList();
            }
        }

        private void ShowCalcBuilder()
        {
            FrmCalcList frmCalcList = new FrmCalcList();
            frmCalcList.ShowDialog();
        }

		private bool ShowUserProfile(bool initial)
		{
			bool waitForProfile = false;
			VantageData.VantageDB.UserDataFullRead = false;
			DialogResult dlgResult  = DialogResult.None;

			if(!VantageUser.UserDetails.ValidUser ||
				curBtnTag == (tagPrefixMenu+tagUserProfile)) //Show Profile only if menu is clicked
			{
				FrmUserProfile frmUserProfile = new FrmUserProfile();
				dlgResult = frmUserProfile.ShowDialog();
				if(curBtnTag == (tagPrefixMenu+tagUserProfile))
				{
					curBtnTag = ""; //Reset after custom Dialog clicked
				}

				//Return true in case of cancel to let the button click process again.
				if(dlgResult == DialogResult.Cancel)
				{
					if (!VantageUser.UserDetails.ValidUser)
					{
						String sMessage = "You will be prompted to enter the user information next time you run VELTETRA Vantage.";
						MessageBox.Show(sMessage, "Missing User Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}

					// Cancel returns true so the caller treats the click as pending and does not
					// run it now.
					return true;
				}
			}

			if (initial)
			{
				// The completion handler is added on every initial call; repeated initializations
				// would replay the click more than once.
				VantageData.VantageDB.RefreshUserDataCompleted += new VantageDB.RefreshUserDataCompletedDelegate(RefreshUserDataCompleted);
			}
			else
			{
				VantageData.VantageDB.UserDataFullRead = true;
			}

			if(VantageUser.UserDetails.ValidUser)
			{
				waitForProfile = true;
				VantageData.VantageDB.RefreshUserDataAsync();
			}
			return waitForProfile;
		}

		private void ShowChangePassword()
		{
			FrmChangePassword frmChngPwrd = new FrmChangePassword();
			frmChngPwrd.ShowDialog();
		}

		private void ShowHelp()
		{
			XL.ShowHelpPage("HelpMain.htm");
		}

		private void ShowAbout()
		{
			FrmAbout frmAbout = new FrmAbout();
			frmAbout.ShowDialog();
		}

		private void ShowStockLookup()
		{
			if(null == frmStockLookup || frmStockLookup.IsDisposed)
			{
				frmStockLookup = new FrmStockLookup();
                XL.SetParent(frmStockLookup.Handle);
			}
			frmStockLookup.Show();
			
		}

		private void ShowScreenList()
		{
			if(null == frmScreenList || frmScreenList.IsDisposed)
			{
				frmScreenList = new FrmScreenList();
                XL.SetParent(frmScreenList.Handle);
				frmScreenList.SelectedTickers = XL.GetSelectedSymbols();
			}
			frmScreenList.WindowState = FormWindowState.Normal;
			frmScreenList.Show();
			frmScreenList.Select();
		}

		private void ShowAddDataItem()
		{
			if(null == frmAddDataItem || frmAddDataItem.IsDisposed)
			{
				frmAddDataItem = new FrmAddDataItem();
                XL.SetParent(frmAddDataItem.Handle);
			}
			frmAddDataItem.Show();
        }
        
		public void RefreshWorkSheet()
		{
			try
            {
				XL.ShowMessage("Preparing request.  Please wait", true);
				VantageData.CallDB = true;
				
				// Recalculating with CallDB on lets formulas record which values are needed.
				// CallDB is then turned off and the batch is fetched in the background.
				this.ReCalculateSheet();
				VantageData.CallDB = false;
				this.curTarget = null;
				if (!InitializeVantage(tagAutoRefresh))
					RefreshData();
			}
			catch(Exception exp)
			{
				XL.HideMessage();
				MessageBox.Show( "Error! " + 
					exp.Message,"Refresh Worksheet", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
			}            
        }

		private void ReCalculateSheet()
		{
            Worksheet activeWS = XL.ActiveSheet;
            // Toggling EnableCalculation on and off forces Excel to recalculate the whole sheet;
            // the original setting is then restored.
            bool calcVal = activeWS.EnableCalculation;
            activeWS.EnableCalculation = true;
            activeWS.EnableCalculation = false;
            activeWS.EnableCalculation = calcVal;
		}

        /// <summary>
        /// Implements the Open VELTETRA Vantage Models Add In Menu
        /// </summary>
        /// <param name="fileName"></param>
        private void OpenModel(string fileName)
        {
            try
            {
                String writePath = XL.ModelsPath + @"\" + fileName;
                // Workbooks.Add with a template path creates a new unsaved workbook from the .xlt
                // and leaves the template unchanged.
                Workbook objModel = XLApp.Workbooks.Add(writePath);
            }
            catch (Exception exp)
            {
                MessageBox.Show("Error while opening the Model" + Environment.NewLine + exp.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This class is added to invoke proprietary AxHost.GetIPictureDispFromPicture method while using
        /// Excel 2007
        /// </summary>
        [ComVisible(false)]
        public class AXHost : AxHost
        {
            public AXHost()
                : base("59EE46BA-677D-4d20\u00AD-BF10-8D8067CB8B33")
            {
            }

            new public static stdole.IPictureDisp GetIPictureDispFromPicture(Image image)
            {
                // GetIPictureDispFromPicture is protected on AxHost, so this subclass exists to
                // expose it as a public static method.
                return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }
        }
    }
}
