using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using CloudConnect.Win32;
using Microsoft.Win32;
using OfficeHost;
using Xunit;
using static DorbeRel.Tests.Office;

namespace DorbeRel.Tests
{
    public class JobTests : Office
    {
        [Fact]
        public void RegisterEntersTheAddinForEachHostAndUnregisterRemovesIt()
        {
            // The Office constructor has already registered the add-in; LoadBehavior 3 is the
            // value Program.Start requires before it loads an add-in for a host.
            foreach (string host in new[] { "Excel", "Word", "PowerPoint", "MS Project", "Visio" })
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + host + @"\Addins\DorbeRel.AddinModule"))
                {
                    Assert.Equal("Cloud Connect for Office", key.GetValue("FriendlyName"));
                    Assert.Equal(3, key.GetValue("LoadBehavior"));
                    Assert.Equal(Dll, key.GetValue("Path"));
                }
            // After unregistering, Program.Start finds no DorbeRel subkey under Word's Addins key,
            // so the host starts with an empty add-in list; Dispose then unregisters a second
            // time.
            Program.Register(Dll, false);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\DorbeRel.AddinModule"));
            Assert.Empty(Start("word").Addins);
        }

        [Fact]
        public void StartBuildsTheRibbonLogsAndShowsTheWelcomeForm()
        {
            // Overrides the "1" that the fixture's constructor stores, before any host starts.
            RegistryHandler.setShowWelcomePage("0");
            string data = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "BRIVERIACloud", "OfficeAddin");
            Directory.CreateDirectory(Path.Combine(data, "OpenTemp"));
            // A file placed in the add-in's data folder before start-up; the check right after
            // Start shows that start-up left it in place.
            File.WriteAllText(Path.Combine(data, "NotUploaded.doc"), "kept");
            HostForm host = Start("excel");
            Assert.Equal("kept", File.ReadAllText(Path.Combine(data, "NotUploaded.doc")));
            // Where(Available) keeps only items whose control Sync found Visible, and Skip(1)
            // drops the "tab | group:" label that HostForm adds ahead of the group's controls.
            string[] ribbon = host.Ribbon.Items.Cast<ToolStripItem>().Where(i => i.Available).Skip(1).Select(i => i.Text).ToArray();
            Assert.Equal(new[] { "Cloud Connect", "Open", "Share", "Preference" }, ribbon);
            // Item also searches split-button drop-downs and ignores Available, so it finds Login
            // even though the visible list above does not contain it.
            Assert.Equal("Login", Item(host.Ribbon, "Login").Text);
            // Unlike the ribbon check, this list is not filtered by Available; Skip(1) drops the
            // leading "bar name:" label.
            Assert.Equal(new[] { "Cloud Connect", "Open", "Share", "Preference", "Login" }, host.CommandBar.Items.Cast<ToolStripItem>().Skip(1).Select(i => i.Text));
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is welcomeForm);
            // The stub host always reports Version "15.0", the Office 2013 version number.
            Assert.Equal("2013", Module(host).GetOfficeVersion());
            string log = Path.Combine(data, "Logs", "addin.log");
            // FileShare.ReadWrite lets the read succeed while the add-in may still hold the log
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Office addin start:", reader.ReadToEnd());
        }

        [Fact]
        public void LoginStoresTheCredentialsAndLogoutClearsThem()
        {
            HostForm host = Start("word");
            Answer(Item(host.Ribbon, "Login"), Login("alice", "alice123", Cloud.Url));
            Assert.Equal("alice", RegistryHandler.GetUid(""));
            Assert.Equal("Logout", Item(host.CommandBar, "Logout").Text);
            // Setting DialogResult on the modal confirmation closes it with Yes.
            Answer(Item(host.Ribbon, "Logout"), On<Form>(f => f.DialogResult = DialogResult.Yes));
            Assert.Equal("", RegistryHandler.GetUid(""));
            Assert.Equal("Login", Item(host.Ribbon, "Login").Text);
        }

        [Fact]
        public void CloudConnectSavesANewDocumentIntoTheChosenFolder()
        {
            Directory.CreateDirectory(CloudFile("alice", "Reports"));
            HostForm host = Start("word");
            host.Editor.Text = "quarterly figures";
            // No account is stored, so the click first asks for a login; then the save dialog is
            // accepted and the Reports folder picked, and the new Word document "Document1" is
            // expected as Document1.doc.
            Answer(Item(host.Ribbon, "Cloud Connect"), Login("alice", "alice123", Cloud.Url), Ok<SaveAsForm>(), Folder("Reports"));
            Assert.Equal("quarterly figures", File.ReadAllText(CloudFile("alice", "Reports/Document1.doc")));
        }

        [Fact]
        public void OpenListsTheHostsFilesAndOpensTheDownload()
        {
            Directory.CreateDirectory(CloudFile("alice", "Sheets"));
            // letter.doc shares the folder so the Excel host's file list can be checked to hold
            // only the workbook.
            File.WriteAllText(CloudFile("alice", "Sheets/budget.xls"), "budget 2027");
            File.WriteAllText(CloudFile("alice", "Sheets/letter.doc"), "a letter");
            StoreAccount("alice", "alice123");
            HostForm host = Start("excel");
            Answer(Item(host.CommandBar, "Open"), On<openForm>(form =>
            {
                // The root's first child is Sheets, the only folder created for alice.
                form.tvFolders.SelectedNode = form.tvFolders.Nodes[0].Nodes[0];
                Assert.Equal(new[] { "budget.xls" }, form.lbFiles.Items.Cast<object>().Select(form.lbFiles.GetItemText));
                form.lbFiles.SelectedIndex = 0;
                form.OK.PerformClick();
            }));
            // The editor shows the downloaded text and the active document has taken the file's
            // name in place of Book1.
            Assert.Equal("budget 2027", host.Editor.Text);
            Assert.Equal("budget.xls", host.App.Active.Name);
        }

        [Fact]
        public void ShareUploadsFirstAndTheSharePageNamesTheFile()
        {
            StoreAccount("bob", "bob123");
            HostForm host = Start("word");
            // No child folder is named "/", so Folder falls back to the root node.
            Answer(Item(host.Ribbon, "Share"), Ok<SaveAsForm>(), Folder("/"));
            Assert.True(File.Exists(CloudFile("bob", "Document1.doc")));
            // The escaped authentication string is used twice: intact, it opens the file's share
            // page; with its first four characters cut off, the server refuses it, which WebClient
            // reports as a WebException.
            string v = System.Uri.EscapeDataString(Module(host).GetWebAuthenString());
            using (WebClient client = new WebClient())
            {
                // Lists folder 0 with the add-in's current token and takes the id of the first
                // file element in the reply.
                string list = client.UploadString(Cloud.Url + "/file/list/", "<list><token>" + CloudConnect.Utility.AAA.apiInfo.tokenString + "</token><folderid>0</folderid></list>");
                string id = System.Xml.Linq.XElement.Parse(list).Element("file").Element("id").Value;
                Assert.Contains("<h1>Document1.doc</h1>", client.DownloadString(Cloud.Url + "/navigate/info/?v=" + v + "&ffid=" + id));
                Assert.Throws<WebException>(() => client.DownloadString(Cloud.Url + "/navigate/info/?v=" + v.Substring(4) + "&ffid=" + id));
            }
        }

        [Fact]
        public void PreferenceShowsTheAccountAndKeepsTheProxySettings()
        {
            StoreAccount("alice", "alice123");
            HostForm host = Start("powerpoint");
            Answer(Item(host.Ribbon, "Preference"), On<PreferenceForm>(form =>
            {
                Assert.Equal("alice", form.lbUserID.Text);
                Assert.Equal("Free account", form.lbAccount.Text);
                Assert.Equal("10", form.lbMaxFileSize.Text);
                // Picks index 2 and types a proxy host; after OK the stored UseProxy flag reads
                // "N", yet the second dialog must still show the typed host.
                form.cbProxy.SelectedIndex = 2;
                form.settingBoxes[0].Text = "proxy.example";
                form.OK.PerformClick();
            }));
            Assert.Equal("N", RegistryHandler.getString("UseProxy", ""));
            Answer(Item(host.CommandBar, "Preference"), On<PreferenceForm>(form =>
            {
                Assert.Equal("proxy.example", form.settingBoxes[0].Text);
                form.Cancel.PerformClick();
            }));
        }

        [Fact]
        public void TheHostsSaveUploadsTheDocumentAgain()
        {
            StoreAccount("bob", "bob123");
            HostForm host = Start("powerpoint");
            Answer(Item(host.Ribbon, "Cloud Connect"), On<SaveAsForm>(form =>
            {
                // The save dialog's name box proposes the new presentation's default name with
                // .pptx.
                Assert.Equal("Presentation1.pptx", form.Controls[0].Controls[0].Controls.OfType<TextBox>().Single().Text);
                form.OK.PerformClick();
            }), Folder("/"));
            host.Editor.Text = "second draft";
            // Called directly, outside Answer, so nothing would answer a dialog: the earlier cloud
            // save must have given the document a Path, or SaveDocument would block in its
            // SaveFileDialog.
            host.SaveDocument();
            Assert.Equal("second draft", File.ReadAllText(CloudFile("bob", "Presentation1.pptx")));
            host = Start("word");
            Answer(Item(host.Ribbon, "Cloud Connect"), Ok<SaveAsForm>(), Folder("/"));
            host.Editor.Text = "final draft";
            // With no answers given, any dialog this save opened would be cancelled at Answer's
            // deadline and fail the test.
            Answer(Item(host.QuickAccess, "Save"));
            Assert.Equal("final draft", File.ReadAllText(CloudFile("bob", "Document1.doc")));
        }
    }
}
