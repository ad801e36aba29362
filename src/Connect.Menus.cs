/*
 * Builds the add-in's Excel command-bar interface and hooks its workbook events. AddAlveZoMenu
 * adds a popup, with a nested Models popup, to the worksheet menu bar. AddAlveZoToolBar creates a
 * top toolbar that repeats some of those commands. Both go through AddButton, which tags each
 * control with a prefix plus its tag, so the menu and toolbar copies of one command differ only in
 * that prefix. InitializeXLEvents subscribes the application-level workbook events once, then runs
 * xlWorkBookInitialize on every workbook that is already open.
 */
using System;
using System.Drawing;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using DALNORIA.Vantage.AddIn.Properties;

namespace DALNORIA.Vantage.AddIn
{
	/// <summary>
	/// Menu, toolbar and workbook event set-up of the add-in.
	/// </summary>
	public partial class Connect
	{
		private const string menuBarName = "Worksheet Menu Bar";
		private const string standardBarName = "Standard";
		private const string addInCaption = "VELTETRA Vantage";

		/// <summary>
		/// Both delegates are created in InitializeXLEvents, and EventDel_CellsChange being
		/// non-null is what marks the events as already hooked.
		/// </summary>
		WorkbookEvents_NewSheetEventHandler EventDel_NewSheet;
		DocEvents_ChangeEventHandler EventDel_CellsChange;

