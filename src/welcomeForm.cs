/*
 * Welcome dialog with OK only. Ticking the box stores ShowWelcomePage "1" on OK; leaving it
 * unticked writes nothing, so an earlier "1" stays.
 */
using System.Drawing;
using System.Windows.Forms;
using CloudConnect.Res;
using CloudConnect.Win32;

namespace DorbeRel
{
    public class welcomeForm : DialogForm
    {
        public CheckBox cbNotShow = new CheckBox { Text = DorbeRel.Strings.Strings.welcome_not_show, AutoSize = true };

        public welcomeForm() : base(Settings.ProductName)
        {
            AddRow(null, new Label { Text = DorbeRel.Strings.Strings.welcome_message, AutoSize = true, MaximumSize = new Size(420, 0) });
            AddRow(null, cbNotShow);
            AddButtons();
            Cancel.Visible = false;
        }

        protected override void OnOK()
        {
            if (cbNotShow.Checked) RegistryHandler.setShowWelcomePage("1");
            // Close is used instead of setting DialogResult, which ShowDialog then reports as
            // Cancel.
            Close();
        }
    }
}
