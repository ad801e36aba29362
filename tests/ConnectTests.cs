/*
 * Tests of the add-in's start and shutdown in Excel, all through AddInHost and on the shared
 * Server fixture: the menu, toolbar and Models submenu it builds, its installed .xla, and clicks
 * running their jobs once signed in. Shutdown must remove the bars and save the toolbar's place
 * and the AutoRefresh setting, which the next AddInHost reads back. Further tests check the
 * LoadBehavior written to the registry and the repointing of a workbook's link to the add-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALNORIA.Vantage.AddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Xunit;
using static Vantage.Tests.PrivateMembers;

namespace Vantage.Tests
{
    [Collection("Server")]
    public class ConnectTests
    {
        readonly Server server;
        public ConnectTests(Server server) { this.server = server; }

        /// <summary>
        /// Menu controls are tagged "Mnu" plus these names and toolbar controls "TB" plus them;
        /// captions equal the names except Auto Refresh, whose caption shows its state.
        /// </summary>
        static readonly string[] menuTags = { "Report List", "Report Builder", "Screen List", "Screen Builder", "Add Data Item",
            "Stock Lookup", "Templates", "Refresh Sheet", "Auto Refresh", "User Profile", "Change Password", "Help", "About VELTETRA Vantage" };
        static readonly string[] toolbarTags = { "Report List", "Report Builder", "Screen List", "Screen Builder", "Add Data Item",
            "Refresh Sheet", "Auto Refresh" };

        static CommandBarPopup Menu(AddInHost host)
        {
            return (CommandBarPopup)host.App.CommandBars["Worksheet Menu Bar"].Controls["VELTETRA Vantage"];
        }

        [Fact]
        public void LoadAddsMenuToolbarAndXlaAndAClickRunsTheButton()
        {
            using (AddInHost host = new AddInHost())
            {
                CommandBarPopup menu = Menu(host);
                foreach (string tag in menuTags)
                    Assert.Equal(tag == "Auto Refresh" ? "Auto Refresh Off" : tag, menu.Controls.Single(c => c.Tag == "Mnu" + tag).Caption);
                CommandBarPopup models = (CommandBarPopup)menu.Controls["Models"];
                // The submenu comes from the three model templates AddInHost writes, named without
                // " Model": "DCF Model.xlt" becomes "MnuDCF".
                Assert.Equal(new[] { "MnuDCF", "MnuAPV", "MnuDividend Discount" }, models.Controls.Select(c => c.Tag));
                CommandBar toolbar = host.App.CommandBars["VELTETRA Vantage"];
                Assert.Equal(toolbarTags.Select(t => "TB" + t), toolbar.Controls.Select(c => c.Tag));
                Assert.Equal(toolbarTags, toolbar.Controls.Select(c => c.Caption));
                Assert.True(host.App.AddIns["VELTETRA Vantage"].Installed);

                // Signed in, a click runs its job: the DCF model opens as a new workbook.
                server.SignIn();
                int books = host.App.Workbooks.Count;
                ((CommandBarButton)models.Controls["DCF"]).Execute();
                Assert.Equal(books + 1, host.App.Workbooks.Count);
            }
        }

        [Fact]
        public void ShutdownSavesToolbarAndAutoRefreshForTheNextStartAndRemovesMenus()
        {
            // Not in a using block, because Dispose is called partway through to test shutdown.
            AddInHost host = new AddInHost();
            CommandBar toolbar = host.App.CommandBars["VELTETRA Vantage"];
            // Values unlike the defaults, so the next load can only show them if they were saved.
            toolbar.Left = 120; toolbar.Top = 40; toolbar.RowIndex = 2; toolbar.Position = MsoBarPosition.msoBarBottom;
            CommandBarButton tbAuto = (CommandBarButton)toolbar.Controls["Auto Refresh"];
            Assert.Equal(MsoButtonState.msoButtonUp, tbAuto.State);
            typeof(Connect).GetProperty("AutoRefresh", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(host.Connect, true);
            host.Dispose();
            // After shutdown the toolbar and the menu are gone, so looking them up throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => host.App.CommandBars["VELTETRA Vantage"]);
            Assert.Throws<ArgumentException>(() => Menu(host));
            Assert.True(File.Exists(XL.ApplicationDataPath + "UserSettings.xml"));

            using (AddInHost next = new AddInHost())
            {
                toolbar = next.App.CommandBars["VELTETRA Vantage"];
                Assert.Equal(new object[] { 120, 40, 2, MsoBarPosition.msoBarBottom },
                             new object[] { toolbar.Left, toolbar.Top, toolbar.RowIndex, toolbar.Position });
                // AutoRefresh saved as true comes back as a pressed button and the caption "Auto
                // Refresh On".
                Assert.Equal(MsoButtonState.msoButtonDown, ((CommandBarButton)toolbar.Controls["Auto Refresh"]).State);
                Assert.Equal("Auto Refresh On", ((CommandBarButton)Menu(next).Controls.Single(c => c.Tag == "MnuAuto Refresh")).Caption);
            }
        }

        [Fact]
        public void SetOnDemandLoadWritesLoadBehaviorOfTheRegisteredAddIn()
        {
            try
            {
                XL.SetOnDemandLoad();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Host.AddInsKey + @"\DALNORIA.TalreRio"))
                    Assert.Equal(8, key.GetValue("LoadBehavior"));
            }
            finally
            {
                // Registers the add-in again whether or not the check passed, so later hosts still
                // find it.
                Host.Register("DALNORIA.TalreRio", AddInHost.Folder);
            }
        }

        [Fact]
        public void SignInRepointsTheAddInLinkOfAWorkbookThatIsNotActive()
        {
            using (AddInHost host = new AddInHost())
            {
                Workbook moved = host.App.Workbooks[1];
                // Gives the first workbook a link to an .xla path elsewhere, kept in its private
                // links list.
                Field<List<string>>(moved, "links").Add(@"C:\Old\VELTETRA Vantage.xla");
                // A second workbook becomes active, leaving the linked one inactive.
                host.App.Workbooks.Add();
                Call(host.Connect, "InitializeXLEvents");
                Array links = (Array)moved.LinkSources(XlLinkType.xlLinkTypeExcelLinks);
                Assert.Equal(1, links.Length);
                // Excel returns LinkSources as a 1-based array, hence index 1.
                Assert.Equal(XL.AddInFullPath, links.GetValue(1));
            }
        }
    }
}
