/*
 * Test fixture that xUnit builds and disposes once per test, so the cloud server, the registration
 * and the stored settings never carry over between tests. Tests start hosts through Start and
 * describe dialogs as (form type, answer) pairs built by On, Login, Folder and Ok. Answer clicks
 * an item and feeds those pairs to the modal dialogs while the click's modal loop runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CloudConnect.Entity;
using CloudConnect.Utility;
using CloudConnect.Win32;
using DorbeRel;
using Microsoft.Win32;
using OfficeHost;
using Xunit;

namespace DorbeRel.Tests
{
    // Each test: a fresh cloud server stand-in on a free loopback port, the add-in registered, no stored settings.
    public class Office : IDisposable
    {
        public static readonly string Dll = typeof(AddinModule).Assembly.Location;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
        public readonly CloudServer.Server Cloud;
        private readonly List<HostForm> hosts = new List<HostForm>();

        public Office()
        {
            // Port 0 lets the system pick a free port; the probe is stopped before Cloud.Start so
            // the server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Cloud = new CloudServer.Server(((IPEndPoint)probe.LocalEndpoint).Port, Data);
            probe.Stop();
            Cloud.Start();
            Program.Register(Dll, true);
            // throwOnMissingSubKey false keeps a run with no settings key from failing here.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryHandler.APPKEY, false);
            RegistryHandler.setShowWelcomePage("1");
            // AAA.apiInfo is static, so it is reset for every test.
            AAA.apiInfo = new ApiInfo();
        }

        public HostForm Start(string kind, string file = null)
        {
            HostForm host = Program.Start(kind, file);
            // Showing the form puts it in Application.OpenForms, where Dispose finds and closes
            // it.
            host.Show();
            hosts.Add(host);
            return host;
        }

        public void StoreAccount(string user, string password, string server = null)
        {
            RegistryHandler.PutUidPwd(user, password, "", server ?? Cloud.Url);
        }

        public string CloudFile(string user, string path) { return Path.Combine(Data, user, path); }

        public void Dispose()
        {
            // ToList copies the list first, since closing a form removes it from OpenForms during
            // the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
            Cloud.Stop();
            Program.Register(Dll, false);
            Registry.CurrentUser.DeleteSubKeyTree(RegistryHandler.APPKEY, false);
        }

        public static AddinModule Module(HostForm host) { return (AddinModule)host.Addins.Single(); }

        public static ToolStripItem Item(ToolStrip strip, string caption)
        {
            // Each split button is listed before its drop-down entries; First throws when no item
            // has the caption.
            return strip.Items.Cast<ToolStripItem>()
                .SelectMany(i => i is ToolStripSplitButton split ? split.DropDownItems.Cast<ToolStripItem>().Prepend(i) : new[] { i })
                .First(i => i.Text == caption);
        }

        public static void Click(ToolStripItem item)
        {
            // HostForm wires a split button's ButtonClick, not Click, so only PerformButtonClick
            // reaches its control.
            if (item is ToolStripSplitButton split) split.PerformButtonClick();
            else item.PerformClick();
        }

        /// <summary>
        /// The cast in the wrapper holds because Answer passes only forms for which the stored
        /// type's IsInstanceOfType was true.
        /// </summary>
        public static (Type, Action<Form>) On<T>(Action<T> answer) where T : Form { return (typeof(T), form => answer((T)form)); }

        public static (Type, Action<Form>) Login(string user, string password, string server)
        {
            return On<CloudConnect.Common.loginForm>(form =>
            {
                // The login form's text boxes are taken by order within its first nested
                // container: user, password, server.
                TextBox[] boxes = form.Controls[0].Controls[0].Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = user;
                boxes[1].Text = password;
                boxes[2].Text = server;
                form.OK.PerformClick();
            });
        }

        public static (Type, Action<Form>) Folder(string name)
        {
            return On<openForm>(form =>
            {
                form.tvFolders.SelectedNode = form.tvFolders.Nodes[0].Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == name) ?? form.tvFolders.Nodes[0];
                form.OK.PerformClick();
            });
        }

        public static (Type, Action<Form>) Ok<T>() where T : DialogForm { return On<T>(form => form.OK.PerformClick()); }

        // Clicks a control and answers, in order, the dialogs that the click opens.
        public static void Answer(ToolStripItem item, params (Type type, Action<Form> answer)[] answers)
        {
            // Click runs the control's handler, and a ShowDialog inside it pumps messages, so this
            // Windows Forms timer ticks on the UI thread while a dialog is open. Each tick answers
            // the newest visible modal form without a result that matches the head of the queue.
            // For example, Login, Ok<SaveAsForm> and Folder answer three successive dialogs. The
            // 30-second deadline covers the whole sequence, not each dialog.
            Queue<(Type type, Action<Form> answer)> queue = new Queue<(Type, Action<Form>)>(answers);
            Exception failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(30);
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form[] open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && f.DialogResult == DialogResult.None).ToArray();
                Form form = queue.Count == 0 ? null : open.LastOrDefault(f => queue.Peek().type.IsInstanceOfType(f));
                try
                {
                    if (form != null) queue.Dequeue().answer(form);
                    else if (DateTime.Now > deadline) throw new TimeoutException("no " + (queue.Count > 0 ? queue.Peek().type.Name : "more dialogs expected"));
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    // Cancelling every open dialog lets the modal loops, and so Click, return;
                    // only the first error is kept and rethrown after the timer stops.
                    foreach (Form f in open) f.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try { Click(item); }
            finally { timer.Stop(); }
            if (failure != null) throw failure;
            // Left-over answers mean an expected dialog never appeared before Click returned.
            Assert.Empty(queue);
        }
    }
}
