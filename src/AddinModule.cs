/*
 * Add-in Express module that lets Excel, Word and PowerPoint open documents from a remote storage
 * service and save them back to it, and also show a share page and a preferences dialog. Ribbon
 * and command-bar buttons lead to a few shared paths. loginCheck gets or confirms a token held in
 * the static AAA.apiInfo. open downloads a chosen file on a worker thread into a local temp folder
 * and opens it in the host, and save writes the active document locally and then uploads it
 * through uploadFile. The fields selectedFolderID, selectedFileID and selectedDocumentPath tie the
 * active document to its remote folder and file, so later host save events upload it again.
 * AddinModule_AddinStartupComplete must run before the handlers, because it sets up the logger and
 * the working folders.
 */
using AddinExpress.MSO;
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Runtime.InteropServices;
using DorbeRel.Strings;
using System.Globalization;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Drawing;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using CloudConnect.Utility;
using CloudConnect.Entity;
using log4net;
using log4net.Config;
using System.IO;
using CloudConnect.Res;
using IRibbonControl = AddinExpress.MSO.IRibbonControl;

namespace DorbeRel
{
    /// <summary>
    /// COM identity of the add-in class; COM registration of this type uses these values, so
    /// changing either one registers a different add-in.
    /// </summary>
    [
    Guid("3E326D7C-A0B4-41AB-8E23-644ED5861FC9"),
    ProgId("DorbeRel.AddinModule")
    ]
    public class AddinModule : ADXAddinModule
    {
        private enum LOGCONFIG
        {
            normal,
            backup,
            sync
        };
        private LOGCONFIG config = LOGCONFIG.normal;
        /// <summary>
        /// Epoch base for turning DateTime values into whole seconds, both for the timing fields
        /// filled by postData and for the file timestamps sent by uploadFile.
        /// </summary>
        private DateTime unix_start_time = new DateTime(1970, 1, 1);

        public static bool IsEnterprise = false;

        /// <summary>
        /// Credentials of the signed-in user, filled from the login form or the registry by
        /// loginCheck and cleared by logout; userID is combined with autoDomain wherever it is sent
        /// to the server.
        /// </summary>
        private string userID = "";
        private string userPassword = "";
        private string userDomain = "";
        public string eth0MACAddress = "";
        public string stringUUID = "";
        public string stringSystemSerialNumber = "";
        /// <summary>
        /// Proxy settings, read again from the registry on every postData call; enableProxy holds
        /// "Y" for a manual proxy, "A" for the system Internet Settings, and anything else means a
        /// direct connection.
        /// </summary>
        public string proxyIP = "";
        public string proxyPort = "";
        public string proxyID = "";
        public string proxyPassword = "";
        public string proxyDomain = "";
        public string enableProxy = "0";
        /// <summary>
        /// Statistics of the last postData exchange: finish time as seconds since unix_start_time,
        /// elapsed milliseconds, request length in characters and the request URL.
        /// </summary>
        long lastActionTime = 0;
        long lastActionDelta = 0;
        long lastActionLength = 0;
        string lastActionCommand = "";
        string uploadTempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BRIVERIACloud\\OfficeAddin\\TempUpload";
        string programPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\BRIVERIA\\Cloud Connect for Office\\";
        /// <summary>
        /// Download target for open; it is deleted and recreated at startup, so files kept here
        /// last only until the next start.
        /// </summary>
        string dataPathOpen = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BRIVERIACloud\\OfficeAddin\\OpenTemp\\";
        /// <summary>
        /// Local folder where save writes new, never-saved documents before they are uploaded.
        /// </summary>
        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BRIVERIACloud\\OfficeAddin\\";
        /// <summary>
        /// These three tie the active document to its remote copy. selectedFolderID is the upload
        /// target, selectedFileID is the ID chosen in open or returned by the last successful
        /// upload, and selectedDocumentPath is the local path they belong to. When the active
        /// document's path no longer matches, save clears the folder and path and the Share
        /// handlers clear all three.
        /// </summary>
        string selectedFolderID = "";
        string selectedFileID = "";
        string savedFileID = "";
        string selectedDocumentPath = "";
        /// <summary>
        /// Set while save calls Word's Save or SaveAs, so that the DocumentBeforeSave handler does
        /// not start a second save when Word raises that event for those calls.
        /// </summary>
        bool wordSaving = false;
        ApiInfo apiInfo = null;
        /// <summary>
        /// Suffix added to userID whenever the ID is sent to the server; it is read from the
        /// registry at startup and turned into an empty string when missing.
        /// </summary>
        private string autoDomain = "";

        /// <summary>
        /// Evaluated once when the class is first used; when true, GetWebAuthenString builds the
        /// newline-separated form instead of the XML form.
        /// </summary>
        private  static  readonly    bool   isPrivate = Settings.IsPrivate.Equals("1"); 

        /// <summary>
        /// Folder for log files, passed to log4net as the LogPath property at startup.
        /// </summary>
        private static string logpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + System.IO.Path.DirectorySeparatorChar + "\\BRIVERIACloud\\OfficeAddin\\Logs\\";
        /// <summary>
        /// Assigned only in AddinModule_AddinStartupComplete, so every method that logs depends on
        /// startup having completed first.
        /// </summary>
        static ILog log = null;
        FileInfo fnormal;
        FileInfo backup;
        FileInfo sync;

        /// <summary>
        /// Sets thread culture, visual styles and the designer controls. A zh-CN culture is
        /// replaced by zh-SG, both for formatting and for UI resource lookup on this thread.
        /// </summary>
        public AddinModule() {
            if (Thread.CurrentThread.CurrentCulture.ToString() == "zh-CN") {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-SG");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-SG");
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
            // Assigned here, before any handler runs, so RegistryHandler already holds this key
            // when startup code or the first button calls it.
            CloudConnect.Win32.RegistryHandler.APPKEY = @"Software\OBSAZA\OmniStore\OfficeAddin";
        }

        #region Add-in Express automatic code
        // Required by Add-in Express - do not modify
        // the methods within this region

        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab1;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton2;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton3;
        private AddinExpress.MSO.ADXCommandBar adxCommandBar1;

        /// <summary>
        /// Designer-built setup. It adds a group to the built-in Home tab (IdMso TabHome) on the
        /// Excel, Word and PowerPoint ribbons, adds a command bar with the same five actions, and
        /// hooks the save and open events of the three hosts. AddinModule_AddinStartupComplete
        /// later replaces the English captions set here with localized strings and rebuilds the
        /// logo image list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSplitButton1 = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu1 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRibbonButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxCommandBar1 = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton2 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton3 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton4 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton5 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            this.adxPowerPointEvents = new AddinExpress.MSO.ADXPowerPointAppEvents(this.components);
            this.adxWordEvents = new AddinExpress.MSO.ADXWordAppEvents(this.components);

            this.adxRibbonTab1.Caption = "BRIVERIA Webstorage";
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab1.Id = "adxRibbonTab_369ea0943082470da307c65cdee738cb";
            this.adxRibbonTab1.IdMso = "TabHome";
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;

