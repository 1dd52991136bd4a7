/*
 * xUnit tests that drive a hosted Word or Excel add-in by clicking ribbon and command bar items
 * through Answer, passing handlers for the dialogs that follow in order. Each test then checks the
 * cloud files, stored account or button state that results.
 */
using System.IO;
using System.Windows.Forms;
using CloudConnect.Common;
using CloudConnect.Win32;
using OfficeHost;
using Xunit;
using static DorbeRel.Tests.Office;

namespace DorbeRel.Tests
{
    public class RuleTests : Office
    {
        [Fact]
        public void RefusedUploadsShowTheUploadFailedFormAndStoreNothing()
        {
            StoreAccount("bob", "bob123");
            HostForm host = Start("word");
            // 1 << 20 is 1,048,576, so this text is one character over the 1MB limit that the
            // error message names.
            host.App.Active.Text = new string('x', (1 << 20) + 1);
            Answer(Item(host.Ribbon, "Cloud Connect"), Ok<SaveAsForm>(), Folder("/"), On<ErrorMsgForm>(form =>
            {
                Assert.Equal("Upload failed", form.lbMessageTitle.Text);
                Assert.Contains("1MB", form.lbMessage.Text);
                form.OK.PerformClick();
            }));
            // Refused uploads must leave no file behind in bob's cloud folder.
            Assert.False(File.Exists(CloudFile("bob", "Document1.doc")));

            // A 3 << 20 = 3,145,728-byte file fills bob's space, so even the small document that
            // follows is refused for lack of free space.
            File.WriteAllBytes(CloudFile("bob", "archive.bin"), new byte[3 << 20]);
            host.Editor.Text = "small";
            Answer(Item(host.Ribbon, "Cloud Connect"), On<ErrorMsgForm>(form =>
            {
                Assert.Contains("free space", form.lbMessage.Text);
                form.OK.PerformClick();
            }));
            Assert.False(File.Exists(CloudFile("bob", "Document1.doc")));
            // Calling uploadFile directly on the test assembly is refused too and returns false.
            Assert.False(Module(host).uploadFile(typeof(Office).Assembly.Location, "Documents"));
        }

        [Fact]
        public void AnUnreachableServerGives999AndTheNotConnectedForm()
        {
            StoreAccount("alice", "alice123", "http://127.0.0.1:1");
            HostForm host = Start("excel");
            // Loopback port 1 cannot be reached, so postData returns a 999 status element rather
            // than throwing.
            Assert.Equal("<status>999</status>", Module(host).postData("http://127.0.0.1:1/member/getinfo/", "<getinfo/>"));
            Answer(Item(host.CommandBar, "Preference"), On<ErrorMsgForm>(form =>
            {
                Assert.StartsWith("Cannot log in", form.lbMessage.Text);
                form.OK.PerformClick();
            }));
        }

        [Fact]
        public void TheLoginDialogStaysOpenUntilTheServerAcceptsTheAccount()
        {
            HostForm host = Start("word");
            // A wrong password and then an empty user ID are both rejected, so the dialog stays
            // open until the last handler cancels it.
            Answer(Item(host.Ribbon, "Login"), Login("alice", "wrong", Cloud.Url), Login("", "alice123", Cloud.Url), On<loginForm>(form =>
            {
                Assert.Equal("Please enter the User ID.", form.lbMessage.Text);
                form.Cancel.PerformClick();
            }));
            // After the cancel, no user ID is stored and the button still reads Login.
            Assert.Equal("", RegistryHandler.GetUid(""));
            Assert.Equal("Login", Item(host.CommandBar, "Login").Text);
        }

        [Fact]
        public void ShareIsEnabledOnlyForAccountsWithPublicSharesAndFreeAccountsAreRecognised()
        {
            StoreAccount("alice", "alice123");
            HostForm host = Start("word");
            ToolStripItem share = Item(host.CommandBar, "Share");
            // Answers the logout confirmation with Yes by setting its DialogResult.
            Answer(Item(host.Ribbon, "Logout"), On<Form>(form => form.DialogResult = DialogResult.Yes));
            Assert.False(share.Enabled);
            Answer(Item(host.Ribbon, "Preference"), Login("alice", "alice123", Cloud.Url), On<PreferenceForm>(form => form.Cancel.PerformClick()));
            Assert.False(share.Enabled);
            // Logging in through Preference as alice sets the static freeAccount flag.
            Assert.True(PreferenceForm.freeAccount);
            Answer(Item(host.Ribbon, "Logout"), On<Form>(form => form.DialogResult = DialogResult.Yes));
            Answer(Item(host.Ribbon, "Preference"), Login("bob", "bob123", Cloud.Url), On<PreferenceForm>(form =>
            {
                Assert.Equal("Expires 2027/12/31", form.lbAccount.Text);
                form.Cancel.PerformClick();
            }));
            // Logging in as bob enables Share and clears freeAccount.
            Assert.True(share.Enabled);
            Assert.False(PreferenceForm.freeAccount);
        }
    }
}
