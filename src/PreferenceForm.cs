/*
 * Preferences dialog that shows account details from the last login and edits proxy and
 * upload-speed settings stored in the registry. The constructor reads the current settings. OnLoad
 * fills the account labels from userID, freeAccount and AAA.apiInfo.pi, which callers set after
 * construction. OnOK writes every setting back and closes.
 */
using System;
using System.Windows.Forms;
using CloudConnect.Entity;
using CloudConnect.Res;
using CloudConnect.Utility;
using CloudConnect.Win32;

namespace DorbeRel
{
    public class PreferenceForm : DialogForm
    {
        public string userID = "";
        public static bool freeAccount = false;
        /// <summary>
        /// Registry value names; the captions in the constructor and settingBoxes follow the same
        /// order, and indexes 3 and 4 get special handling below.
        /// </summary>
        private static readonly string[] settingNames = { "ProxyUrl", "ProxyPort", "ProxyUID", "ProxyPassword", "UploadSpeedInKbps" };
        public Label lbUserID = new Label { AutoSize = true };
        public Label lbAccount = new Label { AutoSize = true };
        public Label lbMaxFileSize = new Label { AutoSize = true };
        public Label lbSpace = new Label { AutoSize = true };
        public ComboBox cbProxy = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        public TextBox[] settingBoxes = new TextBox[settingNames.Length];

        public PreferenceForm() : base(string.Format(Settings.FormTitle, Settings.CompanyName))
        {
            string[] captions = { DorbeRel.Strings.Strings.Lbl_ProxyUrl, DorbeRel.Strings.Strings.Lbl_ProxyPort, DorbeRel.Strings.Strings.Lbl_ProxyUID,
                DorbeRel.Strings.Strings.Lbl_ProxyPassword, DorbeRel.Strings.Strings.Lbl_UploadSpeed };
            AddRow(DorbeRel.Strings.Strings.Lbl_UserID, lbUserID);
            AddRow(DorbeRel.Strings.Strings.Lbl_Account, lbAccount);
            AddRow(DorbeRel.Strings.Strings.Lbl_MaxFileSize, lbMaxFileSize);
            AddRow(DorbeRel.Strings.Strings.Lbl_Space, lbSpace);
            cbProxy.Items.AddRange(DorbeRel.Strings.Strings.Lbl_ProxyModes.Split('|'));
            // The stored letter's index in "YAN" picks the entry: a stored "N" selects index 2,
            // while an unknown letter gives -1 and falls back to 0.
            cbProxy.SelectedIndex = Math.Max(0, "YAN".IndexOf(RegistryHandler.getString("UseProxy", "A")));
            AddRow(DorbeRel.Strings.Strings.Lbl_Proxy, cbProxy);
            for (int i = 0; i < settingNames.Length; i++)
                settingBoxes[i] = AddRow(captions[i], new TextBox { Width = 200, UseSystemPasswordChar = i == 3, Text = RegistryHandler.getString(settingNames[i], i == 4 ? "0" : "") });
            AddButtons();
        }

        protected override void OnLoad(EventArgs e)
        {
            PackageInfo pi = AAA.apiInfo.pi;
            lbUserID.Text = userID;
            // For non-free accounts the expiry value replaces %value% in Lbl_Expire.
            lbAccount.Text = freeAccount ? DorbeRel.Strings.Strings.Lbl_FreeAccount : DorbeRel.Strings.Strings.Lbl_Expire.Replace("%value%", pi.expire);
            lbMaxFileSize.Text = pi.maxFileSize;
            lbSpace.Text = pi.usedSpace + " / " + pi.quota;
            base.OnLoad(e);
        }

        protected override void OnOK()
        {
            // Writes back the letter at the selected index, so Lbl_ProxyModes must split into at
            // most three entries or Substring throws.
            RegistryHandler.setString("UseProxy", "YAN".Substring(cbProxy.SelectedIndex, 1));
            for (int i = 0; i < settingNames.Length; i++) RegistryHandler.setString(settingNames[i], settingBoxes[i].Text);
            DialogResult = DialogResult.OK;
        }
    }
}
