using System.Drawing;
using System.Windows.Forms;

namespace DorbeRel
{
    public class DialogForm : Form
    {
        protected TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
        public Label lbMessage = new Label { AutoSize = true, ForeColor = Color.Red, MaximumSize = new Size(420, 0) };
        public Button OK = new Button { Text = DorbeRel.Strings.Strings.Btn_OK };
        public Button Cancel = new Button { Text = DorbeRel.Strings.Strings.Btn_Cancel, DialogResult = DialogResult.Cancel };

        public DialogForm(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(table);
            OK.Click += (s, e) => OnOK();
            AcceptButton = OK;
            CancelButton = Cancel;
        }

        protected T AddRow<T>(string caption, T control) where T : Control
        {
            control.Tag = caption;
            if (caption != null) table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            if (caption == null) table.SetColumnSpan(control, 2);
            return control;
        }

        protected void AddButtons()
        {
            AddRow(null, lbMessage);
            FlowLayoutPanel buttons = AddRow(null, new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right });
            buttons.Controls.Add(OK);
            buttons.Controls.Add(Cancel);
        }

        protected bool Filled(params TextBox[] boxes)
        {
            foreach (TextBox box in boxes)
            {
                if (box.Text != "") continue;
                lbMessage.Text = DorbeRel.Strings.Strings.Msg_Empty.Replace("%value%", (string)box.Tag);
                return false;
            }
            return true;
        }

        protected virtual void OnOK()
        {
            DialogResult = DialogResult.OK;
        }
    }
}
