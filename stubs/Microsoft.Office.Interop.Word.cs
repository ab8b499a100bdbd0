// Stand-in for Microsoft Word through COM (Microsoft.Office.Interop.Word, a host program): the members
// wordParse calls. No Word runs; Open reads the document's text through NPOI (Stubs.NpoiReader), .docx only.
using Stubs;

namespace Microsoft.Office.Interop.Word
{
    public class _Application
    {
        public Documents Documents { get; } = new Documents();

        public bool Visible { get; set; }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class ApplicationClass : _Application { }

    public class _Document
    {
        public Range Content { get; } = new Range();

        public void Activate() { }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class DocumentClass : _Document { }

    public class Range
    {
        public string Text { get; set; } = "";
    }

    public class Documents
    {
        /// <summary>
        /// Every argument but FileName is ignored here, unlike Word, which applies them when it
        /// opens the document.
        /// </summary>
        public _Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            DocumentClass doc = new DocumentClass();
            doc.Content.Text = NpoiReader.WordText((string)FileName);
            return doc;
        }
    }
}
