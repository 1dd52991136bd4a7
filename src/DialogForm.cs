/*
 * Base dialog for the add-in's forms: a top-down panel holding a two-column table for captioned
 * rows, followed by uncaptioned rows, a red message label and the OK/Cancel buttons. Subclasses
 * add rows in their constructors, call AddButtons last, and override OnOK to validate, store
 * results and set DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DorbeRel
{
    public class DialogForm : Form
    {
        protected FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(8) };
        protected TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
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
            panel.Controls.Add(table);
            Controls.Add(panel);
            // The OK button has no DialogResult of its own, so the dialog closes only when OnOK
            // sets one; Cancel closes directly.
            OK.Click += (s, e) => OnOK();
            AcceptButton = OK;
            CancelButton = Cancel;
        }

        protected T AddRow<T>(string caption, T control) where T : Control
        {
            // The caption is kept in Tag so that Filled can name an empty box in its message.
            control.Tag = caption;
            // Uncaptioned controls go into the panel after the table, so they appear below every
            // captioned row whatever the call order.
            if (caption == null) panel.Controls.Add(control);
            else table.Controls.AddRange(new Control[] { new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, control });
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
                // Stops at the first empty box, and whitespace counts as filled. For example, an
                // empty password box shows Msg_Empty with %value% replaced by that box's caption.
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
