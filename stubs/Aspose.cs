// Stand-in for Aspose.Words and Aspose.Cells (a paid licence, not to be used): the members LuceneDotNet.cs
// calls, reading .docx, .xls and .xlsx through NPOI (Stubs.NpoiReader). A Word 97 .doc throws.
using System.Collections.Generic;
using System.Data;
using NPOI.SS.UserModel;
using Stubs;

namespace Aspose.Words
{
    public class Document
    {
        private readonly string text;

        public Document(string fileName)
        {
            text = NpoiReader.WordText(fileName);
        }

        public string GetText()
        {
            return text;
        }
    }
}

namespace Aspose.Cells
{
    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        public Workbook(string file)
        {
            IWorkbook workbook = NpoiReader.Workbook(file);
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                Worksheets.Add(new Worksheet { Cells = new Cells(workbook.GetSheetAt(i)) });
            }
        }
    }

    public class Worksheet
    {
        public Cells Cells { get; internal set; }
    }

    public class Cells
    {
        private readonly ISheet sheet;

        internal Cells(ISheet sheet)
        {
            this.sheet = sheet;
        }

        public int MaxDataRow => sheet.PhysicalNumberOfRows == 0 ? -1 : sheet.LastRowNum;

        public int MaxDataColumn => NpoiReader.MaxColumn(sheet);

        /// <summary>exportColumnName 只以 false 被调用：列名为 Column1、Column2……</summary>
        public DataTable ExportDataTableAsString(int firstRow, int firstColumn, int totalRows, int totalColumns, bool exportColumnName)
        {
            return NpoiReader.Table(sheet, firstRow, firstColumn, totalRows, totalColumns);
        }
    }
}
