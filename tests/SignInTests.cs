/*
 * Checks signing in and the windows around it against the shared local server. It covers the
 * loaded lists, a refused and then accepted password on the first menu click, an unreachable
 * server, the stored password and SSL address, reading from the cached files, stock lookup and
 * password change. The local Answer wraps MessageBoxes.Answer, so the timer that closes message
 * boxes also fills the User Profile dialog with the next password from a queue. Several tests
 * write a user profile before creating VantageDB, which then signs in from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DALNORIA.Vantage.AddIn;
using Microsoft.Office.Core;
using Xunit;
using static Vantage.Tests.PrivateMembers;

namespace Vantage.Tests
{
    /// <summary>
    /// Shares the Server fixture and runs one test at a time with the screen tests.
    /// </summary>
    [Collection("Server")]
    public class SignInTests
    {
        readonly Server server;
        public SignInTests(Server server) { this.server = server; }

        /// <summary>
        /// Runs action while a timer answers the modal windows it opens: message boxes are closed and
        /// their texts returned; the User Profile gets user demo, the next password and the server, then OK.
        /// </summary>
        List<string> Answer(Action action, params string[] passwords)
        {
            // Passwords are used in order, one for each User Profile dialog filled.
            Queue<string> next = new Queue<string>(passwords);
            // Stays true from filling a dialog until its OK click has run, so later ticks neither
            // fill the same dialog again nor take the next password early.
            bool busy = false;
            return MessageBoxes.Answer(action, DialogResult.OK, form =>
            {
                // Other forms are left to MessageBoxes.Answer, and a dialog seen after the queue
                // is empty is not filled.
                if (!(form is FrmUserProfile) || busy || next.Count == 0) return;
                busy = true;
                Field<TextBox>(form, "txtUserId").Text = "demo";
                Field<TextBox>(form, "txtPassword").Text = next.Dequeue();
                Field<TextBox>(form, "txtWebServer").Text = "localhost:" + server.Port;
                // Clicked after the tick, so that the timer answers the boxes the click opens.
                form.BeginInvoke((Action)delegate { Field<Button>(form, "btnOK").PerformClick(); busy = false; });
            });
        }

        [Fact]
        public void SignInLoadsStocksItemsCategoriesCalcsScreensAndReports()
        {
            server.SignIn();
            Assert.True(VantageUser.UserDetails.ValidUser);
            Assert.True(VantageData.VantageDB.Initialized);
            // The user name, symbols and list names are those the server holds for user demo.
            Assert.Equal("Dana Morell", VantageUser.UserDetails.UserName);
            // Stock symbols are keyed in lower case, item symbols in upper case.
            Assert.True(VantageData.HTStocksSymbol.ContainsKey("brmi"));
            Assert.True(VantageData.HTItemsSymbol.ContainsKey("SALES"));
            Assert.Equal("Favorites", VantageData.UserFavorites.Name);
            Assert.Contains(VantageData.HTCalcs.Values.Cast<CalcItem>(), c => c.Name == "SALESPS");
            Assert.True(VantageData.HTScreens.ContainsKey("Profitable Large Sellers"));
            Assert.True(VantageData.HTReports.ContainsKey("Quarterly Results"));
        }

        [Fact]
        public void FirstClickRefusesAWrongPasswordThenSignsInLoadsListsAndRunsTheClick()
        {
            // The saved profile holds a wrong password, so the sign-in triggered by the first
            // click is refused.
            VantageUser.UserDetails.SetUserInfo("demo", VantageUser.UserDetails.EncryptPassword("wrong"), "localhost:" + server.Port, "", "False", "", "", "");
            VantageUser.UserDetails.WriteUserProfile();
            using (AddInHost host = new AddInHost())
            {
                // With no VantageDB, the menu click has to sign in before running.
                VantageData.VantageDB = null;
                // The DCF model is taken to have run once the workbook count rises above this.
                int books = host.App.Workbooks.Count;
                CommandBarPopup models = (CommandBarPopup)((CommandBarPopup)host.App.CommandBars["Worksheet Menu Bar"]
                    .Controls["VELTETRA Vantage"]).Controls["Models"];
                // The first dialog is given "wrong" again and the second the right password.
                List<string> texts = Answer(delegate
                {
                    ((CommandBarButton)models.Controls["DCF"]).Execute();
                    // Pumps messages for up to 30 seconds, until a workbook is added.
                    for (DateTime end = DateTime.Now.AddSeconds(30); host.App.Workbooks.Count == books && DateTime.Now < end; )
                        Application.DoEvents();
                }, "wrong", "demo");

                // Once from the saved profile, once from the dialog, which stays open until the right one.
                Assert.Equal(2, texts.Count(t => t.StartsWith("Invalid User Id/Password")));
                Assert.True(VantageUser.UserDetails.ValidUser);
                Assert.True(VantageData.VantageDB.Initialized);
                // After signing in, the click still completes and adds exactly one workbook.
                Assert.Equal(books + 1, host.App.Workbooks.Count);
            }
        }

        [Fact]
        public void AnUnreachableServerIsReported()
        {
            // Nothing listens on port 1 of localhost, so creating VantageDB cannot connect.
            VantageUser.UserDetails.SetUserInfo("demo", VantageUser.UserDetails.EncryptPassword("demo"), "localhost:1", "", "False", "", "", "");
            VantageUser.UserDetails.WriteUserProfile();
            List<string> texts = Answer(() => VantageData.VantageDB = new VantageDB());
            // Exactly one message box, the connection error, and the user stays signed out.
            Assert.StartsWith("Error! Connecting to Vantage Server", Assert.Single(texts));
            Assert.False(VantageUser.UserDetails.ValidUser);
        }

        [Fact]
        public void SignInKeepsThePasswordEncodedAndAProfileWithSslUsesHttps()
        {
            server.SignIn();
            // The registry holds the same encoded text as UserDetails.Password, not the plain
            // password.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ixletec\Ixletec\DalnoriaSec"))
                Assert.Equal(VantageUser.UserDetails.Password, key.GetValue("PassWord"));
            // "True" in the fifth argument turns on SSL. Port 1 is still unreachable, but the
            // client's URL can be read afterwards.
            VantageUser.UserDetails.SetUserInfo("demo", VantageUser.UserDetails.EncryptPassword("demo"), "localhost:1", "", "True", "", "", "");
            VantageUser.UserDetails.WriteUserProfile();
            Answer(() => VantageData.VantageDB = new VantageDB());
            Assert.StartsWith("https://localhost:1/", Field<DALNORIA.Vantage.AddIn.WS.VantageWS>(VantageData.VantageDB, "vantageWS").Url);
        }

        [Fact]
        public void PartialReadTakesStocksAndItemsFromTheCachedFiles()
        {
            server.SignIn();
            VantageDB db = VantageData.VantageDB;
            // With the caches emptied, reading the cached files must refill them, and both reads
            // must report true.
            VantageData.HTStocksSymbol.Clear();
            VantageData.HTItemsSymbol.Clear();
            Assert.True(db.ReadStockData());
            Assert.True(db.ReadItemData());

            // With false, the refresh must still load the sub-categories, favourites with no null
            // entries, and reports.
            db.RefreshUserData(false);
            Assert.True(db.Initialized);
            Assert.Equal("Brenmoor Industries", ((StockItem)VantageData.HTStocksSymbol["brmi"]).CompanyName);
            Assert.True(VantageData.HTItemsSymbol.ContainsKey("SALES"));
            Assert.NotEmpty(VantageData.UserVELTETRALists.ListOfSubCategories);
            Assert.NotEmpty(VantageData.UserFavorites.ListOfItems);
            Assert.All(VantageData.UserFavorites.ListOfItems.Cast<DataDictItem>(), Assert.NotNull);
            Assert.True(VantageData.HTReports.ContainsKey("Quarterly Results"));
        }

        [Fact]
        public void StockLookupFindsByEachOptionAndSortsByTheClickedColumn()
        {
            server.SignIn();
            using (FrmStockLookup form = new FrmStockLookup())
            {
                ListView list = Field<ListView>(form, "lstResult");
                // Selects the option's radio button, types the text, checks that no message box
                // appears and returns the listed symbols.
                Func<string, string, string[]> lookup = (option, text) =>
                {
                    Field<RadioButton>(form, option).Checked = true;
                    Field<TextBox>(form, "txtSearch").Text = text;
                    Assert.Empty(Answer(() => Call(form, "btnLookup_Click", null, EventArgs.Empty)));
                    return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                };
                // No match gives an empty list and no message.
                Assert.Empty(lookup("radContains", "zzz"));
                // Matching ignores case: lower-case c finds the upper-case symbols.
                Assert.Equal(new[] { "CALV", "SSCONS" }, lookup("radBeginsWith", "c"));
                Assert.Equal(new[] { "CALV", "HLWK", "IGSOFT", "KSTL", "SECTECH", "SSCONS", "WYNL" }, lookup("radContains", "C"));
                Assert.Equal(new[] { "BRMI", "CALV", "HLWK", "IGSOFT", "KSTL", "ORVB", "SSCONS", "TRVN" }, lookup("radEndsWith", "s"));
                // A first click on column 1 sorts by company name ascending, and a second click on
                // it sorts descending.
                Call(form, "lstResult_ColumnClick", list, new ColumnClickEventArgs(1));
                Assert.Equal("Brenmoor Industries", list.Items[0].SubItems[1].Text);
                Call(form, "lstResult_ColumnClick", list, new ColumnClickEventArgs(1));
                Assert.Equal("Torvane Motors", list.Items[0].SubItems[1].Text);
            }
        }

        [Fact]
        public void ChangePasswordChangesItWithTheServerAndTheProfile()
        {
            server.SignIn();
            // Changes the password through the form; each change must show only the success
            // message.
            Action<string, string> change = (oldPassword, newPassword) =>
            {
                using (FrmChangePassword form = new FrmChangePassword())
                {
                    Field<TextBox>(form, "txtOldPassword").Text = oldPassword;
                    Field<TextBox>(form, "txtNewPassword").Text = newPassword;
                    Field<TextBox>(form, "txtConfirmPassword").Text = newPassword;
                    Assert.Equal(new[] { "Your password has been changed." }, Answer(() => Call(form, "btnOK_Click", null, EventArgs.Empty)));
                }
            };
            change("demo", "n3w");
            try
            {
                // The stored password decrypts to upper case, so n3w comes back as N3W.
                Assert.Equal("N3W", VantageUser.UserDetails.DecryptPassword(VantageUser.UserDetails.Password));
                // Signing in with the new password must show no message box.
                Assert.Empty(Answer(() => server.SignIn("n3w")));
                Assert.True(VantageUser.UserDetails.ValidUser);
            }
            finally
            {
                // Restores demo even when an assert fails, so the later tests that sign in with it
                // still can.
                change("n3w", "demo");
            }
        }
    }
}
