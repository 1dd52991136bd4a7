/*
 * Login dialog that collects the user ID, password and gateway and runs AAA.requestToken against
 * them. It closes with OK only once a token comes back, leaving the accepted values in its public
 * fields.
 */
using System.Windows.Forms;
using CloudConnect.Res;
using CloudConnect.Utility;
using CloudConnect.Win32;
using DorbeRel;

namespace CloudConnect.Common
{
    public class loginForm : DialogForm
    {
        public string userID = "";
        public string userPassword = "";
        public string sgw = "";
        private AAA aaa;
        private TextBox tbUserID, tbPassword, tbServer;

        public loginForm(string sid, string progKey) : base(string.Format(Settings.FormTitle, Settings.CompanyName))
        {
            aaa = new AAA(sid, progKey);
            string domain = RegistryHandler.GetDomain();
            tbUserID = AddRow(DorbeRel.Strings.Strings.Lbl_UserID, new TextBox { Width = 250 });
            tbPassword = AddRow(DorbeRel.Strings.Strings.Lbl_Password, new TextBox { Width = 250, UseSystemPasswordChar = true });
            // GetDomain already falls back to the default server when nothing is stored, so this
            // check matters only if an empty string was saved.
            tbServer = AddRow(DorbeRel.Strings.Strings.Lbl_Server, new TextBox { Width = 250, Text = domain != "" ? domain : Settings.DefaultServer });
            AddButtons();
        }

        protected override void OnOK()
        {
            if (!Filled(tbUserID, tbPassword, tbServer)) return;
            // Any autoDomain registry suffix is appended only to the ID sent at login; the public
            // userID set below keeps the text as typed.
            AAA.apiInfo.userID = tbUserID.Text + RegistryHandler.getString("autoDomain", "");
            AAA.apiInfo.userPassword = tbPassword.Text;
            AAA.apiInfo.serviceGatewayURL = tbServer.Text;
            aaa.requestToken();
            // On failure the dialog stays open with a message, because DialogResult is left unset.
            if (AAA.apiInfo.tokenString == "")
            {
                lbMessage.Text = DorbeRel.Strings.Strings.Msg_LoginFailed;
                return;
            }
            userID = tbUserID.Text;
            userPassword = tbPassword.Text;
            sgw = tbServer.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
