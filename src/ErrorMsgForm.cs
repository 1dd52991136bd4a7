/*
 * Message dialog with a bold title, a subtitle and the base message label recoloured to normal
 * text, showing OK alone. Callers fill the three labels, and the inherited OnOK closes it with OK.
 */
using System.Drawing;
using System.Windows.Forms;
using CloudConnect.Res;

namespace DorbeRel
{
    public class ErrorMsgForm : DialogForm
    {
        public Label lbTitle = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        public Label lbMessageTitle = new Label { AutoSize = true };

        public ErrorMsgForm() : base(string.Format(Settings.FormTitle, Settings.CompanyName))
        {
            AddRow(null, lbTitle);
            AddRow(null, lbMessageTitle);
            AddButtons();
            lbMessage.ForeColor = SystemColors.ControlText;
            Cancel.Visible = false;
        }
    }
}
