// Stand-in for the Office applications (part of OfficeHost.exe, not Office): a document is plain text,
// and each application implements only the interop members the add-in calls.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHost
{
    public class Doc : Excel.Workbook, Word.Document, PowerPoint.Presentation
    {
        public string Path, Name, Text;
        public bool IsSaved = true;
        public HostApp App;

        public Doc(string path, string name, string text)
        {
            Path = path;
            Name = name;
            Text = text;
        }

        public string FullName => Path == null ? Name : Regex.Replace(Path, @"([\\/])[\\/]+", "$1");
        public bool Saved { get => IsSaved; set => IsSaved = value; }
        MsoTriState PowerPoint.Presentation.Saved
        {
            get => IsSaved ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            set => IsSaved = value == MsoTriState.msoTrue;
        }

        // As in the hosts, every save (the add-in's too) raises the before-save events first.
        public void Save()
        {
            App?.BeforeSave?.Invoke();
            File.WriteAllText(Path, Text);
            IsSaved = true;
        }

        public void SaveAs(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            Save();
        }

        /// <summary>
        /// Only Filename is used; FileFormat, the passwords and every other argument are ignored
        /// and the text is written unchanged, whereas Excel applies them.
        /// </summary>
        void Excel.Workbook.SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, Excel.XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local) => SaveAs((string)Filename);

        /// <summary>
        /// Likewise only FileName is read, whereas Word also applies FileFormat, Encoding and
        /// LineEnding.
        /// </summary>
        void Word.Document.SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles,
            ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat,
            ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks,
            ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks) => SaveAs((string)FileName);

        void PowerPoint.Presentation.SaveAs(string FileName, PowerPoint.PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts) => SaveAs(FileName);
    }

    public class HostApp
    {
        public readonly string Kind;
        public Doc Active;
        public event Action<Doc> Opened;
        public Action BeforeSave;

        public HostApp(string kind, string newName)
        {
            Kind = kind;
            Active = new Doc(null, newName, "") { App = this };
        }

        /// <summary>
        /// Fixed here, whereas a running Office application reports its own installed version.
        /// </summary>
        public string Version => "15.0";

        public Doc OpenDoc(string path)
        {
            Active = new Doc(path, System.IO.Path.GetFileName(path), File.ReadAllText(path)) { App = this };
            Opened?.Invoke(Active);
            return Active;
        }
    }

    public class ExcelApp : HostApp, Excel._Application, Excel.Workbooks
    {
        public ExcelApp() : base("Excel", "Book1") { }
        public Excel.Workbook ActiveWorkbook => Active;
        public Excel.Workbooks Workbooks => this;

        /// <summary>
        /// ReadOnly, Password and the other options are ignored and the file is always read as
        /// editable text, unlike Excel.
        /// </summary>
        public Excel.Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad) => OpenDoc(Filename);
    }

    public class WordApp : HostApp, Word._Application, Word.Documents
    {
        public WordApp() : base("Word", "Document1") { }
        public Word.Document ActiveDocument => Active;
        public Word.Documents Documents => this;

        public Word.Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform) => OpenDoc((string)FileName);
    }

    public class PowerPointApp : HostApp, PowerPoint._Application, PowerPoint.Presentations
    {
        public PowerPointApp() : base("PowerPoint", "Presentation1") { }
        public PowerPoint.Presentation ActivePresentation => Active;
        public PowerPoint.Presentations Presentations => this;

        public PowerPoint.Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow) => OpenDoc(FileName);
    }
}
