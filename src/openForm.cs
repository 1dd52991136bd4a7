/*
 * Browser for the cloud folder tree. In open mode it lists files matching the host application and
 * returns the chosen file's ID, name and parent folder; in save mode it hides the file list and
 * returns only a folder ID. Each listFolder call posts a folder ID and the token to the gateway
 * and fills child nodes and files from the reply. Callers set the flags before showing the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CloudConnect.Res;
using CloudConnect.Utility;

namespace DorbeRel
{
    public class openForm : DialogForm
    {
        public bool isExcelApp, isWordApp, isPowerPointApp, isSaveMode;
        public string selectedFolderID = "";
        public string selectedFileID = "";
        public string selectedFileName = "";
        public string selectedParentID = "";
        public TreeView tvFolders = new TreeView { Width = 240, Height = 260, HideSelection = false };
        public ListBox lbFiles = new ListBox { Width = 240, Height = 260, DisplayMember = "Value" };
        private string listedFolderID = "";

        public openForm() : base(Settings.ProductName)
        {
            table.Controls.Add(tvFolders);
            table.Controls.Add(lbFiles);
            tvFolders.AfterSelect += (s, e) => listFolder(e.Node);
            AddButtons();
        }

        protected override void OnLoad(EventArgs e)
        {
            lbFiles.Visible = !isSaveMode;
            TreeNode root = tvFolders.Nodes.Add("/");
            // The tree root carries folder ID "0"; every node's Tag holds the ID sent when that
            // node is listed.
            root.Tag = "0";
            listFolder(root);
            root.Expand();
            base.OnLoad(e);
        }

        private void listFolder(TreeNode node)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(AddinModule.CurrentInstance.postData(AAA.apiInfo.serviceGatewayURL + "/file/list/",
                "<list><token>" + AAA.apiInfo.tokenString + "</token><folderid>" + node.Tag + "</folderid></list>"));
            // Children are added only while the node has none, so selecting a node again re-lists
            // its files without duplicating subfolders.
            if (node.Nodes.Count == 0)
                foreach (XmlElement folder in doc.SelectNodes("//folder")) node.Nodes.Add(folder["name"].InnerText).Tag = folder["id"].InnerText;
            // Excel takes precedence if several flags are set, and with neither the Excel nor the
            // Word flag set, the PowerPoint extensions apply. The extension is lowercased first,
            // so "Plan.XLSX" matches.
            string[] extensions = isExcelApp ? new[] { ".xls", ".xlsx" } : isWordApp ? new[] { ".doc", ".docx" } : new[] { ".ppt", ".pptx" };
            lbFiles.Items.Clear();
            foreach (XmlElement file in doc.SelectNodes("//file"))
                if (Array.IndexOf(extensions, System.IO.Path.GetExtension(file["name"].InnerText).ToLower()) >= 0)
                    lbFiles.Items.Add(new KeyValuePair<string, string>(file["id"].InnerText, file["name"].InnerText));
            // Records which folder the file list came from; OnOK returns it as the parent of the
            // chosen file.
            listedFolderID = (string)node.Tag;
        }

        protected override void OnOK()
        {
            if (isSaveMode)
            {
                if (tvFolders.SelectedNode == null) { lbMessage.Text = DorbeRel.Strings.Strings.Msg_ChooseFolder; return; }
                selectedFolderID = (string)tvFolders.SelectedNode.Tag;
            }
            else
            {
                if (lbFiles.SelectedItem == null) { lbMessage.Text = DorbeRel.Strings.Strings.Msg_ChooseFile; return; }
                KeyValuePair<string, string> file = (KeyValuePair<string, string>)lbFiles.SelectedItem;
                selectedFileID = file.Key;
                selectedFileName = file.Value;
                selectedParentID = listedFolderID;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
