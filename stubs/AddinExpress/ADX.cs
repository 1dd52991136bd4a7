// Stand-in for Add-in Express (AddinExpress.MSO.dll): only the types and members the add-in module uses,
// plus Connect, DoClick and the Raise methods through which the host stand-in (stubs/OfficeHost) drives it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    [Flags] public enum ADXOfficeHostApp { ohaExcel = 1, ohaWord = 2, ohaPowerPoint = 4, ohaProject = 8, ohaVisio = 16 }
    [Flags] public enum ADXRibbons { msrExcelWorkbook = 1, msrWordDocument = 2, msrPowerPointPresentation = 4 }
    public enum ADXRibbonXControlSize { Regular, Large }
    public enum ADXMsoButtonStyle { adxMsoButtonIconAndCaption }

    public interface IRibbonControl { string Id { get; } }

    public class ADXHostBeforeActionEventArgs : EventArgs { }
    public class ADXHostBeforeSaveEventArgs : ADXHostBeforeActionEventArgs { }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXExcelWorkbookAfterSave_EventHandler(object sender, object workbook, bool success);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostBeforeAction_EventHandler(object sender, ADXHostBeforeActionEventArgs e);
    public delegate void ADXHostBeforeSave_EventHandler(object sender, ADXHostBeforeSaveEventArgs e);

    public class ADXAddinModule : Component
    {
        static readonly string[] hostKeys = { "Excel", "Word", "PowerPoint", "MS Project", "Visio" };

        public ADXAddinModule() { CurrentInstance = this; }
        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public event ADXEvents_EventHandler AddinStartupComplete;

        public virtual IContainer GetContainer() { return null; }
        public virtual void UninstallControls() { }

        public void Connect(object hostApplication)
        {
            HostApplication = hostApplication;
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public static string AddinsKey(string host) { return @"Software\Microsoft\Office\" + host + @"\Addins"; }

        public static void ADXRegister(Type t) { Register(t, true); }
        public static void ADXUnregister(Type t) { Register(t, false); }

        static void Register(Type t, bool add)
        {
            ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t);
            for (int i = 0; i < hostKeys.Length; i++)
            {
                if (((int)module.SupportedApps & (1 << i)) == 0) continue;
                string key = AddinsKey(hostKeys[i]) + "\\" + Marshal.GenerateProgIdForType(t);
                if (!add) { Registry.CurrentUser.DeleteSubKeyTree(key, false); continue; }
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                {
                    k.SetValue("FriendlyName", module.AddinName);
                    k.SetValue("LoadBehavior", 3);
                    k.SetValue("Path", t.Assembly.Location);
                }
            }
        }
    }

    public class ADXControl : Component
    {
        public ADXControl(IContainer container) { container.Add(this); }
        public string Caption { get; set; }
        public string Id { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public List<ADXControl> Controls { get; } = new List<ADXControl>();
        public virtual void DoClick() { }
    }

    public class ADXRibbonControl : ADXControl, IRibbonControl
    {
        public ADXRibbonControl(IContainer container) : base(container) { }
        public string IdMso { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;
        public override void DoClick() { OnClick?.Invoke(this, this, false); }
    }

    public class ADXRibbonTab : ADXRibbonControl { public ADXRibbonTab(IContainer c) : base(c) { } }
    public class ADXRibbonGroup : ADXRibbonControl { public ADXRibbonGroup(IContainer c) : base(c) { } }
    public class ADXRibbonButton : ADXRibbonControl { public ADXRibbonButton(IContainer c) : base(c) { } }
    public class ADXRibbonSplitButton : ADXRibbonControl { public ADXRibbonSplitButton(IContainer c) : base(c) { } }
    public class ADXRibbonMenu : ADXRibbonControl { public ADXRibbonMenu(IContainer c) : base(c) { } }

    public class ADXCommandBar : ADXControl
    {
        public ADXCommandBar(IContainer container) : base(container) { }
        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXCommandBarButton : ADXControl
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }
        public string ControlTag { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public int UpdateCounter { get; set; }
        public event ADXClick_EventHandler Click;
        public override void DoClick() { Click?.Invoke(this); }
    }

    public class ADXExcelAppEvents : Component
    {
        public ADXExcelAppEvents(IContainer container) { container.Add(this); }
        public event ADXExcelWorkbookAfterSave_EventHandler WorkbookAfterSave;
        public void RaiseWorkbookAfterSave(object workbook) { WorkbookAfterSave?.Invoke(this, workbook, true); }
    }

    public class ADXPowerPointAppEvents : Component
    {
        public ADXPowerPointAppEvents(IContainer container) { container.Add(this); }
        public event ADXHostActiveObject_EventHandler PresentationSave;
        public event ADXHostBeforeAction_EventHandler PresentationBeforeSave;
        public void RaisePresentationBeforeSave() { PresentationBeforeSave?.Invoke(this, new ADXHostBeforeActionEventArgs()); }
        public void RaisePresentationSave(object presentation) { PresentationSave?.Invoke(this, presentation); }
    }

    public class ADXWordAppEvents : Component
    {
        public ADXWordAppEvents(IContainer container) { container.Add(this); }
        public event ADXHostBeforeSave_EventHandler DocumentBeforeSave;
        public event ADXHostActiveObject_EventHandler DocumentOpen;
        public void RaiseDocumentBeforeSave() { DocumentBeforeSave?.Invoke(this, new ADXHostBeforeSaveEventArgs()); }
        public void RaiseDocumentOpen(object document) { DocumentOpen?.Invoke(this, document); }
    }
}
