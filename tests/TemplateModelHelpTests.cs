/*
 * Tests that drive the add-in through its worksheet menu buttons, then inspect the forms it opens
 * through private fields and the texts of message boxes it shows. Each test signs in through the
 * shared server fixture first and usually starts an AddInHost. A test clicks a menu entry by tag
 * and checks the workbook count, the open forms or a message. Tests that delete a file from the
 * install folder restore it in a finally block, so later tests still find it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALNORIA.Vantage.AddIn;
using Microsoft.Office.Core;
using Xunit;
using static Vantage.Tests.PrivateMembers;

namespace Vantage.Tests
{
    /// <summary>
    /// The "Server" collection makes xUnit run these tests one at a time with the others that share
    /// the Server fixture the constructor receives.
    /// </summary>
    [Collection("Server")]
    public class TemplateModelHelpTests
    {
        readonly Server server;
        public TemplateModelHelpTests(Server server) { this.server = server; }


        /// <summary>
        /// Joins the add-in popup's own controls with those of its Models submenu, then executes
        /// the one button whose Tag is "Mnu" plus tag; for example, tag "APV" matches "MnuAPV".
        /// Single throws if no button or more than one button matches.
        /// </summary>
        static void Click(AddInHost host, string tag)
        {
            CommandBarPopup menu = (CommandBarPopup)host.App.CommandBars["Worksheet Menu Bar"].Controls["VELTETRA Vantage"];
            CommandBarControl[] buttons = menu.Controls.Concat(((CommandBarPopup)menu.Controls["Models"]).Controls).ToArray();
            ((CommandBarButton)buttons.Single(c => c.Tag == "Mnu" + tag)).Execute();
        }

        [Fact]
        public void TemplatesListsTheInstallFoldersTemplatesAndOpenMakesAWorkbookFromOne()
        {
            server.SignIn();
            using (AddInHost host = new AddInHost())
            {
                Click(host, "Templates");
                FrmTemplateList form = Application.OpenForms.OfType<FrmTemplateList>().Single();
                TreeView tree = Field<TreeView>(form, "tvTemplateList");
                Assert.Equal(new[] { "Balance Sheet", "Income" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
                // The count is taken before Open so the next assertion proves that exactly one
                // workbook was added.
                int books = host.App.Workbooks.Count;
                tree.SelectedNode = tree.Nodes[0];
                Field<Button>(form, "btnOpen").PerformClick();
                Assert.Equal(books + 1, host.App.Workbooks.Count);

                // A template removed since the list was filled gives the error, and the host's alerts are on again.
                string income = Path.Combine(AddInHost.Folder, "Templates", "Income.xlt");
                // The file is deleted after the tree was filled, so the Income node is still
                // listed and selectable.
                File.Delete(income);
                try
                {
                    tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Income");
                    // MessageBoxes.Answer runs the click and returns the texts of the boxes it
                    // showed; Single requires exactly one box.
                    Assert.StartsWith("Error while opening the Template", MessageBoxes.Answer(() => Field<Button>(form, "btnOpen").PerformClick()).Single());
                    Assert.True(host.App.DisplayAlerts && host.App.AskToUpdateLinks);
                }
                finally
                {
                    // Recreated as an empty file, because the tests only need it to exist.
                    File.WriteAllText(income, "");
                }
                form.Close();
            }
        }

        [Fact]
        public void AMissingModelGivesOpenModelsErrorMessage()
        {
            server.SignIn();
            string model = Path.Combine(AddInHost.Folder, "Models", "APV Model.xlt");
            using (AddInHost host = new AddInHost())
            {
                File.Delete(model);
                try
                {
                    int books = host.App.Workbooks.Count;
                    string message = MessageBoxes.Answer(() => Click(host, "APV")).Single();
                    Assert.StartsWith("Error while opening the Model", message);
                    // An unchanged count shows that the failed open left no partial workbook
                    // behind.
                    Assert.Equal(books, host.App.Workbooks.Count);
                }
                finally
                {
                    File.WriteAllText(model, "");
                }
            }
        }

        [Fact]
        public void HelpReusesOneWindowAndUpgradesAddressComesFromTheProfilesWebServer()
        {
            server.SignIn();
            using (AddInHost host = new AddInHost())
            {
                Click(host, "Help");
                // Mono's WebBrowser keeps no address, so only the one reused window is seen here.
                FrmHelp help = Application.OpenForms.OfType<FrmHelp>().Single();
                // A second click must bring back the same window rather than open another one.
                Click(host, "Help");
                Assert.Single(Application.OpenForms.OfType<FrmHelp>());
                help.Close();
            }
            // The About form is built directly, without a host, and still reads the signed-in
            // profile.
            using (FrmAbout about = new FrmAbout())
            {
                about.Show();
                string message = MessageBoxes.Answer(() => Field<Button>(about, "btnUpgrade").PerformClick()).Single();
                // The expected address uses the fixture's port, so it can only have come from the
                // running server.
                Assert.Contains("http://localhost:" + server.Port + "/wondahelp/Install.htm", message);
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndTheSignedInUsersNameAndCompany()
        {
            server.SignIn();
            using (FrmAbout about = new FrmAbout())
            {
                about.Show();
                // Each label pairs a fixed prefix with the value from the signed-in profile.
                Assert.Equal("Version 1.1 (1.1.0.0)", Field<Label>(about, "lblVersion").Text);
                Assert.Equal("User Name : Dana Morell", Field<Label>(about, "lblUserName").Text);
                Assert.Equal("Company Name : Kestrel Bay Capital", Field<Label>(about, "lblCompanyName").Text);
                Assert.NotEmpty(Field<Label>(about, "lblWarning").Text);
                Assert.NotNull(Field<PictureBox>(about, "pictLogo").Image);
            }
        }
    }
}
