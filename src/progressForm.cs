/*
 * Modal progress display that polls the registry Percentage value every 100 ms while a transfer
 * runs elsewhere. It closes with OK when the value reaches 100, while Cancel sets cancelBool and
 * closes the dialog.
 */
using System;
using System.Windows.Forms;
using CloudConnect.Res;
using CloudConnect.Win32;

namespace DorbeRel
{
    public class progressForm : DialogForm
    {
        public string showString = "";
        public bool cancelBool = false;
        private Label lbStatus = new Label { AutoSize = true };
        private ProgressBar bar = new ProgressBar { Width = 320 };
        private Timer timer = new Timer { Interval = 100 };

        public progressForm() : base(Settings.ProductName)
        {
            AddRow(null, lbStatus);
            AddRow(null, bar);
            AddButtons();
            OK.Visible = false;
            Cancel.Click += (s, e) => cancelBool = true;
            timer.Tick += (s, e) =>
            {
                // Values above 100 are capped. A value already at 100 when the form opens closes
                // it on the first tick, and a non-numeric value makes Convert.ToInt32 throw.
                bar.Value = Math.Min(100, Convert.ToInt32(RegistryHandler.getPercentage()));
                if (bar.Value < 100) return;
                timer.Stop();
                DialogResult = DialogResult.OK;
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            lbStatus.Text = showString;
            timer.Start();
            base.OnLoad(e);
        }
    }
}
