// Stand-in for the Office primary interop assemblies: only the interfaces, members and enum values
// (Office's documented ones) that the add-in calls. The host stand-in (stubs/OfficeHost) implements them.
namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
    public enum MsoEncoding { msoEncodingUTF8 = 65001 }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlWindows = 2 }
    public enum XlFileFormat { xlWorkbookNormal = -4143 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    /// <summary>
    /// Plain interfaces, without the ComImport and Guid attributes that the interop assembly's
    /// types carry.
    /// </summary>
    public interface _Application
    {
        Workbook ActiveWorkbook { get; }
        Workbooks Workbooks { get; }
        string Version { get; }
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad);
    }

    public interface Workbook
    {
        string FullName { get; }
        bool Saved { get; set; }
        void Save();
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local);
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat { wdFormatDocument = 0 }
    public enum WdLineEndingType { wdCRLF = 0 }

    public interface _Application
    {
        Document ActiveDocument { get; }
        Documents Documents { get; }
        string Version { get; }
    }

    public interface Documents
    {
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform);
    }

    public interface Document
    {
        string FullName { get; }
        bool Saved { get; set; }
        void Save();
        void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles,
            ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat,
            ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks,
            ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public enum PpSaveAsFileType { ppSaveAsDefault = 11 }

    public interface _Application
    {
        Presentation ActivePresentation { get; }
        Presentations Presentations { get; }
        string Version { get; }
    }

    public interface Presentations
    {
        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);
    }

    public interface Presentation
    {
        string FullName { get; }
        MsoTriState Saved { get; set; }
        void Save();
        void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts);
    }
}

namespace Microsoft.Office.Interop.MSProject
{
    public interface _MSProject { }
}

namespace Microsoft.Office.Interop.Visio
{
    public interface IVApplication { }
}
