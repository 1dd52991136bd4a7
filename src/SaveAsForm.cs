/*
 * File-name dialog that shows the caller's fileName and requires a non-empty entry. On OK it
 * stores the entry back and clears cancelBool.
 */
using System;
using System.Windows.Forms;
using CloudConnect.Res;

namespace DorbeRel
{
    public class SaveAsForm : DialogForm
    {
        public string fileName = "";
        /// <summary>
        /// Starts true and is cleared only on OK, so closing by Cancel, Esc or the title bar leaves
        /// it true.
        /// </summary>
        public bool cancelBool = true;
        private TextBox tbFileName;

        public SaveAsForm() : base(string.Format(CloudConnect.Res.Strings.Strings.office_addin_save_form_title, Settings.ProductName))
        {
            tbFileName = AddRow(DorbeRel.Strings.Strings.Lbl_FileName, new TextBox { Width = 250 });
            AddButtons();
        }

        protected override void OnLoad(EventArgs e)
        {
            tbFileName.Text = fileName;
            base.OnLoad(e);
        }

        protected override void OnOK()
        {
            if (!Filled(tbFileName)) return;
            fileName = tbFileName.Text;
            cancelBool = false;
            DialogResult = DialogResult.OK;
        }
    }
}