            this.adxRibbonGroup1.Caption = "Cloud Connect for Office";
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton2);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton3);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton4);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonSplitButton1);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_dd290a91d6bb443e858de1b0e3daa1f4";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;

            this.adxRibbonButton2.Caption = "Cloud Connect";
            this.adxRibbonButton2.Id = "adxRibbonButton_36ef5231a50e40e29d3872cb1e39d182";
            this.adxRibbonButton2.Image = 0;
            this.adxRibbonButton2.ImageList = this.imageList1;
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRibbonButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton2_OnClick);

            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "tool_logo2.png");

            this.adxRibbonButton1.Caption = "Open";
            this.adxRibbonButton1.Id = "adxRibbonButton_5e85e2aed5af47059a127bba0128f82e";
            this.adxRibbonButton1.Image = 0;
            this.adxRibbonButton1.ImageList = this.imageList2;
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonButton1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton1_OnClick);

            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "tool_open.ico");
            this.imageList2.Images.SetKeyName(1, "tool_share.ico");
            this.imageList2.Images.SetKeyName(2, "tool_setting.ico");

            this.adxRibbonButton3.Caption = "Share";
            this.adxRibbonButton3.Id = "adxRibbonButton_7d2650501e174e3fad1b05af48ea45e1";
            this.adxRibbonButton3.Image = 1;
            this.adxRibbonButton3.ImageList = this.imageList2;
            this.adxRibbonButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton3.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton3_OnClick);

            this.adxRibbonButton4.Caption = "Preference";
            this.adxRibbonButton4.Id = "adxRibbonButton_23d6527c5a0a4cd180ecf66e897cd642";
            this.adxRibbonButton4.Image = 2;
            this.adxRibbonButton4.ImageList = this.imageList2;
            this.adxRibbonButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton4.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonButton4.Visible = false;
            this.adxRibbonButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton4_OnClick);

            this.adxRibbonSplitButton1.Caption = "Preference";
            this.adxRibbonSplitButton1.Controls.Add(this.adxRibbonMenu1);
            this.adxRibbonSplitButton1.Id = "adxRibbonSplitButton_0ceaaf0f89d446f6b5783a64cc5a1e2a";
            this.adxRibbonSplitButton1.Image = 2;
            this.adxRibbonSplitButton1.ImageList = this.imageList2;
            this.adxRibbonSplitButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonSplitButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonSplitButton1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonSplitButton1_OnClick);

            this.adxRibbonMenu1.Controls.Add(this.adxRibbonButton5);
            this.adxRibbonMenu1.Id = "adxRibbonMenu_13e0e0f55af0468e971c22dd2da3a24e";
            this.adxRibbonMenu1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;

            this.adxRibbonButton5.Caption = "Logout";
            this.adxRibbonButton5.Id = "adxRibbonButton_ed8b88dcab4b455ebf1afa18db99fe0a";
            this.adxRibbonButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton5.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton5_OnClick);

            this.adxCommandBar1.CommandBarName = "Cloud Connect for Office";
            this.adxCommandBar1.CommandBarTag = "7e953f7e-20fc-4f6e-9d9d-8d21ddde2d37";
            this.adxCommandBar1.Controls.Add(this.adxCommandBarButton1);
            this.adxCommandBar1.Controls.Add(this.adxCommandBarButton2);
            this.adxCommandBar1.Controls.Add(this.adxCommandBarButton3);
            this.adxCommandBar1.Controls.Add(this.adxCommandBarButton4);
            this.adxCommandBar1.Controls.Add(this.adxCommandBarButton5);
            this.adxCommandBar1.UpdateCounter = 3;

            this.adxCommandBarButton1.Caption = "Cloud Connect";
            this.adxCommandBarButton1.ControlTag = "bbc4afe5-cf46-4986-9b3a-1c408fc3d13d";
            this.adxCommandBarButton1.Image = 0;
            this.adxCommandBarButton1.ImageList = this.imageList1;
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton1.UpdateCounter = 11;
            this.adxCommandBarButton1.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton1_Click);

            this.adxCommandBarButton2.Caption = "Open";
            this.adxCommandBarButton2.ControlTag = "dfa160c1-da6c-41c3-9c3b-b473f8501377";
            this.adxCommandBarButton2.Image = 0;
            this.adxCommandBarButton2.ImageList = this.imageList2;
            this.adxCommandBarButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2.UpdateCounter = 4;
            this.adxCommandBarButton2.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2_Click);

            this.adxCommandBarButton3.Caption = "Share";
            this.adxCommandBarButton3.ControlTag = "4346d9ed-25cf-423f-be07-ebb0d0c817a2";
            this.adxCommandBarButton3.Enabled = true;
            this.adxCommandBarButton3.Image = 1;
            this.adxCommandBarButton3.ImageList = this.imageList2;
            this.adxCommandBarButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton3.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton3.UpdateCounter = 8;
            this.adxCommandBarButton3.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton3_Click);

            this.adxCommandBarButton4.Caption = "Preference";
            this.adxCommandBarButton4.ControlTag = "1fb851fb-3481-4378-a3e8-7d79a1a73d17";
            this.adxCommandBarButton4.Image = 2;
            this.adxCommandBarButton4.ImageList = this.imageList2;
            this.adxCommandBarButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton4.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton4.UpdateCounter = 5;
            this.adxCommandBarButton4.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton4_Click);

            this.adxCommandBarButton5.Caption = "Logout";
            this.adxCommandBarButton5.ControlTag = "71e9558a-fbb0-493e-bbfc-07e0c0f0f5e1";
            this.adxCommandBarButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton5.UpdateCounter = 1;
            this.adxCommandBarButton5.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton5_Click);

            this.adxExcelEvents.WorkbookAfterSave += new AddinExpress.MSO.ADXExcelWorkbookAfterSave_EventHandler(this.adxExcelEvents_WorkbookAfterSave);
            this.adxPowerPointEvents.PresentationSave += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxPowerPointEvents_PresentationSave);
            this.adxPowerPointEvents.PresentationBeforeSave += new AddinExpress.MSO.ADXHostBeforeAction_EventHandler(this.adxPowerPointEvents_PresentationBeforeSave);
            this.adxWordEvents.DocumentBeforeSave += new AddinExpress.MSO.ADXHostBeforeSave_EventHandler(this.adxWordEvents_DocumentBeforeSave);
            this.adxWordEvents.DocumentOpen += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxWordEvents_DocumentOpen);

            this.AddinName = "Cloud Connect for Office";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint | AddinExpress.MSO.ADXOfficeHostApp.ohaProject | AddinExpress.MSO.ADXOfficeHostApp.ohaVisio;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
        }

        /// <summary>
        /// Creates the designer container on first use, so the base class never receives null.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }

        /// <summary>
        /// Called during COM registration; it hands the work to Add-in Express, which writes the
        /// entries Office uses to find and load the add-in.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void AddinRegister(System.Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
        }

        /// <summary>
        /// Counterpart of AddinRegister, run during COM unregistration.
        /// </summary>
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void AddinUnregister(System.Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// Typed access to the running module; the as cast yields null if the base instance is
        /// missing or of another type.
        /// </summary>
        public static new AddinModule CurrentInstance
        {
            get
            {
                return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule;
            }
        }
        private ADXCommandBarButton adxCommandBarButton1;
        private ADXCommandBarButton adxCommandBarButton2;
        private ADXCommandBarButton adxCommandBarButton3;
        private ADXCommandBarButton adxCommandBarButton4;
        private ADXCommandBarButton adxCommandBarButton5;
        private ADXExcelAppEvents adxExcelEvents;
        private ADXPowerPointAppEvents adxPowerPointEvents;
        /// <summary>
        /// Hidden in InitializeComponent; the preference action is reached through
        /// adxRibbonSplitButton1, which calls the same Preference_Click.
        /// </summary>
        private ADXRibbonButton adxRibbonButton4;
        private ADXRibbonMenu adxRibbonMenu1;
        private ADXRibbonSplitButton adxRibbonSplitButton1;
        private ADXWordAppEvents adxWordEvents;
        private ImageList imageList1;
        private ImageList imageList2;
        private IContainer components;
        private ADXRibbonButton adxRibbonButton5;

        /// <summary>
        /// Command-bar counterpart of adxRibbonButton2_OnClick; a save the user started, so
        /// inSavingProcess is false and PowerPoint may show the save-as dialog.
        /// </summary>
        private void adxCommandBarButton1_Click(object sender)
        {
            save(false);
        }
        #endregion

        /// <summary>
        /// Command-bar counterpart of the ribbon Open button.
        /// </summary>
        private void adxCommandBarButton2_Click(object sender)
        {
            open();
        }

        /// <summary>
        /// Command-bar Share action, step for step the same as adxRibbonButton3_OnClick, which
        /// describes the sequence.
        /// </summary>
        private void adxCommandBarButton3_Click(object sender)
        {
            string fpath = "";
            if (ExcelApp != null) {
                try {
                    fpath = ExcelApp.ActiveWorkbook.FullName;
                }
                catch {
                    return;
                }
            }
            else if (WordApp != null) {
                try {
                    fpath = WordApp.ActiveDocument.FullName;
                }
                catch {
                    return;
                }
            }
            else if (PowerPointApp != null) {
                try {
                    fpath = PowerPointApp.ActivePresentation.FullName;
                }
                catch {
                    return;
                }
            }
            if (selectedFileID != "") {
                if (selectedDocumentPath != fpath) {
                    selectedFileID = "";
                    selectedFolderID = "";
                    selectedDocumentPath = "";
                }
            }
            if (selectedFileID == "") {
                save(false);
            }

            if (selectedFileID != "") openSharePage(selectedFileID, false);
        }

        private void adxCommandBarButton4_Click(object sender)
        {
            Preference_Click();
        }

        /// <summary>
        /// Command-bar Login/Logout button, the same as adxRibbonButton5_OnClick: with no stored
        /// user ID or password it acts as login, otherwise as logout.
        /// </summary>
        private void adxCommandBarButton5_Click(object sender)
        {
            if (CloudConnect.Win32.RegistryHandler.GetUid("") == "" || CloudConnect.Win32.RegistryHandler.GetPwd("") == "")
            {
                CloudConnect.Common.loginForm loginForm = new CloudConnect.Common.loginForm(DorbeRel.Properties.Resources.SID, DorbeRel.Properties.Resources.ProgKey);
                loginForm.BringToFront();
                if (DialogResult.Cancel == loginForm.ShowDialog()) return;
                userID = loginForm.userID;
                log.Info("UserID = " + userID);
                userPassword = loginForm.userPassword;
                // Stored so that the next loginCheck and the next startup find the credentials;
                // the third argument is passed empty.
                CloudConnect.Win32.RegistryHandler.PutUidPwd(userID, userPassword, "", loginForm.sgw);
                if (AAA.apiInfo.tokenString != "")
                {
                    log.Info("Valid token!");
                    adxRibbonButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                    this.adxCommandBarButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                }
                loginForm = null;
            }
            else logout();
        }

        /// <summary>
        /// Chooses between login and logout from the credentials stored in the registry rather than
        /// from the current token, which matches how startup picks the caption. On login, the
        /// entered credentials are stored with PutUidPwd. The caption changes to logout only if
        /// AAA.apiInfo holds a token once the dialog has closed. A cancelled dialog changes
        /// nothing.
        /// </summary>
        private void adxRibbonButton5_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (CloudConnect.Win32.RegistryHandler.GetUid("") == "" || CloudConnect.Win32.RegistryHandler.GetPwd("") == "")
            {
                CloudConnect.Common.loginForm loginForm = new CloudConnect.Common.loginForm(DorbeRel.Properties.Resources.SID, DorbeRel.Properties.Resources.ProgKey);
                loginForm.BringToFront();
                if (DialogResult.Cancel == loginForm.ShowDialog()) return;
                userID = loginForm.userID;
                log.Info("UserID = " + userID);
                userPassword = loginForm.userPassword;
                CloudConnect.Win32.RegistryHandler.PutUidPwd(userID, userPassword,"", loginForm.sgw);
                if (AAA.apiInfo.tokenString != "")
                {
                    log.Info("Valid token!");
                    adxRibbonButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                    this.adxCommandBarButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                }
                loginForm = null;
            }
            else logout();
        }

        /// <summary>
        /// Asks for confirmation. On Yes, it drops the token by replacing the shared AAA.apiInfo,
        /// clears the in-memory and stored credentials, and sets the caption back to login. The
        /// command-bar Share button is disabled, and loginCheck enables it again when the account
        /// has the public-share feature. The selected document fields are kept.
        /// </summary>
        private void logout()
        {
            if (DialogResult.Yes == System.Windows.Forms.MessageBox.Show(DorbeRel.Strings.Strings.logout_confirm_title, string.Format(Settings.FormTitle, Settings.CompanyName), MessageBoxButtons.YesNo))
            {
                AAA.apiInfo = new ApiInfo();
                userID = "";
                userPassword = "";
                CloudConnect.Win32.RegistryHandler.PutUidPwd("", "", "","");
                adxCommandBarButton3.Enabled = false;
                adxRibbonButton5.Caption = DorbeRel.Strings.Strings.Btn_Login;
                adxCommandBarButton5.Caption = DorbeRel.Strings.Strings.Btn_Login;
            }
        }

        private void adxRibbonButton4_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Preference_Click();
        }

        private void adxRibbonSplitButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Preference_Click();
        }

        /// <summary>
        /// Opens the preferences dialog after loginCheck succeeds. With a token, the account info
        /// is refreshed first so that PreferenceForm.freeAccount reflects the account. The first
        /// four characters of pi.expire are parsed as a number, and a value above 2080 marks a free
        /// account: 2099 gives true, 2030 gives false. A value that does not parse leaves
        /// freeAccount as it was. Any other exception is logged, and if it happens before
        /// ShowDialog no dialog appears.
        /// </summary>
        private void Preference_Click()
        {
            try
            {
                if (!loginCheck()) return;
                PreferenceForm f = new PreferenceForm();
                if (AAA.apiInfo.tokenString != "")
                {
                    // userID with autoDomain matches the ID used when the token was requested, and
                    // the gateway URL comes from the same shared AAA.apiInfo.
                    getAccountInfo(userID + autoDomain, AAA.apiInfo.tokenString, AAA.apiInfo.serviceGatewayURL);
                    f.userID = userID;
                    try
                    {
                        if (Convert.ToInt32(CloudConnect.Utility.AAA.apiInfo.pi.expire.Substring(0, 4)) > 2080) PreferenceForm.freeAccount = true;
                        else PreferenceForm.freeAccount = false;
                    }
                    catch { }
                }
                f.BringToFront();
                f.ShowDialog();
            }
            catch (Exception ex) { log.Error("Preference_Click error: " + ex.Message); }
        }

        /// <summary>
        /// Makes sure AAA.apiInfo holds a token and returns whether it does. An existing token is
        /// accepted without contacting the server. Without one, stored registry credentials are
        /// used to request a token directly; if none are stored, the login dialog is shown and the
        /// credentials it returns are saved. Whichever path ran, the final tokenString check
        /// decides: an empty token shows the not-connected error and returns false, even when an
        /// earlier step had set flag to true. open, save and Preference_Click stop when it returns
        /// false.
        /// </summary>
        private bool loginCheck()
        {
            bool flag = false;
            if (string.IsNullOrEmpty(AAA.apiInfo.tokenString))
            {
                if (CloudConnect.Win32.RegistryHandler.GetUid("") != "" && CloudConnect.Win32.RegistryHandler.GetPwd("") != "")
                {
                    userID = CloudConnect.Win32.RegistryHandler.GetUid("");
                    userPassword = CloudConnect.Win32.RegistryHandler.GetPwd("");
                    userDomain = CloudConnect.Win32.RegistryHandler.GetDomain();
                    log.Info("Token is blank!");
                    AAA aaa = new AAA(DorbeRel.Properties.Resources.SID, DorbeRel.Properties.Resources.ProgKey);
                    // The user ID gets autoDomain as in every other request, and the stored domain
                    // value is used as the service gateway URL.
                    AAA.apiInfo.userID = userID + autoDomain;
                    AAA.apiInfo.userPassword = userPassword;
                    AAA.apiInfo.serviceGatewayURL = userDomain;
                    aaa.requestToken();
                    // The Share buttons are enabled only when the account's feature list allows
                    // public shares; loginCheck never disables them.
                    if (AAA.apiInfo.pi.featureList.Create_Public_Share)
                    {
                        this.adxCommandBarButton3.Enabled = true;
                        adxRibbonButton3.Enabled = true;
                    }
                    flag = true;
                }
                else
                {
                    CloudConnect.Common.loginForm loginForm = new CloudConnect.Common.loginForm(DorbeRel.Properties.Resources.SID, DorbeRel.Properties.Resources.ProgKey);
                    loginForm.BringToFront();
                    // A cancelled dialog sets flag to false, but the tokenString check at the end
                    // still runs and shows the not-connected error.
                    if (DialogResult.Cancel == loginForm.ShowDialog()) flag = false;
                    else
                    {
                        userID = loginForm.userID;
                        log.Info("UserID = " + userID);
                        userPassword = loginForm.userPassword;
                        CloudConnect.Win32.RegistryHandler.PutUidPwd(userID, userPassword,"", loginForm.sgw);
                        if (AAA.apiInfo.tokenString != "")
                        {
                            log.Info("Valid token!");
                            adxRibbonButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                            this.adxCommandBarButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                            if (AAA.apiInfo.pi.featureList.Create_Public_Share)
                            {
                                this.adxCommandBarButton3.Enabled = true;
                                adxRibbonButton3.Enabled = true;
                            }
                            flag = true;
                        }
                        else
                        {
                            flag = false;
                        }
                        loginForm = null;
                    }
                }
            }
            else
            {
                flag = true;
            }
            if (string.IsNullOrEmpty(AAA.apiInfo.tokenString))
            {
                ErrorMsgForm ErrorMsgForm = new ErrorMsgForm();
                ErrorMsgForm.lbTitle.Text = DorbeRel.Strings.Strings.Btn_Login;
                ErrorMsgForm.lbMessageTitle.Text = DorbeRel.Strings.Strings.Btn_Login;
                ErrorMsgForm.lbMessage.Text = DorbeRel.Strings.Strings.Msg_NotConnection2;
                ErrorMsgForm.ShowDialog();
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Uploads the active document if it has no remote file yet, then opens its share page in
        /// the browser. If a file ID was recorded for a different document path, all three
        /// selection fields are cleared, so the share page is not opened for another document's
        /// file. For example, after opening a file from the service and then switching to a new
        /// workbook, the IDs are cleared, save(false) uploads the new workbook, and uploadFile sets
        /// selectedFileID. With no active document the method returns quietly. If the upload fails
        /// or is cancelled, selectedFileID stays empty and no page opens.
        /// </summary>
        private void adxRibbonButton3_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            string fpath = "";
            if (ExcelApp != null)
            {
                try
                {
                    fpath = ExcelApp.ActiveWorkbook.FullName;
                }
                catch                {
                    return;
                }
            }
            else if (WordApp != null)
            {
                try
                {
                    fpath = WordApp.ActiveDocument.FullName;
                }
                catch
                {
                    return;
                }
            }
            else if (PowerPointApp != null)
            {
                try
                {
                    fpath = PowerPointApp.ActivePresentation.FullName;
                }
                catch
                {
                    return;
                }
            }
            if (selectedFileID != "")
            {
                if (selectedDocumentPath != fpath)
                {
                    selectedFileID = "";
                    selectedFolderID = "";
                    selectedDocumentPath = "";
                }
            }
            if (selectedFileID == "")
            {
                save(false);
            }

            if (selectedFileID != "") openSharePage(selectedFileID, false);
        }

        /// <summary>
        /// Ribbon Open button; see open for the download and open sequence.
        /// </summary>
        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            open();
        }

        /// <summary>
        /// Posts a getinfo request for usr and token to the gateway's member/getinfo endpoint and
        /// passes the parsed reply to pi.updateInfo. An empty gateway URL skips the call. postData
        /// reports every failure as &lt;status&gt;999&lt;/status&gt;, which is logged and leaves pi
        /// unchanged. A reply that is not valid XML, or any other exception, clears tokenString, so
        /// the next loginCheck requests a new token.
        /// </summary>
        public void getAccountInfo(string usr, string token, string sgURL)
        {
            string postString;
            string returnString;
            XmlDocument xmlDoc = new XmlDocument();
            // No external DTDs or entities are resolved while the server reply is parsed.
            xmlDoc.XmlResolver = null;
            try
            {
                if (sgURL == "")
                {
                    return;
                }
                postString = "<getinfo><token>" + token + "</token><userid>" + usr + "</userid><time>2008/1/1</time></getinfo>";
                returnString = postData(sgURL + "/member/getinfo/", postString);
                if (returnString.IndexOf("<status>999</status>") != -1)
                {
                    log.Error("getAccountInfo: Server return 999.");
                    return;
                }
                xmlDoc.LoadXml(returnString);
                AAA.apiInfo.pi.updateInfo(xmlDoc);
                xmlDoc = null;
            }
            catch (Exception rex)
            {
                log.Error("program error, message = " + rex.Message + ", stack trace = " + rex.StackTrace);
                AAA.apiInfo.tokenString = "";
            }
        }

        /// <summary>
        /// Sends dataStr as a UTF-8 body to rUrl and returns the whole response text. Proxy and
        /// throttle settings are read again from the registry on each call, and the shared session
        /// cookie from AAA.apiInfo is attached. The timing of the exchange is saved in the
        /// lastAction fields. Every exception, from the network or elsewhere, is logged and
        /// returned as the string &lt;status&gt;999&lt;/status&gt;, so callers look for that marker
        /// instead of catching.
        /// </summary>
        public string postData(string rUrl, string dataStr)
        {
            int         uploadSpeedKbps     = 0;
            String      returnString        = "";

            try
            {
                DateTime startTimeT, endTimeT;
                WebRequest myRequest = WebRequest.Create(rUrl);

                if (dataStr.Length > 0)
                    myRequest.Method = "POST";
                else
                    myRequest.Method = "GET";

                // A speed of 0, the default, means no throttling; a non-numeric value throws and
                // ends in the 999 reply.
                uploadSpeedKbps = Convert.ToInt32(CloudConnect.Win32.RegistryHandler.getString("UploadSpeedInKbps", "0"));
                // The default "A" means the system proxy settings apply when the registry has no
                // UseProxy value.
                enableProxy = CloudConnect.Win32.RegistryHandler.getString("UseProxy", "A");
                proxyID = CloudConnect.Win32.RegistryHandler.getString("ProxyUID", "");
                proxyPassword = CloudConnect.Win32.RegistryHandler.getString("ProxyPassword", "");
                proxyIP = CloudConnect.Win32.RegistryHandler.getString("ProxyUrl", "");
                proxyPort = CloudConnect.Win32.RegistryHandler.getString("ProxyPort", "");
                if (enableProxy == "Y")
                {
                    System.Net.ServicePointManager.Expect100Continue = false;
                    string uri = "http://" + proxyIP + ":" + proxyPort + "/";
                    WebProxy proxyObject = new WebProxy(uri);
                    if (proxyID.Length > 0)
                    {
                        NetworkCredential proxyCredential = new NetworkCredential(proxyID, proxyPassword);
                        if (proxyDomain.Length > 0)
                        {
                            proxyCredential.Domain = proxyDomain;
                        }
                        proxyObject.Credentials = proxyCredential;
                    }
                    myRequest.Proxy = proxyObject;
                }
                else if (enableProxy == "A")
                {
                    RegistryKey rk;
                    int proxyEnable = 0;
                    string proxyServer = "";
                    // Reads the current user's Internet Settings key; CreateSubKey opens it and
                    // creates it if it is missing.
                    rk = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\");
                    try
                    {
                        proxyEnable = (int)rk.GetValue("ProxyEnable");
                        proxyServer = (string)rk.GetValue("ProxyServer");
                        // ProxyServer is either one host:port for all protocols or a
                        // semicolon-separated list of protocol=host:port entries, and only the
                        // http= entry is kept. Example: "http=proxy:8080;https=proxy:8443" gives
                        // "proxy:8080", while a plain "proxy:8080" has no http= entry and is used
                        // whole.
                        string[] ps = proxyServer.Split(';');
                        for (int i = 0; i < ps.Length; i++)
                        {
                            if (ps[i].IndexOf("http=") >= 0)
                            {
                                proxyServer = ps[i].Substring(ps[i].IndexOf("http=") + 5);
                            }
                        }
                    }
                    catch
                    {
                        // A missing ProxyEnable or ProxyServer value makes the cast or Split
                        // throw, which leads to a direct connection.
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    rk.Close();
                    if (proxyEnable == 1)
                    {
                        System.Net.ServicePointManager.Expect100Continue = false;
                        WebProxy proxyObject = new WebProxy(proxyServer);
                        proxyObject.Credentials = CredentialCache.DefaultNetworkCredentials;
                        myRequest.Proxy = proxyObject;
                    }
                    else
                        myRequest.Proxy = null;
                }
                else
                    myRequest.Proxy = null;

                // The session cookie kept in AAA.apiInfo is sent with every request.
                myRequest.Headers.Add("Cookie", AAA.apiInfo.cookieheader);

                UTF8Encoding encoding = new UTF8Encoding();
                byte[] data = encoding.GetBytes(dataStr);
                myRequest.ContentLength = data.Length;
                startTimeT = DateTime.Now;
                Stream requestStream = myRequest.GetRequestStream();

                // Throttled upload: the body is written in 1024-byte chunks with a pause of 1000 /
                // uploadSpeedKbps milliseconds after each, giving roughly uploadSpeedKbps KB per
                // second. Example: 2500 bytes at a setting of 4 go out as 1024, 1024 and 452 bytes
                // with a 250 ms pause after each, 750 ms in all. Any setting above 1000 divides
                // down to a 0 ms pause.
                if (uploadSpeedKbps > 0)
                {
                    for (int j = 0; j < data.Length; j += 1024)
                    {
                        if ((data.Length - j) < 1024)
                            requestStream.Write(data, j, data.Length - j);
                        else
                            requestStream.Write(data, j, 1024);

                        System.Threading.Thread.Sleep(1000 / uploadSpeedKbps);
                    }
                }
                else
                    requestStream.Write(data, 0, data.Length);

                requestStream.Close();

                WebResponse myResponse = myRequest.GetResponse();
                // The reply is decoded as UTF-8 and read 256 characters at a time until Read
                // returns 0.
                StreamReader sr = new StreamReader(myResponse.GetResponseStream(), encoding);
                char[] cBuf = new char[257];
                int iBytes = sr.Read(cBuf, 0, 256);
                while (iBytes > 0)
                {
                    String Str = new String(cBuf, 0, iBytes);
                    returnString += Str;
                    iBytes = sr.Read(cBuf, 0, 256);
                    Str = null;
                }
                myResponse.Close();
                endTimeT = DateTime.Now;

                // The finish time is stored as whole seconds since unix_start_time, the duration
                // in milliseconds, and the request length in characters rather than bytes.
                lastActionTime = Convert.ToInt64((endTimeT - unix_start_time).TotalSeconds);
                lastActionDelta = (long)((endTimeT - startTimeT).TotalMilliseconds);
                lastActionCommand = rUrl;
                lastActionLength = dataStr.Length;

                encoding = null;
                sr.Close();
                sr = null;
                cBuf = null;
                return returnString;
            }
            catch (WebException webEx)
            {
                log.Error("postData WebException error, url = " + rUrl + ", error message = " + webEx.Message + ", stack trace = " + webEx.StackTrace);
                return "<status>999</status>";
            }
            catch (Exception ex)
            {
                log.Error("postData Exception error, url = " + rUrl + ", error message = " + ex.Message + ", stack trace = " + ex.StackTrace);
                return "<status>999</status>";
            }
        }

        /// <summary>
        /// Opens the service's info page in the default browser, for a file or, with isFolder, for
        /// a folder. The URL carries the string from GetWebAuthenString, escaped with
        /// Uri.EscapeDataString because it sits in a query parameter, and selectedFolderID as the
        /// parent. Any exception leads to loginCheck, which shows the not-connected error when no
        /// token is present.
        /// </summary>
        private void openSharePage(String id, bool isFolder)
        {
            try
            {
                string isfo = "";
                // The isfo=y parameter is added only for folders; the other parameters are either
                // fixed or taken from selectedFolderID.
                if (isFolder) isfo = "&isfo=y";
                String url = AAA.apiInfo.navigateURL + "/navigate/info/?v=" + Uri.EscapeDataString(GetWebAuthenString()) + "&ffid=" + id + "&sysroot=-5&pa=" + selectedFolderID + "&tab=0" + isfo;
                Process.Start(url);
            }
            catch (Exception ex)
            {
                loginCheck();
            }
        }

        /// <summary>
        /// Maps the host's internal version number to its release name; for example, "14.0" gives
        /// "2010". Any string not listed, including the empty string when the host is Project or
        /// Visio, maps to "Too Old!".
        /// </summary>
        public string GetOfficeVersion()
        {
            string version = string.Empty;
            if (ExcelApp != null) {
                version = ExcelApp.Version;
            }
            else if (WordApp != null) {
                version = WordApp.Version;
            }
            else if (PowerPointApp != null) {
                version = PowerPointApp.Version;
            }

            switch (version)
            {
                case "7.0":
                    version = "95";
                    break;
                case "8.0":
                    version = "97";
                    break;
                case "9.0":
                    version = "2000";
                    break;
                case "10.0":
                    version = "2002";
                    break;
                case "11.0":
                    version = "2003";
                    break;
                case "12.0":
                    version = "2007";
                    break;
                case "14.0":
                    version = "2010";
                    break;
                case "15.0":
                    version = "2013";
                    break;
                default:
                    version = "Too Old!";
                    break;
            }
            return version;
        }

        /// <summary>
        /// Builds a credential string for the share page and passes it through SimpleEncrypt. In
        /// private mode it is four newline-terminated lines: user ID with autoDomain, the uppercase
        /// hex MD5 of the lowercased password, the current Ticks value, and the password. Otherwise
        /// it is an &lt;authen&gt; XML element with time (Ticks), userid and hashpwd, where hashpwd
        /// holds userPassword unchanged. Because of the Ticks value, each call yields a different
        /// string.
        /// </summary>
        public string GetWebAuthenString()
        {
            XmlDocument objXmlDoc = null;
            XmlElement objXmlRoot = null;
            XmlElement objXmlNode = null;
            String returnStr = "";

            if (isPrivate)
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                // BitConverter writes the bytes as dash-separated uppercase hex pairs, and
                // removing the dashes leaves 32 hex characters.
                string hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(userPassword.ToLower()))).Replace("-", "");
                md5 = null;
                returnStr = userID + autoDomain + "\n" + hash + "\n" + Convert.ToString(DateTime.Now.Ticks) + "\n" + userPassword + "\n";
            }
            else
            {
                objXmlDoc = new XmlDocument();
                objXmlRoot = objXmlDoc.CreateElement("authen");
                objXmlDoc.AppendChild(objXmlRoot);
                objXmlNode = objXmlDoc.CreateElement("time", "");
                objXmlNode.InnerText = Convert.ToString(DateTime.Now.Ticks);
                objXmlRoot.AppendChild(objXmlNode);
                objXmlNode = objXmlDoc.CreateElement("userid", "");
                objXmlNode.InnerText = userID + autoDomain;
                objXmlRoot.AppendChild(objXmlNode);
                objXmlNode = objXmlDoc.CreateElement("hashpwd", "");
                objXmlNode.InnerText = userPassword;
                objXmlRoot.AppendChild(objXmlNode);
                returnStr = objXmlDoc.OuterXml;
                objXmlNode = null;
                objXmlRoot = null;
                objXmlDoc = null;
            }
            returnStr = SimpleEncrypt.StringEncrypt(returnStr, true);
            return returnStr;

        }

        /// <summary>
        /// Ribbon save button; a save the user started, so inSavingProcess is false.
        /// </summary>
        private void adxRibbonButton2_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            save(false);
        }

        /// <summary>
        /// Lets the user pick a remote file, downloads it on a worker thread while a modal progress
        /// dialog is shown, and opens the local copy in the current host. The host flags are passed
        /// to openForm, and an empty selectedFileID after the dialog means nothing was chosen.
        /// </summary>
        private void open()
        {
            if (!loginCheck()) return;
            openForm openForm = new openForm();
            if (ExcelApp != null) openForm.isExcelApp = true;
            if (WordApp != null) openForm.isWordApp = true;
            if (PowerPointApp != null) openForm.isPowerPointApp = true;
            openForm.ShowDialog();
            if (openForm.selectedFileID == "") return;

            webUpload webUpload = new webUpload();
            webUpload.userID = userID;
            webUpload.progressValue = 0;
            webUpload.downloadPath = dataPathOpen + "\\" + openForm.selectedFileName;
            webUpload.downloadFileID = openForm.selectedFileID;
            // The download runs on its own thread, so the modal progressForm keeps the UI thread
            // responsive meanwhile.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(webUpload.downloadFile));

            thread.Start();

            // Busy-waits until the worker thread has started, before the progress value is reset
            // and the dialog opens.
            while (thread.IsAlive == false)
            {
            }

            CloudConnect.Win32.RegistryHandler.setPercentage("1");

            progressForm progressForm = new progressForm();
            progressForm.showString = DorbeRel.Strings.Strings.office_addin_open_download.Replace("%value%", " " + openForm.selectedFileName + " ");
            progressForm.ShowDialog();
            // Cancelling returns at once, before the selection fields change, so the previous
            // document's selection stays in effect and nothing is opened.
            if (progressForm.cancelBool) return;
            progressForm = null;

            // Waits for the download thread to finish before the host opens the file.
            while (thread.IsAlive == true)
            {
            }

            webUpload = null;
            // Records the remote location, so a later save or host save event uploads to the same
            // folder and Share uses the same file ID.
            selectedFolderID = openForm.selectedParentID;
            selectedDocumentPath = dataPathOpen + openForm.selectedFileName;
            selectedFileID = openForm.selectedFileID;
            if (ExcelApp != null)
            {
                // Excel's Open arguments by position: links are not updated, the file opens
                // read-write, the read-only recommendation is ignored, and the file is added to
                // the recent list.
                ExcelApp.Workbooks.Open(dataPathOpen + "\\" + openForm.selectedFileName, 0, false, 5, "", "", true, XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
                // Marking the workbook as saved keeps the host from treating the newly opened copy
                // as changed.
                ExcelApp.ActiveWorkbook.Saved = true;
            }
            else if (WordApp != null)
            {
                object objFileName = dataPathOpen + "\\" + openForm.selectedFileName;
                object ReadOnly = System.Reflection.Missing.Value;
                Object confirmConversions = System.Reflection.Missing.Value;
                object LinkToFile = System.Reflection.Missing.Value;
                object AddToRecentFiles = System.Reflection.Missing.Value;
                object PasswordDocument = System.Reflection.Missing.Value;
                object PasswordTemplate = System.Reflection.Missing.Value;
                object Format = System.Reflection.Missing.Value;
                object Revert = System.Reflection.Missing.Value;
                object WritePasswordDocument = System.Reflection.Missing.Value;
                object WritePasswordTemplate = System.Reflection.Missing.Value;
                object Encoding = System.Reflection.Missing.Value;
                object Visible = System.Reflection.Missing.Value;
                object OpenAndRepair = System.Reflection.Missing.Value;
                object DocumentDirection = System.Reflection.Missing.Value;
                object NoEncodingDialog = System.Reflection.Missing.Value;

                // Every argument other than the file name is Missing, so Word uses its defaults;
                // the local variable names do not line up with Word's parameter order, but with
                // all of them Missing the order makes no difference.
                WordApp.Documents.Open(ref objFileName, ref confirmConversions,
                     ref ReadOnly, ref AddToRecentFiles,
                     ref PasswordDocument, ref PasswordTemplate,
                     ref Revert, ref WritePasswordDocument,
                     ref WritePasswordTemplate, ref Format,
                     ref Encoding, ref Visible, ref OpenAndRepair,
                     ref DocumentDirection, ref NoEncodingDialog, ref LinkToFile);
                WordApp.ActiveDocument.Saved = true;
            }
            else if (PowerPointApp != null) {
                // ReadOnly msoFalse, Untitled msoFalse and WithWindow msoTrue: an editable
                // presentation that keeps its file name and is shown in a window.
                PowerPointApp.Presentations.Open(dataPathOpen + "\\" + openForm.selectedFileName, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                PowerPointApp.ActivePresentation.Saved = MsoTriState.msoTrue;
            }
        }        

        /// <summary>
        /// For each host, saves the active document locally, makes sure it has a target folder, and
        /// uploads it. A document not yet on disk (File.Exists fails on its FullName) gets a name
        /// from SaveAsForm and is saved into dataPath; an existing file is saved in place only when
        /// it has unsaved changes. If the path differs from selectedDocumentPath, the remembered
        /// folder is dropped and openForm in save mode asks for one. A successful upload marks the
        /// document as saved.
        /// </summary>
        private void save(bool inSavingProcess) {
            if (!loginCheck()) return;
            string fileFullPath = "";
            if (ExcelApp != null) {
                try {
                    fileFullPath = ExcelApp.ActiveWorkbook.FullName;
                }
                catch {
                    return;
                }
                if (!System.IO.File.Exists(fileFullPath))
                {
                    SaveAsForm sa = new SaveAsForm();
                    // A new workbook's FullName is a bare name with no extension, so .xls is added
                    // to form the suggested file name.
                    if (System.IO.Path.GetExtension(fileFullPath) == "")
                    {
                        if (!checkIfOffice2003()) {
                            sa.fileName = System.IO.Path.GetFileName(fileFullPath) + ".xls";
                        }
                        else {
                            sa.fileName = System.IO.Path.GetFileName(fileFullPath)+".xls";
                        }
                    }
                    sa.ShowDialog();
                    if (sa.cancelBool) return;
                    try {
                        // Saved in the legacy workbook format into dataPath, so FullName becomes
                        // dataPath plus the chosen name; if SaveAs fails, save ends without
                        // uploading.
                        ExcelApp.ActiveWorkbook.SaveAs(dataPath + sa.fileName, XlFileFormat.xlWorkbookNormal, null, null, null, null, XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    }
                    catch {
                        return;
                    }
                }
                else if (!ExcelApp.ActiveWorkbook.Saved) ExcelApp.ActiveWorkbook.Save();

                // fileFullPath still holds the path from before any SaveAs, so a newly named
                // document does not match a path recorded for another document, and that
                // document's folder is dropped.
                if (selectedDocumentPath != "")
                {
                    if (fileFullPath != selectedDocumentPath) {
                        selectedDocumentPath = "";
                        selectedFolderID = "";
                    }
                }
                // Prompts for a target folder and uses whatever openForm leaves in
                // selectedFolderID; uploadFile rejects an empty or non-numeric ID.
                if (selectedFolderID == "") {
                    openForm openForm = new openForm();
                    if (ExcelApp != null) openForm.isExcelApp = true;
                    if (WordApp != null) openForm.isWordApp = true;
                    if (PowerPointApp != null) openForm.isPowerPointApp = true;
                    openForm.isSaveMode = true;
                    openForm.ShowDialog();
                    selectedFolderID = openForm.selectedFolderID;
                    selectedDocumentPath = ExcelApp.ActiveWorkbook.FullName;
                }
                bool UploadSuccess;

                UploadSuccess = uploadFile(ExcelApp.ActiveWorkbook.FullName, selectedFolderID);

                if (UploadSuccess)
                {
                    ExcelApp.ActiveWorkbook.Saved = true;
                }
            }
            else if (WordApp != null) {
                try {
                    fileFullPath = WordApp.ActiveDocument.FullName;
                }
                catch {
                    return;
                }
                // Same steps as the Excel branch, with .doc as the default extension and
                // wordSaving set around Word's own save calls.
                if (!System.IO.File.Exists(fileFullPath)) {
                    SaveAsForm sa = new SaveAsForm();
                    if (System.IO.Path.GetExtension(fileFullPath) == "") sa.fileName = System.IO.Path.GetFileName(fileFullPath) + ".doc";
                    sa.ShowDialog();
                    if (sa.cancelBool) return;
                    try {
                        object fn = dataPath + sa.fileName;
                        // Legacy .doc format, UTF-8 encoding and CRLF line endings, passed by
                        // position with Missing for every other argument.
                        object fileType = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDocument;
                        object encoding = MsoEncoding.msoEncodingUTF8;
                        object endingType = Microsoft.Office.Interop.Word.WdLineEndingType.wdCRLF;
                        object unused = System.Reflection.Missing.Value;
                        // wordSaving is set before SaveAs and cleared in finally. The
                        // DocumentBeforeSave handler therefore skips the event Word raises for
                        // this call, and the flag is reset even if SaveAs throws.
                        wordSaving = true;
                        WordApp.ActiveDocument.SaveAs(ref fn, ref fileType, ref unused, ref unused, ref unused, ref unused,
                          ref unused, ref unused, ref unused, ref unused, ref unused, ref encoding,
                          ref unused, ref unused, ref endingType, ref unused);
                    }
                    catch {
                        return;
                    }
                    finally {
                        wordSaving = false;
                    }
                }
                else if (!WordApp.ActiveDocument.Saved) {
                    wordSaving = true;
                    try { WordApp.ActiveDocument.Save(); }
                    finally { wordSaving = false; }
                }

                if (selectedDocumentPath != "")
                {
                    if (fileFullPath != selectedDocumentPath) {
                        selectedDocumentPath = "";
                        selectedFolderID = "";
                    }
                }
                if (selectedFolderID == "") {
                    openForm openForm = new openForm();
                    if (ExcelApp != null) openForm.isExcelApp = true;
                    if (WordApp != null) openForm.isWordApp = true;
                    if (PowerPointApp != null) openForm.isPowerPointApp = true;
                    openForm.isSaveMode = true;
                    openForm.ShowDialog();
                    selectedFolderID = openForm.selectedFolderID;
                    selectedDocumentPath = WordApp.ActiveDocument.FullName;
                }
                bool UploadSuccess;

                UploadSuccess = uploadFile(WordApp.ActiveDocument.FullName, selectedFolderID);

                if (UploadSuccess)
                {
                    WordApp.ActiveDocument.Saved = true;
                }
            }
            else if (PowerPointApp != null) {
                try {
                    fileFullPath = PowerPointApp.ActivePresentation.FullName;
                }
                catch {
                    return;
                }
                if (!System.IO.File.Exists(fileFullPath)) {
                    // When called from the PresentationSave handler, PowerPoint is already saving,
                    // so no dialog and no extra Save are issued. A new presentation with no file
                    // on disk then reaches uploadFile, which returns false for it.
                    if (!inSavingProcess) {
                        SaveAsForm sa = new SaveAsForm();
                        if (System.IO.Path.GetExtension(fileFullPath) == "")
                        {
                            // Older hosts (2000, 2002 or 2003, per checkIfOffice2003) get .ppt and
                            // newer ones get .pptx, added only when the name has no extension.
                            if (!checkIfOffice2003()) {
                                sa.fileName = System.IO.Path.GetFileName(fileFullPath) + ".pptx";
                            }
                            else {
                                sa.fileName = System.IO.Path.GetFileName(fileFullPath) + ".ppt";
                            }
                        }
                        sa.ShowDialog();
                        if (sa.cancelBool) return;
                        try {
                            // ppSaveAsDefault leaves the format choice to PowerPoint, and msoFalse
                            // means TrueType fonts are not embedded.
                            PowerPointApp.ActivePresentation.SaveAs(dataPath + sa.fileName, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoFalse);
                        }
                        catch {
                            return;
                        }
                    }
                }
                else if (PowerPointApp.ActivePresentation.Saved == MsoTriState.msoFalse) if (!inSavingProcess) PowerPointApp.ActivePresentation.Save();

                if (selectedDocumentPath != "")
                {
                    if (fileFullPath != selectedDocumentPath) {
                        selectedDocumentPath = "";
                        selectedFolderID = "";
                    }
                }
                if (selectedFolderID == "") {
                    openForm openForm = new openForm();
                    if (ExcelApp != null) openForm.isExcelApp = true;
                    if (WordApp != null) openForm.isWordApp = true;
                    if (PowerPointApp != null) openForm.isPowerPointApp = true;
                    openForm.isSaveMode = true;
                    openForm.ShowDialog();
                    selectedFolderID = openForm.selectedFolderID;
                    selectedDocumentPath = PowerPointApp.ActivePresentation.FullName;
                }
                bool UploadSuccess;

                UploadSuccess = uploadFile(PowerPointApp.ActivePresentation.FullName, selectedFolderID);

                if (UploadSuccess)
                {
                    PowerPointApp.ActivePresentation.Saved = MsoTriState.msoTrue;
                }
            }
        }

        /// <summary>
        /// Uploads one local file into the remote folder parentFolderID on a worker thread, shows a
        /// modal progress dialog, and reads the server's XML reply. It returns true only when the
        /// reply contains &lt;status&gt;0&lt;/status&gt; and none of the known error statuses; in
        /// that case selectedFileID is set from the reply's fileid. Each known failure status has
        /// its own message dialog, and any other failed reply shows a generic busy message.
        /// Cancelling, a missing file, an invalid folder ID or an exception returns false.
        /// </summary>
        public bool uploadFile(string fileFullPath, string parentFolderID)
        {
            try
            {
                // The folder ID must parse as an int: "" or "abc" fail here and end the upload,
                // while "1234" passes.
                Convert.ToInt32(parentFolderID);
            }
            catch
            {
                log.Error("parentFolderID error: " + parentFolderID);
                return false;
            }
            string returnXML = "";
            string fileName;

            if (!System.IO.File.Exists(fileFullPath))
            {
                log.Info("file does not exist, abort this upload");
                return false;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(fileFullPath);

            fileName = System.IO.Path.GetFileName(fileFullPath);
            // A missing etag is replaced with "system.new", the same marker used for fileID below.
            if (AAA.apiInfo.etagString == "") AAA.apiInfo.etagString = "system.new";
            // The file's last write time, in whole seconds since unix_start_time, is sent as
            // creation, last access and last write time alike. Example: a last write exactly one
            // day after unix_start_time gives "86400".
            string epochCreationTime = Convert.ToString(Convert.ToUInt64((fi.LastWriteTimeUtc - unix_start_time).TotalSeconds));
            fi = null;
            string fileID = "system.new";
            try
            {
                System.Xml.XmlDocument outputDoc = new System.Xml.XmlDocument();
                outputDoc.XmlResolver = null;
                log.Info("prepare to upload a file :" + fileFullPath);

                string str = "";
                System.IO.FileInfo fi1 = new System.IO.FileInfo(fileFullPath);
                // File attributes as lowercase text, such as "archive" or "readonly, archive",
                // sent in the finfo element.
                str = fi1.Attributes.ToString().ToLower();

                webUpload webUpload = new webUpload();
                webUpload.attributeString = "<creationtime>" + epochCreationTime + "</creationtime><lastaccesstime>" + epochCreationTime + "</lastaccesstime><lastwritetime>" + epochCreationTime + "</lastwritetime>" +
                                            "<finfo>" + str + "</finfo>" +
                                             "<x-machinename>" + SimpleBase64.Encode(System.Environment.MachineName) + "</x-machinename>" +
                                             "";
                webUpload.userID = userID;
                webUpload.filePath = fileFullPath;
                webUpload.originalFilePath = fileFullPath;
                webUpload.fileName = fileName;
                webUpload.base64FileName = SimpleBase64.Encode(fileName);
                webUpload.parentFolderID = parentFolderID;
                webUpload.progressValue = 0;
                webUpload.fileID = fileID;
                webUpload.isBackup = false;
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(webUpload.uploadAFile));

                thread.Start();

                // Busy-waits until the upload thread has started, before the progress value and
                // the dialog are set up.
                while (thread.IsAlive == false)
                {
                }

                CloudConnect.Win32.RegistryHandler.setPercentage("1");

                progressForm progressForm = new progressForm();
                progressForm.showString = DorbeRel.Strings.Strings.office_addin_save_progress_status.Replace("%value%", " " + fileName + " ");
                progressForm.ShowDialog();
                // On cancel the method returns false at once, without waiting for the worker
                // thread.
                if (progressForm.cancelBool) return false;
                progressForm = null;

                while (thread.IsAlive == true)
                {
                }

                // returnResponseXML is read only after the worker has finished; an empty or
                // malformed reply makes LoadXml throw, and the upload counts as failed.
                returnXML = webUpload.returnResponseXML;
                webUpload = null;
                outputDoc.LoadXml(returnXML);

                // SelectNodes with a bare name on the document matches the root element, so this
                // reads the fileid child of a <finishbinaryupload> root.
                if (returnXML.IndexOf("<status>0</status>") != -1)
                {
                    System.Xml.XmlNodeList node = outputDoc.SelectNodes("finishbinaryupload");
                    selectedFileID = node.Item(0).SelectNodes("fileid").Item(0).InnerText;
                }
                else
                {
                    System.Xml.XmlNodeList node = outputDoc.SelectNodes("finishbinaryupload");
                    if (node.Count == 0) node = outputDoc.SelectNodes("initbinaryupload");
                    if (node.Count > 0)
                    {
                        string status = node.Item(0).SelectNodes("status").Item(0).InnerText;
                    }
                }
                // Status checks run in this order, each showing a message and returning false: 224
                // (storage space message), 226 (busy message), 221 (maximum file size from pi, so
                // 100 becomes "100MB" in the text) and 218 (busy message). A reply still without
                // status 0 after these gets the generic busy message.
                if (returnXML.IndexOf("<status>224</status>") != -1)
                {
                    log.Error("Server return 224. Processing error handling...");
                    ErrorMsgForm ErrorMsgForm = new ErrorMsgForm();
                    ErrorMsgForm.lbTitle.Text = string.Format(CloudConnect.Res.Strings.Strings.office_addin_save_form_title, Settings.ProductName);
                    ErrorMsgForm.lbMessageTitle.Text = DorbeRel.Strings.Strings.office_addin_upload_failed;
                    ErrorMsgForm.lbMessage.Text = DorbeRel.Strings.Strings.Msg_SpaceOver;
                    ErrorMsgForm.ShowDialog();
                    outputDoc = null;
                    return false;
                }
                if (returnXML.IndexOf("<status>226</status>") != -1)
                {
                    log.Error("Server return 226. Processing error handling...");
                    ErrorMsgForm ErrorMsgForm = new ErrorMsgForm();
                    ErrorMsgForm.lbTitle.Text = string.Format(CloudConnect.Res.Strings.Strings.office_addin_save_form_title, Settings.ProductName);
                    ErrorMsgForm.lbMessageTitle.Text = DorbeRel.Strings.Strings.office_addin_upload_failed;
                    ErrorMsgForm.lbMessage.Text = DorbeRel.Strings.Strings.server_is_current_busy;
                    ErrorMsgForm.ShowDialog();
                    outputDoc = null;
                    return false;
                }
                if (returnXML.IndexOf("<status>221</status>") != -1)
                {
                    log.Error("Server return 221. Processing error handling...");
                    ErrorMsgForm ErrorMsgForm = new ErrorMsgForm();
                    ErrorMsgForm.lbTitle.Text = string.Format(CloudConnect.Res.Strings.Strings.office_addin_save_form_title, Settings.ProductName);
                    ErrorMsgForm.lbMessageTitle.Text = DorbeRel.Strings.Strings.office_addin_upload_failed;
                    ErrorMsgForm.lbMessage.Text = (DorbeRel.Strings.Strings.Normal_CurrentPackage1 + "\n" + DorbeRel.Strings.Strings.Normal_CurrentPackage2).Replace("%value%", AAA.apiInfo.pi.maxFileSize + "MB");

                    ErrorMsgForm.ShowDialog();
                    outputDoc = null;
                    return false;
                }
                if (returnXML.IndexOf("<status>218</status>") != -1)
                {
                    outputDoc = null;
                    ErrorMsgForm ErrorMsgForm = new ErrorMsgForm();
                    ErrorMsgForm.lbTitle.Text = string.Format(CloudConnect.Res.Strings.Strings.office_addin_save_form_title, Settings.ProductName);
                    ErrorMsgForm.lbMessageTitle.Text = DorbeRel.Strings.Strings.office_addin_upload_failed;
                    ErrorMsgForm.lbMessage.Text = DorbeRel.Strings.Strings.server_is_current_busy;
                    ErrorMsgForm.ShowDialog();                    
                    return false;
                }
                if (returnXML.IndexOf("<status>0</status>") == -1)
                {
                    ErrorMsgForm ErrorMsgForm = new ErrorMsgForm();
                    ErrorMsgForm.lbTitle.Text = string.Format(CloudConnect.Res.Strings.Strings.office_addin_save_form_title, Settings.ProductName);
                    ErrorMsgForm.lbMessageTitle.Text = DorbeRel.Strings.Strings.office_addin_upload_failed;
                    ErrorMsgForm.lbMessage.Text = DorbeRel.Strings.Strings.server_is_current_busy;
                    ErrorMsgForm.ShowDialog();
                    
                    return false;
                }
                log.Info("upload file ok!:" + fileFullPath);
                outputDoc = null;

                return true;
            }
            catch (Exception rex)
            {
                log.Error("program error, message = " + rex.Message + ", stack trace = " + rex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// At most one of these is non-null, matching the host that loaded the add-in. The if/else
        /// chains in this class test Excel, then Word, then PowerPoint, and have no branch for
        /// Project or Visio.
        /// </summary>
        public Microsoft.Office.Interop.Excel._Application ExcelApp { get { return this.HostApplication as Microsoft.Office.Interop.Excel._Application; } }
        public Microsoft.Office.Interop.Word._Application WordApp { get { return this.HostApplication as Microsoft.Office.Interop.Word._Application; } }
        public Microsoft.Office.Interop.PowerPoint._Application PowerPointApp { get { return this.HostApplication as Microsoft.Office.Interop.PowerPoint._Application; } }
        public Microsoft.Office.Interop.MSProject._MSProject MSProjectApp { get { return this.HostApplication as Microsoft.Office.Interop.MSProject._MSProject; } }
        public Microsoft.Office.Interop.Visio.IVApplication VisioApp { get { return this.HostApplication as Microsoft.Office.Interop.Visio.IVApplication; } }

        private void adxPowerPointEvents_PresentationBeforeSave(object sender, ADXHostBeforeActionEventArgs e)
        {
        }

        /// <summary>
        /// Uploads again after PowerPoint saves a presentation, but only once a target folder is
        /// known; save(true) skips the save-as dialog and the Save call here. Exceptions are
        /// swallowed, so a failed upload does not disrupt the host's save.
        /// </summary>
        private void adxPowerPointEvents_PresentationSave(object sender, object hostObj) {
            try {
                if (selectedFolderID != "") {
                    save(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Uploads again after Excel saves a workbook that already has a target folder; the
        /// workbook has just been saved, so save usually finds no pending changes and goes straight
        /// to the upload.
        /// </summary>
        private void adxExcelEvents_WorkbookAfterSave(object sender, object workbook, bool success) {
            try {
                if (selectedFolderID != "") {
                    save(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Word raises this before it writes the document. save(true) calls Save itself and then
        /// uploads, and wordSaving keeps that nested Save from re-entering this handler.
        /// </summary>
        private void adxWordEvents_DocumentBeforeSave(object sender, ADXHostBeforeSaveEventArgs e) {
            try {
                if (selectedFolderID != "" && !wordSaving) {
                    save(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs once the host has finished loading the add-in. It prepares what the handlers rely
        /// on: autoDomain, the logo, the working folders, logging, localized captions, and the
        /// login or logout caption based on stored credentials. The welcome form is shown without
        /// blocking unless the registry flag is "1".
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            try
            {
                autoDomain = CloudConnect.Win32.RegistryHandler.getString("autoDomain", "");
            }
            catch { }

            if (string.IsNullOrEmpty(autoDomain)) autoDomain = "";

            imageList1.Images.Clear();
            imageList1.Images.Add(CloudConnect.Res.Settings.office_tool_logo2);
            adxRibbonSplitButton1.ImageList = imageList1; adxRibbonSplitButton1.Image = 0;
            adxCommandBarButton1.ImageList = imageList1; adxCommandBarButton1.Image = 0;

            try
            {
                // The download folder is deleted with its contents, while dataPath is deleted only
                // if empty; any failure, including a missing folder, is ignored. If the first
                // delete throws, the second is skipped, and both folders are recreated below
                // either way.
                System.IO.Directory.Delete(dataPathOpen, true);
                System.IO.Directory.Delete(dataPath, false);
            }
            catch { }
            System.IO.Directory.CreateDirectory(dataPath);
            System.IO.Directory.CreateDirectory(dataPathOpen);
            System.IO.Directory.CreateDirectory(logpath);

            // LogPath is set before Configure so that the log4net.config file, read from the
            // add-in assembly's folder, can refer to it.
            log4net.GlobalContext.Properties["LogPath"] = logpath;
            fnormal = new FileInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "log4net.config"));
            XmlConfigurator.Configure(fnormal);
            log = LogManager.GetLogger("AddinModule");
            log.Info("Office addin start:" + AAA.apiInfo.versionString);
            adxRibbonButton1.Caption = DorbeRel.Strings.Strings.office_addin_open_file;
            this.adxCommandBarButton2.Caption = DorbeRel.Strings.Strings.office_addin_open_file;

            adxRibbonButton3.Caption = DorbeRel.Strings.Strings.office_addin_share_form_title;
            this.adxCommandBarButton3.Caption = DorbeRel.Strings.Strings.office_addin_share_form_title;

            adxRibbonButton4.Caption = DorbeRel.Strings.Strings.systemtray_preferences;
            adxRibbonSplitButton1.Caption = DorbeRel.Strings.Strings.systemtray_preferences;
            this.adxCommandBarButton4.Caption = DorbeRel.Strings.Strings.systemtray_preferences;
            // The caption reflects stored credentials, not a live token; no token is requested at
            // startup.
            if (CloudConnect.Win32.RegistryHandler.GetUid("") != "" && CloudConnect.Win32.RegistryHandler.GetPwd("") != "")
            {
                adxRibbonButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
                this.adxCommandBarButton5.Caption = DorbeRel.Strings.Strings.systemtray_logout;
            }
            else
            {
                adxRibbonButton5.Caption = DorbeRel.Strings.Strings.Btn_Login;
                this.adxCommandBarButton5.Caption = DorbeRel.Strings.Strings.Btn_Login;
            }
            if (CloudConnect.Win32.RegistryHandler.getShowWelcomePage() != "1") {
                welcomeForm welcomeForm = new welcomeForm();
                welcomeForm.Show();
            }
        }

        /// <summary>
        /// True for 2000, 2002 and 2003, whose default formats are the legacy ones; save uses it to
        /// choose between .ppt and .pptx.
        /// </summary>
        private bool checkIfOffice2003() {
            string ver = GetOfficeVersion();
            if (ver == "2003" || ver == "2002" || ver == "2000") return true;
            else return false;
        }

        private void adxWordEvents_DocumentOpen(object sender, object hostObj)
        {
        }
    }
}
