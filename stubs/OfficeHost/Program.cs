// Stand-in for Microsoft Office (OfficeHost.exe), not Office: does regasm's part of registering the add-in,
// loads the add-ins registered for one host, hands each a stand-in application and shows one window.
//   OfficeHost register|unregister <path to DorbeRel.dll>
//   OfficeHost excel|word|powerpoint [file]
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;

namespace OfficeHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 2 && (args[0] == "register" || args[0] == "unregister"))
                Register(args[1], args[0] == "register");
            else if (args.Length >= 1 && "excel word powerpoint".Split(' ').Contains(args[0]))
                Application.Run(Start(args[0], args.Length > 1 ? args[1] : null));
            else
            {
                Console.Error.WriteLine("usage: OfficeHost register|unregister <add-in dll> | excel|word|powerpoint [file]");
                return 2;
            }
            return 0;
        }

        public static void Register(string dllPath, bool register)
        {
            // Only the methods marked with the attribute are called, each with its type; unlike
            // regasm, no COM class or ProgId entries are written to the registry.
            Type attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            foreach (Type type in LoadAddin(dllPath).GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.IsDefined(attribute, false)) method.Invoke(null, new object[] { type });
        }

        private static Assembly LoadAddin(string path)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string dependency = Path.Combine(Path.GetDirectoryName(path), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(dependency) ? Assembly.LoadFrom(dependency) : null;
            };
            return Assembly.LoadFrom(path);
        }

        public static HostForm Start(string kind, string file)
        {
            HostApp app = kind == "excel" ? new ExcelApp() : kind == "word" ? new WordApp() : (HostApp)new PowerPointApp();
            List<ADXAddinModule> addins = new List<ADXAddinModule>();
            // Only the current user's Addins key is read and only LoadBehavior 3 loads, whereas
            // Office also reads the machine-wide key and honours other load behaviours.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ADXAddinModule.AddinsKey(app.Kind)))
                foreach (string progId in key?.GetSubKeyNames() ?? new string[0])
                    using (RegistryKey addin = key.OpenSubKey(progId))
                    {
                        if (!Equals(addin.GetValue("LoadBehavior"), 3)) continue;
                        // The class is found by reflection in the assembly named by the Path
                        // value, not created through COM from the ProgId as Office does.
                        Type type = LoadAddin((string)addin.GetValue("Path")).GetTypes()
                            
                            .First(t => string.Equals(t.GetCustomAttribute<ProgIdAttribute>()?.Value ?? t.FullName, progId, StringComparison.OrdinalIgnoreCase));
                        addins.Add((ADXAddinModule)Activator.CreateInstance(type));
                    }
            HostForm form = new HostForm(app, addins);
            foreach (ADXAddinModule addin in addins) addin.Connect(app);
            if (file != null) app.OpenDoc(file);
            form.Sync();
            return form;
        }
    }

    public class HostForm : Form
    {
        public readonly HostApp App;
        public readonly List<ADXAddinModule> Addins;
        public ToolStrip QuickAccess = new ToolStrip { Dock = DockStyle.Top };
        public ToolStrip Ribbon = new ToolStrip { Dock = DockStyle.Top };
        public ToolStrip CommandBar = new ToolStrip { Dock = DockStyle.Top };
        public TextBox Editor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
        private Dictionary<ToolStripItem, ADXControl> controls = new Dictionary<ToolStripItem, ADXControl>();
        private bool showing;

        public HostForm(HostApp app, List<ADXAddinModule> addins)
        {
            App = app;
            Addins = addins;
            Width = 800;
            Height = 500;
            QuickAccess.Items.Add("Save", null, (s, e) => SaveDocument());
            foreach (Component component in Components())
            {
                if (component is ADXRibbonTab tab)
                    foreach (ADXControl group in tab.Controls)
                    {
                        Ribbon.Items.Add(new ToolStripLabel(tab.Caption + " | " + group.Caption + ":"));
                        foreach (ADXControl control in group.Controls) Ribbon.Items.Add(Item(control, false));
                    }
                if (component is ADXCommandBar bar)
                {
                    CommandBar.Items.Add(new ToolStripLabel(bar.CommandBarName + ":"));
                    foreach (ADXControl control in bar.Controls) CommandBar.Items.Add(Item(control, false));
                }
            }
            Editor.TextChanged += (s, e) =>
            {
                if (showing) return;
                App.Active.Text = Editor.Text;
                App.Active.IsSaved = false;
            };
            // Excel gets no before-save event here, though Excel raises WorkbookBeforeSave.
            App.BeforeSave = () =>
            {
                Raise(c => (c as ADXWordAppEvents)?.RaiseDocumentBeforeSave(), "Word");
                Raise(c => (c as ADXPowerPointAppEvents)?.RaisePresentationBeforeSave(), "PowerPoint");
            };
            App.Opened += doc =>
            {
                // Only Word hears of an opened file; Excel's WorkbookOpen and PowerPoint's
                // PresentationOpen, which those hosts raise, are not raised here.
                Raise(c => (c as ADXWordAppEvents)?.RaiseDocumentOpen(doc), "Word");
                ShowDocument();
            };
            Controls.AddRange(new Control[] { Editor, CommandBar, Ribbon, QuickAccess });
            ShowDocument();
        }

        private IEnumerable<Component> Components() => Addins.SelectMany(addin => addin.GetContainer().Components.Cast<Component>());

        private void Raise(Action<Component> raise, string kind)
        {
            if (App.Kind == kind) foreach (Component component in Components().ToList()) raise(component);
        }

        private ToolStripItem Item(ADXControl control, bool inMenu)
        {
            ToolStripItem item;
            if (control is ADXRibbonSplitButton)
            {
                ToolStripSplitButton split = new ToolStripSplitButton();
                foreach (ADXControl menu in control.Controls)
                    foreach (ADXControl entry in menu.Controls) split.DropDownItems.Add(Item(entry, true));
                split.ButtonClick += (s, e) => ClickControl(control);
                item = split;
            }
            else
            {
                item = inMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
                item.Click += (s, e) => ClickControl(control);
            }
            controls[item] = control;
            return item;
        }

        private void ClickControl(ADXControl control)
        {
            control.DoClick();
            Sync();
        }

        public void Sync()
        {
            foreach (KeyValuePair<ToolStripItem, ADXControl> pair in controls)
            {
                pair.Key.Text = pair.Value.Caption;
                pair.Key.Available = pair.Value.Visible;
                pair.Key.Enabled = pair.Value.Enabled;
            }
        }

        private void ShowDocument()
        {
            showing = true;
            Text = App.Active.Name + " - " + App.Kind;
            Editor.Text = App.Active.Text;
            showing = false;
        }

        public void SaveDocument()
        {
            Doc doc = App.Active;
            string path = doc.Path;
            if (path == null)
                using (SaveFileDialog dialog = new SaveFileDialog { FileName = doc.Name })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    path = dialog.FileName;
                }
            doc.SaveAs(path);
            Raise(c => (c as ADXExcelAppEvents)?.RaiseWorkbookAfterSave(doc), "Excel");
            Raise(c => (c as ADXPowerPointAppEvents)?.RaisePresentationSave(doc), "PowerPoint");
            ShowDocument();
        }
    }
}