		/// <summary>
		/// Adds the VELTETRA Vantage popup, with the Models popup, to the worksheet menu bar.
		/// </summary>
		private void AddAlveZoMenu()
		{
			object missing = System.Reflection.Missing.Value;
			CommandBar menuBar = XLApp.CommandBars[menuBarName];
			// The final true adds the popup as temporary, so Office removes it when Excel closes
			// instead of saving it with the menu bar.
			mnuAlveZo = menuBar.Controls.Add(MsoControlType.msoControlPopup, missing, missing, missing, true) as CommandBarPopup;
			mnuAlveZo.Caption = addInCaption;

			// The order of these calls is the order of the menu items; Templates has no images and
			// is followed by the Models popup.
			btnReportList		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagReportList, Resources.ReportList, Resources.ReportList_Mask);
			btnReportBuilder	= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagReportBuilder, Resources.ReportBuilder, Resources.ReportBuilder_Mask);
			btnScreenList		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagScreenList, Resources.ScreenList, Resources.ScreenList_Mask);
			btnScreenBuilder	= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagScreenBuilder, Resources.ScreenBuilder, Resources.ScreenBuilder_Mask);
			btnAddDataItem		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagAddDataItem, Resources.AddDataItem, Resources.AddDataItem_Mask);
			btnStockLookup		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagStockLookup, Resources.StockLookup, Resources.StockLookup_Mask);
			btnTemplates		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagTemplates, null, null);

			// The model buttons go into the nested popup's Controls, not the outer popup's.
			mnuModels = AddPopupMenu(mnuAlveZo, "Models");
			btnModelDCF			= AddButton(mnuModels.Controls, tagPrefixMenu, tagModelDCF, null, null);
			btnModelAPV			= AddButton(mnuModels.Controls, tagPrefixMenu, tagModelAPV, null, null);
			btnModelDivDiscount	= AddButton(mnuModels.Controls, tagPrefixMenu, tagModelDividendDiscount, null, null);

			btnRefreshData		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagRefreshWorkSheet, Resources.RefreshWorksheet, Resources.RefreshWorksheet_Mask);
			btnAutoRefresh		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagAutoRefresh, null, null);
			btnUserProfile		= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagUserProfile, null, null);
			btnChangePassword	= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagChangePassword, null, null);
			btnHelp				= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagHelp, null, null);
			btnAbout			= AddButton(mnuAlveZo.Controls, tagPrefixMenu, tagAbout, null, null);
		}

		/// <summary>
		/// Keeps the Standard toolbar, for IsEditMode, and adds the VELTETRA Vantage toolbar.
		/// </summary>
		private void AddAlveZoToolBar()
		{
			// Only a reference to the built-in toolbar is kept; nothing is added to it here.
			tbStandard = XLApp.CommandBars[standardBarName];
			// The arguments ask for a toolbar docked at the top, not a menu bar, and temporary
			// like the menu items; a new command bar starts hidden, hence Visible.
			tbAlveZo = XLApp.CommandBars.Add(addInCaption, MsoBarPosition.msoBarTop, false, true);
			tbAlveZo.Visible = true;

			tbReportList		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagReportList, Resources.ReportList, Resources.ReportList_Mask);
			tbReportBuilder		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagReportBuilder, Resources.ReportBuilder, Resources.ReportBuilder_Mask);
			tbScreenList		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagScreenList, Resources.ScreenList, Resources.ScreenList_Mask);
			tbScreenBuilder		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagScreenBuilder, Resources.ScreenBuilder, Resources.ScreenBuilder_Mask);
			tbAddDataItem		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagAddDataItem, Resources.AddDataItem, Resources.AddDataItem_Mask);
			tbRefreshData		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagRefreshWorkSheet, Resources.RefreshWorksheet, Resources.RefreshWorksheet_Mask);
			tbAutoRefresh		= AddButton(tbAlveZo.Controls, tagPrefixToolbar, tagAutoRefresh, null, null);

			// Auto refresh starts switched off each time the toolbar is built.
			this.AutoRefresh = false;
		}

		/// <summary>
		/// Adds a button whose caption is the tag and whose Tag is the prefix plus the tag; the Auto
		/// Refresh buttons toggle, the others run btnClick.
		/// </summary>
		private CommandBarButton AddButton(CommandBarControls controls, string tagPrefix, string tag, Bitmap bmp, Bitmap maskBmp)
		{
			object missing = System.Reflection.Missing.Value;
			CommandBarButton button = controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true) as CommandBarButton;
			button.Caption = tag;
			// The caption and tooltip show the bare tag, while Tag carries the prefix, so a click
			// handler can tell a menu item from the toolbar button for the same command.
			button.Tag = tagPrefix + tag;
			button.TooltipText = tag;
			button.Style = MsoButtonStyle.msoButtonIconAndCaption;
			// String == compares by value; only the Auto Refresh buttons get the toggle handler,
			// and every other button shares btn_Click.
			if (tag == tagAutoRefresh)
				button.Click += new _CommandBarButtonEvents_ClickEventHandler(btnAutoRefresh_Click);
			else
				button.Click += new _CommandBarButtonEvents_ClickEventHandler(btn_Click);
			SetImage(button, bmp, maskBmp);
			return button;
		}

		/// <summary>
		/// Hooks the workbook events, and the open workbooks, the first time user data has loaded.
		/// </summary>
		private void InitializeXLEvents()
		{
			// Second and later calls return here at once, so no application event is ever
			// subscribed twice.
			if (null != EventDel_CellsChange)
				return;

			EventDel_NewSheet			= new WorkbookEvents_NewSheetEventHandler(xlNewWorkSheet);
			EventDel_CellsChange		= new DocEvents_ChangeEventHandler(xlCellsChange);
			EventDel_BeforeBookClose	= new AppEvents_WorkbookBeforeCloseEventHandler(xlBeforeWorkBookClose);
			EventDel_Activate			= new AppEvents_WorkbookActivateEventHandler(xlActivate);
			EventDel_DeActivate			= new AppEvents_WorkbookDeactivateEventHandler(xlDeActivate);
			// Opening a workbook and creating a new one both lead to the same
			// xlWorkBookInitialize.
			EventDel_WBOpen				= new AppEvents_WorkbookOpenEventHandler(xlWorkBookInitialize);
			EventDel_WBNew				= new AppEvents_NewWorkbookEventHandler(xlWorkBookInitialize);

			XLApp.WorkbookBeforeClose	+= EventDel_BeforeBookClose;
			XLApp.WorkbookActivate		+= EventDel_Activate;
			XLApp.WorkbookDeactivate	+= EventDel_DeActivate;
			XLApp.WorkbookOpen			+= EventDel_WBOpen;
			XLApp.NewWorkbook			+= EventDel_WBNew;

			// Workbooks that were open before the events were hooked raise no WorkbookOpen, so
			// they are initialized directly; hooking first and then looping covers both earlier
			// and later workbooks.
			foreach (Workbook wb in XLApp.Workbooks)
				xlWorkBookInitialize(wb);
		}
	}
}
